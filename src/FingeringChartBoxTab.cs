/*
 * A tappable chord box that shows a chord's finger art texture and plays the chord when tapped.
 * Its hit rectangle, which the gizmo also draws in blue, is centered horizontally on the object
 * with its top edge at the y offset. The size accessors are virtual, so subclasses can change the
 * box. Setup reads chord, so chord must be assigned first.
 */
using UnityEngine;

public class FingeringChartBoxTab : Touchable {


	public ChordList.Chord chord;

	public GameObject contents;

	public Renderer rend;

	public float boxHeight = 20;
	public float chartWidth = 20; 
	public float yOffset = 5;

	public override bool clickedAtPoint (Vector3 p)
	{
		float realChartWidth = ChartWidth();
		float realChartHeight = ChartHeight();

		
		// With the defaults (width 20, height 20, offset 5), the box spans x from -10 to 10 and y
		// from -15 to 5 around the object's position.
		Rect chartRect = new Rect(transform.position.x + (-realChartWidth / 2), transform.position.y + ChartYOffset() - realChartHeight, realChartWidth, realChartHeight);
		
		return chartRect.Contains(p);

	
	}

	public virtual float ChartWidth() {
		return chartWidth;
	}
	public virtual float ChartYOffset() {
		return yOffset;
	}
	public virtual float ChartHeight() {
		return boxHeight;
	}

	

	
	protected void OnDrawGizmos() {
		Gizmos.color = Color.blue;
		
		float realChartWidth = ChartWidth();
		float realChartHeight = ChartHeight();
		
		Rect chartRect = new Rect(-realChartWidth / 2, ChartYOffset() - realChartHeight, realChartWidth, realChartHeight);
		Gizmos.DrawWireCube(chartRect.center + new Vector2(transform.position.x, transform.position.y), new Vector3(chartRect.width, chartRect.height, 1));
	}
	
	protected override void Start() {
		base.Start();
	}
	
	public override void EndTouch (float duration)
	{
		if(InputManager.swallowInput) return;
		// Setting the flag makes other handlers that check it ignore the same tap.
		InputManager.swallowInput = true;
		
		Debug.Log(Time.time.ToString() + ": Fingering chart box tab Tapped note: " + this.gameObject.name);
		SingletonScript<NotePlayer>.i.PlayChord(chord, true);
	}

	public void Setup() {
		rend.material.mainTexture = chord.chordFingerArt;
	}
}
