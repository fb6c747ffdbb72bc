using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Scene manager for the tab lesson: lays out chord art and tab names, saves the best score per
/// song, and ends with either the end-game UI or the score scene.
/// </summary>
public class PAGTabsManager : SingletonPAGGameScript {
	public Transform chordArtHolder;

	// Prefab for MS/ NNGraph-like tab name indicator
	public GameObject tabNamePrefab;

	// offset to shift from the bottom left corner presumably
	public Vector3 tabNameOffset;

	// where to put the tab names in the hierarchy
	public Transform tabNameDestination;

	// Icons for ending sequence for each game
	public Texture2D iconG, iconC, iconCG, iconD7, iconCGD7, iconRiff1;
	public GameObject endGameUIPrefab;

	/// <summary>
	/// Cached by the i getter; cleared on level load and by ForceReload so a new scene looks it up
	/// again.
	/// </summary>
	protected static PAGTabsManager instance;

	// width of a tab chord hologram in the PAG game
	public float artWidth = 20;

	public override void ShowHelpDialog(bool showRecordText) {
		helpUI.AlwaysOpen();
	}

	[HideInInspector]
	public string currentDetectionChord;

	public GameObject GenericChordPrefab;

	public void Start() {
		helpUI.ConsiderOpeningHelpOnLaunch(true);
		PreStart();
		Debug.Log("Creating: " + TabDrawer.i);
		// Context callbacks assign locals here, so songFilename stays null when no "SongFilename"
		// entry was passed.
		SingletonScript<LoadingManager>.i.GetContext("Mode", delegate(object v) {
			Debug.Log("Reading game mode: " + v);
			gameMode = (GameMode)(int)v;
		});

		string songFilename = null;
		SingletonScript<LoadingManager>.i.GetContext("SongFilename", delegate(object v) {
			songFilename = v as string;
		});

		if (songFilename != null) {
			Debug.Log("Pushed into PAG Tab Game scene with song filename: " + songFilename);
		}

		// initialize to D7 because it's the first partwork task
		currentDetectionChord = "D7";
		Debug.Log("Adding tab handler");
		// Replacing the list drops handlers registered by an earlier manager, so only this one
		// places tab names.
		TabDrawer.i.tabNotifiers = new List<TabDrawer.TabPlaced>();
		TabDrawer.i.tabNotifiers.Add(this.HandleTabPlaced);

		// With no songs configured the method stops before any song is set or laid out.
		if (SingletonScript<SongList>.i.songs.Length <= 0)
		{
			NativeCodeManager.LogWarning("No songs provided in inspector. Please check the <songs> array.");
			return;
		}

		// if there was no song filename passed in (something went wrong),
		// default to the test example song
		if (songFilename == null) {
			SingletonScript<SongList>.i.ParseAndAddSong(testingSong);
			songFilename = testingSong.name;
		}
		SetSong(songFilename);

		if (SingletonScript<BuildMode>.i.buildMode != BuildMode.BuildTypeMode.StandaloneEcho)
		{
			SingletonScript<MainMenuManager>.i.FadeIn();
		}
		// Layout must follow SetSong, which is what fills currentSong.
		SetAndLayoutSong(currentSong);
	}

	void OnEnable() {
		Debug.Log("Created " + i);

		Debug.Log("Added TouchedNothing");
		SingletonScript<InputManager>.i.touchedNothing += TouchedNothing;
	}

	void OnDisable() {
		SingletonScript<InputManager>.i.touchedNothing -= TouchedNothing;
		if (TabDrawer.i != null) {
			TabDrawer.i.tabNotifiers.Remove(this.HandleTabPlaced);
		}
	}

	public void SetNN(string chord) {
		currentDetectionChord = chord;
		// Tells NN to start detecting for a specific chord
		SingletonScript<PitchDetectionManager>.i.SetNN(currentDetectionChord);

		SingletonScript<NNGraphDrawer>.i.SetColor(new Color(0.8f, 0.3058824f, 0.6313726f));	// strong magenta

	}

	/// <summary>
	/// Handles the tab placed. Places tab name slightly above and to the left
	/// of the corresponding tab.
	/// </summary>
	/// <param name='x'>
	/// X.
	/// </param>
	/// <param name='y'>
	/// Y.
	/// </param>
	/// <param name='tab'>
	/// Tab.
	/// </param>
	public void HandleTabPlaced(float x, float y, SongParser.Tab tab) {

		// RIFF bug fix: don't instantiate a chord name for rests
		if (tab.isRest()) {
			return;
		}
		// Staff-only mode shows no tab names.
		if (i.displayMode == DISPLAY_MODE_STAFF_ONLY) {
			return;
		}
		// Z is left at zero; only x and y get the offset.
		Vector3 pos = new Vector3(x+tabNameOffset.x,tabNameOffset.y+y);
		GameObject newTabName = GameObject.Instantiate(tabNamePrefab, pos, Quaternion.identity) as GameObject;
		GuitarTabNameBox gtnb = newTabName.GetComponent<GuitarTabNameBox>();
		newTabName.transform.parent = tabNameDestination;

		gtnb.UpdateImageTo(tab,pos);

		// store reference to guitar tab name box
		tab.guitarTabNameBox = gtnb;
	}

