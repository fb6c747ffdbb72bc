using UnityEngine;

/// <summary>
/// A world-space touch target. InputManager hit-tests it with clickedAtPoint and reports held and
/// released touches; this turns them into Begin/Update/End/CancelTouch with the held duration.
/// </summary>
public class Touchable : Script {

	bool hasStarted;
	bool touching;
	float touchStartTime;
	int lastTouchFrame;

	protected virtual void Start() {
		hasStarted = true;
		InputManager.i.AddTouchable(this);
	}

	void OnEnable() {
		if (hasStarted) {
			InputManager.i.AddTouchable(this);
		}
	}

	void OnDisable() {
		InputManager manager = InputManager.i;
		if (manager != null) {
			manager.RemoveTouchable(this);
		}
	}

	/// <summary>
	/// A touch neither continued this frame nor last frame slid off or was released elsewhere.
	/// </summary>
	public void Update() {
		if (touching && Time.frameCount - lastTouchFrame > 1) {
			touching = false;
			CancelTouch(Time.time - touchStartTime);
		}
	}

	public void TouchedThisFrame(Vector3 p) {
		if (!touching) {
			touching = true;
			touchStartTime = Time.time;
			BeginTouch(p);
		} else {
			UpdateTouch(p, Time.time - touchStartTime);
		}
		lastTouchFrame = Time.frameCount;
	}

	public void MouseReleasedOver(Vector3 p) {
		float duration = touching ? Time.time - touchStartTime : 0f;
		touching = false;
		EndTouch(duration);
	}

	/// <summary>
	/// Hit test against a world point flattened to z = 0.
	/// </summary>
	public virtual bool clickedAtPoint(Vector3 p) {
		return false;
	}

	public virtual void BeginTouch(Vector3 p) {
	}

	public virtual void UpdateTouch(Vector3 p, float duration) {
	}

	public virtual void EndTouch(float duration) {
	}

	public virtual void CancelTouch(float duration) {
	}
}
