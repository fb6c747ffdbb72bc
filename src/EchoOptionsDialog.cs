/*
 * An in-game options dialog for the running song. OnActivating sizes the window and seeds the
 * tempo from the current song. DoWindow draws an optional mute section and listening-mode choices;
 * for songs without tabs it adds display-mode choices (unless the instrument uses a keyboard) and
 * a transpose slider bounded by the instrument's fingering range. It always draws a tempo slider
 * and a row of Help, Defaults, End Song and OK buttons. The mode choices and tempo stay local
 * until OK writes them into the reload context and the song. Transpose and mute changes go
 * straight into BuildMode as they are made.
 */
using UnityEngine;
using System.Collections.Generic;

public class EchoOptionsDialog : SingletonDialog<EchoOptionsDialog>
{
	int displayMode = 0;
	int listeningMode = 0;

	public float bottomButtonY = 0;
	/// <summary>
	/// Gap in pixels between rows and buttons; it is also used to shrink the window.
	/// </summary>
	const float spacing = 10;

	public float tempoOverride = 0;
	
	public HelpForDifferentInstrumentsUI helpUI;

	#region Public Variables
	public int width = 690;	// Width of dialog window
	public int height = 410; 	// Height of dialog window

	public float w = 300, h = 40;	// Width and height of layout unit
	#endregion
	protected override void OnStart ()
	{
		activateDuration = 0.85f;
		deactivateDuration = 0.35f;
	}
	
	/// <summary>
	/// Each removed row takes (int)(h - spacing) = 30 pixels. Hiding the mute section removes 60,
	/// and a keyboard instrument removes 90, so with both the height is 410 - 60 - 90 = 260. The
	/// window is re-centered for that height while its width stays fixed.
	/// </summary>
	private void calculateWindow()
	{
		int win_Height = height;
		if(!showAccompanyment)
		{
			win_Height -= (int)(h - spacing) * 2;
		}
		if(SingletonScript<BuildMode>.i.UsesKeyboard())
		{
			win_Height -= (int)(h - spacing) * 3;
		}

		// Calculate window location, centered on screen
		float windowLeft = (ScalableUI.baseWidth - width) / 2f;
		float windowTop = (ScalableUI.baseHeight - win_Height) / 2f;
		windowRect = new Rect(windowLeft, windowTop, width, win_Height);
	}

	bool showAccompanyment = false;
	/// <summary>
	/// The window is sized here before DoWindow draws, so it matches the current instrument.
	/// </summary>
	protected override void OnActivating ()
	{
		helpUI.ConsiderOpeningHelpOnLaunch(false);
		calculateWindow ();

		tempoOverride = SingletonPAGGameScript.parentInstance.currentSong.tempo;
		
	}
	public void SetDefaults(int disp, int listenM)
	{
		displayMode = disp;
		listeningMode = listenM;
	}
	
	/// <summary>
	/// While the help UI is open the base OnGUI is skipped, so the dialog is not drawn and its
	/// buttons cannot be pressed.
	/// </summary>
	public override void OnGUI ()
	{
		if(helpUI.isOpen())
			return;
		base.OnGUI ();
	}
	
