using UnityEngine;

public class FAQPageManager : SingletonScript<FAQPageManager> {

	public TextMesh versionTextMesh;

	public Transform scrollContent;

	public void Start()
	{
		// the clamp values are defined in the way they will be after the scroll value is scaled
		// so, to be expressed in the scene, we reverse the scaling here
		SingletonScript<FullPageScrollManager>.i.clampMax = SingletonScript<FullPageScrollManager>.i.clampMax / this.InputScaleFactor();
		SingletonScript<FullPageScrollManager>.i.clampMin = SingletonScript<FullPageScrollManager>.i.clampMin / this.InputScaleFactor();

		versionTextMesh.text = "" + PersistManager.i.versionString;
	}

	public void LateUpdate()
	{
		Vector3 scroll = SingletonScript<FullPageScrollManager>.i.scrollPos;

		// Scroll is an offset in screen pixels from the world origin's screen position, changed
		// back to world space every frame.
		scrollContent.position = Camera.main.ScreenToWorldPoint(Camera.main.WorldToScreenPoint(Vector3.zero) + scroll); 
	}

	public float InputScaleFactor()
	{
		// World units per screen pixel for an orthographic camera; size 5 at 1000 pixels gives
		// 0.01.
		return 2*Camera.main.orthographicSize/Screen.height;
	}
}
