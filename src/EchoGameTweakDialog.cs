/*
 * A centered immediate-mode dialog for tuning note-detection settings on the BuildMode singleton
 * and the song tempo, then restarting the scene with them. OnActivating copies the current song's
 * tempo into tempoOverride. DoWindow redraws the controls on every GUI pass and writes each toggle
 * and slider straight into BuildMode fields, so those changes apply without pressing OK. OK is the
 * only place displayMode, listeningMode and tempoOverride leave the dialog: it pushes the display
 * mode to native code, resets the song list, stores the tempo on the song and reloads the scene.
 * Unless SetDefaults has been called, both modes are still 0 when OK sends them.
 */
using UnityEngine;
using System.Collections.Generic;

public class EchoGameTweakDialog : SingletonDialog<EchoGameTweakDialog>
{
	int displayMode = 0;
	int listeningMode = 0;

	/// <summary>
	/// Kept locally and written to the song only when OK is pressed; it is reseeded from the song
	/// on every activation.
	/// </summary>
	float tempoOverride = 0;

	public float bottomButtonY = 0;
	
	#region Public Variables
	public int width = 800;	// Width of dialog window
	public int height = 410;	// Height of dialog window
	public float w = 300, h = 40;	// Width and height of layout unit
	#endregion
	
	protected override void OnStart ()
	{
		// Calculate window location, centered on screen
		float windowLeft = (ScalableUI.baseWidth - width) / 2f;
		// For example, with a base width of 1024 the 800-wide window would start at (1024 - 800) /
		// 2 = 112.
		float windowTop = (ScalableUI.baseHeight - height) / 2f;
		windowRect = new Rect(windowLeft, windowTop, width, height);
		
		// These set the lengths of the grow and shrink transitions that drive inFactor in the
		// update methods below.
		activateDuration = 0.85f;
		deactivateDuration = 0.35f;
	}
	
	/// <summary>
	/// Only stores the two modes; they have no effect until OK forwards them.
	/// </summary>
	public void SetDefaults(int disp, int listenM)
	{
		displayMode = disp;
		listeningMode = listenM;
	}
	protected override void OnActivating ()
	{
		// Reading the tempo here on each activation means the slider starts from the song's
		// current tempo, not from a value left over from an earlier opening.
		tempoOverride = SingletonPAGGameScript.parentInstance.currentSong.tempo ;
	}
	
