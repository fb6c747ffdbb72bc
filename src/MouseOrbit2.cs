/*
 * Orbits the camera around a target with smoothing. Init places the camera from its current
 * orientation, creating a target ahead of it if none is set. Each LateUpdate changes xDeg, yDeg
 * and desiredDistance from automatic drift or a one-finger drag. Without touches, mouse drag, Alt,
 * Ctrl-drag zoom and the scroll wheel drive them instead. It then eases the real rotation and
 * distance toward these values and places the camera behind the target along its view direction. A
 * mouse press stays latched in clicked until MouseUped clears it.
 */
using UnityEngine;

[AddComponentMenu("Camera-Control/MouseOrbit2")]
public class MouseOrbit2 : SingletonScript<MouseOrbit2>
{
	public Transform target;
	public Vector3 targetOffset = new Vector3(0,0,0);
	public float distance = 5.0f;
	public float maxDistance = 20;
	public float minDistance = 0.6f;
	public float xSpeed = 200.0f;
	public float ySpeed = 200.0f;
	public float xTouchSpeed = 70.0f;
	public float yTouchSpeed = 70.0f;
	public int yMinLimit = -80;
	public int yMaxLimit = 80;
	public int zoomRate = 40;
	public float zoomDampening = 5.0f;
	
	public bool autodriftMode = true;
	public float autodriftSpeed = 1.8f;
	
	private float xDeg = 0.0f;
	private float yDeg = 0.0f;
	private float currentDistance = 0.0f;
	private float desiredDistance = 0.0f;
	private Quaternion desiredRotation;
	private Vector3 position;
	private Transform t;
	
	private Quaternion previousRotation;
	private bool distanceMeasured = false;
	
	public bool supportMultipleCameraZones = false;

	private bool clicked = false;
	
	/// <summary>
	/// Cleared when a drag changes the rotation and set again by MouseUped.
	/// </summary>
	bool deselectOnUp = true;
	
	void Start () { Init(); }
	void OnEnable () { Init(); }

	private static bool swallowedEvent = false;

	public void DoNotDeselect()
	{
		this.deselectOnUp = false;
	}
	
	public void Init ()
	{
		//be sure to grab the current rotations as starting points.
		this.t = this.transform;
		
		// Without a target, an empty object is made distance units straight ahead of the camera
		// and used as one.
		if (!this.target)
		{
			GameObject go = new GameObject("Cam Target");
			go.transform.position = this.t.position + (this.t.forward * this.distance);
			this.target = go.transform;
		}
		
		// The authored distance is measured once: a later Init (Start after OnEnable, or a re-enable)
		// would measure from where the last one put the camera.
		if (!this.distanceMeasured) {
			this.distance = Vector3.Distance(this.t.position, this.target.position);
			this.distanceMeasured = true;
		}
		// Init places the camera at twice the measured distance and LateUpdate eases it in to 1.3
		// times; a measured 5 starts at 10 and settles at 6.5.
		this.currentDistance = this.distance * 2.0f;
		this.desiredDistance = this.distance * 1.3f;
		
		this.position = this.t.position;
		this.desiredRotation = this.t.rotation;
		
		this.xDeg += Input.GetAxis("Mouse X") * this.xSpeed * 0.02f;
		this.yDeg -= Input.GetAxis("Mouse Y") * this.ySpeed * 0.02f;
		
		// Vector3.Angle is unsigned, so both start between 0 and 180; yDeg is then held within
		// yMinLimit..yMaxLimit.
		this.xDeg = Vector3.Angle( Vector3.right, this.t.right );
		this.yDeg = Vector3.Angle( Vector3.up, this.t.up );
		
		this.yDeg = ClampAngle(this.yDeg, yMinLimit, yMaxLimit);
		
		this.desiredRotation = Quaternion.Euler(this.yDeg, this.xDeg, 0);
		this.transform.rotation = desiredRotation;
		
		this.position = this.target.position - (this.transform.rotation * Vector3.forward * this.currentDistance + this.targetOffset);
		
		this.transform.position = this.position;
	}
	
	/// <summary>
	/// Latches true on a left mouse press unless the static swallowedEvent is set, and stays true
	/// on later frames until MouseUped.
	/// </summary>
	bool Clicked()
	{
		//don't allow multiple mouse down events
		if( Input.GetMouseButtonDown(0) && ! swallowedEvent )
		{
			this.clicked = true;
		}
		
		return this.clicked;
	}
	
	public void MouseUped()
	{
		this.clicked = false;
		
		this.deselectOnUp = true;
	}
	
