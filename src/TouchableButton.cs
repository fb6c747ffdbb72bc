/*
 * Button that hit-tests a w by h box centred on its transform and runs clickAction when a touch
 * ends, unless input is swallowed.
 */
using System;
using UnityEngine;

public class TouchableButton : Touchable
{
	public delegate void ClickAction();
	public ClickAction clickAction;
	public float w=20;
	public float h=20;

	public override bool clickedAtPoint (Vector3 p)
	{
		return new Rect(transform.position.x+(-w/2), transform.position.y+(-h/2), w, h).Contains(p);
	}

	protected void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		Rect r = new Rect(-w/2, -h/2, w, h);
		Gizmos.DrawWireCube((Vector3)r.center + transform.position, new Vector3(r.width, r.height, 1));
	}

	public override void EndTouch (float duration)
	{
		// The flag is set even when clickAction is null, so later EndTouch calls do nothing until
		// something else clears it.
		if (InputManager.swallowInput)
			return;
		InputManager.swallowInput = true;
		if (clickAction != null)
		{
			clickAction();
		}
	}
}
