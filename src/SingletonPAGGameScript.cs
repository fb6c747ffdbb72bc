/*
 * Runs the shared logic of the play-along game screens: it keeps the current song, reads launch
 * options, draws the immediate-mode controls, moves playback by pages and scores a finished run.
 * PreStart reads context values from the LoadingManager into gameMode, displayMode and
 * listeningMode. Those fields then decide page size, which buttons DrawGUI shows and what
 * analytics are sent. Navigation turns a page into seconds from the song's ticks per measure and
 * seconds per tick, writes that time to the TimeManager singleton, then calls the abstract
 * UpdateStaffPosition so the subclass redraws. Note mode versus tab mode depends on the runtime
 * type of the static parentInstance, so it must be set before PreStart, Update or DrawGUI run.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

abstract public class SingletonPAGGameScript : Script {
	protected SingletonPAGGameScript() { }
	/// <summary>
	/// Looks the name up in SongList. If nothing is found it only logs a warning and leaves
	/// currentSong as it was, so the earlier song stays active.
	/// </summary>
	public void SetSong(string songFilename)
	{
		SongParser.Song song = SingletonScript<SongList>.i.GetSong (songFilename);
		if (song == null) {
			NativeCodeManager.LogWarning("No song set! Could not find song with name: " + songFilename);
		}
		else {
			currentSong = song;
			Debug.Log("Current song is now: "+currentSong.filename+" This song hasNotes="+currentSong.HasNotes());
		}
		
	}
	/// <summary>
	/// The base rate is 0. AddDistance divides by this value, so a subclass that uses AddDistance
	/// must return a nonzero staff distance per second.
	/// </summary>
	public virtual float xPerSecond()
	{
			
		return 0f;
	}
	public bool DidWin()
	{
		return finished;
	}
	/// <summary>
	/// Does one-time setup in order. Dots are gathered first so Update can recolor them. The menu
	/// check is cached in menuExists so DrawGUI can test a field each frame instead of repeating
	/// the lookup.
	/// </summary>
	public void PreStart()
	{
		if(NoteMode()) {
			FindTheDots();
		}
		menuExists = SingletonScript<MainMenuManager>.Exists_VERY_EXPENSIVE();

		pianoBackground.SetActive(SingletonScript<BuildMode>.i.UsesKeyboard());
		nonPianoBackground.SetActive(!SingletonScript<BuildMode>.i.UsesKeyboard());

		useGUILayout = false;

		SingletonScript<LoadingManager>.i.GetContext("Mode", (object v) => { gameMode = (SingletonPAGGameScript.GameMode)((int)v); } );

		// dm starts from the native display mode and changes only if the "DisplayMode" callback
		// runs. lm, the flags and the song name below work the same way, each with its own
		// default.
		int dm = SingletonScript<NativeCodeManager>.i.GetDisplayMode();
		SingletonScript<LoadingManager>.i.GetContext("DisplayMode", (object v) => { 
			dm = (int)v;
		});

		int lm = 0;
		SingletonScript<LoadingManager>.i.GetContext("ListeningMode", (object v) => { 
			lm = (int)v;
		});

		bool playSpecialClip = false;
		// The value passed in is ignored: the callback running at all is what turns the flag on.
		SingletonScript<LoadingManager>.i.GetContext("PlaySpecialClip", v => { playSpecialClip = true;});

		bool showFirstTimeDialog = false;
		SingletonScript<LoadingManager>.i.GetContext("ShowFirstTimeDialog", v  => { showFirstTimeDialog = true;});

		// The help dialog also shows when the per-mode preference is still 0 (never set). The key
		// includes the mode name, so each GameMode shows its help once.
		showFirstTimeDialog |= PlayerPrefs.GetInt("showFirstTimeDialogTabs" + gameMode, 0) == 0;

		if(showFirstTimeDialog) {
			PlayerPrefs.SetInt("showFirstTimeDialogTabs" + gameMode, 1);
			// The argument is true only in SongMode.
			ShowHelpDialog(gameMode == SingletonPAGGameScript.GameMode.SongMode);
		}

		if(playSpecialClip && specialAudioClipForIntro != null) {
			// The clip is picked by the native isMale flag; it plays only when the context asked
			// for it and an AudioSource is assigned.
			specialAudioClipForIntro.clip = SingletonScript<NativeCodeManager>.i.isMale ? boyAudio : girlAudio;
			specialAudioClipForIntro.Play();
		}

		listeningMode = lm;
		displayMode = dm;

		// Keyboard builds always use the chart display, whatever the context said. The analytics
		// below report dm, the value before this override.
		if(SingletonScript<BuildMode>.i.UsesKeyboard()) {
			displayMode = DISPLAY_MODE_ALWAYS_CHART;
		}

		string songFilenameAnalytics = null;
		SingletonScript<LoadingManager>.i.GetContext("SongFilename", v => { songFilenameAnalytics = v as string;});
		
		Dictionary<string, string> flurryParams = new Dictionary<string, string>();
		// The names are indexed by dm and lm. Their order follows the display-mode constants 0 to
		// 3 and the listening modes 0 to 2. A value outside those ranges throws
		// IndexOutOfRangeException here.
		string[] displayNames = {"Smart Charts", "Note Names", "Staff Only", "Finger Charts"};
		string[] lmNames = {"Auto", "Manual", "Chase"};
		string flurryDisplayMode = displayNames[dm];
		string flurryListeningMode = lmNames[lm];
		
		flurryParams["DisplayMode"] = "" + flurryDisplayMode;
		flurryParams["ListeningMode"] = "" + flurryListeningMode;
		flurryParams["UserSetTranspose"] = "" + SingletonScript<BuildMode>.i.UserSettingsTransposeOnParse;
		flurryParams["MuteMainTrack"] = "" + SingletonScript<BuildMode>.i.userMuteMainTrack;
		flurryParams["MuteAccompaniment"] = "" + SingletonScript<BuildMode>.i.userMuteAccompaniment;
		flurryParams["showFirstTimeDialog"] = "" + showFirstTimeDialog;
		flurryParams["playSpecialAudioClip"] = "" + playSpecialClip;

		flurryParams["NoteModeOrTabMode"] = NoteMode() ? "NoteMode" : "TabMode";

		flurryParams["CurrentSong"] = songFilenameAnalytics;
		flurryParams["GameMode"] = gameMode.ToString();
		FlurryAnalytics.logEventWithParameters("StartPlayAlongGame", flurryParams, false);
			
		// Marks the start of the run; CalculateScoreResults measures time played from here in real
		// time.
		songStartTime = Time.realtimeSinceStartup;
	}

	public abstract void UpdateStaffPosition();
	public abstract void UpdateStaffPosition(float distance);
	public abstract void UpdateStaffPositionInstantly();
	public abstract void ShowHelpDialog(bool showRecordText);

	/// <summary>
	/// Values stored in displayMode; GetLinesPerPage and UseBigFingeringChart branch on them.
	/// </summary>
	public const int DISPLAY_MODE_SMART_FINGERINGS = 0;
	public const int DISPLAY_MODE_NOTE_NAMES = 1;
	public const int DISPLAY_MODE_STAFF_ONLY = 2;
	public const int DISPLAY_MODE_ALWAYS_CHART = 3;

	public const int LISTENING_MODE_WAIT = 0;
	public const int LISTENING_MODE_MANUAL = 1;

	/// <summary>
	/// Layout values in the scaled GUI's base coordinates, used by DrawGUI for the transport
	/// buttons and the page indicator row.
	/// </summary>
	public float settingsSize = 30;
	public float pageIndicatorSpacing = 3f;
	public float pageIndicatorX = 35;
	public float pageIndicatorY = 35;
	public float buttonSize = 80;
	public float buttonSpacing = 85;
	public float buttonEdgeSpacing = 85;
	public float offY = 40;
	public float boxBorderRadius = .5f;

	/// <summary>
	/// Only SongMode shows the loop, record, transport and options buttons; every other mode gets
	/// help, back, restart and a Done button.
	/// </summary>
	public enum GameMode {
		LessonExerciseMode,
		LessonSongMode,
		SongMode,
		CameFromHistory
	}

	public GameMode gameMode = GameMode.SongMode;

	public AudioClip boyAudio, girlAudio;

	public HelpForDifferentInstrumentsUI helpUI;

	public Texture2D vignette;

	public AudioSource specialAudioClipForIntro;
	/// <summary>
	/// Opacity of the Skip Note button, from 0 to 1, eased each frame toward shown or hidden.
	/// </summary>
	float skipNoteButtonFadeInTime;

	public GUISkin skin;

	public TextAsset testingSong;
	/// <summary>
	/// Both DidWin and IsFinished return this flag; once it is true, Update does nothing.
	/// </summary>
	protected bool finished = false;
	public NotePlayer notePlayer;
	

	public SongParser.Song currentSong;

	public Texture2D gearIcon;
	public Texture2D gearIconSubdued;
	public float gearDX;
	public float gearDY;
	public Vector2 centerOfPageIndicator;

	float songStartTime = 0;

	public int displayMode = 0;
	public int listeningMode = 0;

	public Texture2D whiteBox;

	public GameObject HalLeonardLogo;
	public GameObject AlfredLogo;
	public GameObject LansaRaLogo, CysaniaLogo;

	public Texture2D dotOpen;
	public Texture2D dotClosed;
	public Texture2D pageIndicatorOpen;
	public Texture2D pageIndicatorClosed;
	public Texture2D pageIndicatorEveryFifth;

	public GameObject pianoBackground;
	public GameObject nonPianoBackground;

	protected bool didRecord = false;
	
	public bool relayoutEachFrame = false;

	public GameObject indicatorDotParent;

	/// <summary>
	/// Holds one material per child of indicatorDotParent. FindTheDots fills it and UpdateDots
	/// recolors it every frame in note mode.
	/// </summary>
	Material[] dotMaterials;
	/// <summary>
	/// indicatorDotParent is expected to hold exactly this many children: FindTheDots writes one
	/// slot per child and UpdateDots reads every slot.
	/// </summary>
	public const int DOT_COUNT = 48;

	public bool listeningModeManual { get { return listeningMode == LISTENING_MODE_MANUAL; } }

	public bool smartFingeringHideCharts = false;

	public bool showingSmartFingeringHint = false;

	/// <summary>
	/// The array is allocated in both modes; in tab mode the dot row is hidden instead of filled.
	/// </summary>
	public void FindTheDots() {
		dotMaterials = new Material[DOT_COUNT];
		if(NoteMode()) {
			int i = 0;
			foreach (Transform dotT in indicatorDotParent.transform) {
				dotMaterials[i] = dotT.GetComponent<Renderer>().material;
				i++;
			}
		}
		else {
			indicatorDotParent.SetActive(false);
		}
	}

	bool _loopMode = false;

	/// <summary>
	/// A playing intro clip counts as open UI too, so DrawGUI hides all controls until the clip
	/// ends.
	/// </summary>
	public bool SomeKindOfUIIsOpen() {
		
		return 
			SingletonDialog<MsgBox>.i.isOn 
			|| SingletonDialog<EchoOptionsDialog>.i.isOn
			|| SingletonDialog<EchoGameTweakDialog>.i.isOn
			|| specialAudioClipForIntro.isPlaying
			|| helpUI.isOpen();
	}

	public bool loopMode{ get { return _loopMode; } set { _loopMode=value; } }

	bool menuExists;

	/// <summary>
	/// Uses GUI.Button and GUI.Label, so it has to be called during a Unity OnGUI pass. Later
	/// buttons in the frame can read the swallow flag set by earlier ones.
	/// </summary>
	public void DrawGUI()
	{
		GUI.depth = 10;
		

		// Returns before drawing anything while a dialog, the intro clip or help is active, or
		// when the main menu exists and reports an open amount under 0.5. In all of those cases
		// input is swallowed for the frame.
		if(SomeKindOfUIIsOpen() || (menuExists && SingletonScript<MainMenuManager>.i.MenuOpenAmount() < 0.5f)) {
			InputManager.swallowInput = true;
			return;
		}

		// Appended to style names, so "Loop" becomes "LoopSubdued" when subdued colors are on.
		string suffixString = SingletonScript<BuildMode>.i.useSubduedColors ? "Subdued" : "";

		bool isNoteMode = NoteMode();

		GUI.skin = skin;

		ScalableUI.ScaleGUIToCenter();

		// Editor-only overlay that shows the last native warning until "Hide until next error"
		// clears it.
		if(Application.isEditor) {
			
			if(NativeCodeManager.mostRecentWarning != null) {
				
				int borderSize = 30;
				Rect r = new Rect(borderSize, 400, ScalableUI.baseWidth - borderSize * 2, 300);
				GUI.DrawTexture(r, vignette);

				borderSize = 50;
				r = new Rect(borderSize, 400, ScalableUI.baseWidth - borderSize * 2, 300);
				GUI.Label(r, "Check your console for errors and warnings:");

				borderSize = 60;
				r = new Rect(borderSize, 460, ScalableUI.baseWidth - borderSize * 2, 300);
				GUI.Label(r, NativeCodeManager.mostRecentWarning);

				if(GUI.Button(new Rect(ScalableUI.baseWidth - 5f - 30f - 300, 645f, 300f, 50f), "Hide until next error")) {
					NativeCodeManager.mostRecentWarning = null;	
				}
			}

		}

		// Tab mode only: toggles the pitch-analysis graph and its pause and derivative controls.
		if(!isNoteMode) {

			if(GUI.Button(new Rect(5f, ScalableUI.baseHeight - 5f - 40f, 100f, 40f), "Graph")) {

                SingletonScript<BuildMode>.i.NNDisplayMode = !SingletonScript<BuildMode>.i.NNDisplayMode;
                SingletonScript<PitchDetectionManager>.i.ActivateNNGraph(SingletonScript<BuildMode>.i.NNDisplayMode);
            }
			if(SingletonScript<BuildMode>.i.NNDisplayMode) {
				if(GUI.Button(new Rect(5f + 105f, ScalableUI.baseHeight - 5f - 40f, 100f, 40f), "Pause")) {
					SingletonScript<NNGraphDrawer>.i.PausePlay();
				}
				if(GUI.Button(new Rect(210 + 10f, ScalableUI.baseHeight - 5f - 40f, 100f, 40f), "Deriv")) {
					SingletonScript<NNGraphDrawer>.i.drawDerivative = !SingletonScript<NNGraphDrawer>.i.drawDerivative;
				}
				GUI.Label(new Rect(0, ScalableUI.baseHeight - 320f - 20, ScalableUI.baseWidth, 40f), "Yellow: Amplitude, Pink: Analysis Output, Blue: new strum, White: new strum before old one ended, Black: note ended, Green: Note successful", "Font10");
            }
		}

		bool swallow = false;
		float buttonHeight = 80f;
		
		float buttonWidth = 250f;

		// Anchors the skip button to the bottom-right corner. With buttonEdgeSpacing 85, x = width
		// - 85 - 80 - 250 - 15 = width - 430 and y = height - 85 - 120 = height - 205.
		float buttonX = (ScalableUI.baseWidth - buttonEdgeSpacing) - 80f - buttonWidth - 15f;
		float buttonY = (ScalableUI.baseHeight - buttonEdgeSpacing) - (buttonHeight + 40f);

		// Moves 3 per second toward 1 while a skip is offered and toward 0 otherwise, so a full
		// fade takes about a third of a second. Clamp01 keeps it in range.
		skipNoteButtonFadeInTime = Mathf.Clamp01(skipNoteButtonFadeInTime  + (SingletonScript<PitchDetectionManager>.i.ShowSkip ? 3f : -3f) * Time.deltaTime);

		GUI.color = new Color(1f, 1f, 1f, skipNoteButtonFadeInTime);

		// Because of && short-circuiting, Button is not called at all while the opacity is 0, so a
		// fully faded button is neither drawn nor clickable.
		if(!SingletonScript<BuildMode>.i.UsesKeyboard()
			&& skipNoteButtonFadeInTime > 0
			&& Button(new Rect(buttonX, buttonY, buttonWidth, buttonHeight), "Skip Note")) {
			// Blocks a page-indicator click in the same frame from also moving the page.
			swallow = true;
			SingletonScript<PitchDetectionManager>.i.MarkTabIncorrect();
			SingletonScript<PitchDetectionManager>.i.SkipNote();
		}

		GUI.color = Color.white;


		if(NativeCodeManager.DEBUG_MODE) {
			GUI.Label(new Rect(5, 55, 900, 100), "[Filename] " + currentSong.filename + " " + SingletonScript<BuildMode>.i.currentInstrument.ToString() + " - " + gameMode.ToString(), "Font25LeftTop");
			if(Button(new Rect(5, 90, 50, 50), "->")) {
                SingletonScript<PitchDetectionManager>.i.MarkTabCorrect();
				SingletonScript<PitchDetectionManager>.i.MarkNoteCorrect();
				SingletonScript<PitchDetectionManager>.i.SkipNote();
			}

			// The measure is the tick count divided by ticks per measure, truncated; for example
			// tick 200 with 96 ticks per measure gives measure 2.
			string tickCount = " tick: " + GetCurrentNoteTickCount() + " measure: " + ((int)(GetCurrentNoteTickCount() / currentSong.ticksPerMeasure));

			if(isNoteMode) {
				SongParser.Note cNote = SingletonScript<PitchDetectionManager>.i.GetCurrentNote();
				GUI.Label(new Rect(60, 90, 900, 100), "[NTP] " + (cNote == null ? "Null" : cNote.ToString())+ tickCount, "Font25LeftTop");
			}
			else {
				SongParser.Tab cTab = SingletonScript<PitchDetectionManager>.i.GetCurrentTab();
				GUI.Label(new Rect(60, 90, 900, 100), "[Tab] " + (cTab == null ? "Null" : cTab.ToString()) + tickCount, "Font25LeftTop");
			}
		}


		int pageCount = GetPageCount();
		int currentPage = GetCurrentPage();

		// The local shadows the field: it is the step between indicators, the width plus the gap
		// (35 + 3 = 38 with the defaults).
		float pageIndicatorSpacing =  this.pageIndicatorX + this.pageIndicatorSpacing;

		// With more than 40 pages, the row slides so the current page stays in view. For example,
		// with 50 pages leftBookend is 5 and rightBookend is 45. Page 2 gives a delta of 3 and
		// shifts the row right by 3 × 38 = 114; page 48 shifts it left by 114. Pages 5 to 45 cause
		// no shift.
		int PAGES_TO_SHOW = 40;
		float shiftAmount = 0;
		if(pageCount > PAGES_TO_SHOW) {
			int leftBookend  = (pageCount - PAGES_TO_SHOW) / 2;
			int rightBookend = pageCount - leftBookend;

			int delta = 0;
			if(currentPage < leftBookend) {
				delta = (leftBookend - currentPage);
			}
			if(currentPage > rightBookend) {
				delta = -(currentPage - rightBookend);
			}

			shiftAmount = delta * pageIndicatorSpacing;
		}

		// Centers the row on centerOfPageIndicator.x. For example, 10 pages with a 38 step start
		// at cx - 190 before any shift.
		float pageIndicatorX = centerOfPageIndicator.x + shiftAmount - pageIndicatorSpacing * pageCount/ 2;

		for (int i = 0; i < pageCount; i++) {
			// The current page gets the open texture; every fifth indicator (i = 4, 9, 14 …) gets
			// its own marker.
			Texture2D t = i == currentPage ? pageIndicatorOpen : ( i % 5 == 4 ? pageIndicatorEveryFifth : pageIndicatorClosed );
			// Button is evaluated first, so the indicator still draws and ticks when swallow is
			// true; only the jump is skipped.
			if (Button(new Rect(pageIndicatorX + i * pageIndicatorSpacing, this.centerOfPageIndicator.y, this.pageIndicatorX, this.pageIndicatorY), t, "UnityDefault") && !swallow) {
				SetPage(i);
			}
		}

		// The slider works on the square root of the threshold and squares the result back. For
		// example, a threshold of 0.25 shows as 0.5, and the 0.3 to 1.5 slider range covers
		// thresholds 0.09 to 2.25. Both the threshold manager and BuildMode receive the new
		// values.
		if(NativeCodeManager.DEBUG_MODE && isNoteMode) {
			float exp = 2f;
			float z = Mathf.Pow(SingletonScript<PitchThresholdManager>.i.threshold, 1f/exp);
			z = GUI.HorizontalSlider(new Rect(10, ScalableUI.baseHeight - 70, 500, 40), z, 0.3f, 1.5f);
			SingletonScript<PitchThresholdManager>.i.threshold = Mathf.Pow(z, exp);
            SingletonScript<BuildMode>.i.listeningThreshold = Mathf.Pow(z, exp);
			GUI.Label(new Rect(510, ScalableUI.baseHeight - 70 - 20, 400, 40), "Thresh: " + String.Format("{0:0.00000}", SingletonScript<PitchThresholdManager>.i.threshold), "Font25Left");
            float zMin = SingletonScript<PitchThresholdManager>.i.threshMinFactor;
            zMin = GUI.HorizontalSlider(new Rect(10, ScalableUI.baseHeight - 95, 500, 40), zMin, 0f, 0.5f);
            SingletonScript<PitchThresholdManager>.i.threshMinFactor = zMin;
            SingletonScript<BuildMode>.i.listeningMinFactorThreshold = zMin;
            GUI.Label(new Rect(510, ScalableUI.baseHeight - 95 - 20, 400, 40), "Thresh Min Coeff: " + String.Format("{0:0.0000}", SingletonScript<PitchThresholdManager>.i.threshMinFactor), "Font25Left");
		}

		GUI.Label(new Rect(10, 10, ScalableUI.baseWidth-10, 100), currentSong.title, "Font35LeftBlack");
		float buttonSize = this.buttonSize;
		float buttonSize_Y = this.buttonSize;
		// Width of one toolbar slot; buttons sit at whole or fractional multiples of it from the
		// right edge. With the defaults 80 + 85 = 165, Forward sits at width - 2 × 165 - 85.
		float buttonTotal = buttonSize + buttonSpacing;


		if(NativeCodeManager.DEBUG_MODE && Button(new Rect(ScalableUI.baseWidth - 8.5f * buttonTotal - gearDX, 3f, 100f, 60f), "Tweak")) {
			SingletonDialog<EchoGameTweakDialog>.i.SetDefaults(displayMode, listeningMode);
			SingletonDialog<EchoGameTweakDialog>.i.Activate();
		}

		if(gameMode == SingletonPAGGameScript.GameMode.SongMode) {

			if(Button(new Rect(ScalableUI.baseWidth - 6f * buttonTotal - buttonEdgeSpacing, offY, buttonSize, buttonSize_Y), "", loopMode ? "LoopActive" : ("Loop" + suffixString))) {
				loopMode = !loopMode;
			}
			// The record button is hidden in manual listening mode and when the song sets either
			// logo flag.
			if(!listeningModeManual && !currentSong.showHalLeonardLogo && !currentSong.showAlfredLogo) {
				bool isRecording = SingletonScript<UnityFFT>.i.isRecording || PitchDetectionManager.recordingAudio;
				string styleRecord = isRecording ? "RecordGlow" : "Record";
				if(Button(new Rect(ScalableUI.baseWidth - 7.2f * buttonTotal - buttonEdgeSpacing, offY, buttonSize, buttonSize_Y), "", styleRecord)) {
					didRecord = true;
					// UnityFFT listens only on Android; elsewhere the native detector records.
					if(Application.platform == RuntimePlatform.Android) SingletonScript<UnityFFT>.i.ToggleRecording();
					else SingletonScript<PitchDetectionManager>.i.ToggleRecording();
				}
			}
			if(Button(new Rect(ScalableUI.baseWidth - 5.0f * buttonTotal - buttonEdgeSpacing, offY, buttonSize, buttonSize_Y), "", "Reverse" + suffixString)) {
				BackToStart();
			}
			if(Button(new Rect(ScalableUI.baseWidth - 4.0f * buttonTotal  - buttonEdgeSpacing, offY, buttonSize, buttonSize_Y), "", "Backwards" + suffixString)) {
				// Manual listening steps back a whole page; otherwise the step comes from
				// BackOnePartialLine.
				if(listeningModeManual) BackOneFullPage();
				else                    BackOnePartialLine();
			}
			if(Button(new Rect(ScalableUI.baseWidth - 3.0f * buttonTotal - buttonEdgeSpacing, offY, buttonSize, buttonSize_Y), "", notePlayer.isPlaying() ? ("Pause" + suffixString) : ("Play" + suffixString))) {
				Debug.Log ("Pushed GUI PausePlay Button");
				notePlayer.PausePlay();
			}
			if(Button(new Rect(ScalableUI.baseWidth - 2.0f * buttonTotal - buttonEdgeSpacing, offY, buttonSize, buttonSize_Y), "", "Forward" + suffixString)) {
				if(listeningModeManual) ForwardOnePage();
				else                    ForwardOnePage();
			}
			// Pauses playback before opening options, so the song does not run on behind the
			// dialog.
			if(Button(new Rect(ScalableUI.baseWidth - 1.0f * buttonTotal- gearDX - buttonEdgeSpacing, offY - gearDY, 80, 80), SingletonScript<BuildMode>.i.useSubduedColors ? gearIconSubdued : gearIcon, null)) {
				notePlayer.Pause ();
				SingletonDialog<EchoOptionsDialog>.i.SetDefaults(displayMode, listeningMode);
				SingletonDialog<EchoOptionsDialog>.i.Activate();
				FlurryAnalytics.logEvent("OpenedOptionsMenu", false);
			}
		}
		else {
			// In lesson and history modes only help, back and restart are offered at the top.
			if(Button(new Rect(ScalableUI.baseWidth - 1.0f * buttonTotal - buttonEdgeSpacing + 10, offY - gearDY + 5, 70, 70), "?")) {
				ShowHelpDialog(gameMode == GameMode.SongMode);
			}
			if(Button(new Rect(ScalableUI.baseWidth - 2.0f * buttonTotal - buttonEdgeSpacing, offY, buttonSize, buttonSize_Y), "", "Backwards" + suffixString)) {
				BackOnePartialLine();
			}
			if(Button(new Rect(ScalableUI.baseWidth - 3.0f * buttonTotal - buttonEdgeSpacing, offY, buttonSize, buttonSize_Y), "", "Reverse" + suffixString)) {
				BackToStart();
			}

		}


		float doneWidth = 120f;
		float doneHeight = 80f;
		float doneX = (ScalableUI.baseWidth - buttonEdgeSpacing) - doneWidth;
		float doneY = (ScalableUI.baseHeight - buttonEdgeSpacing) - doneHeight;

		// Done appears only outside SongMode; what finishing does is left to the subclass's
		// FinishEchoGame.
		if(gameMode!=SingletonPAGGameScript.GameMode.SongMode &&Button(new Rect(doneX, doneY, doneWidth, doneHeight), "Done")) {
			FinishEchoGame (false);	
		}


		// The Hint button shows when smart fingering has hidden the charts and no hint is
		// currently up.
		bool showSmartFingerChartHint = smartFingeringHideCharts && !showingSmartFingeringHint;

		if(showSmartFingerChartHint) {
			buttonHeight = 80f;
			buttonWidth = 160f;
			buttonX = (ScalableUI.baseWidth - buttonWidth) / 2;
			buttonY = 320;

			if (Button(new Rect(buttonX, buttonY, buttonWidth, buttonHeight * 1.5f), "Hint")) {
				SongParser.Note n = SingletonScript<PitchDetectionManager>.i.GetCurrentNote();
				// A rest (or a tie continuation when charts are combined) has no chart to show.
				showingSmartFingeringHint = n != null && n.fingerChart != null;
				if(showingSmartFingeringHint) {
					Debug.Log("Current hint note is: " + n);
					n.fingerChart.gameObject.SetActive(true);
					// The chart is shown for 2 seconds, then hidden again. Resetting the flag
					// brings the Hint button back.
					this.AddDelayed(2f, () => { 
						n.fingerChart.gameObject.SetActive(false);
						showingSmartFingeringHint = false;
					});
				}
				else {
					Debug.Log("No current note");
				}
				// For guitar-chart instruments the fingering indicator is also requested, whether
				// or not a note was found.
				if(SingletonScript<BuildMode>.i.CurrentInstrumentGuitarChart()) {
					PAGNotesManager.i.guitarFingeringManager.ShowIndicatorForCurrentNote(false);
				}
			}

			buttonHeight = 80f;
			buttonWidth = 300f;
			buttonX = (ScalableUI.baseWidth - buttonWidth) / 2;
			
			// Placed 1.7 button heights below the hint, at y = 320 + 136 = 456.
			if (Button(new Rect(buttonX, buttonY + buttonHeight * 1.7f, buttonWidth, buttonHeight), "Restore Finger Charts")) {
				PAGNotesManager.i.SmartFingeringChartState(false);
			}
		}

		GUI.color = Color.white;
	}



	/// <summary>
	/// Scores a finished or abandoned run and returns the fraction correct from 0 to 1, not a
	/// percent. TallyCorrects runs first and marks every unsuccessful note as incorrect, so the
	/// per-type counts below agree with it. It also updates lifetime history, leaderboards,
	/// achievements and analytics.
	/// </summary>
	public float CalculateScoreResults(bool reachedEndOfSong)
	{
		// Without a song it returns 0 and touches no history.
		if(currentSong == null) return 0;
		
		int totalNotations = currentSong.CountScorableNotations();
		int totalCorrect = TallyCorrects();
		
		int corrects = SingletonScript<HistoryManager>.i.GetLifetimeCorrects();
		corrects += totalCorrect;
		
		SingletonScript<HistoryManager>.i.SetLifetimeCorrect(corrects);

		// Real time since PreStart, so it is not affected by Time.timeScale.
		float timePlayed = Time.realtimeSinceStartup - songStartTime;
		bool gaveUp = !reachedEndOfSong;
		
		// Month-day-two-digit-year and a 12-hour clock with AM/PM, stored as text in the song
		// history.
		string date = String.Format("{0:MM-dd-yy}", DateTime.Now);
		string time = String.Format("{0:h:mm:ss tt}", DateTime.Now);
		
		currentSong.songHistory.SongFinished(totalCorrect, date, time, timePlayed, gaveUp);
		
		// Uses >=, so a run equal to the best recorded score also counts as a new high score.
		bool NEW_HIGH_SCORE = totalCorrect >= currentSong.songHistory.GetBestCorrectNotes();
		if(NEW_HIGH_SCORE) {			
			currentSong.songHistory.MarkNewHighScore();		
			Debug.Log("New high score for " + currentSong.title + "! Score was: " + totalCorrect);
			
			currentSong.RecordTotalNotes(totalNotations);
			// The achievement takes a percent from 0 to 100; for example, 45 of 60 gives 75.
			float p = ((float)100 * totalCorrect)/ ((float)totalNotations);
			SingletonScript<GameCenterManager>.i.SetAchievementProgress(currentSong.filename + StoreKitDelegate.suffix, p);
		}

		StoreKitDelegate.SubmitLeaderboardTotalNotes(corrects);
		StoreKitDelegate.SubmitLeaderboardBestStreak(SingletonScript<HistoryManager>.i.GetBestStreakEver());

		// Only a run with every scorable notation correct marks the song as beaten.
		if(totalCorrect >= totalNotations) {
			Debug.Log("Got all the notes for song " + currentSong.title);
			currentSong.SetHasBeatSong(1);
			SingletonScript<HistoryManager>.i.CountAndSubmitSongsBeaten();
		}
		
		Dictionary<string, int> totals = new Dictionary<string, int>();
		Dictionary<string, int> corrected = new Dictionary<string, int>();
		
		// Groups non-silent notations by type name. After TallyCorrects every notation not counted
		// correct has playedIncorrectly set, so corrected[type] is that type's correct count.
		foreach(SongParser.Notation notation in currentSong.notations) {
			if(notation.isSilent()) continue;
			
			string type = notation.NotationName();
			
			if(!totals.ContainsKey(type)) totals[type] = 0;
			if(!corrected.ContainsKey(type)) corrected[type] = 0;
			
			totals[type]++;
			if(!notation.playedIncorrectly) corrected[type]++;
		}
		
		
		int correctTotal = 0;
		int total = 0;
		foreach(string type in totals.Keys) {
			int pc = totals[type];
			int pg = corrected[type];
			total += pc;
			correctTotal += pg;
			// Saved as "correct / total", for example "7 / 9".
			string record = pg + " / " + pc;
			currentSong.songHistory.AddSingleNoteRecord(type, record);
		}
		
		float percentageCorrect = ((float)correctTotal)/ ((float)total);
		
		Dictionary<string, string> flurryParams = new Dictionary<string, string>();
		flurryParams["song"] = "" + currentSong.filename;
		flurryParams["corrects"] = "" + totalCorrect;
		flurryParams["percentageCorrect"] = "" + percentageCorrect;
		flurryParams["perfect"] = "" + (correctTotal == total);
		// The mode is read from the static parentInstance, not from this object.
		flurryParams["mode"] = "" + parentInstance.gameMode.ToString();
		FlurryAnalytics.logEventWithParameters("PlayAlong Win", flurryParams, false);
		
		// Called after all per-type records are added.
		currentSong.songHistory.EndRecord();

		return percentageCorrect;
	}

	/// <summary>
	/// Counts non-silent notations that were played correctly and never incorrectly, and reports
	/// each incorrect or correct note to HistoryManager along the way. Every notation that does not
	/// count, including ones never attempted, gets playedIncorrectly set. This changes the song's
	/// state, so it belongs to a single scoring pass.
	/// </summary>
	public int TallyCorrects()
	{
		int total = 0;

		foreach(SongParser.Notation cNote in currentSong.notations) {
			if(cNote.isSilent()) continue;

			if(cNote.playedIncorrectly) {
				SingletonScript<HistoryManager>.i.AddIncorrectNote();
			}

			if(!cNote.playedIncorrectly && cNote.playedCorrectly) {
				SingletonScript<HistoryManager>.i.AddConsecutiveCorrectNote();
				total++;
			}
			else {
				cNote.playedIncorrectly = true;
			}
		}

		return total;
	}
		

	/// <summary>
	/// Per-frame order: recolor dots, advance playback, then move the staff, but only while the
	/// NotePlayer singleton is playing.
	/// </summary>
	void Update()
	{
		if(finished) {
			return;
		}

		if(NoteMode()) {
			UpdateDots();
		}

		// Unity's object test skips this when the field is unassigned or the player has been
		// destroyed.
		if(notePlayer) notePlayer.UpdatePlaying();

		if(SingletonScript<NotePlayer>.i.isPlaying()) {
			UpdateStaffPosition();
		}

		// While the flag is set, the subclass layout runs again every frame.
		if(relayoutEachFrame) {
			SetAndLayoutSong(currentSong);
		}


	}

	/// <summary>
	/// Converts a staff distance to seconds. For example, 200 units at 100 units per second adds 2
	/// s. Unlike SetPage, the result is not clamped to the song length.
	/// </summary>
	public void AddDistance(float d)
	{
		float s = d/xPerSecond();

		float v = SingletonScript<TimeManager>.i.GetTime() + s;
		SingletonScript<TimeManager>.i.SetTime(v);
		UpdateStaffPosition();
	}

	public int GetCurrentNoteTickCount()
	{
		float t = SingletonScript<TimeManager>.i.GetTime();
		// Truncates: 1.9 s at 0.5 s per tick gives tick 3.
		return (int) (t / currentSong.secondsPerNoteTick);
	}

	public void BackToStart()
	{
		SingletonScript<TimeManager>.i.SetTime(0);
		UpdateStaffPosition();
	}

	/// <summary>
	/// Subtracting 0.1 before rounding up makes the step depend on where you are in the page. At
	/// page 2.5, ceil(2.4) - 1 = 2, which is the start of the current page. At page 2.05,
	/// ceil(1.95) - 1 = 1, so near the start of a page it goes to the previous one.
	/// </summary>
	public void BackOnePartialLine(int lines = 1)
	{
		float page = GetCurrentPageAsFloat();
		float grace = .1f;
		SetPage(Mathf.CeilToInt(page - grace) - 1);
	}

	public void BackOneFullPage()
	{
		float page = GetCurrentPageAsFloat();
		// Always lands one page start back: 2.5 and 2.0 both go to page 1.
		SetPage(Mathf.FloorToInt(page) - 1);
	}

	/// <summary>
	/// Turns a page index into seconds and seeks there, resetting the playing note so playback
	/// restarts from the new time. For example, if a page holds 384 ticks at 0.01 s per tick, page
	/// 2 maps to 7.68 s. A negative page clamps to 0 and a page past the end clamps to the song's
	/// last tick.
	/// </summary>
	public void SetPage(int page)
	{
		// Ticks per page: measures per line times ticks per measure times lines per page.
		int ticksPerPage = MusicDrawerSingleton.MEASURES_PER_LINE * currentSong.ticksPerMeasure * GetLinesPerPage();
		float amountPerPage = ticksPerPage * currentSong.secondsPerNoteTick;
		// The 0.001 s nudge puts the time just past the boundary, so rounding down in
		// GetCurrentPage lands on the target page rather than the one before.
		float grace = .001f;
		float time = (page * amountPerPage);

		time = Mathf.Clamp(time + grace, 0, currentSong.totalTicks.f * currentSong.secondsPerNoteTick);
		SingletonScript<TimeManager>.i.SetTime(time);
		SingletonScript<NotePlayer>.i.ResetPlayingNote(false);

		UpdateStaffPosition();
	}

	public bool UseBigFingeringChart()
	{
		// True only for the chart display modes, and never on keyboard or guitar-chart
		// instruments.
		return (displayMode == SingletonPAGGameScript.DISPLAY_MODE_ALWAYS_CHART || displayMode == SingletonPAGGameScript.DISPLAY_MODE_SMART_FINGERINGS) && !(SingletonScript<BuildMode>.i.CurrentInstrumentGuitarChart() || SingletonScript<BuildMode>.i.UsesKeyboard());
	}

	public virtual int GetLinesPerPage()
	{
		// Chart modes show 1 line per page, staff-only 3, and note names or any other value 2.
		// Page size, page count and page position all scale with this.
		if(displayMode == SingletonPAGGameScript.DISPLAY_MODE_ALWAYS_CHART || displayMode == SingletonPAGGameScript.DISPLAY_MODE_SMART_FINGERINGS) return 1;
		if(displayMode == SingletonPAGGameScript.DISPLAY_MODE_STAFF_ONLY) return 3;
		return 2;
	}

	public void ForwardOnePage()
	{
		// Adding 0.01 absorbs float error, so 1.995 is treated as page 2 and the jump goes to page
		// 3.
		float page = GetCurrentPageAsFloat() + .01f;
		SetPage(Mathf.FloorToInt(page) + 1);
	}

	public int GetPageCount()
	{
		float c = currentSong.totalTicks.f / (MusicDrawerSingleton.MEASURES_PER_LINE * currentSong.ticksPerMeasure * GetLinesPerPage());
		// Rounds up, so a partial last page counts: 1000 ticks at 384 per page gives 3 pages.
		return Mathf.CeilToInt(c);
	}

	/// <summary>
	/// Elapsed time divided by seconds per page; page 0 starts at time 0.
	/// </summary>
	public float GetCurrentPageAsFloat()
	{
		float a = SingletonScript<TimeManager>.i.GetTime();
		float b = MusicDrawerSingleton.MEASURES_PER_LINE * currentSong.ticksPerMeasure * currentSong.secondsPerNoteTick;
		float c = b * GetLinesPerPage();
		return  a / c;
	}

	public int GetCurrentPage()
	{
		// The fudge amount is added before rounding down, so a time just short of a boundary
		// already counts as the next page.
		return Mathf.FloorToInt(GetCurrentPageAsFloat() + NotePlayer.FUDGE_TIME_AMOUNT);
	}

	/// <summary>
	/// Order matters: reset time, place the staff at distance 0, pause, then snap without
	/// animation.
	/// </summary>
	public void RewindAndUpdate()
	{
		Rewind();
		SingletonPAGGameScript.parentInstance.UpdateStaffPosition(0);
		SingletonScript<NotePlayer>.i.Pause();
		SingletonPAGGameScript.parentInstance.UpdateStaffPositionInstantly();
	}

	public void Rewind()
	{
		SingletonScript<TimeManager>.i.SetTime(0);
	}

	public void DrawOvertoneDot(int harmonic, float size, float ntp, int start)
	{
		// Semitones above the fundamental, 12·log2(harmonic): harmonic 2 gives 12, harmonic 3
		// about 19.02. The dot is placed that many slots to the right and sits on the 740
		// baseline.
		float overtonePos = (12f * Mathf.Log (harmonic)) / Mathf.Log(2);
		float x = 0;
		Rect r = new Rect(x + (ntp + overtonePos - start) * size, 740f - size, size, size);
		GUI.DrawTexture(r, dotOpen);
	}

	public void DrawDot(float d, float size, float xStart)
	{
		// The dot shrinks as d grows: 0 gives 25, 12 gives 20, and 60 or more gives 0. It is
		// centered in a slot of width size.
		float maxSize = Mathf.Max(0, (5 - (d / 12)) * 5);
		GUI.DrawTexture(new Rect(xStart + (size - maxSize)/2, 740f - maxSize, maxSize, maxSize), dotOpen);
	}

	/// <summary>
	/// Wraps GUI.Button. A click marks the frame's input as swallowed and plays the menu tick. A
	/// null style uses the skin's default button style.
	/// </summary>
	public bool Button(Rect r, Texture2D name, string style = null)
	{
		if(style == null ? GUI.Button(r, name) : GUI.Button(r,name, style)) {
			InputManager.swallowInput = true;
			SingletonScript<SoundEffectManager>.i.PlayMenuTick();
			return true;
		}

		return false;
	}

	/// <summary>
	/// Text version of the texture overload above, with the same swallow and tick behavior.
	/// </summary>
	public bool Button(Rect r, string name, string style = null)
	{
		if(style == null ? GUI.Button(r, name) : GUI.Button(r,name,style)) {
			InputManager.swallowInput = true;
			SingletonScript<SoundEffectManager>.i.PlayMenuTick();
			return true;
		}

		return false;
	}

	public static bool NoteMode()
	{
		// Matches the exact type only, so a class derived from PAGNotesManager counts as tab mode.
		// A null parentInstance throws here.
		return parentInstance.GetType() == typeof(PAGNotesManager);
	}

	public void UpdateDots()
	{
		// Offsets into the pitch colors by the instrument's first note number plus its transpose,
		// so dot i shows the color at index key + i. The color array needs at least key +
		// DOT_COUNT entries.
		int key = SingletonScript<BuildMode>.i.CurrentInstrumentFirstNN() + SingletonScript<BuildMode>.i.InstrumentSoundsVsWrittenTranspose();
		Color[] colorIndicators = SingletonScript<PitchDetectionManager>.i.coloredNoteIndicators;

		for(int i = 0; i < DOT_COUNT; i++) {
			dotMaterials[i].color = colorIndicators[i + key];
		}
	}

	public void SongHasBeenChosen(SongParser.Song s, int displayMode)
	{
		// Set before layout so the subclass lays out with the new lines per page.
		this.displayMode = displayMode;

		SetAndLayoutSong(s);
	}

	public virtual void ConsiderHidingViaSmartCharts() { }

	public virtual void SetAndLayoutSong(SongParser.Song s){}
	public virtual void FinishEchoGame(bool win)
	{
	}

	public bool IsFinished()
	{
		return finished;
	}

	/// <summary>
	/// The single active game screen. The static helpers and scoring code read it, but it is not
	/// assigned anywhere in this class.
	/// </summary>
	public static SingletonPAGGameScript parentInstance;
}
