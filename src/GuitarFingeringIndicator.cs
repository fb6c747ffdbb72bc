/*
 * A tappable note marker on the guitar chart. It plays its note when tapped, pops in with a
 * shrinking scale animation, and destroys itself once it has been told to conclude and its
 * animation time has run out. GuitarFingeringManager creates the markers, animates the ones for
 * the current note, and later calls ConcludeYourself on them.
 */
using UnityEngine;

using static SongParser;

public class GuitarFingeringIndicator : Touchable {

	public SongParser.Note note;


	public Renderer colorableRenderer;

	public float animationTime = 0.2f;

	private float requiredLifetime;

	private bool concluded;


	public void SetHighlightColor(Color c) {
		colorableRenderer.material.color = c;
	}


	protected override void Start() {
		// A zero scale counts as unset, so a scale already saved by GoldBarOverGuitarIndicator is
		// kept.
		if(originalScale == Vector3.zero) {
			originalScale = transform.localScale;
			Debug.Log("Saving transform of: " + this.gameObject + " as: " + originalScale);
		}

		base.Start();
	}

	private Vector3 originalScale;
	
	public void GoldBarOverGuitarIndicator()
	{
		if(originalScale == Vector3.zero) {
			originalScale = transform.localScale;
			Debug.Log("Original scale wasn't set in Start.  transform of: " + this.gameObject + " as: " + originalScale);
		}
		Transform me = transform;
		Vector3 scale = originalScale;
		
		this.requiredLifetime = animationTime;

		AddAnimation (animationTime, delegate(float alpha) {
			float adjAlpha = 1f - alpha;
			// As alpha goes from 0 to 1, the factor adjAlpha + 1 falls from 2 to 1. The marker
			// therefore shrinks from double size to its original size, and z is left alone.
			me.localScale = new Vector3(scale.x * (adjAlpha + 1), scale.y * (adjAlpha + 1), scale.z);

		});
	}


	public void Update () {
		base.Update();
		// Destruction waits for both the conclude flag and the remaining animation time, so a
		// concluded marker still finishes its pop.
		if(requiredLifetime <= 0 && concluded) {
			Destroy(this.gameObject);
		}
				requiredLifetime = System.Math.Max(0, requiredLifetime - Time.deltaTime);
		
	}
	

	public void ConcludeYourself() {

		concluded = true;
	}
	
	
	public override void EndTouch (float duration)
	{
		if(PAGNotesManager.i.IsFinished()) return;
		if(InputManager.swallowInput) return;
		
		if(PAGNotesManager.i.specialAudioClipForIntro.isPlaying) return;
		
		InputManager.swallowInput = true;
		
		GoldBarOverGuitarIndicator();

		SingletonScript<NotePlayer>.i.PlayNotation(0.5f, note, true, 1);
	}
}