	void LateUpdate ()
	{
		if( autodriftMode ) {
			// Drift turns at autodriftSpeed * xTouchSpeed degrees per second: 1.8 * 70 = 126 with
			// the defaults.
			xDeg += autodriftSpeed * xTouchSpeed * Time.deltaTime;
			desiredRotation = Quaternion.Euler(yDeg, xDeg, 0);
			
			previousRotation = desiredRotation;
		}

		// If in multitouch, only allow drag works.
		if( Input.touches.Length > 0 ) {
			// Any touch turns drift off and nothing here turns it back on; only the first touch's
			// movement rotates, and touch never zooms.
			autodriftMode = false;
			
			if( Input.touches[0].phase == TouchPhase.Moved ) {
				Vector2 delta = Input.touches[0].deltaPosition;
				
				xDeg += delta.x * xTouchSpeed * Time.deltaTime;
				yDeg -= delta.y * yTouchSpeed * Time.deltaTime;
				
				yDeg = ClampAngle(yDeg, yMinLimit, yMaxLimit);
				
				desiredRotation = Quaternion.Euler(yDeg, xDeg, 0);
				
				previousRotation = desiredRotation;
			}
		} else {
			//if this is a game, and it uses multiple cameras, then ignore mouse clicks to
			// low pixel area
			
			if( ! supportMultipleCameraZones || this.GetComponent<Camera>().pixelRect.Contains( Input.mousePosition ) ) {
				if( Input.GetMouseButtonUp(0) ) {
					MouseUped();
				}
				
				// fix iPad Mini hang bug
				if( Input.touches.Length > 0 ) {
					if( Input.GetTouch(0).phase == TouchPhase.Canceled ) {
						MouseUped();
					}
				}
				
				// Ctrl with the latch held zooms by vertical mouse movement instead of rotating;
				// each step is scaled by the current desired distance.
				if ( Clicked() && Input.GetKey(KeyCode.LeftControl) )
				{
					this.desiredDistance -= (Input.GetAxis("Mouse Y")) * Time.deltaTime * zoomRate* 0.125f * Mathf.Abs(this.desiredDistance);
				}
				else if ( Clicked() || Input.GetKey(KeyCode.LeftAlt) )
				{
					autodriftMode = false;
					
					xDeg += Input.GetAxis("Mouse X") * xSpeed * Time.deltaTime;
					yDeg -= Input.GetAxis("Mouse Y") * ySpeed * Time.deltaTime;
					
					yDeg = ClampAngle(yDeg, yMinLimit, yMaxLimit);
					
					desiredRotation = Quaternion.Euler(yDeg, xDeg, 0);
					
					// A press with no rotation change leaves deselectOnUp set.
					if( previousRotation != desiredRotation )
					{
						DoNotDeselect();
					}
					
					previousRotation = desiredRotation;
				}
				
				
				// Wheel zoom is also proportional to the desired distance and works with or
				// without a button held.
				this.desiredDistance -= Input.GetAxis("Mouse ScrollWheel") * Time.deltaTime * zoomRate* Mathf.Abs(this.desiredDistance);
			} else {
				// With multiple zones, a pointer outside this camera's pixel rect releases the
				// latch.
				MouseUped();
			}
		}
		
		// Rotation and distance each close deltaTime * zoomDampening of their remaining gap per
		// frame; at 60 fps with 5 that is about 8%.
		this.transform.rotation = Quaternion.Lerp(this.transform.rotation, this.desiredRotation, Time.deltaTime * this.zoomDampening);
		
		// Clamped before easing, so currentDistance always heads toward a value within 0.6 to 20
		// with the defaults.
		this.desiredDistance = Mathf.Clamp(this.desiredDistance, this.minDistance, this.maxDistance); 
		this.currentDistance = Mathf.Lerp(this.currentDistance, this.desiredDistance, Time.deltaTime * this.zoomDampening);
		
		this.position = this.target.position - (this.transform.rotation * Vector3.forward * this.currentDistance + this.targetOffset);
		
		this.transform.position = this.position;
	}
	
	public void SetDistance( float d )
	{
		// Strict bounds: a value equal to minDistance or maxDistance, or outside them, is ignored.
		if( d > minDistance && d < maxDistance ) {
			this.desiredDistance = d;
		}
	}
	
	private static float ClampAngle(float angle, float min, float max)
	{
		// Wraps at most one turn, then clamps: 370 becomes 10, -400 becomes -40, and 100 clamps to
		// 80 with the default limits.
		if (angle < -360)
			angle += 360;
		if (angle > 360)
			angle -= 360;
		return Mathf.Clamp (angle, min, max);
	}
}
