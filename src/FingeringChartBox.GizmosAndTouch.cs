/*
 * Outlines the box's area in the editor and, on a tap, briefly highlights the box and plays its
 * note, unless the session is finished, input was already claimed, or the intro clip is playing.
 */
using UnityEngine;

public partial class FingeringChartBox : Touchable {
	
	
	protected void OnDrawGizmos() {

		
		Gizmos.color = Color.blue;
		
		float width = 4.65f;
		float height = boxHeight;
		Rect r = new Rect(-width / 2, ChartYOffset() - height, width, height);
		Gizmos.DrawWireCube((Vector2)transform.position + r.center, new Vector3(r.width, r.height, 1));
		
		Gizmos.color = Color.red;
		r = new Rect(-width, ChartYOffset() - height, width * 2, height);
		Gizmos.DrawWireCube((Vector2)transform.position + r.center, new Vector3(r.width, r.height, 1));
		
	}

	public override void EndTouch(float duration) {
		if (PAGNotesManager.i.IsFinished())
			return;
		
		//was the input already swallowed?
		if (InputManager.swallowInput)
			return;

		// was this box clicked when the note audition clip was playing?
		if (PAGNotesManager.i.specialAudioClipForIntro.isPlaying)
			return;

		// Setting the flag here makes later handlers that check it ignore this same touch.
		InputManager.swallowInput = true;

		GoldBarOverBox();
		AddDelayed(0.5F, this.GoldBarLeavesBox);
		Debug.Log(Time.time+": Fingering chart box: "+name);
		
		SingletonScript<NotePlayer>.i.PlayNotation(.5f, note, true);
		
	}



}
