/*
 * Runs the play-along game scene: setting up the song, placing fingering chart boxes beside notes,
 * showing a wrong-note marker and finishing with scoring. Start reads the game mode and song
 * filename from the loading context, puts HandleNotePlaced in NoteDrawer's notifier list,
 * activates the guitar or piano fingering manager, then calls SetSong and SetAndLayoutSong.
 * FinishEchoGame writes any recording, keeps the best score per song in PlayerPrefs and either
 * shows the end-game UI or moves to the score scene. The static i property finds and caches the
 * single scene instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PAGNotesManager : SingletonPAGGameScript
{
	public GameObject wrongNotePrefab;
	/// <summary>
	/// One reused marker: NewIncorrectNote moves it rather than spawning another, and destroys it
	/// when passed null.
	/// </summary>
	private GameObject wrongNoteInstance;
	
	public GuitarFingeringManager guitarFingeringManager;
	public PianoFingeringManager pianoFingeringManager;
	public GameObject endGameUIPrefab;
	public GameObject fingeringChartSmallPrefab;
	
	public Vector3 pianoFingerBoxOffset;
	public Vector3 guitarFingerBoxOffset;
	public Vector3 fingerBoxOffset;
	public Transform fingerBoxDestination;
	
	public bool combineTiedFingeringCharts;
	
	public Texture2D genericRecorderPAG;
	
	/// <summary>
	/// Cache behind i; cleared by OnLevelWasLoaded and ForceReload so the next access searches the
	/// scene again.
	/// </summary>
	protected static PAGNotesManager instance;
	
	public override void ShowHelpDialog (bool showRecordText)
	{
		helpUI.AlwaysOpen();
	}
	
	public void Start () {
		helpUI.ConsiderOpeningHelpOnLaunch(true);

		PreStart();

		Debug.Log ("Created: " + NoteDrawer.i);
		
		LoadingManager.i.GetContext ("Mode", (v) => 
		{
			Debug.Log ("Reading game mode: " + v);
			gameMode = (GameMode) (int) v;
		});
		
		// Stays null when the context holds no SongFilename or its value isn't a string.
		string songFilename = null;
		
		LoadingManager.i.GetContext ("SongFilename", (v) => 
		{
			songFilename = v as string;
		});
		
		if (songFilename != null)
			Debug.Log ("Pushed into echo scene with song filename: " + songFilename);

		// A new list replaces any earlier notifiers, leaving this handler as the only one.
		NoteDrawer.i.noteNotifiers = new List<NoteDrawer.NotePlaced>();
		NoteDrawer.i.noteNotifiers.Add(HandleNotePlaced);
		
		// With no songs, setup stops before any song is set or laid out.
		if (SongList.i.songs.Length <= 0)
		{
			NativeCodeManager.LogWarning("No songs provided in inspector. Please check the <songs> array.");
			return;
		}
		
		// Only the fingering manager matching the instrument is active, but both receive the
		// display mode.
		guitarFingeringManager.gameObject.SetActive(BuildMode.i.CurrentInstrumentGuitarChart());
		guitarFingeringManager.SetDisplayMode(displayMode);

		pianoFingeringManager.gameObject.SetActive(BuildMode.i.UsesKeyboard());
		pianoFingeringManager.SetDisplayMode(displayMode);

		// When no filename, or one that no song has, comes from the loading context, the testing
		// song is parsed and played instead.
		if (songFilename == null || SongList.i.GetSong(songFilename) == null)
		{
			SongList.i.ParseAndAddSong(testingSong);
			songFilename = testingSong.name;
		}
		
		SetSong(songFilename);
		
		// check if build mode settings have changed
		if (currentSong.originalUserSetTransposeAmount != BuildMode.i.UserSettingsTransposeOnParse)
		{
			// A song parsed under a different transpose setting is marked dirty.
			currentSong.MarkDirty();
		}
		
		if (BuildMode.i.buildMode != BuildMode.BuildTypeMode.StandaloneEcho) { // hide when starting from the build screen
			MainMenuManager.i.FadeIn();
		}
		SetAndLayoutSong (currentSong);
		
		if (displayMode == DISPLAY_MODE_SMART_FINGERINGS)
		{
			// In smart mode the charts start hidden once the best score is high enough.
			ConsiderHidingViaSmartCharts();
		}
	}

	// this is the number x pixels moved per second.
	public override float xPerSecond () {
		// 2 8th notes = 1 quarter, # x per quarter
		return currentSong.tempo / 60.0f * NoteDrawer.i.xPerTick * 2;

	}

	public override void SetAndLayoutSong(SongParser.Song newSong) {
		SongParser.ParseAllTracks(newSong);

		// Boxes from the previous layout are cleared before the new one adds its own.
		foreach (Transform child in fingerBoxDestination)
		{
			GameObject.Destroy(child.gameObject);
		}
		
		foreach (var n in newSong.notations)
		{
			// Played flags are reset so the new run's results start fresh.
			n.playedIncorrectly = false;
			n.playedCorrectly = false;
		}
		
		RewindAndUpdate();
		
		currentSong = newSong;
		NoteDrawer.i.LayoutNotes(currentSong);
		LansaRaLogo.SetActive ( currentSong.showLansaRaLogo );
		CysaniaLogo.SetActive ( currentSong.showCysaniaLogo );
		// Per-note counts start empty, with capacity set to maxNoteCount.
		currentSong.noteCount = new Dictionary<SongParser.Note, int>(currentSong.maxNoteCount);
		// Cleared so FinishEchoGame can run again for this song.
		finished = false;
		
		NotePlayer.i.ResetPlayingNote();
	}

	void OnEnable ()
	{
		Debug.Log("Created " + i);
		// Removed again in OnDisable, so taps on empty space pause only while this object is
		// enabled.
		InputManager.i.touchedNothing += TouchedNothing;
	}
	
	void OnDisable ()
	{
		InputManager.i.touchedNothing -= TouchedNothing;
		// NoteDrawer may already be gone during teardown, so it is checked before use.
		if (NoteDrawer.i != null)
		{
			NoteDrawer.i.noteNotifiers.Remove(HandleNotePlaced);
		}
	}
	
	public void HandleNotePlaced(float x, float y, SongParser.Note n)
	{
		// With combined tied charts, only the first note of a tie gets a box.
		if (n.isLaterNoteInATie && PAGNotesManager.i.combineTiedFingeringCharts)
		{
			return;
		}
		
		if (PAGNotesManager.i.displayMode == PAGNotesManager.DISPLAY_MODE_STAFF_ONLY)
		{
			return;
		}

		bool useBigFingeringChart = UseBigFingeringChart();
		
		// Centres the box on the note: a note at x 100 with 2 ticks and xPerTick 20 is 40 wide, so
		// the box sits at x 120 plus the offset's x.
		float width = n.noteTicks.f * NoteDrawer.i.xPerTick;
		Vector3 currentFingerBoxOffset = fingerBoxOffset;
		if (BuildMode.i.CurrentInstrumentGuitarChart())
		{
			currentFingerBoxOffset = guitarFingerBoxOffset;
		}
		// Checked last, so the keyboard offset wins when both instrument checks are true.
		if (BuildMode.i.UsesKeyboard())
		{
			currentFingerBoxOffset = pianoFingerBoxOffset;
		}

		
		float noteCenterXOffset = x + width/2.0f + currentFingerBoxOffset.x;
		Vector3 fingerBoxPosition = new Vector3(noteCenterXOffset, currentFingerBoxOffset.y + y);
		
		
		GameObject fingeringChartPrefab = BuildMode.i.GetFingeringChartPrefab();
		
		GameObject newFingerBox = (GameObject)GameObject.Instantiate(useBigFingeringChart ? fingeringChartPrefab : fingeringChartSmallPrefab, fingerBoxPosition, Quaternion.identity);

		FingeringChartBox fingeringChartBoxScript = newFingerBox.GetComponent<FingeringChartBox>();
		
		if (BuildMode.i.UsesKeyboard())
		{
			// Keyboard instruments still get a box linked to the note, but it starts hidden.
			newFingerBox.SetActive(false);
		}

		fingeringChartBoxScript.note = n;
		
		// Parenting under fingerBoxDestination lets SetAndLayoutSong clear the boxes and
		// SmartFingeringChartState toggle them together.
		newFingerBox.transform.parent = fingerBoxDestination;
		
		fingeringChartBoxScript.UpdateImageTo (fingerBoxPosition, boxBorderRadius);
		
		n.fingerChart = fingeringChartBoxScript;
	}
	
	public override void ConsiderHidingViaSmartCharts()
	{
		var h = currentSong.songHistory;
		// Best correct count over total note count, e.g. 46 of 50 gives 0.92; 0 over 0 gives NaN,
		// which leaves the charts shown.
		var correctDividedByTotalNotes = ((float) h.GetBestCorrectNotes() / (float) currentSong.GetTotalNoteCount());
		Debug.Log("Best percentage on: " + currentSong.title + " is: " + correctDividedByTotalNotes);
		
		if (!Single.IsNaN(correctDividedByTotalNotes) &&
		    correctDividedByTotalNotes > 0.9f)
		{
			// This path only hides charts; it never shows them again.
			SmartFingeringChartState(true);
		}
	}
	
	public void SmartFingeringChartState(bool hideNotes)
	{
		smartFingeringHideCharts = hideNotes;
		
		foreach (Transform child in fingerBoxDestination.transform)
		{
			child.gameObject.SetActive(!hideNotes);
		}
		
		if (!hideNotes && BuildMode.i.CurrentInstrumentGuitarChart())
		{
			// When charts come back for a guitar chart instrument, the current-note indicator is
			// shown again.
			guitarFingeringManager.ShowIndicatorForCurrentNote(true);
		}
	}
	
	public void TouchedNothing ()
	{
		if (InputManager.swallowInput)
			return;
		
		// A tap on empty space pauses playback unless input is swallowed or the game has finished.
		if (!IsFinished())
			notePlayer.Pause();
	}
	
	public override void FinishEchoGame(bool reachedEndOfSong)
	{
		// In loop mode, reaching the end rewinds and, if playback was running, restarts it at
		// once; nothing is scored and finished stays unset.
		if (reachedEndOfSong && loopMode) {
			bool wasPlaying = NotePlayer.i.isPlaying();
			Debug.Log("End of song while in loop mode. Looping. WasPlaying: " + wasPlaying);
			RewindAndUpdate();
			if (wasPlaying){
				NotePlayer.i.Play();
			}
			return;
		}

		// Runs the end game once per laid-out song; SetAndLayoutSong clears the flag.
		if (finished)
			return;

		finished = true;
		
		if (didRecord)
		{
			string filePath = Application.persistentDataPath + "/savedMailRecording.wav";

			Debug.Log("Writing recording as wav file");
			
			// UnityFFT's recording (Android) is written at a sample rate of 11025 Hz; the native
			// detector writes its own to the same file when it stops.
			if (Application.platform == RuntimePlatform.Android)
				WavWriter.WriteWavFile(UnityFFT.i.GetRecordingData(), UnityFFT.i.GetRecordingDataSize(), 11025, filePath);
			else
				PitchDetectionManager.i.StopRecording();
			
			Debug.Log("Done Writing recording as wav file");
		}
		
		Debug.Log ("Finished echo game. Successfully: " + reachedEndOfSong);
		
		// Best score per song is kept under "EchoGame-" plus the filename: a stored 0.7 and a new
		// 0.6 keep 0.7.
		var finalScore = CalculateScoreResults(reachedEndOfSong);
		string saveString = "EchoGame-" + currentSong.filename;
		float bestResult = Mathf.Max(PlayerPrefs.GetFloat(saveString, 0f), finalScore);
		
		// score should always be 0.0-1.0, but just in case
		bestResult = Mathf.Clamp01(bestResult);
		PlayerPrefs.SetFloat(saveString, bestResult);
		Debug.Log ("Saving score string: " + saveString + " to " + bestResult);
		
		if (i.gameMode == GameMode.LessonExerciseMode)
		{
			GameObject endGameUIObject = (GameObject) Instantiate(endGameUIPrefab, Vector3.zero, Quaternion.identity);
			
			EndGameUI egui = endGameUIObject.GetComponent<EndGameUI>();
			
			// Songs whose filename contains "REC_L" get the generic recorder icon.
			if (currentSong.filename.Contains("REC_L"))
			{	
				egui.gameIcon = genericRecorderPAG;
			}
			
			egui.Setup(bestResult);
			// In lesson mode the end-game UI takes over: this manager, the staff, the chart boxes
			// and the pitch detector are destroyed.
			Destroy(gameObject);
			Destroy(NoteDrawer.i.gameObject);
			Destroy(fingerBoxDestination.gameObject);
			Destroy(PitchDetectionManager.i.gameObject);
		}
		else
		{
			StartCoroutine(FinishedGameAndSwitchSceneCoroutine());
		}
	}
	
	public System.Collections.IEnumerator FinishedGameAndSwitchSceneCoroutine ()
	{
		// Short pause before the score scene replaces this one.
		yield return new WaitForSeconds(0.3f);
	
		Dictionary<string,object> context = new Dictionary<string, object>();
		context.Add("Song", currentSong);
		
		if (!didRecord) {
			// The flag is added only when nothing was recorded; otherwise the key is absent.
			context.Add("showRecordedStuff", false);
		}
		
		// Set through the indexer, so a Mode key already in the context would be overwritten
		// rather than throwing.
		context["Mode"] = i.gameMode;
		
		LoadingManager.i.ReplaceScene("EchoScoreScene", context, false);
	}
	
	public override void UpdateStaffPositionInstantly()
	{
		NoteDrawer.i.UpdatePositionInstantly();
	}
	
	public override void UpdateStaffPosition()
	{
		// Staff offset is elapsed seconds times scroll speed: 3 s at 40 units per second gives
		// 120.
		float distance = TimeManager.i.GetTime() * xPerSecond();
		UpdateStaffPosition(distance);
	}
	
	public override void UpdateStaffPosition(float distance) 
	{
		NoteDrawer.i.UpdateStaffPosition(distance);
	}
	
	public void OnGUI() {
		DrawGUI();
	}
	
	public void NewIncorrectNote(PitchDetectionManager.NotePD note)
	{
		if (note == null)
		{
			GameObject.Destroy(wrongNoteInstance);
			wrongNoteInstance = null;
			return;
		}
		
		int newOctave = note.octave;
		// HACK because of how our notation works
		if (note.note == 'A' || note.note == 'B')
		{
			newOctave--;
		}
		
		int instrumentOffset = -BuildMode.i.InstrumentSoundsVsWrittenTranspose();
		
		// E.g. a detected C# in octave 5 becomes "1C#5", and an A in octave 4 becomes "1A3" after
		// the octave drop above.
		SongParser.Note noteToDraw = SongParser.Note.CreateNote("1" + note.note + "" + (note.sharp ? "#" : "") + newOctave, instrumentOffset, true);
		NoteDrawer staff = NoteDrawer.i;
				
		Vector3 scoreOffset = staff.goldBar.position;
		int staffPosition = noteToDraw.CurrentClefStaffPosition();
		// Each staff position moves the marker half a staff space from the gold bar.
		float staffAdjustment = staffPosition * staff.staffSpaceWidth / 2f;
		
		Vector3 actualWorldPosition = scoreOffset + new Vector3(0, staffAdjustment, 1.1f);
		
		GameObject newObject = wrongNoteInstance;
		if (newObject == null)
		{
			// rotate 180 degrees to match up with A.R. letting you see the note
			newObject = wrongNoteInstance = (GameObject) GameObject.Instantiate (wrongNotePrefab, actualWorldPosition, Quaternion.Euler(0,180,0));
			// Scaled only when first created; later calls just move it.
			newObject.transform.localScale = staff.noteScale * newObject.transform.localScale;
		}
		else
		{
			newObject.transform.position = actualWorldPosition;
		}
		
		// Reparented on every call under the staff's note container.
		newObject.transform.parent = staff.noteDestination;
	}

	public static PAGNotesManager i {
		get {
			if (instance != null) {
				return instance;
			}
			PAGNotesManager[] scripts = FindObjectsOfType<PAGNotesManager> ();
			// Finding none or more than one logs an error and returns null without caching, so
			// each later access searches again.
			if (scripts.Length > 1) {
				Debug.LogError ("More than one " + typeof (PAGNotesManager) + " is in the scene!");
				return null;
			}
			if (scripts.Length == 0) {
				Debug.LogError ("There is no " + typeof (PAGNotesManager) + " in this scene!");
				return null;
			}
			instance = scripts [0];
			// Filling the cache also sets the base class's parentInstance and runs
			// SingletonCreated, once per fill.
			parentInstance = instance; parentInstance = instance; instance.SingletonCreated ();
			return instance;
		}
	}
	/// <summary>
	/// Empty hook for subclasses, run each time i caches a found instance.
	/// </summary>
	public virtual void SingletonCreated () {
	
	}
	public virtual void OnLevelWasLoaded () {
		instance = null;
	}
	public static void ForceReload () {
		instance = null;
	}
}
