/*
 * Drives the echo game scene end to end: each test starts the game with Run on arguments built by
 * Args, advances it to absolute times with Until, and then checks scene objects, the singleton
 * managers, GUI controls, logged output and saved data. Input comes either from taps and button
 * presses sent through run.host, or from a WAV file passed with --mic that PlayedSong synthesises
 * from the song's own notes. Times such as Until(4) are seconds since the run began, so Press and
 * the stepping loops advance from Time.time. A run made with Run.In on an earlier run's data
 * folder starts from that run's saved data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class EchoGameTests {
	/// <summary>
	/// Preference flags put ahead of every run's arguments: each --prefs pair sets one of the keys
	/// named here to 1.
	/// </summary>
	static readonly string[] Seen = {
		"--prefs", "showFirstTimeDialogTabsSongMode=1", "--prefs", "showFirstTimeDialogTabsLessonExerciseMode=1",
		"--prefs", "SawHelpHelpForDifferentInstrumentsUISingleNoteEchoGame=1",
		"--prefs", "SawHelpHelpForDifferentInstrumentsUIGuitarEchoGame=1", "--prefs", "SawHelpHelpForDifferentInstrumentsUIPianoEchoGame=1"
	};

	/// <summary>
	/// The prefs come first, then the song as a --context value, then any extra arguments, and the
	/// scene name last; Args("HotCrossBuns", "--instrument", "Piano") ends with "--context",
	/// "SongFilename=HotCrossBuns", "--instrument", "Piano", "EchoGameScene".
	/// </summary>
	static string[] Args(string song, params string[] more) {
		return Seen.Concat(new[] { "--context", "SongFilename=" + song }).Concat(more).Concat(new[] { "EchoGameScene" }).ToArray();
	}

	/// <summary>
	/// The song as a player plays it in the wait listening mode, which moves on when a note ends: each
	/// note (with its ties) at its sounding pitch for its length at the song's tempo, then a breath of
	/// 0.5 s in which the game hears it end; a rest is silence for its length while the game counts it.
	/// The note at wrongAt is first played a whole tone high.
	/// </summary>
	static string PlayedSong(string filename, string instrument = "Recorder", int wrongAt = -1, int notes = int.MaxValue, float dropout = 0) {
		// A run with the chosen instrument, stopped at time 0, loads SongList.i before the song is
		// read from it, and each note's numericalNoteAudio read there is the pitch synthesised
		// below.
		new Run("--instrument", instrument).Until(0);
		SongParser.Song song = SongList.i.GetSong(filename);
		const int rate = Tone.Rate;
		var samples = new List<float>();
		void Add(float seconds, int nn) {
			// Equal-tempered pitch from a MIDI note number, with 69 at 440 Hz: 71 gives 440 ·
			// 2^(2/12) ≈ 493.9 Hz, and 81 gives 880 Hz.
			double f = 440 * Math.Pow(2, (nn - 69) / 12.0);
			// A negative note number writes silence, otherwise a sine at half amplitude; the
			// length is (int)(seconds · rate) samples, so a fraction of a sample is dropped.
			for (int i = 0, n = (int)(seconds * rate); i < n; i++) samples.Add(nn < 0 ? 0 : (float)(0.5 * Math.Sin(2 * Math.PI * f * i / rate)));
		}
		// The notes argument counts entries of song.notes, rests and tied notes included, not
		// sounded notes; notes: 3 stops before index 3 whatever those entries are.
		for (int i = 0; i < Math.Min(notes, song.notes.Count); i++) {
			SongParser.Note n = song.notes[i];
			// Tied later notes are skipped; the first note of the tie sounds for its
			// totalTicksTime.
			if (n.isLaterNoteInATie) continue;
			if (n.isRest()) {
				// A rest is its tickTime plus 0.2 s of silence, and the continue gives it no 0.5 s
				// breath.
				Add(n.tickTime(song) + 0.2f, -1);
				continue;
			}
			// The wrong note, two semitones up, sounds for the note's full length and gets its own
			// 0.5 s breath before the right note follows.
			if (i == wrongAt) {
				Add(n.totalTicksTime(song), n.numericalNoteAudio + 2);
				Add(0.5f, -1);
			}
			float length = n.totalTicksTime(song);
			// Only notes whose noteTicks.f is 4 or more are split; each part is length / 3, so the
			// note still sounds for its length and takes two gaps of dropout seconds longer
			// overall.
			if (dropout > 0 && n.noteTicks.f >= 4) {
				// Two breaths inside the note: it sounds in three parts, each a third of its length.
				for (int part = 0; part < 3; part++) {
					if (part > 0) Add(dropout, -1);
					Add(length / 3, n.numericalNoteAudio);
				}
			} else {
				Add(length, n.numericalNoteAudio);
			}
			// Every sounded note, split or not, ends with the 0.5 s breath.
			Add(0.5f, -1);
		}
		// The tests append "@1" to what this returns when passing it to --mic.
		return Tone.WavFile("song", samples.Select(v => (double)v));
	}

	static SongParser.Song Song {
		get { return PAGNotesManager.i.currentSong; }
	}

	/// <summary>
	/// Only the direct children of the object found at path, not their children.
	/// </summary>
	static IEnumerable<Transform> Children(string path) {
		return GameObject.Find(path).transform.Cast<Transform>();
	}

	/// <summary>
	/// Presses the control labelled label now and runs on wait seconds, 0.1 s by default, so the
	/// press has been handled before the next assertion.
	/// </summary>
	static void Press(Run run, string label, float wait = 0.1f) {
		run.host.PressAt(label, Time.time);
		run.Until(Time.time + wait);
	}

	/// <summary>
	/// The index counts only controls of kind "Slider", in the order Gui.Controls lists them;
	/// ElementAt throws when there are fewer.
	/// </summary>
	static Rect Slider(int index) {
		return Gui.Controls.Where(c => c.kind == "Slider").ElementAt(index).rect;
	}

	[Fact]
	public void PlayingTheSongIntoTheMicrophoneScoresEveryNoteAndAsksForTheScorePage() {
		var run = new Run(Args("HotCrossBuns", "--mic", PlayedSong("HotCrossBuns") + "@1")).Until(0.5f);
		var staff = Children("Staff/Notes").Select(t => t.name).ToList();
		// Staff/Notes begins with the five staff lines and the first and last measure bars, in
		// that order; other bars such as MeasureBar1 and the 17 note objects come after them.
		Assert.Equal(new[] { "StaffLine0", "StaffLine1", "StaffLine2", "StaffLine3", "StaffLine4", "MeasureBar0", "MeasureBarLast" }, staff.Take(7));
		Assert.Contains("MeasureBar1", staff);
		Assert.Equal(17, staff.Count(n => n.StartsWith("Note")));
		// One finger box per note object, 17 of each.
		Assert.Equal(17, Children("Staff/FingerBoxes").Count());
		// The gold bar's x at 0.5 s, the baseline for seeing that it has moved by 4 s.
		float goldBarStart = NoteDrawer.i.goldBar.position.x;

		run.Until(4);
		Assert.True(Song.notes[0].playedCorrectly && Song.notes[1].playedCorrectly);
		Assert.True(NoteDrawer.i.goldBar.position.x > goldBarStart);
		// A correctly played note's material is coloured this green: red 0, green 0.6, blue 0.
		Assert.Equal(new Color(0, 0.6f, 0), Song.notes[0].gameObject.GetComponent<Renderer>().material.color);

		run.Until(20.5f);
		// By now the score page is up: the song is the catalogue's.
		Assert.All(SongList.i.GetSong("HotCrossBuns").notes, n => Assert.True(n.playedCorrectly && !n.playedIncorrectly));
		Assert.Contains("Got all the notes for song Hot Cross Buns", run.Output);
		// A full score is stored as 1 under "EchoGame-" plus the song's file name.
		Assert.Equal(1f, PlayerPrefs.GetFloat("EchoGame-HotCrossBuns"));
		Assert.Contains("Score-0:17", File.ReadAllText(Path.Combine(run.data, "SavedData-HotCrossBuns")));
		Assert.Contains("LoadingManager: ReplaceScene EchoScoreScene {Song=", run.Output);
		Assert.Contains(Host.ScreenLines(), l => l.StartsWith("TextMesh \"Total Score: 17 of 17 notes\""));
	}

	[Fact]
	public void AWrongNoteHeldShowsTheMarkerAndCostsTheNoteInALessonAndOnlyTheBestScoreIsKept() {
		// With wrongAt: 2 the third note is played wrong first and then right, so it and every
		// later note sound the note's length plus 0.5 s later than in the first test.
		var run = new Run(Args("HotCrossBuns", "--context", "Mode=0", "--mic", PlayedSong("HotCrossBuns", wrongAt: 2) + "@1")).Until(3.7f);
		// The half note G is first played as A: after 0.2 s the marker shows it on the staff.
		Assert.Single(Children("Staff/Notes"), t => t.name == "WrongNote(Clone)");
		run.Until(6);
		// Playing the right note after the wrong one still leaves the note marked
		// playedIncorrectly, and the marker has been removed.
		Assert.True(Song.notes[2].playedIncorrectly);
		Assert.Empty(Children("Staff/Notes").Where(t => t.name == "WrongNote(Clone)"));
		run.Until(22.5f);
		// One of 17 notes lost: 16 / 17 ≈ 0.9412, compared to four decimal places.
		float score = 16f / 17;
		Assert.Equal(score, PlayerPrefs.GetFloat("EchoGame-HotCrossBuns"), 4);
		Assert.Contains(Gui.Controls, c => c.text == "Maybe next time!");
		Assert.Contains(Gui.Controls, c => c.text == "Play Again");

		// Done at once scores nothing; the better score stays.
		var again = Run.In(run.data, Args("HotCrossBuns", "--context", "Mode=0")).Until(0.5f);
		Press(again, "Done");
		Assert.Contains("Finished echo game. Successfully: False", again.Output);
		Assert.Equal(score, PlayerPrefs.GetFloat("EchoGame-HotCrossBuns"), 4);
	}

	[Fact]
	public void OnAGuitarTheNeckMarkerFollowsTheNoteHeard() {
		// Only the first two notes, B4 and A4, are synthesised, at the GuitarElectric's pitches.
		var run = new Run(Args("HotCrossBuns", "--instrument", "GuitarElectric", "--mic", PlayedSong("HotCrossBuns", "GuitarElectric", notes: 2) + "@1")).Until(0.5f);
		Func<float> marker = () => Children("GuitarNeck/StringIndicators").Single(t => t.name == "NoteMarker(Clone)").position.x;
		// B4 is the string's fret 7, A4 its fret 5.
		Assert.Equal(9.5f, marker());
		run.Until(2.5f);
		Assert.True(Song.notes[0].playedCorrectly);
		Assert.Equal(-4.5f, marker());
	}

	[Fact]
	public void OnAViolinAnOpenStringShowsNoFingerAndLightsItsOwnString() {
		// No microphone input is given; only the layout at 0.5 s is checked.
		new Run(Args("HotCrossBuns", "--instrument", "Violin")).Until(0.5f);
		// From the violin's G3, A4 is the A string (the third) open and B4 its second spot.
		var open = GameObject.Find("<2A4 (In Tie?: False)>").GetComponent<FingeringChartBox>();
		Assert.DoesNotContain(open.touchHoles, h => h.enabled);
		Assert.Equal("StringBlack", open.colorableViolinStrings[2].sharedMaterial.name);
		var fingered = GameObject.Find("<2B4 (In Tie?: False)>").GetComponent<FingeringChartBox>();
		Assert.Equal(new[] { "Hole15" }, fingered.touchHoles.Where(h => h.enabled).Select(h => h.name));
	}

	[Fact]
	public void OnAPianoATappedKeyPlaysAndIsHeardAsItsNote() {
		var run = new Run(Args("HotCrossBuns", "--instrument", "Piano")).Until(0.5f);
		// Taps the B4 key and then the A4 key, the song's first two notes, at 1 s and 2 s, each
		// held 0.7 s.
		run.host.TapOn("PianoKey B4", 1, 0.7f);
		run.host.TapOn("PianoKey A4", 2, 0.7f);
		run.Until(1.3f);
		// At 1.3 s the B4 key is still held, so it shows the pressed texture.
		Assert.Equal("PianoKeyWhiteDown", GameObject.Find("PianoKey B4").GetComponent<Renderer>().material.mainTexture.name);
		run.Until(3);
		Assert.Contains("Play: _071_3", run.Output);
		Assert.True(Song.notes[0].playedCorrectly && Song.notes[1].playedCorrectly);
		// Two notes heard, so the third is now the note being listened for.
		Assert.Same(Song.notes[2], PitchDetectionManager.i.GetCurrentNote());
	}

	[Fact]
	public void AKeyboardWhoseManagerStartsBeforeItsKeysStillLightsTheKeyUnderTheGoldBar() {
		var run = new Run(Args("HotCrossBuns", "--instrument", "Piano")).Until(0.5f);
		PianoFingeringManager keyboard = null;
		PianoKey key = null;
		// The manager is added before the key exists as its child, so it starts with no keys and
		// has to find the key afterwards.
		Engine.Build(() => {
			keyboard = new GameObject("Keyboard").AddComponent<PianoFingeringManager>();
			keyboard.pianoKeyParent = keyboard.transform;
			var go = new GameObject("Key");
			go.transform.SetParent(keyboard.transform);
			go.AddComponent<MeshRenderer>().sharedMaterial = new Material();
			key = go.AddComponent<PianoKey>();
			key.noteString = "1B3";
		});
		// Running on 0.1 s lets the new objects start.
		run.Until(0.6f);
		keyboard.SetCurrentNote(key.note);
		// A wrong note lights the key of the current note yellow.
		keyboard.WrongNoteWasPlayed();
		Assert.Equal(Color.yellow, key.GetComponent<Renderer>().material.color);
	}

	[Fact]
	public void PlayPlaysTheSongAfterItsCountInMovingTheStaffAndLoopReplaysIt() {
		var run = new Run(Args("HotCrossBuns")).Until(0.3f);
		// Loop is pressed before Play, so the play that follows repeats.
		Press(run, "Loop");
		Press(run, "Play");
		run.Until(5.5f);
		// At 5.5 s the Play button shows the Pause style: the song is playing after its count-in.
		Assert.Contains(Gui.Controls, c => c.style == "Pause");
		float bar = NoteDrawer.i.goldBar.position.x;
		run.Until(6);
		Assert.True(NoteDrawer.i.goldBar.position.x > bar);
		run.Until(8);
		// By 8 s playback has scrolled the staff to its second page, offset 100.
		Assert.Equal(100, NoteDrawer.i.currentScrollPageOffset);
		run.Until(14.5f);
		var lines = run.Output.Split('\n');
		// Four metronome ticks are the count-in before the song.
		Assert.Equal(4, lines.Count(l => l.Contains("Play: metronomeTick")));
		// Each play sounds B4 (on the recorder an octave up) three times; the loop has begun the second.
		Assert.Equal(4, lines.Count(l => l.Contains("Play: _083_")));
		Assert.Contains("Main track played last note.", run.Output);
	}

	[Fact]
	public void ANoteScaleSizesEachNoteOnce() {
		new Run(Args("HotCrossBuns")).Until(0.3f);
		// Abs drops the sign of the y scale, so only its size is compared.
		float one = Mathf.Abs(Song.notes[0].gameObject.transform.localScale.y);
		NoteDrawer.i.noteScale = 2;
		// Laying out again with noteScale 2 must give twice the first layout's size, not compound
		// on the size already set.
		NoteDrawer.i.LayoutNotes(Song);
		Assert.Equal(2 * one, Mathf.Abs(Song.notes[0].gameObject.transform.localScale.y), 4);
	}

	[Fact]
	public void ATappedFingeringChartGrowsForHalfASecondAndPlaysItsNote() {
		var run = new Run(Args("HotCrossBuns")).Until(0.5f);
		// The recorder's B4 sounds 83: the table's holes for it, and the fourth of the eight colours.
		var first = GameObject.Find("<2B4 (In Tie?: False)>").GetComponent<FingeringChartBox>();
		Assert.Equal("B", first.text.text);
		// The part of each hole texture's name after its first four characters, joined in hole
		// order.
		Assert.Equal("00111144", string.Concat(first.touchHoles.Select(h => h.material.mainTexture.name.Substring(4))));
		// The colour as bytes 112, 122, 255, scaled to 0..1.
		Assert.Equal(new Color(112 / 255f, 122 / 255f, 1), first.colorableRenderer.material.color);
		var box = GameObject.Find("<1G4 (In Tie?: False)>").GetComponent<FingeringChartBox>();
		// A chart box's contents are hidden until it is tapped.
		Assert.False(box.contents.activeSelf);
		run.host.TapOn(box.name, 0.5f);
		run.Until(0.8f);
		Assert.Contains("Fingering chart box: <1G4 (In Tie?: False)>", run.Output);
		Assert.Contains("Play: _079_1", run.Output);
		Assert.True(box.contents.activeSelf);
		// Growing doubles the outline's x scale; by 1.3 s, 0.8 s after the tap, it is back to 1
		// and the contents are hidden again.
		Assert.Equal(2, box.outlineRenderer.transform.localScale.x);
		run.Until(1.3f);
		Assert.False(box.contents.activeSelf);
		Assert.Equal(1, box.outlineRenderer.transform.localScale.x);
	}

	[Fact]
	public void TheNavigationButtonsMoveTheSongTimeAndTheStaff() {
		var run = new Run(Args("HotCrossBuns")).Until(0.5f);
		// A page is one line of two 4/4 measures: 16 ticks of 0.3 s.
		Press(run, "Forward");
		// Forward moves to the start of the second page, 4.8 s, whose first note is notes[6].
		Assert.Equal(4.8f, TimeManager.i.GetTime(), 2);
		Assert.Equal(100, NoteDrawer.i.currentScrollPageOffset);
		Assert.Same(Song.notes[6], PitchDetectionManager.i.GetCurrentNote());
		Press(run, "Backwards");
		Assert.Equal(0, TimeManager.i.GetTime(), 2);
		// PageIndicatorClosed also moves forward a page, and Reverse goes back to the start and
		// the first page.
		Press(run, "PageIndicatorClosed");
		Assert.Equal(4.8f, TimeManager.i.GetTime(), 2);
		Press(run, "Reverse");
		Assert.Equal(0, TimeManager.i.GetTime(), 2);
		Assert.Equal(0, NoteDrawer.i.currentScrollPageOffset);
		// Loop turns loopMode on from off, and its button shows the LoopActive style.
		Press(run, "Loop");
		Assert.True(PAGNotesManager.i.loopMode);
		Assert.Contains(Gui.Controls, c => c.style == "LoopActive");
	}

	[Fact]
	public void ARecordedPlayIsWrittenToTheDataFolderAndStillScored() {
		var run = new Run(Args("HotCrossBuns", "--mic", PlayedSong("HotCrossBuns") + "@1")).Until(0.5f);
		Press(run, "Record");
		Assert.Contains(Gui.Controls, c => c.style == "RecordGlow");
		run.Until(20.5f);
		string recording = Path.Combine(run.data, "savedMailRecording.wav");
		// About 19 s of 16-bit samples at 44100 Hz.
		Assert.InRange(new FileInfo(recording).Length, 44100 * 2 * 18, 44100 * 2 * 21);
		Assert.Equal(1f, PlayerPrefs.GetFloat("EchoGame-HotCrossBuns"));
		Assert.Contains("LoadingManager: ReplaceScene EchoScoreScene {Song=SongParser+Song, Mode=SongMode}", run.Output);
	}

	[Fact]
	public void ARestPlayedInTimePassesInItsWrittenLength() {
		var run = new Run(Args("REC_L00_A02", "--mic", PlayedSong("REC_L00_A02", notes: 3) + "@1")).Until(0.5f);
		// The rest after the first note is 4 ticks of 0.375 s.
		while (!PitchDetectionManager.i.GetCurrentNote().isRest() && Time.time < 5) run.Until(Time.time + Engine.FrameTime);
		float start = Time.time;
		while (PitchDetectionManager.i.GetCurrentNote().isRest() && Time.time < start + 3) run.Until(Time.time + Engine.FrameTime);
		Assert.InRange(Time.time - start, 1.5f - 0.1f, 1.5f + 0.1f);
	}

	[Fact]
	public void MasteredSongsHideTheChartsAndHintShowsTheCurrentOneEvenOnARest() {
		// The first run plays the whole song to a full score by 22 s, so the second run in the
		// same data folder finds the song mastered.
		var first = new Run(Args("REC_L00_A02", "--mic", PlayedSong("REC_L00_A02") + "@1")).Until(22);
		Assert.Equal(1f, PlayerPrefs.GetFloat("EchoGame-REC_L00_A02"));

		var run = Run.In(first.data, Args("REC_L00_A02", "--mic", Tone.Wav(1.5f, 880) + "@3")).Until(0.5f);
		Assert.All(Children("Staff/FingerBoxes"), t => Assert.False(t.gameObject.activeSelf));
		Press(run, "Hint");
		GameObject chart = Song.notes[0].fingerChart.gameObject;
		Assert.True(chart.activeSelf);
		run.Until(2.7f);
		Assert.False(chart.activeSelf);
		run.Until(5.4f);
		// At 5.4 s a rest is current, so Hint is pressed on a rest and must log no ERROR.
		Assert.True(PitchDetectionManager.i.GetCurrentNote().isRest());
		Press(run, "Hint");
		// Restore Finger Charts turns every finger box back on, undoing the hiding for a mastered
		// song.
		Press(run, "Restore Finger Charts");
		Assert.DoesNotContain("ERROR", run.Output);
		Assert.All(Children("Staff/FingerBoxes"), t => Assert.True(t.gameObject.activeSelf));
	}

	[Fact]
	public void TheOptionsDialogReloadsWithTheChosenModesTempoAndTransposeAndEndSongEndsIt() {
		var run = new Run(Args("HotCrossBuns")).Until(0.5f);
		Press(run, "Gear", 0.5f);
		// The settings help opens the first time; its page closes with Next.
		Press(run, "Next", 0.5f);
		Press(run, "Staff Only");
		Press(run, "Manual");
		// The transpose slider's right end keeps the song's top note, B4, at the chart's top, D6;
		// the tempo slider's right end is 1.2 times the song's 100.
		run.host.TapAt(new Vector2(Slider(0).xMax - 1, Slider(0).center.y), Time.time, 0.1f);
		run.host.TapAt(new Vector2(Slider(1).xMax - 1, Slider(1).center.y), Time.time + 0.2f, 0.1f);
		run.Until(Time.time + 0.4f);
		Assert.Contains(Gui.Controls, c => c.text == "Transpose by: 15 halfsteps");
		Assert.Contains(Gui.Controls, c => c.text == "Song Tempo:120");
		Press(run, "OK", 0.5f);
		// Staff Only and Manual show up in the reload's context as DisplayMode=2 and
		// ListeningMode=1.
		Assert.Contains("LoadingManager: ReloadScene EchoGameScene {SongFilename=HotCrossBuns, DisplayMode=2, ListeningMode=1}", run.Output);
		Assert.Equal(2, PAGNotesManager.i.displayMode);
		// Display mode 2 draws no finger boxes and disables the gold bar.
		Assert.Empty(Children("Staff/FingerBoxes"));
		Assert.False(PitchDetectionManager.i.goldBar.enabled);
		Assert.Equal(120, Song.tempo);
		Assert.Equal(71 + 15, Song.notes[0].numericalNote);

		Press(run, "Gear", 1);
		Press(run, "End Song", 0.5f);
		Assert.Contains("Finished echo game. Successfully: False", run.Output);
		Assert.Contains("ReplaceScene EchoScoreScene", run.Output);
	}

	[Fact]
	public void TheTweakDialogSetsTheDetectionValuesItShows() {
		// DEBUG_MODE is static, so it is set back in the finally block; otherwise later tests
		// would run with it on.
		NativeCodeManager.DEBUG_MODE = true;
		try {
			var run = new Run(Args("HotCrossBuns")).Until(0.5f);
			Press(run, "Tweak", 1);
			Press(run, "Always Advance if Duration is Met");
			Press(run, "Sustained notes don't stop on rests");
			Assert.True(BuildMode.i.automaticallyAdvanceIfDurationIsMetAlways && BuildMode.i.sustainedNotesAdvanceThroughRests);
			Assert.Contains(Gui.Controls, c => c.kind == "Toggle(on)" && c.text == "Always Advance if Duration is Met");
			// Sliders: sounds-vs-written transpose and transpose on parse, -50 to 50; tempo, 40 to 300.
			run.host.TapAt(new Vector2(Slider(0).center.x, Slider(0).center.y), Time.time, 0.1f);
			// One pixel in from the tempo slider's left end gives its minimum of 40 or just above
			// it, hence InRange(40, 41).
			run.host.TapAt(new Vector2(Slider(2).xMin + 1, Slider(2).center.y), Time.time + 0.2f, 0.1f);
			run.Until(Time.time + 0.4f);
			Assert.Equal(0, BuildMode.i._InstrumentSoundsVsWrittenTranspose);
			Assert.Contains(Gui.Controls, c => c.text == "Sounds Vs Written Transpose:0");
			Press(run, "OK", 0.5f);
			Assert.Contains("LoadingManager: ReloadScene EchoGameScene {SongFilename=HotCrossBuns, Mode=SongMode, DisplayMode=0, ListeningMode=0}", run.Output);
			Assert.InRange(Song.tempo, 40, 41);
			// With the sounds-vs-written transpose at 0, the audio pitch equals the written one.
			Assert.Equal(Song.notes[0].numericalNote, Song.notes[0].numericalNoteAudio);
		} finally {
			NativeCodeManager.DEBUG_MODE = false;
		}
	}

	[Fact]
	public void TheTutorialDrawsEachPageItsArrowsTurnTo() {
		var run = new Run(Args("HotCrossBuns")).Until(0.5f);
		// The tutorial is opened directly through its instance, not from a button.
		EchoTutorialDialog.i.Activate();
		run.Until(1.5f);
		Assert.Contains(Gui.Controls, c => c.texture == "EchoTutorialPage1");
		Press(run, "->");
		Assert.Contains(Gui.Controls, c => c.texture == "EchoTutorialPage2");
		Press(run, "<-");
		// Two steps back from page 2 wrap past page 1 to page 4.
		Press(run, "<-");
		Assert.Contains(Gui.Controls, c => c.texture == "EchoTutorialPage4");
		Press(run, "Close", 0.5f);
		Assert.False(EchoTutorialDialog.i.isOn);
		Assert.DoesNotContain(Gui.Controls, c => c.text == "Close");
	}

	[Fact]
	public void AnUnknownSongFallsBackToTheTestingSongAndSilenceNeverAdvancesIt() {
		// No --mic input is given, so for 3 s the game hears nothing and the song time stays 0.
		var run = new Run(Args("NoSuchSong")).Until(3);
		Assert.Equal("ChromaticScale", Song.filename);
		Assert.Same(Song.notes[0], PitchDetectionManager.i.GetCurrentNote());
		Assert.Equal(0, TimeManager.i.GetTime());
		Assert.DoesNotContain("ERROR", run.Output);
	}

	[Fact]
	public void ALongNoteHeardWithTwoBreathsInItIsOneNote() {
		// Notes 0 to 3 are synthesised, those with noteTicks.f of 4 or more in three parts split
		// by 0.33 s gaps; by 7 s notes[2] and notes[3] must both be scored correctly.
		var run = new Run(Args("HotCrossBuns", "--mic", PlayedSong("HotCrossBuns", notes: 4, dropout: 0.33f) + "@1")).Until(7);
		Assert.True(Song.notes[2].playedCorrectly && Song.notes[3].playedCorrectly);
		Assert.False(Song.notes[3].playedIncorrectly);
	}
}
