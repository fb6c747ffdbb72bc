/*
 * Runs one Note Racer race. It builds a shuffled palette of notes from a rating ramp, reads pitch
 * from either UnityFFT or a PitchDetector, and moves through the notes as the player holds each
 * one long enough. Update drains fuel and feeds detected peaks to ProcessPeaks, which calls
 * NextNote once the current note has been heard for requiredPlayDuration. Every notesToPassCar
 * notes, NextNoteGroup passes a car, refuels and may grow the palette. A self-rescheduling
 * get-passed timer, restarted on every group, lets rivals pass the player. Finish records the best
 * time and submits a leaderboard score.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

public class NoteRacerGameManager : SingletonScript<NoteRacerGameManager> 
{
	/// <summary>
	/// Set in Awake, which Unity runs before OnEnable. OnEnable, OnDisable and Update use it to
	/// choose between UnityFFT and the PitchDetector.
	/// </summary>
	bool useAndroidFFT = false;
	/// <summary>
	/// Half-width in Hz of the frequency window ProcessPeaks uses when matching a higher peak
	/// against a ratio of a lower one.
	/// </summary>
	const float OMEGA = 5.383301f;

	/// <summary>
	/// One difficulty step of the palette. CreateNotePaletteFromRamp shifts the key by playInKey
	/// semitones, builds numberOfNotes notes, and starts changeNoteWithinScale steps further along
	/// the scale. It uses chromatic steps instead of major-scale steps when includeAllSemitones is
	/// set.
	/// </summary>
	[System.Serializable]
	public class RatingRamp
	{
		public int playInKey;
		public int numberOfNotes;
		public bool includeAllSemitones;
		public int changeNoteWithinScale;
	}

	/// <summary>
	/// Indexed by rating. CreateNotePalette clamps indices past the end to the last entry, so the
	/// palette stops growing there.
	/// </summary>
	public RatingRamp[] ratingRamp;

	public bool randomizeNotesWithinPalette = true;

	// How many cars to overtake to finish the race
	public int numberOfCars;

	int _carsPassed;

	/// <summary>
	/// Fuel on a 0 to 100 scale. Passing a car adds fuelGainedWhenPassing, capped at 100, and
	/// reaching zero ends the race.
	/// </summary>
	public float fuelRemaining = 100;
	public float raceTime;
	/// <summary>
	/// Fuel burned per second while racing. Each car passed adds fuelConsumptionRateIncrease, so
	/// with the defaults the burn goes 5, 6, 7 per second.
	/// </summary>
	public float fuelConsumptionRate = 5;
	public float fuelConsumptionRateIncrease = 1;
	public float fuelGainedWhenPassing = 20;


	// Frequency range to allow fingering notes. Instruments may have both upper and lower ranges restrictions
	public float minFrequency = Semitones(82.41f, -1f); // One semitone below low E (2 Octave)
	public float maxFrequency = 400; // Highest instrument note

	// Note grouping
	public int noteGroupsBeforeAddingMoreNotes = 2;
	/// <summary>
	/// Count of completed groups. NextNoteGroup grows the palette whenever this count is a multiple
	/// of noteGroupsBeforeAddingMoreNotes.
	/// </summary>
	int noteGroups;

	/// <summary>
	/// Speed multipliers indexed by the speed setting. Awake indexes this array directly, so the
	/// saved or passed index must lie within its length.
	/// </summary>
	public float[] difficultySpeeds;

	float additivePeakFactorThreshold = 0.2f;

	/// <summary>
	/// Correct notes needed to pass one car. It is also the number of boxes shown per group.
	/// </summary>
	public int notesToPassCar = 4;
	/// <summary>
	/// Seconds the current note must be heard before it counts. Update overwrites it from the debug
	/// slider whenever that slider exists.
	/// </summary>
	public float requiredPlayDuration = 0.25f;

	PitchDetector _detector;

	public float currentSpeedMultiplier;
	float _holdTimer;
	float _negativeTimer;

	public Text _chordText;
	/// <summary>
	/// Base seconds before a rival passes. It is divided by the speed multiplier, and it grows by
	/// _getPassedIncrement each time a rival passes.
	/// </summary>
	public float _getPassedDelay;
	public float _getPassedIncrement;
	Coroutine _getPassedTimer;
	public Text _positionText;
	public Text _timeText;
	public Text _countdownText;

	/// <summary>
	/// Position of the current note within its group, from 0 to notesToPassCar - 1.
	/// </summary>
	int currentNotesToPass;

	bool infFuel = false;
	public void ToggleInfFuel() { infFuel = !infFuel; }

	int _speedIndex;

	PitchDetectionManager.NotePD currentNotePD;
	SongParser.Note currentNote;
	/// <summary>
	/// Running note count for the whole race. It never resets, so lookups wrap with modulo over the
	/// palette length and the group size.
	/// </summary>
	public int noteIndex;

	public List<SongParser.Note> notes;
	string debugNoteString;

	/// <summary>
	/// Shifts a frequency by equal-tempered semitones. For example, 82.41 Hz shifted by -1 gives
	/// about 77.78 Hz.
	/// </summary>
	static float Semitones(float freq, float steps)
	{
		return freq * Mathf.Pow(2, steps / 12f);
	}

	/// <summary>
	/// A higher speed shortens the wait: a delay of 10 at multiplier 2 gives 5 seconds. The value
	/// is read when the timer is scheduled, so a change only affects the next timer.
	/// </summary>
	float timeToGetPassed
	{
		get 
		{
			return _getPassedDelay / currentSpeedMultiplier;
		}
	}

	/// <summary>
	/// Shows the text after the given delay, then over one second scales it from 1 to 1.5 while
	/// fading its color to clear. It returns the animation coroutine so a caller can wait on it, as
	/// the Go! step does.
	/// </summary>
	Coroutine Countdown(float delay, string text, Color color)
	{
		Coroutine countdownDelayDone = AddDelayed(delay, () =>
			{
				_countdownText.text = text;
				_countdownText.enabled = true;
			});

		return AddAnimation(1, (t) =>
			{
				_countdownText.transform.localScale = Mathf.Lerp(1, 1.5f, t) * Vector3.one;
				_countdownText.color = Color.Lerp(color, Color.clear, t);
			}, countdownDelayDone);
	}

	void Awake()
	{
		// True in the editor and on Android; on every other platform the PitchDetector is used.
		useAndroidFFT = Application.isEditor || Application.platform == RuntimePlatform.Android;

		// Catch up on previous settings
		_speedIndex = PlayerPrefs.GetInt(NoteRacerMainMenu.NoteRacerSpeedKey, 0);
		int noteSet = PlayerPrefs.GetInt(NoteRacerMainMenu.NoteRacerNoteSetKey, 0);
		// The race options menu hands its choice on, as it does to the Chord Racer; a set that is no
		// index (the menu's chord default) gives the first.
		LoadingManager.i.GetContext("Speed", (v) => _speedIndex = (int)v);
		LoadingManager.i.GetContext("ChordSet", (v) => int.TryParse((string)v, out noteSet));

		minFrequency = BuildMode.i.InstrumentMinFrequency(); 

		currentSpeedMultiplier = difficultySpeeds[_speedIndex];

		// About 70% of races get a forest, split evenly between leafy and pine, and the rest get a
		// desert.
		if (Random.value > 0.3f)
			SceneryScroller.i._trackArt = Random.value > 0.5 ? SceneryScroller.TrackArt.LeafyForest : SceneryScroller.TrackArt.PineForest;
		else
			SceneryScroller.i._trackArt = SceneryScroller.TrackArt.Desert;

		_chordText.text = string.Empty;

		Debug.Log("speed: " + currentSpeedMultiplier + " with index: " + _speedIndex + " and noteset: " + noteSet);

		_detector = new PitchDetector();
		PitchThresholdManager.i.detector = _detector;
		// Assigned through the property so the position text starts at 0.
		carsPassed = 0;

		// In the editor the countdown runs ten times faster: 3, 2, 1 appear at 0, 0.1 and 0.2 s
		// and Go! at 0.3 s, instead of 0, 1, 2 and 3 s.
		float countdownDivisor = 1;
		if (Application.isEditor)
			countdownDivisor = 10;

		Countdown(0 / countdownDivisor, "3", Color.red);
		Countdown(1 / countdownDivisor, "2", Color.red);
		Countdown(2 / countdownDivisor, "1", Color.red);
		NoteRacerCanvasManager.i.RemoveBoxes();

		// This callback reads notes, which CreateNotePalette fills at the end of Awake, so the
		// palette already exists by the time the callback runs.
		AddDelayed(3f / countdownDivisor, () =>
			{
				var goDone = Countdown(0, "Go!", Color.green);
				// Hides the countdown text only after the Go! animation has finished.
				AddDelayed(goDone, () => _countdownText.enabled = false);

				SceneryScroller.i.Pass(true);
				NoteRacerCanvasManager.i.ShowNotes(notes, notesToPassCar, 0);
				ActivateCurrentNoteInGroup();
			});

		BuildMode.i.NNDisplayMode = false;

		FlurryAnalytics.logEvent("PlayedNoteRacer", true);

		// The chosen note set becomes the starting rating; NextNoteGroup raises it later in the
		// race.
		currentRatingRamp = noteSet;
		CreateNotePalette(currentRatingRamp);
	}

	int currentRatingRamp;

	/// <summary>
	/// Clamps the rating to the last ramp entry, so rating 7 with 5 entries uses entry 4. The
	/// unclamped value is kept in currentRatingRamp for the debug text.
	/// </summary>
	public void CreateNotePalette(int ratingIndex)
	{
		currentRatingRamp = ratingIndex;
		RatingRamp r = ratingRamp[Mathf.Min(ratingRamp.Length - 1, ratingIndex)];

		notes = CreateNotePaletteFromRamp(r);
	}

	/// <summary>
	/// Turns a count of scale steps into semitones by summing the major-scale step pattern, walking
	/// backwards for negative counts. Three steps give 2+2+1 = 5, -2 reads pattern indices 6 and 5
	/// for -(1+2) = -3, and 0 gives 0. With includeAllSemitones every step is one semitone, so the
	/// result equals steps. Adding five pattern lengths keeps the index non-negative for counts
	/// down to -35.
	/// </summary>
	public static int GetMajorScaleInterval(int steps, bool includeAllSemitones = false)
	{
		int[] scaleSteps = new int[] { 2, 2, 1, 2, 2, 2, 1 };
		if (includeAllSemitones) scaleSteps = new int[] { 1 };
		int interval = 0; // interval in semitones

		int sign = (int)Mathf.Sign(steps);
		int stepValue = sign > 0 ? 0 : -1;
		for (int i = stepValue;  Mathf.Abs(i - stepValue) < Mathf.Abs(steps); i += sign)
		{
			int scaleIndex = (i + scaleSteps.Length * 5) % scaleSteps.Length;
			interval += scaleSteps[scaleIndex] * sign;
		}

		return interval;
	}

	/// <summary>
	/// Builds the note list for one ramp and also stores it in notes. Note i lies
	/// GetMajorScaleInterval(firstNoteExercise + i + changeNoteWithinScale) semitones from the key
	/// note, so a rising i climbs the scale. With randomizing on, the result is three shuffled
	/// copies, so n notes give 3n entries.
	/// </summary>
	public List<SongParser.Note> CreateNotePaletteFromRamp(RatingRamp r)
	{
		notes = new List<SongParser.Note>();

		// Create note groups to focus only on relevant notes for now
		int n = r.numberOfNotes;

		// The relevant key of the race
		int startingNote = BuildMode.i.lowestNNForFingeringCharts() + BuildMode.i.startingNoteForNoteRacer + r.playInKey;
		string key = "1" + SongParser.Note.NumberToString(startingNote);

		// The note index to start scale at
		int firstNoteExercise = BuildMode.i.firstNoteExercise;

		// Lists the palette in scale order, before any shuffle, for the debug text.
		debugNoteString = string.Empty;

		notes = new List<SongParser.Note>();

		for (int i = 0; i < n; ++i)
		{
			// Semitones from highest starting note
			int semitonesFromTheHighestNote = GetMajorScaleInterval(firstNoteExercise + i + r.changeNoteWithinScale, r.includeAllSemitones);

			// Create note and store
			SongParser.Note note = SongParser.Note.CreateNote(key, semitonesFromTheHighestNote, false, SongParser.ForceAccidentalMode.Normal);
			notes.Add(note);

			debugNoteString += note.pitchAndOctave + ", ";
		}

		// Swap their spots to make more interesting patterns
		if (randomizeNotesWithinPalette)
		{
			// Each pass shuffles the same list in place and appends its current order. The
			// do-while reshuffles whenever a pass would start on the note the previous pass ended
			// on, so no note repeats across a seam unless the palette has a single note.
			SongParser.Note lastNoteOfPreviousSet = null;
			List<SongParser.Note> totalNotes = new List<SongParser.Note>();

			// Make sure there are at least the required number of repetitions...
			for (int k = 0; k < 3; ++k)
			{
				// Reshuffle until the first note of the current set is not the same as the last note of the previous set, unless the set has one note
				do
				{
					for (int i = 0; i < notes.Count; ++i)
					{
						int j = Random.Range(0, notes.Count);

						SongParser.Note temp = notes[i];
						notes[i] = notes[j];
						notes[j] = temp;
					}
				}
				while (notes.Count > 1 && lastNoteOfPreviousSet != null && notes[0].numericalNote == lastNoteOfPreviousSet.numericalNote);

				totalNotes.AddRange(notes);

				// Cache
				lastNoteOfPreviousSet = notes[notes.Count - 1];
			}

			notes = totalNotes;
		}

		return notes;
	}

	void OnEnable()
	{
		if (useAndroidFFT)
			UnityFFT.i.StartUnityFFT();
		else
		{
			// _detector is created in Awake, which Unity runs before the first OnEnable.
			_detector.Start();
			_detector.ClearQueue();
		}
	}

	// Keep track of each car you pass, and instantly update the position display
	public int carsPassed
	{
		get { return _carsPassed; }
		set
		{
			_carsPassed = value;
			_positionText.text = string.Empty + _carsPassed;
		}
	}

	void OnDisable()
	{
		if (useAndroidFFT)
		{
			if (UnityFFT.Exists_VERY_EXPENSIVE())
				UnityFFT.i.Stop();
		}
		else
			_detector.Stop();
	}

	/// <summary>
	/// Any pending timer is cancelled first, so each completed group resets the wait. No timer is
	/// scheduled once numberOfCars cars have been passed. When the timer fires, the player is
	/// passed, the base delay grows and the timer reschedules itself, so rival passes repeat at
	/// widening intervals.
	/// </summary>
	public void StartGetPassedTimer()
	{
		if (_getPassedTimer != null)
			StopCoroutine(_getPassedTimer);

		if (carsPassed < numberOfCars)
		{
			_getPassedTimer = AddDelayed(timeToGetPassed,
				() =>
				{
					SceneryScroller.i.GetPassed();

					_getPassedDelay += _getPassedIncrement;
					StartGetPassedTimer();
				});
		}
	}

	/// <summary>
	/// A note only counts while the scenery is Ready. With notesToPassCar at 4, the fourth correct
	/// note resets the group counter and calls NextNoteGroup before the next note is activated, so
	/// the first box of the new group gets focus.
	/// </summary>
	public void NextNote()
	{
		// Check for correct hit or get passed
		if (SceneryScroller.i.status == SceneryScroller.Status.Ready)
		{
			NoteRacerCanvasManager.i.MarkCorrect(currentNotesToPass);

			currentNotesToPass++;
			noteIndex++;

			if (currentNotesToPass >= notesToPassCar)
			{
				currentNotesToPass = 0;
				NextNoteGroup();
			}

			ActivateCurrentNoteInGroup();
		}
	}

	/// <summary>
	/// Every noteGroupsBeforeAddingMoreNotes groups (after groups 2, 4, 6 with the default), the
	/// rating rises and the palette is rebuilt. noteIndex is not reset, so the next note is taken
	/// at noteIndex modulo the length of the new palette.
	/// </summary>
	public void NextNoteGroup()
	{
		noteGroups++;

		// Add more notes every now and then
		if (noteGroups % noteGroupsBeforeAddingMoreNotes == 0)
		{
			currentRatingRamp++;
			CreateNotePalette(currentRatingRamp);
		}

		// The refuel is capped, so 95 + 20 gives 100.
		fuelRemaining = Mathf.Min(100, fuelRemaining + fuelGainedWhenPassing);
		fuelConsumptionRate += fuelConsumptionRateIncrease;
		NoteRacerCanvasManager.i.fuelBar.SetProgress(fuelRemaining);

		carsPassed++;
		SceneryScroller.i.Pass(true);

		StartGetPassedTimer();

		Debug.Log("Showing notes from index: " + noteIndex);
		NoteRacerCanvasManager.i.ShowNotes(notes, notesToPassCar, noteIndex);
	}

	/// <summary>
	/// Replaces the note being listened for; ProcessPeaks adds heard and unheard time to this
	/// object. The focused box index equals currentNotesToPass, because both counters advance
	/// together and the group counter resets every notesToPassCar notes.
	/// </summary>
	void ActivateCurrentNoteInGroup()
	{
		currentNote = notes[noteIndex % notes.Count];

		currentNotePD = new PitchDetectionManager.NotePD(currentNote.GetFrequency(), 0f);

		NoteRacerCanvasManager.i.FocusBox(noteIndex % notesToPassCar);
	}

	/// <summary>
	/// Shows the result, stops the rival timer, and saves the larger of this race time and the
	/// stored best, so BestTime only increases.
	/// </summary>
	public void Finish()
	{
		_chordText.text = "Nice Race!\nYou passed: " + carsPassed;
		NoteRacerCanvasManager.i.RemoveBoxes();
		NoteRacerCanvasManager.i.fuelBar.gameObject.SetActive(false);

		SceneryScroller.i.Finish();

		if (_getPassedTimer != null)
			StopCoroutine(_getPassedTimer);

		string key = "BestTime";
		float previousBest = Mathf.Max(raceTime, PlayerPrefs.GetFloat(key, 0));
		PlayerPrefs.SetFloat(key, previousBest);
		Debug.Log("Player Pref saved: BestTime val: " + previousBest);

		// The score is in hundredths of a second: 62.345 s becomes 6234.
		long leaderboardScore = (long)(previousBest * 100);
		string gameCenterID = "BestTime_NoteRacer" + BuildMode.i.currentInstrument; // Each musical instrument will have a unique gamecenter leaderboard entry
		Debug.Log("Submit leaderboard score key: " + gameCenterID + " value: " + leaderboardScore);
		GameCenterManager.i.SetLeaderboardScore(gameCenterID, leaderboardScore);

		FlurryAnalytics.endTimedEvent("PlayedNoteRacer");

		var flurryParams = new Dictionary<string, string>();
		flurryParams["Speed"] = string.Empty + _speedIndex;
		FlurryAnalytics.logEventWithParameters("Finished", flurryParams, false);
	}

	/// <summary>
	/// Each frame copies the debug-slider values into the pitch thresholds and rebuilds the debug
	/// text. While the scenery is Ready, it also burns fuel, advances raceTime and hands the
	/// detected peaks to ProcessPeaks.
	/// </summary>
	void Update()
	{
		// Update listening
		if (NoteRacerDebugUI.i.thresholdSlider != null)
		{
			float thresholdUI = NoteRacerDebugUI.i.thresholdSlider.value;
			PitchThresholdManager.i.threshold = thresholdUI;
			BuildMode.i.listeningThreshold = thresholdUI;

			float min = NoteRacerDebugUI.i.minThresholdSlider.value;
			PitchThresholdManager.i.threshMinFactor = min;
			BuildMode.i.listeningMinFactorThreshold = min;
		}

		if (NoteRacerDebugUI.i.playDurationSlider != null)
		{
			float playDuration = NoteRacerDebugUI.i.playDurationSlider.value;
			requiredPlayDuration = playDuration;
		}

		string s = string.Empty;
		s += string.Format("Threshold: {0:0.00} Min Factor: {1:0.00}\n", PitchThresholdManager.i.threshold, PitchThresholdManager.i.threshMinFactor);
		s += "Detection Range: " + minFrequency + " Hz to " + maxFrequency + " Hz.\n";

		if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.OSXEditor)
		{
			s += "\nANDROID FFT:\n";
			s += UnityFFT.i.DebugString();
		}

		s += string.Format("Required Play Duration: {0:0.00}\n", requiredPlayDuration);

		s += "Status: " + SceneryScroller.i.status + "\n";

		if (currentNotePD != null)
			s += "Current Note: " + currentNote.pitchAndOctave + " (" + currentNotePD.DurationPlayed + ") at " + currentNotePD.freq + " \n";
		else
			s += "Waiting...\n";

		s += "Note Palette: (" + currentRatingRamp + ") " + debugNoteString + "\n";
		s += "Notes to pass: " + currentNotesToPass + " / " + notesToPassCar + ". Note Index: " + noteIndex % notes.Count + " \n";
		s += string.Format("Fuel consumed per sec: {0:0.00} Fuel: {1:0.00}\n", fuelConsumptionRate, fuelRemaining);

		NoteRacerDebugUI.i.debugText.text = s;

		if (SceneryScroller.i.status != SceneryScroller.Status.Discard)
			_timeText.text = string.Empty;

		if (SceneryScroller.i.status == SceneryScroller.Status.Ready)
		{
			if (!infFuel)
			{
				// Burn is per second: at rate 5 and a 0.02 s frame, 0.1 fuel is used.
				fuelRemaining -= Time.deltaTime * fuelConsumptionRate;
			}
	
			raceTime += Time.deltaTime;
			NoteRacerCanvasManager.i.fuelBar.SetProgress(fuelRemaining);

			// Finish is called every Ready frame while fuel is at or below zero until
			// SceneryScroller leaves Ready.
			if (fuelRemaining <= 0)
				Finish();

			if (useAndroidFFT)
				UnityFFT.i.ProcessCSharpPeaks(ProcessPeaks, null);
			else
				_detector.ProcessPeaks(ProcessPeaks);
		}
		else if (SceneryScroller.i.status == SceneryScroller.Status.Discard)
			_detector.ClearQueue();
	}

	/// <summary>
	/// Receives the peaks for this frame and the elapsed time dt from the active pitch source.
	/// </summary>
	void ProcessPeaks(float dt, PitchDetector.FFTPeak[] peakArr)
	{
		List<PitchDetector.FFTPeak> peaks = new List<PitchDetector.FFTPeak>(peakArr);

		PitchDetector.FFTPeak largestPeak = new PitchDetector.FFTPeak(0,0);

		//Find the peak with the largest additive peaks

		for (int i = 0; i < peaks.Count; i++)
		{
			PitchDetector.FFTPeak peak = peaks[i];
			PitchDetector.FFTPeak additivePeak = peak;

			int multiplier = 1;

			if (peak.freq < minFrequency || peak.freq > maxFrequency)
				continue;

			for (int j = i + 1; j < peaks.Count; ++j)
			{
				float additiveSiblingMultiplier = (multiplier + 1 ) / (float) multiplier;
				float peakSibling = additiveSiblingMultiplier * peak.freq;
				if (peakSibling - OMEGA < peaks[j].freq && peaks[j].freq < peakSibling + OMEGA)
				{
					if (peaks[j].volume > peak.volume * additivePeakFactorThreshold)
					{
						// Associate
						additivePeak.volume += peaks[j].volume;
						peak = peaks[j];

						multiplier++;
					}
				}
			}

			if (additivePeak.volume > largestPeak.volume)
				largestPeak = additivePeak;

		}

		// Listen to notes/volumes
		{
			// The note counts as heard this frame if any peak within the frequency range maps to
			// the target's numerical note. durationNotHeard resets only after it passes 0.2 s, not
			// when the note is heard, so gaps add up: 0.1 s of silence, then sound, then 0.15 s
			// more silence wipes the progress. DurationPlayed must exceed requiredPlayDuration
			// (0.25 s by default) for the race to advance.
			bool notePlayed = false;

			for (int i = 0; i < peaks.Count; i++)
			{
				var peak = peaks[i];

				if (peak.freq < minFrequency || peak.freq > maxFrequency)
					continue;
				
				var peakNoteData = new PitchDetectionManager.NotePD(peak.freq, 0f);

				notePlayed |= (currentNotePD.numericalNote == peakNoteData.numericalNote); // Is it correct note?
			}
				
			if (notePlayed)
				currentNotePD.DurationPlayed += dt;
			else
				currentNotePD.durationNotHeard += dt;

			float acceptableDurationToNotHear = 0.2f;
			if (currentNotePD.durationNotHeard > acceptableDurationToNotHear)
			{
				currentNotePD.DurationPlayed = 0;
				currentNotePD.durationNotHeard = 0;
			}
		}

		if (currentNotePD.DurationPlayed > requiredPlayDuration)
			NextNote();
	}

	/// <summary>
	/// Leaves the race scene; an ad is shown only if more than three seconds were raced.
	/// </summary>
	public void Done()
	{
		if (raceTime > 3)
		{
			Debug.Log("Will show ad");
			TestUnityAds.i.ShowAd();
		}
		else
			Debug.Log("Short play, no ad.");

		LoadingManager.i.PopScene();
	}
}
