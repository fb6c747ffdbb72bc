using UnityEngine;

public class CameraOrbitLesson : SingletonScript<CameraOrbitLesson> {
	
	public bool on = false;
	
	public Transform target;
	
	public float distance = 5.0f;
	
	public float maxDistance = 20f;
	public float minDistance = .6f;
	
	public float xSpeed = 200.0f;
	
	public float ySpeed = 200.0f;
	
	public float xTouchSpeed = 70.0f;
	
	public float yTouchSpeed = 70.0f;
	
	public int yMinLimit = -80;
	
	public int yMaxLimit = 80;
	
	public int zoomRate = 40;
	
	public float zoomDampening = 5.0f;
	
	private float desiredDistance;
	private Quaternion desiredRotation;
	
	private Transform t;
	
	private bool deselectOnUp = true;

	static bool swallowedEvent = false;

	private Quaternion previousRotation;

	public GameObject orbitIcon;
	
	public void DoNotDeselect() {
		deselectOnUp = false;
	}
	
	public void TurnOn() {
		Init();
		on = true;
	}
	
	public void TurnOff() {
		on = false;

		// Turning the orbit off snaps the camera back to a fixed local pose: yaw 270 at the
		// parent's origin.
		transform.localRotation = Quaternion.Euler(0, 270, 0);
		transform.localPosition = Vector3.zero;
	}
	
	public void Init() {
		t = transform;
		// Without a target, a pivot is created `distance` units in front of the camera. LateUpdate
		// needs a target, so TurnOn must run before the orbit is used.
		if(!target) {
			GameObject go = new GameObject("Cam Target");
			go.transform.position = t.position + t.forward * distance;
			target = go.transform;
		}
		
		desiredDistance = Vector3.Distance(t.position, target.position);
		desiredRotation = t.rotation;
	}

	private bool clicked = false;


	bool Clicked() {
		if(Input.GetMouseButtonDown(0) && !swallowedEvent) {
			// clicked latches from mouse-down until MouseUped clears it. This lets a drag continue
			// after the first frame.
			clicked = true;
		}

		return clicked;
	}

	public void MouseUped() {

		if(clicked && deselectOnUp) {
		}
		clicked = false;
		deselectOnUp = true;
		
	}

	public void OnDrawGizmos() {
		Gizmos.color = Color.magenta;
		if(target) {
			Gizmos.DrawLine(transform.position,target.position);
		}else {
			Gizmos.DrawLine(transform.position,transform.position+transform.forward*distance);
		}
	}

	//speed at which we should not pinch to zoom- use in case the variance doesn't properly take effect
	public float pinchZoomSpeed = 4.0f;
	public float minPinchSpeed = 5.0f;
	public float varianceInDistances= 5.0f;
	private Vector2 prevDist = new Vector2(0,0);
	private Vector2 curDist = new Vector2(0,0);
	private float touchDelta = 0.0f;
	private float speedTouch0 = 0.0f;
	private float speedTouch1 = 0.0f;

	/// <summary>
	/// Check that the touch inputs are able to pinch to zoom
	/// </summary>
	public void CheckPinchToZoom()
	{	    
		// The rules below compare touchDelta + varianceInDistances with 1, both measured in
		// pixels.
		if(Input.touchCount >= 2  )
		{
		 if(Input.GetTouch(0).phase == TouchPhase.Moved)
		 {
		  if(Input.GetTouch(1).phase == TouchPhase.Moved)
		  {
		   
		   curDist = Input.GetTouch(0).position - Input.GetTouch(1).position; //current distance between finger touches
		   prevDist = ((Input.GetTouch(0).position - Input.GetTouch(0).deltaPosition) - (Input.GetTouch(1).position - Input.GetTouch(1).deltaPosition)); //difference in previous locations using delta positions
		   touchDelta = curDist.magnitude - prevDist.magnitude;
		   speedTouch0 = Input.GetTouch(0).deltaPosition.magnitude / Input.GetTouch(0).deltaTime;
		   speedTouch1 = Input.GetTouch(1).deltaPosition.magnitude / Input.GetTouch(1).deltaTime;
		   
		   // The fingers closing by at least 4 pixels in a frame (with a variance of 5) zooms out,
		   // and spreading by at least 4 zooms in; a smaller change, as when two fingers drag side
		   // by side, does neither. Both fingers must move faster than minPinchSpeed pixels per
		   // second.
		   if((((touchDelta + varianceInDistances) <= 1))  && (speedTouch0 > minPinchSpeed) && ( speedTouch1 > minPinchSpeed))
		   {


			desiredDistance += pinchZoomSpeed;

		   }
		   
		   if((((touchDelta - varianceInDistances) >= -1))  && (speedTouch0 > minPinchSpeed) && ( speedTouch1 > minPinchSpeed))
		   {

			desiredDistance -= pinchZoomSpeed;

		   }
		   
		  }
		 }
		}
	}
	