	public override float xPerSecond() {
		// Beats per second times twice the x per tick; e.g. tempo 120 with xPerTick 10 gives
		// 2*10*2 = 40 units per second.
		return currentSong.tempo/60f*TabDrawer.i.xPerTick*2;
	}

	/// <summary>
	/// Creates the tab chart artwork.
	/// </summary>
	/// <param name='newSong'>
	/// New song.
	/// </param>
	public void CreateTabChartArtwork(SongParser.Song newSong) {
		// Clears art from the previous song before building the new set.
		foreach(Transform t in chordArtHolder) {
			Destroy(t.gameObject);
		}

		// Keyed by finger-art texture, so chords sharing one image are drawn once; the first chord
		// seen with it wins.
		Dictionary<Texture2D, ChordList.Chord> chords = new Dictionary<Texture2D, ChordList.Chord>();
		foreach(SongParser.Tab tab in newSong.tabs) {
			if (tab.isRest() || tab.chord == null) continue;
			if (!chords.ContainsKey(tab.chord.chordFingerArt)) {
				chords.Add(tab.chord.chordFingerArt, tab.chord);
			}
		}

		// we have a set of unique image names, initiate them
		int n = chords.Count;

		Debug.Log("Showing "+n+" tab arts for: "+newSong.title);

		// scootch left from center, place in the middle of the scootched interval

		// set up an interval that we can divide equally into n arts and place in the middle
		float pos = artWidth*n/-2+artWidth/2;

		foreach(Texture2D text in chords.Keys) {
			GameObject newChord = GameObject.Instantiate(GenericChordPrefab) as GameObject;
			newChord.transform.parent = chordArtHolder;
			// important: where they are laid out //
			newChord.transform.localPosition = new Vector3(pos,0,0);
			FingeringChartBoxTab fcb = newChord.GetComponent<FingeringChartBoxTab>();
			fcb.chord = chords[text];

			// image texture //
			newChord.GetComponent<Renderer>().material.mainTexture = text;

			// increment for next chord in loop //
			pos += artWidth;
		}
	}

	public override void SetAndLayoutSong(SongParser.Song newSong) {
		SongParser.ParseAllTracks(newSong);
		CreateTabChartArtwork(newSong);

		// Removes tab names from the previous layout; LayoutNotes reports the new ones through
		// HandleTabPlaced.
		foreach(Transform t in tabNameDestination) {
			Destroy(t.gameObject);
		}

		Debug.Log("Reset play status of "+newSong.title);
		foreach(SongParser.Notation n in newSong.notations) {
			n.playedIncorrectly = false;
			n.playedCorrectly = false;
		}

		// Runs before currentSong is replaced, so the rewind acts on the song that was already
		// set.
		RewindAndUpdate();

		currentSong = newSong;

		LansaRaLogo.SetActive(currentSong.showLansaRaLogo);
		TabDrawer.i.LayoutNotes(currentSong);

		finished = false;
		SingletonScript<NotePlayer>.i.ResetPlayingNote(true);
	}

	/// <summary>
	/// Occurs when game detects that we touched nothing. Tries to pause sequence.
	/// </summary>
	public void TouchedNothing() {
		// Taps swallowed by another handler must not pause playback.
		if (InputManager.swallowInput) {
			return;
		}
		if (!IsFinished()) {
			notePlayer.Pause();
		}
	}

