/*
 * Builds the score screen after a play. Start reads scene context (song, best-play flag, mode,
 * history index) through LoadingManager callbacks, picks which history entry to show and fills the
 * labels. SetupBars then lays out a two-column grid of EchoProgressBar instances, one per note
 * score entry, while summing correct and total. Those totals drive the summary line, the mail
 * report, the cheer, the PlayerPrefs completed and perfect counters with their milestone messages,
 * and the ad decision. Each bar's click replaces the single fingeringChart object, and a touch on
 * empty space destroys it.
 */
using UnityEngine;
using System.Collections.Generic;
using static SongParser;
using System.Linq;


public class EchoScorePageManager : SingletonScript<EchoScorePageManager> {

	public GameObject progressBarPrefab;
	public float leftX = 10, rightX = 400;
	public float startBarY = 200, barEachY=50;

	#region References
	public SongParser.Song currentSong;
	public TextMesh songTitle, summaryText, tempoText, touchAnythingText, timeText, dateAndTimeOfDay;

	// Reference to the displayed fingering chart.
	// Either Finger Chart prefab type or TabChart prefab type
	[HideInInspector]
	public GameObject fingeringChart;
	#endregion
	
	/// <summary>
	/// Selects which history entry every GetValueFor and GetNoteScoresFor lookup reads. Start sets
	/// it before any lookup.
	/// </summary>
	FindSongHistory findHistoryFor;

	public GameObject guitarTabChartPrefab;
	public Vector3 scoreFingerChartDestination = new Vector3(0, 2.7f, -6);
	public float scoreFingerChartScale = 0.25f;

	/// <summary>
	/// Y of the next bar row. SetupBars resets it to startBarY, and it drops by barEachY after
	/// every second bar.
	/// </summary>
	float y;
	/// <summary>
	/// False places the next bar in the leftX column, and true places it in the rightX column.
	/// </summary>
	bool evenOdd;

	/// <summary>
	/// Sums over all note scores of the shown play, added by CountScore. SetupBars zeroes them
	/// first.
	/// </summary>
	int correct, total;

	public SingletonPAGGameScript.GameMode songMode;

	public string CreateSummaryTextReport(Song song, int loadSongIndex)
	{
		// These lookups use the same history selection and index as the bars, so the report
		// matches the screen.
		string times = "\n\nPlay Duration: "+ song.songHistory.GetValueFor(SavedDataType.TimePlayed, findHistoryFor, loadSongIndex);

		// If the last entry in the history does not have the "PlayerQuit" key, OR that value is true, then the user quit
		bool PlayerQuit = song.songHistory.GetValueFor(SavedDataType.PlayerQuit, findHistoryFor, loadSongIndex) != "False";
		times += "\n"+ ((PlayerQuit == false) ? "Played Entire Song" : "Quit Before Finishing Song");


		string result = "\n";

		string query = SavedDataType.NoteScore + "-";
		foreach(KeyValuePair<string,string> kvp in song.songHistory.GetNoteScoresFor(findHistoryFor, loadSongIndex))
		{
			if(kvp.Key.StartsWith(query))
			{
				string parse = kvp.Key.Substring(query.Length);
				// The text after the prefix is split on '-', and the second part is the note name.
				// A key of prefix + "0-C4" gives C4, and a score of "3/4" is written as "3of4".
				string[] noteAndVersionIndex = parse.Split('-');
				string noteNameComponent = noteAndVersionIndex[1];
				result = result + noteNameComponent + ": " + kvp.Value.Replace("/", "of")  + "\n";
			}
		}

		// This reads summaryText, so SetupBars must run first; Start calls it before building the
		// report.
		return this.currentSong.title + " on the " + SingletonScript<BuildMode>.i.displayName + ":\n" + this.summaryText.text + "\n\nCorrectly played notes" + result + times;
	}

