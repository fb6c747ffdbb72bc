/*
 * Singleton that turns mouse button 0 into calls on registered Touchables, using world points on
 * the z = 0 plane. While the button is held, each frame goes to the first Touchable that reports a
 * hit. On release, every hit Touchable is told, or touchedNothing fires when none is hit.
 * swallowInput is a static flag that other code sets and LateUpdate clears each frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class InputManager : SingletonScript<InputManager> {

	public static bool swallowInput = false;
	public float tapDragThreshold = 0.2f;
	List<Touchable> gadgets = new List<Touchable> ();

	public bool useHoldToActivateInstead;

	public delegate void TouchedNothing();
	public TouchedNothing touchedNothing;

	public void AddTouchable(Touchable g){
		if(!gadgets.Contains (g)){
			gadgets.Add (g);
			// Sorted by ascending z only when a Touchable is added, so BestTouchable tests the
			// lowest z first. Later moves do not reorder the list.
			gadgets.Sort((a, b) => {
				return a.transform.position.z.CompareTo(b.transform.position.z);
			});
		}
	}

	public void RemoveTouchable(Touchable g){
		gadgets.Remove (g);
	}
	
	void Update ()
	{
		if (Input.GetMouseButton (0)) {
			TouchAt(Input.mousePosition);
		}

		if(Input.GetMouseButtonUp (0)){
			ReleaseMouseOver (Input.mousePosition);	
		}
		
	}

	public void LateUpdate(){
		// Cleared after every Update, so a set flag lasts until the end of the frame.
		swallowInput = false;
	}

	public static Vector3 ScreenToWorldPoint(Vector3 p){
		return Camera.main.ScreenToWorldPoint (p);
	}
	
	public Touchable BestTouchable(Vector3 p)
	{
		foreach (Touchable g in gadgets) {
			if(g.clickedAtPoint(p)){
				return g;
			}
		}
			
		return null;
	}
	
	//Might not have touched a gadget
	void TouchAt (Vector3 t)
	{
		Vector3 p = ScreenToWorldPoint (t);
		// Flattened onto z = 0 so hit tests ignore the camera's depth.
		p.z = 0;
		Debug.DrawRay (p - Vector3.forward * 10, Vector3.forward * 20, Color.cyan);
		
		Touchable best = BestTouchable (p);
		if (best) {
			best.TouchedThisFrame (p);
		}

	}
	
	void ReleaseMouseOver(Vector3 t){
		Vector3 p = ScreenToWorldPoint (t);
		p.z = 0;

		bool anyHit = false;
		// Unlike TouchAt, release notifies every hit Touchable, not just the first.
		foreach (Touchable g in gadgets) {
			if(g.clickedAtPoint(p)){
				anyHit = true;
				g.MouseReleasedOver(p);
			}
		}
		
		if (!anyHit && touchedNothing != null) {
			touchedNothing ();
		}
	}
}