	/// <summary>
	/// Is called when the bubble detection or the finished transition is complete.
	/// Moves the player on to the next PAG Game screen.
	/// </summary>
	public override void FinishEchoGame(bool reachedEndOfSong) {
		// handle loop detection before score comes in
		if (reachedEndOfSong && loopMode) {
			bool playing = SingletonScript<NotePlayer>.i.isPlaying();
			Debug.Log("End of tab song while in loop mode. Looping.");
			RewindAndUpdate();
			if (playing) {
				SingletonScript<NotePlayer>.i.Play();
			}
			return;
		}

		// Guards against scoring and saving twice for one run; SetAndLayoutSong clears it.
		if (finished) {
			return;
		}
		finished = true;

		Debug.Log ("Finished guitar tab PAG game. Successfully: "+reachedEndOfSong);
		float score = CalculateScoreResults(reachedEndOfSong);
		string keyName = "TabGameFloat-"+currentSong.filename;
		// Only the best score per song file is kept; a missing key counts as 0.
		float recordedScore = Mathf.Max(PlayerPrefs.GetFloat(keyName,0),score);
		PlayerPrefs.SetFloat(keyName, recordedScore);
		Debug.Log("Saving score to <"+keyName+"> with score: "+recordedScore);

		if (i.gameMode == SingletonPAGGameScript.GameMode.LessonExerciseMode) {

			GameObject instance = GameObject.Instantiate(endGameUIPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			EndGameUI endGameUI = instance.GetComponent<EndGameUI>();
			// Matched by substring in this order, so the first matching name decides; with no
			// match the icon is left as it is.
			if (currentSong.filename.Contains("GTR_L01_041_Learn_G")) {
				endGameUI.gameIcon = iconG;
			} else if (currentSong.filename.Contains("GTR_L01_064_Learn_C")) {
				endGameUI.gameIcon = iconC;
			} else if (currentSong.filename.Contains("GTR_L01_065b_Learn_CG")) {
				endGameUI.gameIcon = iconCG;
			} else if (currentSong.filename.Contains("GTR_L01_076_Learn_D7")) {
				endGameUI.gameIcon = iconD7;
			} else if (currentSong.filename.Contains("GTR_L01_090b_Learn_Everything")) {
				endGameUI.gameIcon = iconCGD7;
			} else if (currentSong.filename.Contains("Riff")) {
				endGameUI.gameIcon = iconRiff1;
			}
			endGameUI.Setup(score);

			// destroy current PAG game after instantiating new button
			Destroy(this.gameObject);
			Destroy(TabDrawer.i.gameObject);
			Destroy(tabNameDestination.gameObject);
			Destroy(SingletonScript<PitchDetectionManager>.i.gameObject);
		}
		else {
			// run coroutine to finish screen transition and then move on to the next part of PAG
			StartCoroutine(FinishedGameAndSwitchSceneCoroutine());
		}

	}

	public override int GetLinesPerPage() {
		return 1;
	}

	/// <summary>
	/// Passes Song object back to the script currently running as parameters.
	/// Adds information about whether or not to show the recorded features,
	/// since the current play mode was listen.
	/// Waits a bit before running in order to not hog the rendering thread and delay
	/// other transitions.
	/// </summary>
	/// <returns>
	/// The echo game and switch scene coroutine.
	/// </returns>
	public IEnumerator FinishedGameAndSwitchSceneCoroutine() {
		// Short delay before switching scenes so other transitions are not held up.
		yield return new WaitForSeconds(0.3f);

		Dictionary<string, object> context = new Dictionary<string, object>();
		context.Add("Song", currentSong);
		// The key is added only when nothing was recorded; otherwise the score scene gets no entry
		// for it.
		if (!didRecord) {
			context.Add("showRecordedStuff", false);
		}
		context["Mode"] = i.gameMode;
		SingletonScript<LoadingManager>.i.ReplaceScene("EchoScoreScene", context, false);
	}

	public override void UpdateStaffPositionInstantly() {
		TabDrawer.i.UpdatePositionInstantly();
	}

	// Reports to TabDrawer the distance by which to shift notation at time = n
	public override void UpdateStaffPosition() {
		// Scroll distance is elapsed time times xPerSecond.
		float distance =  SingletonScript<TimeManager>.i.GetTime()*xPerSecond();
		UpdateStaffPosition(distance);
	}

	public override void UpdateStaffPosition(float distance) {
		TabDrawer.i.UpdateStaffPosition(distance);
	}

	public void OnGUI() {
		DrawGUI();
		GUI.skin = skin;;
		if (NativeCodeManager.DEBUG_MODE && !SingletonScript<BuildMode>.i.NNDisplayMode) {
			// Shows original tempo on the screen
			GUI.Label(new Rect(110,ScalableUI.baseHeight-40,200,40), string.Format("Tempo: {0:0.00}",currentSong.tempo),"Font25");
		}
	}

	/// <summary>
	/// Lazy lookup: with zero or several managers it logs an error and returns null without
	/// caching, so the next call searches again.
	/// </summary>
	public static PAGTabsManager i {
		get {
			if (instance != null) {
				return instance;
			}
			PAGTabsManager[] objects = FindObjectsOfType<PAGTabsManager>();
			if (objects.Length > 1) {
				UnityEngine.Debug.LogError("More than one "+typeof(PAGTabsManager)+" is in the scene!");
				return null;
			} else if (objects.Length == 0) {
				UnityEngine.Debug.LogError("There is no "+typeof(PAGTabsManager)+" in this scene!");
				return null;
			} else {
				instance = objects[0];
				UnityEngine.Debug.Log("PAG Tabs Manager created");
				// Also published as parentInstance, which the piano keys read for the listening
				// mode.
				SingletonPAGGameScript.parentInstance = instance;
				SingletonPAGGameScript.parentInstance = instance;
				instance.SingletonCreated();
				return instance;
			}
		}
	}

	public virtual void SingletonCreated() {
	}

	public virtual void OnLevelWasLoaded() {
		instance = null;
	}

	public static void ForceReload() {
		instance = null;
	}
}