	/// <summary>
	/// Controls are laid out with a y cursor that normally advances by sp (40) per row. Tab mode
	/// gets the full chord and tab tuning set, while note mode gets four advance and listen
	/// toggles.
	/// </summary>
	protected override void DoWindow (int id)
	{
		GUI.skin = skin;
		
		// Offset x and y with padding
		float x = 40;
		float y = 40;
		float sp = 40;
		
		// The instrument name and the mode text are joined with no separator between them.
		GUI.Label(new Rect(x, y, width, 40), "Instrument: "+SingletonScript<BuildMode>.i.currentInstrument.ToString()+ (SingletonPAGGameScript.NoteMode() ?"Note Mode" : "Tab Mode"), "Font25LeftTop");
		y += sp;
		
		if(!SingletonPAGGameScript.NoteMode())
		{
			SingletonScript<BuildMode>.i.automaticallyAdvanceIfDurationIsMetWhenRepeatedNotes = GUI.Toggle(new Rect(x,y,width, 40), SingletonScript<BuildMode>.i.automaticallyAdvanceIfDurationIsMetWhenRepeatedNotes, "Advance Through Notes");
			y += sp;
			GUI.Label(new Rect(x+40, y, width-100, 60), "Automatically finish a note if you've played the full duration. Do not wait for the note to stop ringing.", "Font10");
			y += sp;

			
			SingletonScript<BuildMode>.i.useElectricGuitarNeuralNetwork = GUI.Toggle(new Rect(x,y,width, 40), SingletonScript<BuildMode>.i.useElectricGuitarNeuralNetwork, "Use electric guitar specific chord detection");
			y += sp;

			SingletonScript<BuildMode>.i.maxListenTime = GUI.Toggle(new Rect(x,y,width, 40), SingletonScript<BuildMode>.i.maxListenTime, "Max Listen Time");
			y += sp;
			GUI.Label(new Rect(x+40, y, width-100, 60), "Listen no longer than "+SingletonScript<BuildMode>.i.maxListenTimeDuration+ " sec. Helps with notes that stop ringing before we're done detecting them", "Font10");
			y += sp;
			GUI.Label(new Rect(x, y, width, sp), "MaxListenTime: "+ SingletonScript<BuildMode>.i.maxListenTimeDuration, "Font25LeftTop");
			// Range is 0.1 to 2 seconds.
			SingletonScript<BuildMode>.i.maxListenTimeDuration = GUI.HorizontalSlider(new Rect(x+width/2f, y, width*0.4f, sp), SingletonScript<BuildMode>.i.maxListenTimeDuration, .1f, 2f);
			y += sp;

			GUI.Label(new Rect(x, y, width, sp), "tabCorrectProportion: "+ SingletonScript<BuildMode>.i.tabCorrectProportion , "Font25LeftTop");
			// Range is 0.05 to 1; at 0.5 a note counts as correct once half its written length has
			// been played.
			SingletonScript<BuildMode>.i.tabCorrectProportion = GUI.HorizontalSlider(new Rect(x+width/2f, y, width*0.4f, sp), SingletonScript<BuildMode>.i.tabCorrectProportion, .05f, 1);
			y += sp;
			GUI.Label(new Rect(x+40, y, width-100, 60), "tabCorrectProportion: Note must be played for this fraction of their entire length to be considered correct:", "Font10");
			y += sp;

			GUI.Label(new Rect(x, y, width, sp), "Chord End Time: "+ SingletonScript<BuildMode>.i.tabWrongEndTime , "Font25LeftTop");
			// Range is 0 to 0.4 seconds.
			SingletonScript<BuildMode>.i.tabWrongEndTime = GUI.HorizontalSlider(new Rect(x+width/2f, y, width*0.4f, sp), SingletonScript<BuildMode>.i.tabWrongEndTime, 0, 0.4f);
			y += sp;
			GUI.Label(new Rect(x+40, y, width-100, 60), "If a incomplete chord is not heard for "+SingletonScript<BuildMode>.i.tabWrongEndTime+ " seconds, end it.", "Font10");
			y += sp;

			// The toggle's caption shows tabWrongEndTime, the same value as the Chord End Time
			// slider.
			SingletonScript<BuildMode>.i.UseGracePeriod = GUI.Toggle(new Rect(x,y,width, 40), SingletonScript<BuildMode>.i.UseGracePeriod, "Grace Period: "+SingletonScript<BuildMode>.i.tabWrongEndTime);
			y += sp;

			SingletonScript<BuildMode>.i.limitToOneChordAtATime = GUI.Toggle(new Rect(x,y,width, 40), SingletonScript<BuildMode>.i.limitToOneChordAtATime, "Limit to one Chord at a time");
			y += sp;

			GUI.Label(new Rect(x, y, width, sp), "Chord Individual Note Volume: "+ SingletonScript<BuildMode>.i.chordVolumeOverride , "Font25LeftTop");
			SingletonScript<BuildMode>.i.chordVolumeOverride = GUI.HorizontalSlider(new Rect(x+width/2f, y, width*0.4f, sp), SingletonScript<BuildMode>.i.chordVolumeOverride, 0, 1);

			
		}
		else
		{
			SingletonScript<BuildMode>.i.automaticallyAdvanceIfDurationIsMetAlways = GUI.Toggle(new Rect(x,y,width, 40), SingletonScript<BuildMode>.i.automaticallyAdvanceIfDurationIsMetAlways, "Always Advance if Duration is Met");
			y += sp;
			SingletonScript<BuildMode>.i.automaticallyAdvanceIfDurationIsMetWhenRepeatedNotes = GUI.Toggle(new Rect(x,y,width, 40), SingletonScript<BuildMode>.i.automaticallyAdvanceIfDurationIsMetWhenRepeatedNotes, "Advance if Duration is Met on Repeats");
			y += sp;
			SingletonScript<BuildMode>.i.maxListenTime = GUI.Toggle(new Rect(x,y,width, 40), SingletonScript<BuildMode>.i.maxListenTime, "Listen no longer than "+SingletonScript<BuildMode>.i.maxListenTimeDuration+ " sec");
			y += sp;
			SingletonScript<BuildMode>.i.sustainedNotesAdvanceThroughRests = GUI.Toggle(new Rect(x,y,width, 40),SingletonScript<BuildMode>.i.sustainedNotesAdvanceThroughRests , "Sustained notes don't stop on rests"); 
		}
		
		// Neither branch advances y after its last control, so this step moves past that row, and
		// the extra 25 adds a gap before the transpose section.
		y += sp;
		y += 25;
		GUI.Label(new Rect(x, y, width, sp), "Sounds Vs Written Transpose:"+ SingletonScript<BuildMode>.i._InstrumentSoundsVsWrittenTranspose , "Font25LeftTop");
		// The float slider value is cast to int, which truncates toward zero: 3.7 becomes 3 and
		// -3.7 becomes -3. The range is -50 to 50.
		SingletonScript<BuildMode>.i._InstrumentSoundsVsWrittenTranspose = (int)GUI.HorizontalSlider(new Rect(x+width/2f, y, width*0.4f, sp), SingletonScript<BuildMode>.i._InstrumentSoundsVsWrittenTranspose, -50, 50);
		y += sp;

		GUI.Label(new Rect(x, y, width, sp), "Transpose On Parse:"+ SingletonScript<BuildMode>.i.InstrumentTransposeOnParse , "Font25LeftTop");
		SingletonScript<BuildMode>.i.InstrumentTransposeOnParse = (int)GUI.HorizontalSlider(new Rect(x+width/2f, y, width*0.4f, sp), SingletonScript<BuildMode>.i.InstrumentTransposeOnParse, -50, 50);
		y += sp;
		
		GUI.Label(new Rect(x, y, width, sp), "Song Tempo:"+ tempoOverride , "Font25LeftTop");
		// Tempo range is 40 to 300; the value is not rounded, unlike in the options dialog.
		tempoOverride = GUI.HorizontalSlider(new Rect(x+width/2f, y, width*0.4f, sp), tempoOverride, 40, 300f);
		y += sp;
		// Close button
		if(Button(new Rect((width-200)/2f,y, 200, h), "OK"))
		{
			// Deactivate only starts the shrink transition; the rest of this block still runs
			// within the same click.
			Deactivate();
			
			Dictionary<string, object> context = new Dictionary<string, object>();
			
			context.Add("SongFilename", SingletonPAGGameScript.parentInstance.currentSong.filename);
			context.Add("Mode", SingletonPAGGameScript.parentInstance.gameMode);
			SingletonScript<NativeCodeManager>.i.SetDisplayMode(displayMode);
			context.Add("DisplayMode", displayMode);
			context.Add("ListeningMode", listeningMode);
			// The tempo is applied after ResetSongs, to the song object that GetSong returns for
			// the filename at that point. The reload context carries the filename but not the
			// tempo.
			SingletonScript<SongList>.i.ResetSongs();
			SingletonScript<SongList>.i.GetSong(SingletonPAGGameScript.parentInstance.currentSong.filename).tempo = tempoOverride;
			SingletonScript<LoadingManager>.i.ReloadScene(context);
			
		}
	}
	/// <summary>
	/// Hermite eases scale from 2.5 at inFactor 0 down to 1 at inFactor 1, so the dialog settles to
	/// full size while fading in.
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
	/// As inFactor falls from 1 to 0, scale eases from 1 to 0.7 and the window is offset by up to
	/// 200 along y while it fades.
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
