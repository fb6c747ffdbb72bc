/*
 * Tests the play-along's score page, history, stats page, Game Center calls and mail and social
 * buttons, in the StandaloneEcho and GuitarLesson builds. Play stands in for the end of a
 * play-along. It marks the song's notes, scores them through an inactive PAGNotesManager swapped
 * in as SingletonPAGGameScript.parentInstance, restores the previous instance and replaces the
 * scene with EchoScoreScene. Runs on a reused data folder show what the song histories keep
 * between runs. Assertions read the printed output and Screen, the text of Host.ScreenLines; Tap
 * takes pixel points from the top left, matching the coordinates printed there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class ScorePagesTests {
	/// <summary>
	/// A play of the song as the play-along scene ends it: the first notes played wrong, the rest right,
	/// scored and kept in the history by SingletonPAGGameScript, then the score page asked for with the
	/// play-along's context (and its recording, when there is one).
	/// </summary>
	static void Play(string filename, int missed = 0, bool recorded = false, SingletonPAGGameScript.GameMode mode = SingletonPAGGameScript.GameMode.SongMode) {
		SongParser.Song song = SongList.i.GetSong(filename);
		// Creates a HistoryManager only when none exists yet.
		if (HistoryManager.i == null) new GameObject("HistoryManager").AddComponent<HistoryManager>();
		var holder = new GameObject("PAGNotesManager");
		// The object is inactive before the component is added, so Unity does not run the
		// component's Awake or Start.
		holder.SetActive(false);
		var game = holder.AddComponent<PAGNotesManager>();
		game.currentSong = song;
		game.gameMode = mode;
		SingletonPAGGameScript playing = SingletonPAGGameScript.parentInstance;
		// CalculateScoreResults is called while the new game is the parent instance; the old one
		// is put back afterwards.
		SingletonPAGGameScript.parentInstance = game;
		int i = 0;
		foreach (SongParser.Notation n in song.notations) {
			// The && skips i++ for silent notes, so the first missed sounding notes are marked
			// wrong. With missed: 3, Hot Cross Buns scores 14 of 17.
			n.playedIncorrectly = !n.isSilent() && i++ < missed;
			n.playedCorrectly = !n.isSilent() && !n.playedIncorrectly;
		}
		// Overwrites any recording left by an earlier play.
		if (recorded) File.Copy(Tone.Wav(1, 440), Application.persistentDataPath + "/savedMailRecording.wav", true);
		game.CalculateScoreResults(true);
		SingletonPAGGameScript.parentInstance = playing;
		var context = new Dictionary<string, object> { { "Song", song }, { "Mode", mode } };
		// Without a recording, the page is told to hide the recording controls.
		if (!recorded) context["showRecordedStuff"] = false;
		LoadingManager.i.ReplaceScene("EchoScoreScene", context, false);
	}

	static string Screen() {
		return string.Join("\n", Host.ScreenLines());
	}

	static void Press(Run run, string label, float wait = 0.2f) {
		run.host.PressAt(label, Time.time);
		// Presses at the current time and then advances 0.2 s by default.
		run.Until(Time.time + wait);
	}

	/// <summary>A tap at a point in pixels from the top left of the screen, as the screen is printed.</summary>
	static void Tap(Run run, float x, float y) {
		run.host.TapAt(new Vector2(x, y), Time.time);
		run.Until(Time.time + 0.2f);
	}

	static Run PlayAlong(params string[] args) {
		// The tutorial video is marked as seen so that it does not come up.
		return new Run(new[] { "--build", "StandaloneEcho", "--prefs", "SeenTutorialVideo=1" }.Concat(args).ToArray()).Until(0.2f);
	}

	[Fact]
	public void AfterAPlayTheScorePageShowsItsScoreChartsAndButtons() {
		var run = PlayAlong();
		Play("HotCrossBuns", recorded: true);
		run.Until(0.5f);
		string screen = Screen();
		foreach (string line in new[] { "\"Total Score: 17 of 17 notes\"", "\"Time: 0.20 seconds\"", "\"" + DateTime.Now.ToString("MM-dd-yy"), "\"Tempo: 100\"",
			"\"B4\" (LeftText) at (40,188)", "\"3 / 3\"", "\"A4\" (LeftText) at (400,188)", "\"G4\" (LeftText) at (40,236)", "\"7 / 7\"", "WELL DONE!!!", "UIButton PreviewRecordingButton" })
			Assert.Contains(line, screen);
		Press(run, "OK");
		Press(run, "Next");

		// y 188 is the row of the B4 text printed at (40,188).
		Tap(run, 200, 188);
		Assert.Contains("TextMesh \"B\" (Text)", Screen());
		Assert.DoesNotContain("UIButton HistoryButton", Screen());
		Tap(run, 880, 300);
		Assert.EndsWith("Play: _083_2", run.Output.Trim());
		Tap(run, 880, 700);
		// The tap at (880,700) closes the chart, and the history button comes back.
		Assert.Null(EchoScorePageManager.i.fingeringChart);
		Assert.Contains("UIButton HistoryButton", Screen());

		Press(run, "TwitterButton");
		Assert.Contains("TwitterPost I just scored 17 out of 17 for \"Hot Cross Buns\"", run.Output);
		Press(run, "MailButton");
		Assert.Matches("SendAndroidEmail subject=Hot Cross Buns attachment=TempScreenshot.png\n(.*\n)*Total Score: 17 of 17 notes\n(.*\n)*B4: 3 of 3", run.Output);
		Press(run, "StatsButton");
		Assert.Equal("StatsScene", Application.loadedLevelName);

		// A second play, with one note missed, is scored while the stats scene is showing.
		Play("HotCrossBuns", missed: 1);
		run.Until(Time.time + 0.3f);
		Assert.Contains("You just completed your second song!!", Screen());
		Press(run, "ReplayButton");
		Assert.Contains("ReplaceScene EchoGameScene {SongFilename=HotCrossBuns, Mode=SongMode}", run.Output);

		// A lesson's chord song, played from the guitar showcase, shows a chord's chart and goes back on.
		var lesson = new Run("--build", "GuitarLesson", "ShowcaseGuitar").Until(0.2f);
		// Putting the showcase on the scene stack lets Continue pop back to it.
		LoadingManager.i.PushSceneWithoutPlayingIt("ShowcaseGuitar");
		Play("GTR_L01_041_Learn_G", mode: SingletonPAGGameScript.GameMode.LessonSongMode);
		lesson.Until(0.5f);
		Assert.Contains("TextMesh \"G\" (LeftText) at (40,188)", Screen());
		Press(lesson, "Next");
		Tap(lesson, 200, 188);
		Tap(lesson, 880, 300);
		Assert.Contains("Fingering chart box tab Tapped note: ScorePageChordChart(Clone)", lesson.Output);
		Press(lesson, "ContinueButton");
		Assert.Contains("PopScene ShowcaseGuitar", lesson.Output);
		Assert.Equal("ShowcaseGuitar", Application.loadedLevelName);
	}

	[Fact]
	public void EachPlayIsKeptInTheSongsHistoryAcrossRuns() {
		var first = PlayAlong();
		Play("HotCrossBuns", missed: 3);
		first.Until(0.5f);
		var run = Run.In(first.data, "--build", "StandaloneEcho").Until(0.2f);
		Play("HotCrossBuns");
		run.Until(0.5f);
		// The history file takes the song's name and sits in the run's data folder.
		string[] file = File.ReadAllLines(Path.Combine(run.data, "SavedData-HotCrossBuns"));
		Assert.Equal("currentPlayCount:2", file[0]);
		Assert.Contains("Score-0:14", file);
		Assert.Contains("Score-1:17", file);

		Press(run, "HistoryButton");
		string date = DateTime.Now.ToString("MM-dd-yy");
		string screen = Screen();
		foreach (string line in new[] { "\"Hot Cross Buns\" (SongTitle)", "\"14/17\" (Score)", "\"17/17\" (Score)", "\"" + date + "\\n0 sec\" (Date)" })
			Assert.Contains(line, screen);
		Press(run, "MailButton");
		// 82.35% is 14/17; B4 at 66.67% is 2/3, and A4 and G4 at 85.71% are 6/7, after the first
		// three notes were missed.
		Assert.Matches("subject=Song Report isHTML=False\nSong History:\n\nSong Title,Date,.*\n\nHot Cross Buns," + date + ",[^,]*,82.35%,14,0.20,False,B4,2,66.67%,A4,6,85.71%,G4,6,85.71%,\n", run.Output);

		// Tapping at (90,560) opens the first play kept, index 0, the one that scored 14.
		Tap(run, 90, 560);
		Assert.Contains("PushScene EchoScoreScene {Song=SongParser+Song, LoadSongIndex=0, Mode=CameFromHistory, showRecordedStuff=False}", run.Output);
		Assert.Contains("\"Total Score: 14 of 17 notes\"", Screen());
		Press(run, "BackButton");
		Press(run, "PlayButton");
		Assert.Contains("ReplaceScene EchoGameScene {SongFilename=HotCrossBuns}", run.Output);

		Play("HotCrossBuns");
		run.Until(Time.time + 0.2f);
		Press(run, "HistoryButton");
		Press(run, "StatsButton");
		Assert.Equal("StatsScene", Application.loadedLevelName);
		Assert.Contains("ReplaceScene StatsScene {FocusOnSong=HotCrossBuns}", run.Output);
	}

	static float ScreenY(string text) {
		TextMesh mesh = UnityEngine.Object.FindObjectsOfType<TextMesh>().First(t => t.text == text);
		// Flips Unity's bottom-up screen y so that it matches the printed top-left coordinates.
		return UnityEngine.Screen.height - Camera.main.WorldToScreenPoint(mesh.transform.position).y;
	}

	[Fact]
	public void TheStatsPageSumsUpThePlaysScrollsAndOpensAHistory() {
		var first = PlayAlong();
		Play("HotCrossBuns", missed: 2);
		first.Until(0.5f);
		var run = Run.In(first.data, "--build", "StandaloneEcho", "--context", "FocusOnSong=HotCrossBuns", "--drag", "512,600:512,280@0.5+0.2", "StatsScene");
		// Two songs more, so that the list is three bars longer than the page's eight.
		SongList.i.songs = SongList.i.songs.Concat(Enumerable.Range(1, 2).Select(k => new TextAsset("title: Scale " + k + "\ndefaultSong: true\ntrack: notes\n2C4 2D4 2E4 2F4 |\n") { name = "Scale" + k })).ToArray();
		SongList.i.ResetSongs();
		run.host.PressAt("Next", 0.3f);
		run.Until(0.4f);
		string screen = Screen();
		// Two notes missed of 17 gives 15 correct.
		foreach (string line in new[] { "\"Total Correct Notes: 15\"", "\"Correct Note Streak: 15\"", "\"Best Streak: 15\"", "\"Songs Played Correctly: \"", "\"0 out of 11\"",
			"\"Hot Cross Buns\" (LeftText) at (110,280)", "\"15 / 17\"", "\"Danny Boy\" (LeftText) at (110,224)", "\"0 / 11\"", "\"Scale 2\"" })
			Assert.Contains(line, screen);
		// The button appears once, for the song that has been played.
		Assert.Single(Regex.Matches(screen, "See Best"));

		// The drag lifts the list, which runs on until its last bar is in sight; it ends on a bar, which takes no tap.
		run.Until(1.5f);
		// 280 - 3 × 56 = 112: the list rose three bars of 56 pixels from where it started.
		Assert.Equal(280 - 3 * 56, ScreenY("Hot Cross Buns"), 1);
		Assert.DoesNotContain("PushScene EchoGameScene", run.Output);
		run.host.TapOn("SeeBest", Time.time);
		run.Until(Time.time + 0.2f);
		Assert.Equal("EchoHistoryScene", Application.loadedLevelName);
		Assert.Contains("\"15/17\" (Score)", Screen());
	}

	[Fact]
	public void GameCenterSignsInAtStartAndGetsTheScoresExceptInTheSubduedBuild() {
		var run = PlayAlong();
		Assert.Contains("Game Center: signed in as Player", run.Output);
		Play("HotCrossBuns");
		run.Until(0.5f);
		foreach (string line in new[] { "achievement HotCrossBuns_recorder at 100", "score 17 on totalNotes_recorder", "score 17 on bestStreak_recorder", "score 1 on songsBeaten_recorder" })
			Assert.Contains("Game Center: " + line, run.Output);
		Press(run, "StatsButton");
		Press(run, "AchievementsButton");
		Assert.Contains("Game Center: achievements shown", run.Output);

		var subdued = new Run("--build", "StandaloneEcho", "--prefs", "SeenTutorialVideo=1");
		// Set after the run is created but before it first advances.
		BuildMode.i._useSubduedColors = true;
		subdued.Until(0.2f);
		Play("HotCrossBuns");
		subdued.Until(0.5f);
		Press(subdued, "StatsButton");
		Assert.DoesNotContain("Game Center", subdued.Output);
		Assert.DoesNotContain("UIButton AchievementsButton", Screen());
	}

	[Fact]
	public void AScorePageWithNoSongFallsBackAndAHistoryWithNoFileHasNoPlays() {
		// Opened with no song in the context.
		var run = new Run("--build", "StandaloneEcho", "EchoScoreScene").Until(0.3f);
		string screen = Screen();
		Assert.Contains("\"Danny Boy\" (SongTitle)", screen);
		Assert.Contains("\"Total Score: 0 of 0 notes\"", screen);
		Assert.DoesNotContain("(LeftText)", screen);
		Assert.DoesNotContain("UIButton MailButton", screen);
		Assert.DoesNotContain("Play: cheer", run.Output);

		new Run("--build", "StandaloneEcho", "--context", "ShowHistoryFor=HotCrossBuns", "EchoHistoryScene").Until(0.3f);
		Assert.Contains("\"Hot Cross Buns\" (SongTitle)", Screen());
		Assert.DoesNotContain("(Score)", Screen());
	}

	[Fact]
	public void ThePreviewButtonShowsStopWhileTheRecordingPlays() {
		var run = PlayAlong();
		Play("HotCrossBuns", recorded: true);
		run.Until(0.5f);
		Press(run, "PreviewRecordingButton");
		Assert.Contains("Play: savedMailRecording", run.Output);
		Assert.Contains("UIButton PreviewRecordingButton sprite=StopPerformanceUp", Screen());
		run.Until(Time.time + 1);
		Assert.Contains("UIButton PreviewRecordingButton sprite=PlayPerformanceUp", Screen());
	}

	[Fact]
	public void ThePreviewButtonWithTheRecordingGoneGoesBackToPlay() {
		var run = PlayAlong();
		Play("HotCrossBuns", recorded: true);
		run.Until(0.5f);
		// Removes the recording after the page is up and before the preview is pressed.
		File.Delete(Application.persistentDataPath + "/savedMailRecording.wav");
		Press(run, "PreviewRecordingButton");
		Assert.DoesNotContain("Exception", run.Output);
		Assert.Contains("UIButton PreviewRecordingButton sprite=PlayPerformanceUp", Screen());
	}

	[Fact]
	public void AnEleventhPlayLeavesTheSecondPlaysDateAlone() {
		var first = PlayAlong();
		// Ten plays in the first run; the eleventh comes in the second run.
		for (int k = 0; k < 10; k++) Play("HotCrossBuns");
		first.Until(0.5f);
		var run = Run.In(first.data, "--build", "StandaloneEcho").Until(0.2f);
		Play("HotCrossBuns");
		// As if the eleventh play had been on another day.
		SongList.i.GetSong("HotCrossBuns").songHistory.RecordString(SavedDataType.Date, "10", "01-02-03");
		run.Until(0.5f);
		Press(run, "HistoryButton");
		// Eleven plays give eleven date rows, and only the rewritten one shows the other date.
		Assert.Equal(11, Regex.Matches(Screen(), "\\(Date\\)").Count);
		Assert.Single(Regex.Matches(Screen(), "01-02-03"));
	}

	[Fact]
	public void AnOlderPlayWithNoDateIsStillInTheSongReport() {
		var run = PlayAlong();
		Play("HotCrossBuns");
		// Drops the first play's date before the page is shown, leaving the date field in its
		// report row empty.
		SongList.i.GetSong("HotCrossBuns").songHistory.GetData().Remove("Date-0");
		run.Until(0.5f);
		Press(run, "HistoryButton");
		Press(run, "MailButton");
		Assert.Matches("Song History:\n\nSong Title,Date,.*\n\nHot Cross Buns,,[^,]*,100.00%,17,", run.Output);
	}

	[Fact]
	public void AScoreOverMoreThanSixteenNoteNamesCountsThemAll() {
		var run = PlayAlong();
		string[] names = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };
		// Twelve names in octaves 4 and 5, each a "2" duration, in bars of four, then a closing
		// 8C6: 25 notes.
		var notes = new[] { 4, 5 }.SelectMany(octave => names.Select(n => "2" + n + octave)).ToArray();
		string track = string.Join(" ", notes.Select((n, k) => k % 4 == 3 ? n + " |" : n)) + " 8C6 |";
		SongList.i.songs = SongList.i.songs.Append(new TextAsset("title: Two Octaves\ntrack: notes\n" + track + "\n") { name = "TwoOctaves" }).ToArray();
		SongList.i.ResetSongs();
		Play("TwoOctaves", missed: 1);
		run.Until(0.5f);
		Assert.Contains("\"Total Score: 24 of 25 notes\"", Screen());
		// Twenty-five distinct notes are played, yet 16 note rows are drawn.
		Assert.Equal(16, Regex.Matches(Screen(), "\\(LeftText\\)").Count);
	}

	[Fact]
	public void ATapOnEmptySpaceAfterTheScorePageFindsNoneOfItsHandlers() {
		var run = PlayAlong();
		Play("HotCrossBuns");
		run.Until(0.5f);
		Press(run, "HistoryButton");
		// Taps a point where the history page has nothing.
		Tap(run, 900, 100);
		Assert.DoesNotContain("Exception", run.Output);
	}
}