	public void Start()
	{

		fingeringChart = null;

		// -1 means no specific play was requested.
		int songHistoryIndex = -1;

		bool showBestSong = false;

		Song song = null;


		songMode = SingletonPAGGameScript.GameMode.SongMode;
		// The callbacks write into these locals, so the values set above stay as defaults when a
		// callback does not run.
		LoadingManager.GetContextCallback songCallback = delegate(object v) { 
			song = (Song)v;
		};
		SingletonScript<LoadingManager>.i.GetContext("Song", songCallback);

		LoadingManager.GetContextCallback bestSongCallback = delegate(object v) { 
			showBestSong = true;
		};
		SingletonScript<LoadingManager>.i.GetContext("BestSong", bestSongCallback);

		LoadingManager.GetContextCallback modeCallback = delegate(object v) { 
			songMode = (SingletonPAGGameScript.GameMode)((int)v);
		};
		SingletonScript<LoadingManager>.i.GetContext("Mode", modeCallback);

		LoadingManager.GetContextCallback loadSongCall = delegate(object v) { 
			songHistoryIndex = (int)(v);
		};
		SingletonScript<LoadingManager>.i.GetContext("LoadSongIndex", loadSongCall);

		Debug.Log("Entered score page with song mode of: "+ songMode);
		NativeCodeManager.ResetAudioSessionCategory();

		// Falls back to a fixed song when no Song context was supplied.
		currentSong = song != null ? song : SingletonScript<SongList>.i.GetSong("DannyBoy");
		song = currentSong;

		// A specific index takes precedence. Otherwise the BestSong flag chooses the best play
		// over the previous play.
		if(songHistoryIndex != -1){
			findHistoryFor = FindSongHistory.SpecificPlay;
		}
		else{
			findHistoryFor = showBestSong ? FindSongHistory.BestPlay : FindSongHistory.PreviousPlay;
		}

		string t = string.Empty;
		// The tempo and transpose lines are shown only for the previous play.
		if(findHistoryFor == FindSongHistory.PreviousPlay)
		{
			if(System.Math.Abs(currentSong.tempo - currentSong.originalTempo) <= float.Epsilon)
				t = "Tempo: " + currentSong.tempo;
			else
				t = "Tempo: " + currentSong.tempo;

			if(SingletonScript<BuildMode>.i.UserSettingsTransposeOnParse != 0){
				t += "\nTransposed by: " + SingletonScript<BuildMode>.i.UserSettingsTransposeOnParse;
			}
		}
		if (song.HasTabs()) {
			touchAnythingText.text = "Touch any chord to hear it";
		} else {
			touchAnythingText.text = "Touch any note to hear the tone";
		}
		string timePlayed = currentSong.songHistory.GetValueFor(SavedDataType.TimePlayed, findHistoryFor, songHistoryIndex);
		string playerQuit = currentSong.songHistory.GetValueFor(SavedDataType.PlayerQuit, findHistoryFor, songHistoryIndex);
		Debug.Log(" Time: " + timePlayed + " playerQuit: " + playerQuit);
		// If either value is missing, the time is blank. Only the exact string "False" counts as a
		// finished play; any other value shows Quit.
		if(timePlayed == null || playerQuit == null)
		{
			timeText.text = string.Empty;
		}
		else if(playerQuit.Equals("False"))
		{
			timeText.text = string.Format("Time: " + timePlayed + " seconds");
		} 
		else
		{
			timeText.text = "Quit";
		}

		string date = currentSong.songHistory.GetValueFor(SavedDataType.Date, findHistoryFor, songHistoryIndex);
		string timeOfDay = currentSong.songHistory.GetValueFor(SavedDataType.TimeOfDay, findHistoryFor, songHistoryIndex);
		dateAndTimeOfDay.text = date + " " + timeOfDay;

		tempoText.text = t;

		songTitle.text = currentSong.title;

		SetupBars(currentSong, songHistoryIndex);

		// This runs after SetupBars, so correct is current; a zero correct count sets the third
		// argument.
		SingletonScript<EchoScoreUI>.i.SetupForMail(currentSong.title, this.CreateSummaryTextReport(currentSong, songHistoryIndex), this.correct==0);

		y = this.startBarY;

		// 13 of 16 gives 0.8125, which is enough to cheer. With a total of 0 the result is NaN,
		// and the 0.8 test fails.
		float percent = (float)correct / (float)total;
		// cheer if we're playing the "best" play and scored at least 80%, but don't cheer if we're an "uncelebrated" build
		if(findHistoryFor == FindSongHistory.PreviousPlay && percent >= 0.8f && SingletonScript<BuildMode>.i.useSubduedColors == false){
			if(SingletonScript<SoundEffectManager>.i.cheer){
				AudioSourcex.PlayClip(SingletonScript<SoundEffectManager>.i.cheer);
			}
		}

		// counting this correctly will be important
		if(songMode == SingletonPAGGameScript.GameMode.SongMode && correct > 0 && SingletonScript<BuildMode>.i.useSubduedColors == false)
		{
			// The counters persist across sessions. Only song-mode plays with at least one correct
			// note, in builds without subdued colors, increase them.
			int tcs = PlayerPrefs.GetInt("totalCompletedSongs", 0);
			int tps = PlayerPrefs.GetInt("totalPerfectSongs", 0);
			tcs++;
			bool p = false;
			if(correct == total){
				p = true;
				tps++;
			}
			
			PlayerPrefs.SetInt("totalCompletedSongs", tcs);
			PlayerPrefs.SetInt("totalPerfectSongs", tps);
			
			// Perfect-count cases are checked first, so a perfect play with tps 1, 2, 3 or 10
			// takes that branch even if tcs is 2 or 4. The review request runs only when no
			// earlier branch matches, which includes the branches that do nothing.
			if(p == true && tps == 1){
				this.ShowMessage("WELL DONE!!! You can send your performance to a friend! Hit the record button and play the song. Once completed hit the envelope button!");
			}
			else if(p == true && tps == 2){
				this.ShowMessage("WAY TO GO!!! Now try turning off the finger charts. Touch the Gear and select 'Note Names'");
			}
			else if(p == true && tps == 3){
				this.ShowMessage("Great Job on that song. Would you like to record it and send it to a friend?");
			}
			else if(p == true && tps == 10){
			}
			else if(tcs == 2){
				this.ShowMessage("Congratulations!! You just completed your second song!! There are more songs in the Song menu.");
			}
			else if(tcs == 4){
				this.ShowMessage("Congratulations!! You just completed your fourth song!! There are more songs in the Song menu.");
			}
			else if(tcs == 6){
			}
			else if(tcs == 8){
				if(SongList.IsUnlocked("StJamesInfirmary") == false){
				}
			}
			else if(tcs == 10){
			}
			else if(tcs == 12){
			}
			else{
				NativeCodeManager.i.AskForReview();
				// don't say anything for the rest
			}
		}

		// when do we want to show ads?
		// user must have completed at least three songs in song mode, not in lesson mode.
		// the song must not be a lesson or a paid song.
		int tcs2 = PlayerPrefs.GetInt("totalCompletedSongs", 0);
		bool show = (!song.showHalLeonardLogo && !song.hideInSongList && tcs2 > 2 && songMode == SingletonPAGGameScript.GameMode.SongMode);
		if(show){
			SingletonScript<TestUnityAds>.i.ShowAd();
		}
		else if(song.hideInSongList){
			this.DebugMessage("This song doesn't qualify for ads because of its lesson status");
		}
		else if(song.showHalLeonardLogo){
			this.DebugMessage("This song doesn't qualify for ads because of its paid status - it is a HL song");
		}
		else if(songMode != SingletonPAGGameScript.GameMode.SongMode){
			this.DebugMessage("This song doesn't qualify for ads because of the game mode. It was: " +songMode);
		}
		else{
			this.DebugMessage("This song doesn't qualify for ads because you haven't played enough songs yet: "+ tcs2);
		}
	}// end Start()

