/*
 * Builds the box's visuals and hit area from its note's length. UpdateImageTo creates a black
 * outline quad holding an inset white quad, stores both renderers, then calls UpdateImage. For
 * short notes, the gold-bar pair widens the outline and then restores it.
 */
using UnityEngine;

public partial class FingeringChartBox : Touchable {

	
	public void GoldBarOverBox() {
		if (note.QuarterNoteOrLonger() || contents == null)
			return;
		
		contents.SetActive(true);
		Transform t = outlineRenderer.transform;
		// Moves the box one unit along -z; GoldBarLeavesBox moves it back, so the two calls must
		// come in pairs.
		transform.position -= Vector3.forward;
		
		Vector3 scale = originalScale;
		// For alpha from 0 to 1 the outline's x scale goes from the original to double it; the
		// leave animation runs the same path back.
		AddAnimation(0.1F, (float alpha) => t.localScale = new Vector3(scale.x * (alpha+1), scale.y,  scale.z));
	}
	
	
	public void GoldBarLeavesBox() {
		if (note.QuarterNoteOrLonger() || contents == null)
			return;

		contents.SetActive(false);
		Transform t = outlineRenderer.transform;
		transform.position += Vector3.forward;
		
		Vector3 scale = originalScale;
		AddAnimation(0.1F, (float alpha) => t.localScale = new Vector3(scale.x * (1-alpha+1), scale.y,  scale.z));
		
	}
	

	
	public GameObject UpdateImageTo(Vector3 pos, float boxBorderRadius) {
		
		float w = ChartWidth();
		float h = ChartHeight();
		
		Rect r = new Rect(-w / 2, ChartYOffset() - h, w, h);
		GameObject whiteQuad = HighlightableQuad(r, boxBorderRadius, name+"Q", transform); 

		// HighlightableQuad returns the inner quad, so its parent is the black outer quad;
		// UpdateImage colors colorableRenderer, which is why it runs only after these are set.
		colorableRenderer = whiteQuad.GetComponent<Renderer>();
		outlineRenderer = whiteQuad.transform.parent.GetComponent<Renderer>();

		whiteQuad.transform.parent.position = pos;
		UpdateImage();		
		return whiteQuad;
	}

	
	public GameObject HighlightableQuad(Rect r, float radius = 0.1F, string name = "Quad", Transform parent = null) {
		GameObject result = Util.MakeGameObject(
			new Vector3(r.xMax, r.yMax, 0),
			new Vector3(r.xMax, r.yMin, 0),
			new Vector3(r.xMin, r.yMax, 0),
			new Vector3(r.xMin, r.yMin, 0),
			name, parent, blackMaterial);
		
		
		// Inset by radius on every side and placed at z = -radius; a 2-wide rect with radius 0.1
		// gives a 1.8-wide white face inside a black rim.
		GameObject whiteQuad = Util.MakeGameObject(
			new Vector3(r.xMax - radius, r.yMax - radius, -radius),
			new Vector3(r.xMax - radius, r.yMin + radius, -radius),
			new Vector3(r.xMin + radius, r.yMax - radius, -radius),
			new Vector3(r.xMin + radius, r.yMin + radius, -radius),
			name, result.transform, whiteMaterial);
		
		return whiteQuad;
		
	}

	public virtual float ChartHeight() {
		// With the default offset of 2.325 this is 4.65, so the rect spans -2.325 to 2.325 around
		// the box.
		float definedHeight = ChartYOffset() * 2;
		return PAGNotesManager.i.UseBigFingeringChart() ? boxHeight : definedHeight;
	}
	
	public override bool clickedAtPoint(Vector3 p) {
		float chartWidth = ChartWidth();
		float chartHeight = ChartHeight();
		
		// Same rect as the drawn quad, moved into world space; only x and y of the point are
		// tested.
		Rect r = new Rect(transform.position.x + (-chartWidth / 2), transform.position.y + ChartYOffset() - chartHeight, chartWidth, chartHeight);
		return r.Contains(p);
	}
	
	public virtual float ChartWidth() {
		if (note == null) {
			Debug.LogError("This chart: "+this+" has no note associated with it!");
			return 2;
		}
		
		var act = PAGNotesManager.i.combineTiedFingeringCharts ? note.totalTicks : note.noteTicks;
	
		return act.f * NoteDrawer.i.xPerTick;
	}
	



}