	protected override void DoWindow (int id)
	{
		SongParser.Song song = SingletonPAGGameScript.parentInstance.currentSong;

		// Every colour carries guiAlpha so the tints fade with the transition; a 0.75 grey marks a
		// muted track or an unselected mode.
		Color origColor = new Color(1,1,1, guiAlpha);
		Color darkenedColor = new Color(.75f,.75f,.75f,guiAlpha);
		
		
		GUI.skin = skin;
		
		float windowOffset = 20;
		float leftstopPoint = 0;
		float x = 40;
		float y = windowOffset;
		
		Color unselectedColor = new Color(0.75f,0.75f,0.75f, guiAlpha);

		// The two mute buttons straddle the centre. With width 690 and w 300, x = 195, so the left
		// button starts at 195 - 150 - 10 = 35 and the right one at 355, ending at 655.
		if(showAccompanyment)
		{
			x = (width - w) / 2;
			GUI.color = origColor;
			GUI.Label(new Rect(x, y+spacing, w, h), "Mute Settings", "Font35");
			y += h+spacing;
			GUI.color = SingletonScript<BuildMode>.i.userMuteMainTrack  ? darkenedColor : origColor;
		 	if(Button(new Rect(x-w/2-spacing,y, w, h), "Main Audio"))
			{
				SingletonScript<BuildMode>.i.userMuteMainTrack = !SingletonScript<BuildMode>.i.userMuteMainTrack;
			}
			GUI.color = SingletonScript<BuildMode>.i.userMuteAccompaniment ? darkenedColor : origColor;
			if(Button(new Rect(x+w/2+spacing,y, w, h), "Accompaniment"))
			{
				SingletonScript<BuildMode>.i.userMuteAccompaniment = !SingletonScript<BuildMode>.i.userMuteAccompaniment;
				
			}
			y += h+spacing;
		}
		// Marks the top of the mode section so that a second column can restart at the same
		// height.
		windowOffset = y; 

		x = 40;
		GUI.color = origColor;
		// Songs with tabs get a single centred listening-mode column and no display-mode choices
		// or transpose slider.
		if(song.HasTabs())
		{
			x = (width - w) / 2;
			GUI.color = origColor;
			GUI.Label(new Rect(x, y+spacing, w, h), "Listening Mode", "Font35");
			y += h+spacing;
			GUI.color = listeningMode == SingletonPAGGameScript.LISTENING_MODE_WAIT ? origColor : unselectedColor ;
			if(Button(new Rect(x,y, w, h), "Wait"))
			{
				listeningMode = SingletonPAGGameScript.LISTENING_MODE_WAIT;
			}
			y += h+spacing;
			GUI.color = listeningMode == SingletonPAGGameScript.LISTENING_MODE_MANUAL ? origColor : unselectedColor ;
			if(Button(new Rect(x,y, w, h), "Manual"))
			{
				listeningMode = SingletonPAGGameScript.LISTENING_MODE_MANUAL;
			}
			
			// This advances by 40 rather than h + spacing (50), which leaves less space below the
			// Manual button.
			y += 40;
			GUI.color = origColor;
		}
		else
		{
			// Keyboard instruments show only the two listening buttons, side by side on one row.
			// The label sits at 40 + 150 + 20 = 210.
			if(SingletonScript<BuildMode>.i.UsesKeyboard())
			{
				leftstopPoint = 0;
				y = windowOffset;

				GUI.color = origColor;
				GUI.Label(new Rect(x + w / 2 + 20, y+spacing, w, h), "Listening Mode", "Font35");
				y += h+spacing;
				GUI.color = listeningMode == SingletonPAGGameScript.LISTENING_MODE_WAIT ? origColor : unselectedColor ;
				if(Button(new Rect(x+20,y, w, h), "Wait"))
				{
					listeningMode = SingletonPAGGameScript.LISTENING_MODE_WAIT;
				}
				// 690 - 300 - 40 - 20 = 330, the right-hand button's left edge.
				x = width - w - 40 - 20;
				GUI.color = listeningMode == SingletonPAGGameScript.LISTENING_MODE_MANUAL ? origColor : unselectedColor ;
				if(Button(new Rect(x,y, w, h), "Manual"))
				{
					listeningMode = SingletonPAGGameScript.LISTENING_MODE_MANUAL;
				}
				y += h+spacing;
				// Adds a third of a row (50 / 3 ≈ 16.7) of extra space below the buttons.
				y += (h+spacing) /3;
				GUI.color = origColor;

            }
			else
			{		
				// Display mode goes in a left column at x = 40 and listening mode in a right
				// column at x = 690 - 340 = 350; both columns start at windowOffset.
				GUI.Label(new Rect(x, y+spacing, w, h), "Display Mode", "Font35");
				y += h+spacing;
				GUI.color = displayMode == SingletonPAGGameScript.DISPLAY_MODE_SMART_FINGERINGS ? origColor : unselectedColor ;
				if(Button(new Rect(x,y, w, h), "Smart Charts"))
				{
					displayMode = SingletonPAGGameScript.DISPLAY_MODE_SMART_FINGERINGS;
				}
				
				y += h+spacing;
				GUI.color = displayMode == SingletonPAGGameScript.DISPLAY_MODE_ALWAYS_CHART ? origColor : unselectedColor ;
				if(Button(new Rect(x,y, w, h), "Finger Charts On"))
				{
					displayMode = SingletonPAGGameScript.DISPLAY_MODE_ALWAYS_CHART;
				}
				y += h+spacing;
				GUI.color = displayMode == SingletonPAGGameScript.DISPLAY_MODE_NOTE_NAMES ? origColor : unselectedColor ;
				if(Button(new Rect(x,y, w, h), "Note Names"))
				{
					displayMode = SingletonPAGGameScript.DISPLAY_MODE_NOTE_NAMES;
				}
				y += h+spacing;
				GUI.color = displayMode == SingletonPAGGameScript.DISPLAY_MODE_STAFF_ONLY ? origColor : unselectedColor ;
				if(Button(new Rect(x,y, w, h), "Staff Only"))
				{
					displayMode = SingletonPAGGameScript.DISPLAY_MODE_STAFF_ONLY;
				}
				
				y += h+spacing;
				// Records where the left column ends so that later content can start below
				// whichever column is taller.
				leftstopPoint = y;
				
				y = windowOffset;
				x = (width - w-40);
				GUI.color = origColor;
				GUI.Label(new Rect(x, y+spacing, w, h), "Listening Mode", "Font35");
				y += h+spacing;
				GUI.color = listeningMode == SingletonPAGGameScript.LISTENING_MODE_WAIT ? origColor : unselectedColor ;
				if(Button(new Rect(x,y, w, h), "Wait"))
				{
					listeningMode = SingletonPAGGameScript.LISTENING_MODE_WAIT;
				}
				y += h+spacing;
				GUI.color = listeningMode == SingletonPAGGameScript.LISTENING_MODE_MANUAL ? origColor : unselectedColor ;
				if(Button(new Rect(x,y, w, h), "Manual"))
				{
					listeningMode = SingletonPAGGameScript.LISTENING_MODE_MANUAL;
				}
				y += h+spacing;
				GUI.color = origColor;
			}
			x = 40;
			y = Mathf.Max(leftstopPoint, y);
			GUI.Label(new Rect(x, y, width, 40), "Transpose by: "+SingletonScript<BuildMode>.i.UserSettingsTransposeOnParse + " halfsteps", "Font25LeftTop");
			if(song.notes != null && song.notes.Count > 0)
			{
				// The first note is cloned by (current setting - originalUserSetTransposeAmount).
				// For example, with 2 stored and the slider at 5 the clone is shifted +3, so the
				// preview follows the slider.
				int previousTranspose = song.originalUserSetTransposeAmount;
				SongParser.Note n = song.GetFirstActualNote();
				
				int highestNNForFingeringCharts = SingletonScript<BuildMode>.i.highestNNForFingeringCharts();
				int lowestNNForFingeringCharts = SingletonScript<BuildMode>.i.lowestNNForFingeringCharts();
				
				
				int transposingToGetToOriginalStart = -(previousTranspose);
				SongParser.Note first = n.CloneTransposed(SingletonScript<BuildMode>.i.UserSettingsTransposeOnParse 
				                                            + transposingToGetToOriginalStart);
				// The 12 halfsteps are added after first is built, so they affect only the
				// concert-pitch note.
				if(SingletonScript<BuildMode>.i.currentInstrument == BuildMode.Instrument.Frenchhorn)
				{
					transposingToGetToOriginalStart += 12;
				}
				SongParser.Note soundingFirst 
					= n.CloneTransposed (SingletonScript<BuildMode>.i.UserSettingsTransposeOnParse 
					           + SingletonScript<BuildMode>.i.InstrumentSoundsVsWrittenTranspose()     
					           + transposingToGetToOriginalStart);
				// The written note shows pitch and octave; the concert note shows pitch only.
				string fn = first.pitchAndOctave;
				string soundingN = soundingFirst.pitch;
				
				GUI.Label(new Rect(width/2f+spacing, y, width/2f, 40), "Starting Note: " +fn + " (Concert Pitch: "+soundingN+")", "Font10");
				y += 50;
				// For example, with a fingering top of 84, a song high of 79 and 2 stored, the
				// upper bound is 84 - 79 + 2 = 7. With a bottom of 55 and a song low of 60 the
				// lower bound is -3. Bounds are clamped to 0..36 and -36..0.
				int highestRight = Mathf.Clamp((highestNNForFingeringCharts-song.highestNote+previousTranspose), 0, 36);
				int lowestLeft = Mathf.Clamp(lowestNNForFingeringCharts-song.lowestNote+previousTranspose, -36, 0);
				
				// The slider is rounded to whole halfsteps and written into BuildMode on every
				// pass, not just on OK.
				SingletonScript<BuildMode>.i.UserSettingsTransposeOnParse = Mathf.RoundToInt(GUI.HorizontalSlider (new Rect(width*.05f, y, width*.9f, 40), 
				                                                                       SingletonScript<BuildMode>.i.UserSettingsTransposeOnParse,
				                                                                       lowestLeft, 
				                                                                       highestRight));
			}
			else
			{
				GUI.Label(new Rect(width/2f+spacing, y, width/2f, 40), "(song information unavailable)", "Font10");
				
			}
			y += 30;
			GUI.Label(new Rect(x, y, width-80, 40), "Adjusting the Transpose slider shifts the notes of the song up or down by the number of half tones indicated.", "Font10");
			y += 40;
		}
		y += 20;
		x = 40;
		

		GUI.Label(new Rect(width/2f+spacing, y, width/2f, 40), "Original tempo: "+song.originalTempo, "Font10");	
		GUI.Label(new Rect(x, y, width, 40), "Song Tempo:"+ tempoOverride , "Font25LeftTop");
		y += 50;
		// The range is 60% to 120% of the original tempo, rounded to whole numbers; an original of
		// 100 allows 60 to 120.
		tempoOverride = Mathf.RoundToInt(GUI.HorizontalSlider(new Rect(width*.05f, y, width*.9f, 40), 
		                            tempoOverride, 
		                            song.originalTempo *.6f, 
		                            song.originalTempo *1.2f));
		y += 20;
		x = 40;
		
		// The button row sits below the taller column, offset by the public bottomButtonY.
		windowOffset = Mathf.Max(leftstopPoint, y) + bottomButtonY;
		float buttonWidth = 150;
		
		float buttonOffset = buttonWidth + 10;
		// Here buttonsLeft = 345 - 320 = 25. The buttons start at 35 ("?", 64 wide), 185, 345 and
		// 505, so OK ends at 655.
		float buttonsLeft = (width/2f) - buttonOffset*2;
		
		if(Button(new Rect(buttonsLeft + spacing,windowOffset, h*1.6f, h), "?"))  
		{
			SendAnalyticsOfOptions();
			Deactivate();
			helpUI.ShowSettingsHelp();
			FlurryAnalytics.logEvent("HelpViaOptionsMenu");

		} 
		
		if(Button(new Rect(buttonsLeft + buttonOffset* 1,windowOffset, buttonWidth, h), "Defaults"))  
		{
			// Defaults resets only the local modes, the tempo and the BuildMode transpose; the
			// mute flags are left alone and nothing is reloaded until OK.
			tempoOverride = song.originalTempo;
			SingletonScript<BuildMode>.i.UserSettingsTransposeOnParse = 0;
			displayMode = SingletonPAGGameScript.DISPLAY_MODE_SMART_FINGERINGS;
			listeningMode = SingletonPAGGameScript.LISTENING_MODE_WAIT;
		} 
		
		if(Button(new Rect(buttonsLeft + buttonOffset* 2,windowOffset, buttonWidth, h), "End Song"))  
		{
			Deactivate ();
			
			SingletonPAGGameScript.parentInstance.FinishEchoGame(false);

			FlurryAnalytics.logEvent("QuitSongViaOptionsMenu");
			SendAnalyticsOfOptions();

		} 
		
		// Done button
		if(Button(new Rect(buttonsLeft + buttonOffset* 3,windowOffset, buttonWidth, h), "OK"))  
		{
			Deactivate ();

			song.MarkDirty();

			Dictionary<string, object> context = new Dictionary<string, object>();
			
			context.Add("SongFilename", song.filename);
			SingletonScript<NativeCodeManager>.i.SetDisplayMode(displayMode);
			context.Add("DisplayMode", displayMode); 
			context.Add("ListeningMode", listeningMode);
			song.tempo = tempoOverride;
			SingletonScript<LoadingManager>.i.ReloadScene(context);

			// On OK, options analytics are sent only on iPhone; Help and End Song send them on
			// every platform.
			if(Application.platform == RuntimePlatform.IPhonePlayer)
			{
				SendAnalyticsOfOptions();
			}
		} 
	}