	public void DebugMessage(string s)
	{
		// Both paths log the text; debug mode also shows it in an OK dialog.
		if(NativeCodeManager.DEBUG_MODE){
			Debug.Log(s);
			this.ShowMessage(s);
		}else{
			Debug.Log(s);
		}
	}

	public void ShowMessage(string s)
	{
		SingletonDialog<MsgBox>.i.ShowOKMessage(s);
	}

	void OnEnable()
	{
		// The handler is subscribed while enabled and removed on disable, so the input singleton
		// doesn't call into an inactive page.
		SingletonScript<InputManager>.i.touchedNothing += TouchedNothing;
	}
	void OnDisable()
	{
		SingletonScript<InputManager>.i.touchedNothing -= TouchedNothing;
	}
	/// <summary>
	/// Clears the chart and staff note that a bar's click action left behind.
	/// </summary>
	void TouchedNothing()
	{
		Destroy(fingeringChart);
		fingeringChart = null;
		NoteDrawer.i.ClearNotes();
	}

	public void SetupBars(Song song, int loadSongIndex)
	{
		y = this.startBarY;

		this.correct = 0;
		this.total = 0;

		// here will be the score for the current song
		int maxNum = 16;
		int i = 0;
		string query = SavedDataType.NoteScore + "-";
		foreach(KeyValuePair<string,string> kvp in song.songHistory.GetNoteScoresFor(findHistoryFor, loadSongIndex)){
			// Past maxNum there is no room for a bar, but the note still counts in the totals.
			if(i >= maxNum){
				CountScore(kvp.Value, out _, out _);
				continue;
			}

			if(kvp.Key.StartsWith(query)){
				string parse = kvp.Key.Substring(query.Length);
				string[] noteAndVersionIndex = parse.Split('-');

				string noteNameComponent = noteAndVersionIndex[1];
				this.AddBar(noteNameComponent, kvp.Value, song);
				i++;
			}
		}

		string bit = song.HasTabs() ? "tabs" : "notes";
		this.summaryText.text = "Total Score: " + this.correct + " of " + this.total + " " + bit;
	}

