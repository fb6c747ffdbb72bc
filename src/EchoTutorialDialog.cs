/*
 * Shows a centred modal that pages through the textures in pages, with back and forward arrows and
 * a Close button. OnStart sizes and centres the window and sets the animation durations. The
 * update hooks scale, slide and fade the window from inFactor.
 */
using UnityEngine;
using System.Linq;

public class EchoTutorialDialog : SingletonDialog<EchoTutorialDialog>
{
	public Texture2D [] pages;
	int page;

	public int width = 690, height = 410;

	public float buttonWidth = 300, arrowButtonWidth = 90, h = 40, ySpace = 10;

	// called when display becomes visible.
	protected override void OnStart ()
	{
		// Centres the window in the base UI size; if baseWidth were 1024, a width of 690 gives an
		// x of 167.
		float wx = (ScalableUI.baseWidth-width)/2f;
		float wy = (ScalableUI.baseHeight-height)/2f;
		windowRect = new Rect(wx, wy ,width, height);
		activateDuration = 0.85f;
		deactivateDuration = 0.35f;
	}
	
	protected override void DoWindow(int id)
	{
		GUI.skin = this.skin;

		// All buttons share a bottom row, and the page image fills the area above it inside a
		// ySpace margin.
		float yStart = height - ySpace - h;
		GUI.DrawTexture(new Rect(ySpace, ySpace, width - 2 * ySpace, yStart - 2 * ySpace), pages[page]);
		if(Button(new Rect((width-buttonWidth)/2, yStart, buttonWidth, h), "Close"))
		{
			Deactivate();
		}
		if(Button(new Rect(ySpace, yStart, arrowButtonWidth, h), "<-"))
		{
			// Adding Count before the modulo keeps the index non-negative, so page 0 of 5 wraps to
			// (0+4)%5 = 4.
			page = ((page + pages.Count()-1) % pages.Count());
		}

		if(Button(new Rect(width-ySpace-arrowButtonWidth, yStart, arrowButtonWidth, h), "->"))
		{
			page = ((page + pages.Count()+1) % pages.Count());
		}
	}


	
	protected override void OnActivateUpdate ()
	{
		// On opening, the window shrinks from 2.5x to full size and fades in as inFactor rises.
		guiScale = Vector3.one * Mathfx.Hermite(2.5f,1, inFactor);
		guiPosition = Vector3.zero;
		guiAlpha = inFactor;;
	}
	
	protected override void OnDeactivateUpdate ()
	{
		// On closing, it shrinks toward 0.7x and moves down to 200 units while fading out.
		guiScale = Vector3.one * Mathfx.Hermite(1,0.7f, 1-inFactor);
		guiPosition = new Vector3(0, Mathfx.Hermite(0,200, 1-inFactor));
		guiAlpha = inFactor;
	}
}
