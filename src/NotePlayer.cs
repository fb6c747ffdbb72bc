/*
 * Plays a song's notes and chords as audio and keeps the song clock moving. Start loads the sample
 * clips into rawSamples by name. UpdatePlaying counts down each track's timeUntilNextNote and
 * hands due notations to PlayNotation, which sends single notes to PlayTheNote and tabs to
 * PlayChord. FindSample picks a clip by pitch and length bucket, plus a playback pitch that
 * stretches or squeezes it. PausePlay, Play and Pause toggle the shared playing flag and snap the
 * clock to the start of the current note.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent (typeof (AudioSource))]
public class NotePlayer : SingletonScript<NotePlayer>
{
	public class NoteSample
	{
		public AudioClip clip;
		public float pitch;
		public NoteSample(AudioClip clip, float pitch)
		{
			this.clip = clip;
			this.pitch = pitch;
		}
	}
	/// <summary>
	/// Filled in Start and keyed by clip name; FindSample only looks up keys shaped like "_NNN_T",
	/// so a clip named any other way is never played.
	/// </summary>
	public Dictionary<string, AudioClip> rawSamples = new Dictionary<string, AudioClip>();
	public bool limitToOneChordAtATime;
	public float chordVolumeOverride = 0.75f;
	public float staccato = 0.75f;
	public float stringInstrumentStaccato = 0.95f;
	/// <summary>
	/// Largest semitone shift FindSample applies; with allowNoteExtending the shift may also go
	/// this far negative.
	/// </summary>
	public int maxPitchShift = 5;
	public static float FUDGE_TIME_AMOUNT = 0.0001f;
	public float delayBetweenChordNotes = 0.12f;
	private bool playing;
	public AudioClip metronomeTick;
	public bool allowNoteExtending;
	GameObject chordParentGameObject;
	/// <summary>
	/// Number of sounds started by PlayTheNote whose timed release hasn't run yet; Play resets it
	/// to zero.
	/// </summary>
	public int currentlyPlayingNotes;
	public SongParser.Song previewSong;

	public void Start ()
	{
		foreach (var audioClip in NoteWriterSamples.i.GetSamples())
		{
			// A later clip with the same name replaces the earlier one.
			rawSamples[audioClip.name] = audioClip;
		}
		
		limitToOneChordAtATime = BuildMode.i.limitToOneChordAtATime;
		chordVolumeOverride = BuildMode.i.chordVolumeOverride;
		
		if (TimeManager.Exists_VERY_EXPENSIVE())
		{
			// When the clock is moved, every track looks up its notation index again so playback
			// continues from the matching note.
			TimeManager.i.timeChanged += (float newTime) => FindCorrectNote ();
		}
	}
	
	public NoteSample FindSample (float secondsPerHalfBeat, SongParser.Note n)
	{
		if (n.isSilent())
		{
			return null;
		}
			
		float staccatoAmount = staccato;
		if (BuildMode.i.CurrentInstrumentIsStringed())
		{
			staccatoAmount = stringInstrumentStaccato;
		}

		// Audible length of the note: e.g. 2 ticks at 0.5 s per half beat with staccato 0.75 gives
		// 0.75 s.
		float noteOnTime = n.totalTicks.f * secondsPerHalfBeat * staccatoAmount;

		int ticksForFilename;
		float compareTime;
		// The audible length picks one of four buckets; the bucket number goes into the sample key
		// and compareTime is what the shift loop below measures against.
		if (noteOnTime < 0.5f)
		{
			ticksForFilename = 1;
			compareTime = 0.25f;
		}
		else if (noteOnTime < 1.0f)
		{
			ticksForFilename = 2;
			compareTime = 0.5f;
		}
		else if (noteOnTime < 1.5f)
		{
			ticksForFilename = 3;
			compareTime = 1f;
		}
		else
		{
			ticksForFilename = 4;
			compareTime = 1.5f;
		}

		int actualPitchShift = allowNoteExtending ? -maxPitchShift : 0;
		// Raises the shift one semitone at a time while the note is shorter than compareTime *
		// 2^(-shift/12). E.g. 0.2 s in the first bucket (compare 0.25) passes at shifts 0 to 3
		// (0.25, 0.236, 0.223, 0.210) and stops at 4, where 0.198 is no longer above 0.2.
		while (actualPitchShift < maxPitchShift && noteOnTime < compareTime * Mathf.Pow(2, -actualPitchShift/12f))
		{
			actualPitchShift++;
		}
		
		// The sample is taken that many steps below the written note and pitched back up by
		// 2^(shift/12), so it plays faster and shorter at the written pitch; shift 4 gives about
		// 1.26. A negative shift picks a higher sample played slower.
		int finalNumeric = n.numericalNoteAudio - actualPitchShift;
		
		// Zero-padded key, e.g. numeric 60 in bucket 2 gives "_060_2".
		string noteKey = string.Format ("_{0,3:D3}_{1,1:D1}", finalNumeric, ticksForFilename);
		
		if(!rawSamples.ContainsKey(noteKey))
		{
			NativeCodeManager.LogWarning("Missing sample for: " + n + ". Expected file: " + noteKey);
			return null;
		}
		
		return new NoteSample(rawSamples[noteKey], Mathf.Pow (2f, actualPitchShift / 12f));
	}
		
	public void ResetPlayingNote (bool countTiedNotesAsOne = true)
	{
		TimeManager.i.SetTime(FindStartTimeOfCurrentNote(countTiedNotesAsOne));
		FindCorrectNote();
		if (PitchDetectionManager.Exists_VERY_EXPENSIVE())
		{
			PitchDetectionManager.i.ResetInProgressNote();
		}
	}
	
	IEnumerator TickCoro () {
		// One click per two ticks of a measure, e.g. 8 ticks gives 4 clicks spaced 2 *
		// secondsPerNoteTick apart, or twice that for half-speed intro clicks.
		int preBeats = CurrentSong().ticksPerMeasure / 2;
		float timePerAudioTick = 2 * CurrentSong().secondsPerNoteTick;
		
		if (CurrentSong().playIntroClicksAtHalfSpeed)
			timePerAudioTick *= 2;
		
		for (int i = 0; i < preBeats; i++)
		{
			AudioSource.PlayClipAtPoint(metronomeTick, Vector3.zero);
			yield return new WaitForSeconds(timePerAudioTick);
		}
		
		Play ();
	}
		
	
	public void PausePlay ()
	{
		PausePlay(true);
	}
	
	public void PausePlay (bool metronome)
	{
		if (isPlaying())
		{	
			Pause ();
		}
		else
		{
			ResetPlayingNote();
			// Started by name so it can be stopped by name; stopping first keeps two count-ins
			// from overlapping.
			StopCoroutine("TickCoro");
			if (metronome)
			{
				StartCoroutine("TickCoro");
			}
			else
			{
				Play();
			}
		}
	}
	
	public void Play ()
	{
		playing = true;
		ResetPlayingNote();
		currentlyPlayingNotes = 0;
	}
	
	public void Pause ()
	{
		playing = false;
		ResetPlayingNote();
	}
	
	public bool isPlaying ()
	{
		return playing;
	}
	
	public float FindStartTimeOfCurrentNote (bool countTiedNotesAsOne) {
		var totalTime = 0f;
		var currentTime = TimeManager.i.GetTime();
		float lastNoteTime = 0;
		
		var song = CurrentSong();
		foreach (var n in song.notations)
		{
			
			// Counting tied notes as one uses the whole tie's length, so the result lands on the
			// tie's first note.
			float noteTime = countTiedNotesAsOne ? n.totalTicksTime(song) : n.tickTime(song);
			// Notations with no length can't hold the playhead and are skipped.
			if (noteTime <= 0)
				continue;
			
			// The 0.01 s margin moves a time just before a boundary onto the next note: with two 1
			// s notes and the clock at 0.995, the first note's end counts as 0.99, so 1.0 is
			// returned.
			float endTimeOfThisNote = totalTime + noteTime - 0.01f;
			lastNoteTime = totalTime;
			if (endTimeOfThisNote > currentTime)
				return totalTime;
			totalTime += noteTime;
		}
		
		// Reached when the clock is past the end of the last note that has a length.
		NativeCodeManager.LogWarning("Current note not found! Returning last known valid note time: " + lastNoteTime);
		return lastNoteTime;
	}
	
	public void FindCorrectNote ()
	{
		foreach (SongTrack t in CurrentSong().tracks)
		{
			t.FindCurrentNotationIndex();
		}
	}

	public void UpdatePlaying ()
	{
		var song = CurrentSong();
				
		if (song == null)
			return;

		float seconds = song.secondsPerNoteTick;
		
		// figure out what to play
		foreach (var track in song.tracks)
		{	
			// any notes left to play?
			SongParser.Notation n = null;
			if (track.nextNoteOrTabIndex < track.notations.Count)
			{
				n = track.notations[track.nextNoteOrTabIndex];
			}
			else if (track.mainTrack)
			{
				Debug.Log ("Main track played last note.");

				if (SingletonPAGGameScript.parentInstance != null && SingletonPAGGameScript.parentInstance.loopMode)
				{
					SingletonPAGGameScript.parentInstance.RewindAndUpdate();

					TimeManager.i.AddDelayed (1.5f, Play);
				}
				else
				{
					Pause ();
					TimeManager.i.SetTime(0);
				}
			}
			
			if (playing && n != null)
			{
				if (track.timeUntilNextNote <= 0.0f)
				{
					// && binds tighter than ||: accompaniment plays unless accompaniment is muted,
					// the main track unless the main track is muted.
					if (!BuildMode.i.userMuteAccompaniment && !track.mainTrack || !BuildMode.i.userMuteMainTrack && track.mainTrack)
					{
						PlayNotation(seconds, n);	
					}
					
					// The index advances even for muted notes, so a muted track stays in step.
					track.nextNoteOrTabIndex++;
						
					// Adding rather than setting keeps the frame's overshoot, so timing error
					// doesn't build up over the song.
					track.timeUntilNextNote += n.totalTicksTime(song);
				}
				
				track.timeUntilNextNote -= Time.deltaTime;

				if (track.mainTrack)
				{
					// Only the main track advances the shared song clock.
					TimeManager.i.IncrementTime(Time.deltaTime);				
				}
			}
		}		
	}
	
	public void PlayChord (SongParser.Tab tab, bool highlight = true)
	{	
		PlayChord (tab.chord, highlight);
		
		if (tab.gameObject != null && highlight)
			tab.HighlightFor(0.5f);
	}
	
	public void PlayChord (ChordList.Chord c, bool highlight = true)
	{
		float chordTime = 0f;
		float playTime = 0.5f;
		if (c == null)
			return;
		
		// Destroying the previous parent also removes the note objects under it, cutting those
		// sounds.
		if (limitToOneChordAtATime && chordParentGameObject != null)
		{
			Destroy(chordParentGameObject);
		}
		
		chordParentGameObject = new GameObject("Chord parent: " + c.name);
		// Each delayed note joins this chord's own parent, even after a newer chord has started.
		GameObject chordParent = chordParentGameObject;
		
		foreach (var g in c.AllFingerings())
		{
			if (g.finger == "X")
			{	
				continue;
			}
			
			var note = g.note;
			
			AddDelayed(chordTime, () =>
			{
				// A chord cut off by a newer one plays none of its notes still to come.
				if (chordParent == null)
					return;

				GameObject singleNote = NotePlayer.i.PlayNotation(playTime, note, true, chordVolumeOverride);

				if (singleNote != null)
					singleNote.transform.parent = chordParent.transform;
			});
			
			// E.g. with 0.12 s, a six-note chord starts its last note at 0.6 s.
			chordTime += delayBetweenChordNotes;
		}
		
		// Outlives the last note by its play time plus 1 s: six notes give 0.72 + 0.5 + 1 = 2.22
		// s.
		Destroy (chordParentGameObject, chordTime + playTime + 1.0f);
	}
	
	
	public void PlayNotation (ChordList.GuitarFingering gf)
	{
		PlayNotation(gf.note);
	}
	

	
	public GameObject PlayNotation (SongParser.Note n)
	{
		return NotePlayer.i.PlayNotation(0.5f, n, false);
	}
	
	public GameObject PlayNotation (float secondsPerHalfBeat, SongParser.Notation n, bool highlight = true, float clipVolume = 1.0f)
	{
		if (n == null) {
			return null;
		}
		if (n.isSilent())
		{
			return null;
		}
		// Exact type test: anything that isn't precisely a Note is cast to Tab and strummed with
		// highlighting on.
		if (n.GetType() == typeof(SongParser.Note))
		{
			return PlayTheNote(secondsPerHalfBeat, (SongParser.Note) n, highlight, clipVolume);
		}
		
		PlayChord ((SongParser.Tab) n, true);
		
		return null;
	}

	public GameObject PlayTheNote (float secondsPerHalfBeat, SongParser.Note n, bool highlight, float clipVolume)
	{
		if (PitchDetectionManager.Exists_VERY_EXPENSIVE())
		{
			PitchDetectionManager.i.ResetSkipTime();
		}
		
		NoteSample sample = FindSample(secondsPerHalfBeat, n);
		// Highlight and release use the full written length, not the staccato length FindSample
		// matched.
		float duration = secondsPerHalfBeat * n.totalTicks.f;
		
		if (sample != null)
		{
			var gO = new GameObject("NoteAudio: " + n);
			var audio = gO.AddComponent<AudioSource>();
			audio.clip = sample.clip;
			audio.pitch = sample.pitch;
			audio.volume = clipVolume;
			audio.Play ();
			
			currentlyPlayingNotes++;
			
			gO.AddComponent<FadeAudioSource>();
				
			if (n.gameObject != null && highlight)
				n.HighlightFor(duration);
			
			// After the written length plus 0.02 s the pitch detector queue is cleared and the
			// sounding count drops back.
			NativeCodeManager.i.AddDelayed(duration + 0.02f, () =>
			{
				if (PitchDetectionManager.Exists_VERY_EXPENSIVE())
				{
					PitchDetectionManager.i.ClearQueue();
				}
				currentlyPlayingNotes--;
			});
			
			// The audio object lasts for the whole clip plus 0.5 s, which can outlast the written
			// note.
			Destroy(gO, sample.clip.length + 0.5f);
			
			
			return gO;
		}
		
		return null;
	}
	
	protected SongParser.Song CurrentSong () {
		if (previewSong != null)
			return previewSong;
		else
			return SingletonPAGGameScript.parentInstance.currentSong;
	}
}