	/// <summary>
	/// Adds an "a/b" score to the totals. Score text must be "a/b"; a missing slash or a non-number
	/// throws.
	/// </summary>
	void CountScore(string outOfText, out float a, out float b)
	{
		// "3/4" gives a of 3 and b of 4, which adds 3 to correct and 4 to total. The int casts
		// truncate any fractional part.
		string[] outOfParse = outOfText.Split('/');
		a = float.Parse(outOfParse[0].Trim());
		b = float.Parse(outOfParse[1].Trim());
		this.correct += (int)a;
		this.total += (int)b;
	}

	public void AddBar(string note_str, string outOfText, Song song)
	{
		// Bars alternate left, right, left. y drops only after a right-column bar, so each pair
		// shares a row.
		float xPosition = evenOdd ? this.rightX : this.leftX;
		GameObject go = (GameObject)Instantiate(progressBarPrefab, new Vector2(xPosition, y), Quaternion.identity);
		EchoProgressBar bar = go.GetComponent<EchoProgressBar>();
		// b of 0 makes the fill fraction NaN or infinity.
		float a, b;
		CountScore(outOfText, out a, out b);

		bool bTabs = song.HasTabs();

		if(bTabs){
			// In tab mode the note text is a chord name, and it is looked up in ChordList on
			// click.
			bar.Setup((a/b), note_str, outOfText, true);
			bar.clickAction = delegate() { 
				Destroy(fingeringChart);
				fingeringChart = null;

				ChordList.Chord chord = SingletonScript<ChordList>.i.GetChord(note_str);
				chord.CreateNotes();

				Vector3 pos = scoreFingerChartDestination;

				fingeringChart = (GameObject)Instantiate(this.guitarTabChartPrefab, pos, Quaternion.identity);
				FingeringChartBoxTab chart = fingeringChart.GetComponent<FingeringChartBoxTab>();
				chart.chord = chord;
				chart.Setup();
			};
		}
		else{
			// The last character is the octave digit, and the rest is the note name. "C#4" gives
			// C# and 4, and the label is rebuilt as C#4. A non-digit last character makes
			// int.Parse throw.
			int octave = int.Parse(""+ note_str[System.Linq.Enumerable.Count<char>(note_str) - 1]);
			string note_cln = note_str.Substring(0, System.Linq.Enumerable.Count<char>(note_str) - 1);
			bar.Setup((a/b), note_cln + octave, outOfText, false);
			bar.clickAction = delegate() { 
				Destroy(fingeringChart);
				fingeringChart = null;
				Vector3 pos = scoreFingerChartDestination;

				GameObject singlePrefab = SingletonScript<BuildMode>.i.GetFingeringChartSinglePrefab();

				// Notation
				SongParser.Note note = Note.CreateNote(2 + "" + note_str, 0, false, song.ForceAccidentals());
		
				// When the build has no single-note chart prefab, the note is only played.
				// Otherwise a chart and a staff note are drawn.
				if(singlePrefab == null){
					SingletonScript<NotePlayer>.i.PlayNotation(note);
				}
				else{
					fingeringChart = (GameObject)Instantiate(singlePrefab, pos, Quaternion.identity);
					fingeringChart.transform.localScale = Vector3.one * scoreFingerChartScale;
					FingeringChartBoxSingle chart = fingeringChart.GetComponent<FingeringChartBoxSingle>();
					chart.scaleForChart = this.scoreFingerChartScale;
					chart.note = note;
					chart.UpdateImageTo(pos, 0.0075f);

					Debug.Log("Showing score finger chart for: " + note + " ( created via: " + note_str +") Calculated octave: "+ note.octave);

					NoteDrawer.i.ClearNotes(); // i'm going to assume there's just one note per bar
					int flatPos = note.CurrentClefStaffPosition();
					// The stem points down at staff position -3 and above, and up below it; -5
					// gives UP.
					note.stemDir = (flatPos >= -3) ? SongParser.Note.StemDirection.DOWN : SongParser.Note.StemDirection.UP;
					bool flipped = NoteDrawer.FlippedYDir(note);
					Debug.Log("Drawing note: "+note + " with orientation: " + flipped);
					NoteDrawer.i.DrawNote(note, 0,flatPos, flipped, NoteDrawer.i.staffCorner.position.y);
				}
			};
		}
		// The row advances before the toggle, so the test sees the column this bar was just placed
		// in.
		if(evenOdd)
			y -= this.barEachY;
		evenOdd = !evenOdd;
	}
	
