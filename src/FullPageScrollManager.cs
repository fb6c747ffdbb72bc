/*
 * A singleton that turns mouse drags and the scroll wheel into a clamped scroll position with
 * inertial drift. While the button is held, velocity follows the per-frame mouse movement, but
 * scrollPos only follows the drag once it has moved past scrollThreshold. From then on, input is
 * swallowed so the drag is not also taken as a tap. After release, velocity decays each frame and
 * is added to scrollPos. Every frame ends by clamping each axis, and an axis whose scrolling is
 * off is forced to zero.
 */
using UnityEngine;

public class FullPageScrollManager : SingletonScript<FullPageScrollManager> {


	public Vector3 scrollPos;

	public bool scrollY;
	public bool scrollX = true;
	public float scrollThreshold = 40;

	public Vector2 clampMax;
	public Vector2 clampMin;


	public bool onlyUseInputInActiveRect;
	public Rect activeRect;

	Vector3 prevFrame;

	Vector3 prevFrameDelta;

	Vector3 lastPos;

	Vector3 startMousePos = Vector3.zero;


	public Vector3 velocity;

	public float driftBase = 0.8f;

	public float driftFalloff = 0.9f;

	Vector3 prevPos;

	public bool scaleByGUI;

	public bool clampingInScaledScreenspace;

	public void Update() {

		Vector3 mousePos = Input.mousePosition; 
		Vector3 mouseDelta = prevPos - mousePos;
		prevPos = mousePos;
		if(Input.GetMouseButtonDown(0)) {
			startMousePos = mousePos;
			lastPos = scrollPos;

			velocity *= driftFalloff;
			// Zeroing the delta on press keeps the jump from the pointer's last position from
			// becoming velocity.
			mouseDelta = Vector3.zero;
		}



		float realScale = (scaleByGUI) ? ScalableUI.Scale() : 1;

		// The drag offset is measured from the press in unscaled units. At a GUI scale of 2, a 100
		// pixel drag counts as 50.
		Vector3 realMouseDiff = (mousePos - startMousePos) / realScale;



		float scrollDelta = Input.GetAxis("Mouse ScrollWheel");
		if(scrollDelta != 0) {			
			// The weight is driftBase raised to the frame time, which is close to 1 for short
			// frames (0.8 to the power 0.016 is about 0.996). So the wheel almost replaces
			// velocity with a downward push of 20 per unit of wheel input.
			velocity = Vector2.Lerp(velocity, -Vector3.up * 20 * scrollDelta / realScale, Mathf.Pow(driftBase, Time.deltaTime));
		}



		if(Input.GetMouseButton(0) ) {

		
			if(!onlyUseInputInActiveRect || activeRect.Contains(mousePos)) {


			velocity = Vector2.Lerp(velocity, -mouseDelta, Mathf.Pow(driftBase, Time.deltaTime));


		if(realMouseDiff.magnitude > scrollThreshold) {
		
			InputManager.swallowInput = true;
			scrollPos = lastPos + realMouseDiff;	
			

			

		}
			}
		} else {


			velocity *= driftFalloff;
			// Drift stops once speed falls below about 1.41 units per frame.
			if(velocity.sqrMagnitude < 2) {
				velocity = Vector3.zero;
			}
			scrollPos += velocity;

			
		}



		if(Input.GetMouseButtonUp(0)) {

			// Storing the end position makes the next drag continue from where this one left off.
			lastPos = scrollPos;
			if(realMouseDiff.magnitude > scrollThreshold) {
				
				InputManager.swallowInput = true;


			}
		}


		// When clamping in scaled screen space, the limits are fractions of the screen. A
		// clampMax.y of 2 on a 1000 pixel high screen allows up to 2000.
		float clampScaleX = clampingInScaledScreenspace ? Screen.width : 1;
		float clampScaleY = clampingInScaledScreenspace ? Screen.height : 1;

		float clampX = Mathf.Clamp(scrollX ? scrollPos.x : 0, clampMin.x * clampScaleX, clampMax.x * clampScaleX);
		float clampY = Mathf.Clamp(scrollY ? scrollPos.y : 0, clampMin.y * clampScaleY, clampMax.y * clampScaleY);
		scrollPos = new Vector3(clampX, clampY, 0);
	

		
	}

	public void ScrollToYItem(float newY) {

		// Resetting lastPos as well means a drag that follows starts from the new position.
		scrollPos = lastPos = new Vector3(scrollPos.x, newY, 0);
	}
}