	/// <summary>
	/// Both name arrays are indexed directly with the mode ints, so displayMode must lie in 0..3
	/// and listeningMode in 0..2.
	/// </summary>
	public void SendAnalyticsOfOptions()
	{
		SongParser.Song song = SingletonPAGGameScript.parentInstance.currentSong;
		Dictionary<string, string>	parameters = new Dictionary<string, string> ();
		
		
		string[] options = new string[]{"Smart Charts", "Note Names", "Staff Only", "Finger Charts"};
		string[] listeningModeNames = new string[]{"Auto", "Manual", "Chase"};
		
		string disp = options[displayMode];
		string listeningModeName = listeningModeNames[listeningMode];
		
		parameters ["DisplayMode"] = string.Empty + disp;
		parameters ["ListeningMode"] = string.Empty + listeningModeName;
		// Uses an exact float comparison; because the slider rounds, any whole-number change shows
		// as True.
		parameters ["ChangedTempo"] = string.Empty + (tempoOverride != song.originalTempo);
		parameters ["UserSetTranspose"] = string.Empty +SingletonScript<BuildMode>.i.UserSettingsTransposeOnParse;
		parameters ["MuteMainTrack"] = string.Empty + SingletonScript<BuildMode>.i.userMuteMainTrack;
		parameters ["MuteAccompaniment"] = string.Empty + SingletonScript<BuildMode>.i.userMuteAccompaniment;
		parameters ["CurrentSong"] = song.filename;

		FlurryAnalytics.logEventWithParameters ("ClosedOptionsMenu", parameters, false);
	}

	/// <summary>
	/// Same grow-and-fade entrance as the tweak dialog: scale eases from 2.5 to 1 as inFactor
	/// rises.
	/// </summary>
	protected override void OnActivateUpdate ()
	{
		// Dialog grows to fill screen
		guiScale = Vector3.one * Mathfx.Hermite(2.5f, 1f, inFactor);
		
		// Dialog is always centered on screen
		guiPosition = Vector3.zero;
		
		// Alpha is inFactor
		guiAlpha = inFactor;
	}
	
	/// <summary>
	/// Scale eases from 1 to 0.7 and y is offset by up to 200 as inFactor falls, while the alpha
	/// fades.
	/// </summary>
	protected override void OnDeactivateUpdate ()
	{
		// Dialog shrinks
		guiScale = Vector3.one * Mathfx.Hermite(1f, .7f, (1f-inFactor));
		
		guiPosition = new Vector3(0, Mathfx.Hermite(0, 200, 1-inFactor));
		
		// Alpha is inFactor
		guiAlpha = inFactor;
	}
}