	public void Replay()
	{
		var context = new Dictionary<string, object>();
		context.Add ("SongFilename", currentSong.filename);

		// Replay sends the history-origin mode as plain song mode.
		if(songMode == SingletonPAGGameScript.GameMode.CameFromHistory){
			// let's just make this the default song mode because if you got here from "need help", we want you to move onto a song of your own
			songMode = SingletonPAGGameScript.GameMode.SongMode;
		}
		context.Add ("Mode", songMode);
		// Tab songs replay in the tab scene, and other songs replay in the standard game scene.
		SingletonScript<LoadingManager>.i.ReplaceScene(currentSong.HasTabs() ? "GuitarTabPAG" : "EchoGameScene", context);
	}

	public void Continue()
	{
		// In lesson mode, Continue advances to the next lesson scene instead of popping back.
		if(LessonManager.InLessonMode())
		{
			LessonManager.RunNextLessonScene();
		}
		else
		{
			SingletonScript<LoadingManager>.i.PopScene();
		}
	}

	public void Back()
	{
		SingletonScript<LoadingManager>.i.PopScene();
	}

	public void History()
	{
		var context = new Dictionary<string, object>();
		context.Add("ShowHistoryFor", currentSong);
		SingletonScript<LoadingManager>.i.ReplaceScene("EchoHistoryScene", context);
	}

	public void Stats()
	{		
		var context = new Dictionary<string, object>();
		context.Add ("FocusOnSong", currentSong.filename);
		SingletonScript<LoadingManager>.i.ReplaceScene("StatsScene", context);
	}
	
	public void TwitterButton()
	{
		// Posts the totals from the last SetupBars together with the displayed title.
		NativeCodeManager.TwitterPost("I just scored " + correct + " out of " + total + " for \"" + songTitle.text + "\" in the #SelveVik " + SingletonScript<BuildMode>.i.displayName + " app!");
	}
}
