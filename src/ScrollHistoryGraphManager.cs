/*
 * Moves the scroll content by FullPageScrollManager's offset. Start converts the clamp limits into
 * world units, and each late update places the content relative to the world origin.
 */
using UnityEngine;

public class ScrollHistoryGraphManager : SingletonScript<ScrollHistoryGraphManager> {

	public Transform scrollContent;

	public void Start() {
		SingletonScript<FullPageScrollManager>.i.clampMax /= InputScaleFactor();
		SingletonScript<FullPageScrollManager>.i.clampMin /= InputScaleFactor();
	}

	public void LateUpdate() {
		Vector3 v = SingletonScript<FullPageScrollManager>.i.scrollPos;
		scrollContent.position = Camera.main.ScreenToWorldPoint(Camera.main.WorldToScreenPoint(Vector3.zero)+v);
	}

	public float InputScaleFactor() {
		// World units per pixel: size 5 on a 1000-pixel-high screen gives 0.01.
		return 2*Camera.main.orthographicSize/Screen.height;
	}
}
