/*
 * A touchable piano key that plays its note and shows the pressed texture while held. Unless
 * manual listening mode is on, it also feeds touch start, duration and end to pitch detection. The
 * fingering manager sets and clears its gold-bar flag, and Highlight only colours the key while
 * that flag is set.
 */
using UnityEngine;

public class PianoKey : Touchable
{

	public string noteString;
	public SongParser.Note note;

	public Texture downKey;

	[HideInInspector]
	public Texture upKey;

	public bool isBlackKey;

	private GameObject currentSoundForKey;

	private bool goldBarOverThis;

	public float boxHeight;
	public float boxWidth;
	public float offsetX;
	public float offsetY;

	// The note is built from noteString on waking, so it is there for the keyboard's manager
	// whichever Start runs first.
	void Awake()
	{
		note = SongParser.Note.CreateNote(noteString, 12, true, SongParser.ForceAccidentalMode.Normal);
	}

	protected override void Start()
	{
		// The starting texture becomes the up texture, so it is restored on release or cancel.
		upKey = GetComponent<Renderer>().material.mainTexture;
		base.Start();
	}

	/// <summary>
	/// Highlights this instance
	/// </summary>
	public void Highlight()
	{
		if (SingletonPAGGameScript.parentInstance.listeningModeManual)
		{
			return;
		}
		if (!goldBarOverThis)
		{
			return;
		}
		if (isBlackKey)
		{
			Color c = Color.yellow;
			// Black keys get yellow scaled to 30% per channel, so (1, 0.92, 0.016) becomes about
			// (0.3, 0.28, 0.005), a dark gold; alpha stays 1.
			float yellowBlackMixtureDuplicatingTheKeyGoldValue = 0.3f;
			c.r *= yellowBlackMixtureDuplicatingTheKeyGoldValue;
			c.g *= yellowBlackMixtureDuplicatingTheKeyGoldValue;
			c.b *= yellowBlackMixtureDuplicatingTheKeyGoldValue;
			GetComponent<Renderer>().material.color = c;
		}
		else
		{
			GetComponent<Renderer>().material.color = Color.yellow;
		}
	}

	public void unHighlight()
	{
		GetComponent<Renderer>().material.color = isBlackKey ? Color.black : Color.white;
	}

	public void GoldBarOverThisKey()
	{
		goldBarOverThis = true;
	}

	public void GoldBarLeavesThisKey()
	{
		unHighlight();
		// Leaving also resets the colour, so a highlight lasts only while the bar is over this
		// key.
		goldBarOverThis = false;
	}

	public bool Skip()
	{
		// BeginTouch and EndTouch check this, but CancelTouch and UpdateTouch do not.
		if (InputManager.swallowInput)
		{
			return true;
		}
		if (PAGNotesManager.i.specialAudioClipForIntro.isPlaying)
		{
			Debug.Log("special intro");
			return true;
		}
		return false;
	}

	public override void UpdateTouch(Vector3 t, float duration)
	{
		base.UpdateTouch(t, duration);

		// Injects PianoKey duration when on Recognition mode
		if (!SingletonPAGGameScript.parentInstance.listeningModeManual)
		{
			SingletonScript<PitchDetectionManager>.i.InjectPianoUpdate(duration);
		}
	}

	public override void BeginTouch(Vector3 t)
	{
		if (Skip()) return;
		currentSoundForKey = SingletonScript<NotePlayer>.i.PlayNotation(1.5f, note, true, 1f);
		GetComponent<Renderer>().material.mainTexture = downKey;

		// Injects PianoKey frequency when on Recognition mode
		if (!SingletonPAGGameScript.parentInstance.listeningModeManual)
		{
			SingletonScript<PitchDetectionManager>.i.InjectStartPianoKey(note.GetFrequency(), Time.deltaTime);
		}
	}

	public void FadeOutSound()
	{
		if (currentSoundForKey != null)
		{
			FadeAudioSource fade = currentSoundForKey.GetComponent<FadeAudioSource>();
			// The fade itself is left to the FadeAudioSource on the object PlayNotation returned;
			// this only sets its flag.
			fade.isFading = true;
		}
	}

	public override void CancelTouch(float duration)
	{
		FadeOutSound();
		GetComponent<Renderer>().material.mainTexture = upKey;
	}

	public override void EndTouch(float duration)
	{
		if (Skip()) return;
		FadeOutSound();
		// While this flag stays set, Skip makes later begin and end touches return early.
		InputManager.swallowInput = true;
		GetComponent<Renderer>().material.mainTexture = upKey;

		// Injects PianoKey end when on Recognition mode
		if (!SingletonPAGGameScript.parentInstance.listeningModeManual)
		{
			SingletonScript<PitchDetectionManager>.i.InjectEndPianoKey(note.GetFrequency());
		}
	}

	public virtual float ChartHeight()
	{
		return boxHeight;
	}

	public override bool clickedAtPoint(Vector3 p)
	{
		float w = boxWidth;
		float h = boxHeight;
		// The box's top-left corner is the key position plus the offsets, and it extends boxHeight
		// downward; a key at (10, 5) with zero offsets and a 2×4 box covers x 10 to 12, y 1 to 5.
		return new Rect(transform.position.x + offsetX, transform.position.y + offsetY - h, w, h).Contains(p);;
	}

	public virtual float ChartWidth()
	{
		return boxWidth;
	}

	protected void OnDrawGizmos()
	{
		Gizmos.color = Color.blue;
		float w = ChartWidth();
		float h = ChartHeight();
		Rect r = new Rect(offsetX, offsetY - h, w, h);
		// This draws the same box as the hit test, but through ChartWidth and ChartHeight, so
		// subclass overrides change the gizmo only.
		Gizmos.DrawWireCube(r.center + new Vector2(transform.position.x, transform.position.y), new Vector3(r.width, r.height, 1));
	}
}