	void LateUpdate () {

		if(!on)
			return;
		
		var angles = desiredRotation.eulerAngles;
		
		if (Input.touches.Length >= 2) {
			CheckPinchToZoom();
		} else if (Input.touches.Length > 0) { //Orbit on single tap/slide
			if(Input.touches[0].phase == TouchPhase.Moved) {
				Vector2 deltaPosition = Input.touches[0].deltaPosition;
				angles.y += deltaPosition.x * xTouchSpeed * Time.deltaTime;
				angles.x -= deltaPosition.y * yTouchSpeed * Time.deltaTime;
			}
		} else {
			if (Input.GetMouseButtonUp(0)) {
				MouseUped();
			}

			if(Input.touches.Length>0) {
				if(Input.GetTouch(0).phase == TouchPhase.Ended) {
					MouseUped();
				}
			}

			if(Clicked() && Input.GetKey(KeyCode.LeftControl)) {//Zoom
				// Ctrl-drag zoom scales with the current distance, so each step is a fixed
				// fraction of how far away the camera is.
				desiredDistance -= Input.GetAxis("Mouse Y") * Time.deltaTime * zoomRate*0.125f*Mathf.Abs(desiredDistance);
			} else if(Clicked() || Input.GetKey(KeyCode.LeftAlt)) { //Pan camera around the y axis
				angles.y += Input.GetAxis("Mouse X") * xSpeed * Time.deltaTime;
				angles.x -= Input.GetAxis("Mouse Y") * ySpeed * Time.deltaTime;
			}
		}

		//zoom out or in mouse scroll wheel
		desiredDistance -= Input.GetAxis("Mouse ScrollWheel") * Time.deltaTime * zoomRate*Mathf.Abs(desiredDistance);
		
		// eulerAngles reports pitch in the range 0..360. Mapping values above 180 to negatives
		// lets the clamp work, so 350 becomes -10. Without this, 350 would clamp to 80 and flip
		// the view.
		angles.x = angles.x > 180 ? angles.x-360 : angles.x;
		angles.x = Mathf.Clamp (angles.x, yMinLimit, yMaxLimit);
		angles.z = 0;
		
		desiredRotation = Quaternion.Euler(angles);
		// The rotation moves a fraction of the way toward the target each frame. At 60 fps with a
		// dampening of 5, that is about 8% of the remaining gap.
		transform.rotation = Quaternion.Lerp(transform.rotation, desiredRotation, Time.deltaTime * zoomDampening);
		
		// The clamp runs after all input, so no single input path can push the distance out of
		// [minDistance, maxDistance].
		desiredDistance = Mathf.Clamp(desiredDistance, minDistance, maxDistance);

		float diff = Vector3.Distance(transform.position, target.position);

		float currentDistance = Mathf.Lerp(diff, desiredDistance,Time.deltaTime * zoomDampening);
		
		// The camera sits behind the target along its current, smoothed rotation, at the eased
		// distance, shifted by targetOffset.
		transform.position = target.position - ((transform.rotation * Vector3.forward * currentDistance + targetOffset));
	}

	public Vector3 targetOffset;
}
