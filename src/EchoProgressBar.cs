/*
 * Draws one score bar with two text labels and acts as a touch target. Setup fits the left label,
 * sets the right label and rebuilds the fill mesh from a fraction. GreyOut swaps in dimmed
 * materials. clickedAtPoint tests a point against a w-by-h rectangle centred on the object.
 * EndTouch runs the assigned clickAction at most once per frame through the shared
 * InputManager.swallowInput flag, and skips it while help is open or when the bar is outside the
 * stats camera's vertical view.
 */
using UnityEngine;
using System;

public class EchoProgressBar : Touchable
{
	public Renderer fullBarRenderer;
	public Renderer emptyBarRenderer;
	public TextMesh leftText;
	public TextMesh rightText;
	public Material voidMaterial;
	public Material greyedOutText;

	/// <summary>
	/// Size in world units of the hit rectangle and the gizmo box, both centred on the transform.
	/// </summary>
	public float w = 20, h=20;

	public ClickableSeeBest seeHistory;
	
	public float leftTextMaxSize = 10;

	#region Click Interface
	public delegate void ClickAction();

	public ClickAction clickAction;
	public bool tabMode;

	public void Setup(float alpha, string leftText, string rightText, bool tabMode = false)
	{
		// SCORE PROGRESS BAR
		this.tabMode = tabMode;
		this.leftText.text = leftText;
		// The scale factor is measured from the renderer bounds after the new text is set. It is
		// clamped to 0.2–1, so the label never grows; with a max of 10 and a width of 20 it scales
		// by 0.5. It multiplies the current scale, so repeated calls compound.
		float tooWide = leftTextMaxSize/this.leftText.GetComponent<Renderer>().bounds.size.x;
		tooWide = Mathf.Clamp(tooWide, 0.2f, 1);
		this.leftText.transform.localScale = this.leftText.transform.localScale * tooWide;

		this.rightText.text = rightText;


		// The quad spans x from 0.5-alpha to 0.5, so the fill grows leftward from the right edge.
		// With alpha 0.25 it covers 0.25 to 0.5, and u runs from 0.25 down to 0.
		float ix = 0.5f - alpha;
		Mesh mesh = fullBarRenderer.GetComponent<MeshFilter>().mesh;
		mesh.vertices = new Vector3[] { new Vector3(ix, 0.5f, 0f), new Vector3(ix, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(0.5f, 0.5f, 0) };
		mesh.uv = new Vector2[] { new Vector2(alpha, 1f), new Vector2(alpha, 0), new Vector2(0, 0), new Vector2(0, 1f) };
		mesh.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
		fullBarRenderer.GetComponent<MeshFilter>().mesh = mesh;
	}

	public void GreyOut()
	{
		emptyBarRenderer.material = voidMaterial;
		leftText.GetComponent<Renderer>().material = greyedOutText;
		rightText.GetComponent<Renderer>().material = greyedOutText;

	}

	public override bool clickedAtPoint (Vector3 p)
	{
		Rect r = new Rect((transform.position.x - w/2), (transform.position.y - h/2), w, h);
		return r.Contains(p);
	}

	protected void OnDrawGizmos()
	{
		Gizmos.color = Color.blue;
		Rect r = new Rect(-w/2, -h/2, w, h);

		Gizmos.DrawWireCube(r.center + new Vector2(transform.position.x, transform.position.y), new Vector3(r.width, r.height, 1));
	}

	public override void EndTouch (float duration)
	{

		if(InputManager.swallowInput){
			// we already got a touch input this frame
			return;
		}
		InputManager.swallowInput = true;

		// The swallow flag is already set when this returns, so the touch is consumed even though
		// no action runs.
		if (SingletonScript<HelpActivator>.i.helpUI.isOpen())
		{
			Debug.Log("Skip touch because help is open");
			return;
		}

		// if we're using the stats camera and this particular touch is outside of that camera, ignore it.
		if (StatsPageManager.Exists_VERY_EXPENSIVE())
		{
			Camera statsCM = StatsPageManager.i.secondCamera;
			Vector3 viewPortPos = statsCM.WorldToViewportPoint(transform.position);
			// Only the vertical viewport range is checked, because stats pages scroll vertically
			// in the second camera.
			if (viewPortPos.y > 1 || viewPortPos.y < 0)
			{
				return;
			}
		}

		if(clickAction != null){
			clickAction();
		}
	
	}



	#endregion

}
