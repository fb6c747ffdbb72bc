/*
 * Shows a 0 to 100 value as a bar, either through the image fill or by stretching the foreground
 * between minWidth and its original width.
 */
using UnityEngine;
using UnityEngine.UI;


public class ProgressBarElement : Script 
{
	public Image foreground;

	float maxWidth;
	RectTransform foregroundRT;

	public float minWidth = 32;
	public bool useFillForeground;

	public void SetProgress(float cents)
	{
		// The foreground's width on the first call is taken as full, so the bar must be at full
		// size then.
		if (foregroundRT == null)
		{
			foregroundRT = foreground.GetComponent<RectTransform>();
			maxWidth = foregroundRT.rect.width;
		}

		if (cents <= 0)
			foreground.color = Color.clear;
		else
		{
			foreground.color = Color.white;

			float p = cents / 100f;

			if (useFillForeground)
				foreground.fillAmount = p;
			else
			{
				Vector2 wh = foregroundRT.sizeDelta;

				// At 50, with minWidth 32 and a full width of 232, the bar is 132 wide; Lerp
				// clamps, so values above 100 stay full.
				wh.x = Mathf.Lerp(minWidth, maxWidth, p);
				foregroundRT.sizeDelta = wh;
			}
		}
	}

	public void AnimateProgressChangeTo(int frm, int to)
	{
		// Sweeps the bar from frm to to over 0.4 s.
		var anim = AddAnimation(0.4f, alpha => 
			{
				SetProgress(Mathf.Lerp(frm, to, alpha));
			},
			1); // Delay a bit
	}
}
