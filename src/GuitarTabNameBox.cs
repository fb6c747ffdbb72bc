/*
 * A tappable label for a guitar tab chord. When tapped it plays the chord, grows to 1.3 times its
 * size, and shrinks back half a second later. Its width is the tab's length in ticks times
 * TabDrawer's xPerTick. UpdateImageTo moves and relabels the same box for another tab. Start
 * records the original scale that both animations use.
 */
using UnityEngine;

public class GuitarTabNameBox : Touchable {

	public SongParser.Tab tab;

	private Vector3 originalScale;
	
	public TextMesh text;


	public float boxHeight;
	
	public override bool clickedAtPoint (Vector3 p)
	{
		float realChartWidth = ChartWidth();
		float realChartHeight = ChartHeight();
		
		
		// The box is centered horizontally, with its top edge half an xPerTick above the object.
		// For 8 ticks at an xPerTick of 2, it is 16 wide, spans x from -8 to 8, and its top is at
		// y 1.
		Rect chartRect = new Rect(transform.position.x + (-realChartWidth / 2), transform.position.y + ChartYOffset() - realChartHeight, realChartWidth, realChartHeight);
		
		return chartRect.Contains(p);
	}
	
	public virtual float ChartWidth() {
	 return tab.noteTicks.f * TabDrawer.i.xPerTick;
	}
	public virtual float ChartYOffset() {
		return TabDrawer.i.xPerTick / 2;
	}
	public virtual float ChartHeight() {
		return boxHeight;
	}
	
	
	
	
	
	protected void OnDrawGizmos() {
		Gizmos.color = Color.blue;
		
		float realChartWidth = ChartWidth();
		float realChartHeight = ChartHeight();
		
		// The gizmo's left edge comes from TabDrawer's tabDrawingOffsetX, not from half the width
		// as in clickedAtPoint.
		Rect chartRect = new Rect(-TabDrawer.i.tabDrawingOffsetX, ChartYOffset() - realChartHeight, realChartWidth, realChartHeight);
		Gizmos.DrawWireCube(chartRect.center + new Vector2(transform.position.x, transform.position.y), new Vector3(chartRect.width, chartRect.height, 1));
	}
	
	protected override void Start() {
		base.Start();

		originalScale = transform.localScale;
	}
	
	public override void EndTouch (float duration)
	{
		if(PAGTabsManager.i.IsFinished()) return;
		if(InputManager.swallowInput) return;
		
		if(PAGTabsManager.i.specialAudioClipForIntro.isPlaying) return;
		
		InputManager.swallowInput = true;
		
		GoldBarOverBox();
		// The grow takes 0.1 seconds, and the shrink is scheduled to start 0.5 seconds after the
		// tap.
		AddDelayed(0.5f, GoldBarLeavesBox);
		
		Debug.Log(Time.time.ToString() + ": Fingering chart box: Tapped note: " + this.gameObject.name);
		SingletonScript<NotePlayer>.i.PlayChord(tab.chord, true);
	}

	public void UpdateImageTo(SongParser.Tab tab, Vector3 pos) {
		this.tab = tab;
		this.transform.position = pos;

		text.text = tab.chordName;
	}

	public void GoldBarOverBox()
	{
		Transform me = transform;
		Vector3 scale = originalScale;
		
		AddAnimation(0.1f, delegate(float alpha) { 
			
			float scale_ = (Mathf.Lerp(1, 1.3f, alpha));
			// Both animations scale from the saved original, so a repeated tap restarts from the
			// same base size.
			me.localScale = scale * scale_;
			
		});
	}

	public void GoldBarLeavesBox()
	{
		Transform me = transform;
		Vector3 scale = originalScale;
		
		AddAnimation(0.1f, delegate(float alpha) { 
			
			float scale_ =(Mathf.Lerp(1.3f, 1, alpha));
			me.localScale = scale * scale_;
			
		});
		return;
	}
}
