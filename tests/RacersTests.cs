/*
 * Plays the guitar chord game in three modes and the two racer builds (NoteRacer and JumpDuck)
 * through Run, using presses, world-space drags and synthesized audio. FromMenu schedules the menu
 * presses before the run advances, and the race's helpers build on it. For note racing, a
 * throwaway run is started to read the note list from the NoteRacerGameManager.i singleton; tones
 * for those notes are built, and a second run hears them through --mic. Chord racing instead adds
 * a strum of the shown chord straight to Microphone at the current time. Assertions read the
 * managers' fields, the printed output and PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class RacersTests {
	static Run ChordGame(int mode, bool firstVisit = false) {
		// The mode number follows '?' in the scene argument. A first visit sets the seen flag to
		// 0, so the help is shown.
		return new Run("--build", "GuitarLesson", "--prefs", "showFirstTimeChordGame=" + (firstVisit ? 0 : 1), "ChordGame?" + mode).Until(0.5f);
	}

	/// <summary>
	/// Advances exactly one frame past the current time.
	/// </summary>
	static void Frame(Run run) {
		run.Until(Time.time + Engine.FrameTime);
	}

	/// <summary>Presses at one world point, moves to another over a few frames and lets go there.</summary>
	static void Drag(Run run, Vector3 from, Vector3 to, int frames = 4) {
		// Presses at frames + 1 interpolated points (5 with the default of 4) and releases one
		// frame later.
		Vector3 a = Camera.main.WorldToScreenPoint(from), b = Camera.main.WorldToScreenPoint(to);
		for (int i = 0; i <= frames; i++) {
			Input.SetMouse(Vector2.Lerp(a, b, (float)i / frames), true);
			Frame(run);
		}
		Input.SetMouse(b, false);
		Frame(run);
	}

	static void Press(Run run, string label) {
		run.host.PressAt(label, Time.time);
		run.Until(Time.time + 0.1f);
	}

	/// <summary>Drags a marker from beside the neck to each string's fret, a little off the spot, as the chord asks.</summary>
	static void BuildChord(Run run, ChordGameManager game) {
		// For each fingering, takes a marker with the same finger that is not yet on a string;
		// First throws if none is free.
		foreach (ChordList.GuitarFingering gf in game.selectedChord.AllFingerings()) {
			PlacedFingerPosition marker = Object.FindObjectsOfType<PlacedFingerPosition>().First(p => p.finger == gf.finger && p.placedOnStringObject == null);
			Vector3 spot = game.GetFingeringPosition(gf, gf.correctStringObject.transform.position.x);
			// The drop lands 0.2 right and 0.25 below the correct spot, so a right answer depends
			// on snapping.
			Drag(run, marker.transform.position, spot + new Vector3(0.2f, -0.25f, 0));
		}
	}

	[Fact]
	public void BuildingEachChordRightMovesOnAndTheLastShowsTheResults() {
		var run = ChordGame(0);
		var game = Object.FindObjectOfType<ChordGameManager>();
		string first = game.selectedChordName;
		BuildChord(run, game);
		PlacedFingerPosition placed = Object.FindObjectsOfType<PlacedFingerPosition>().First(p => p.finger == "1");
		// A snapped marker sits exactly where GetFingeringPosition puts the fingering for the
		// string it is on.
		Assert.Equal(game.GetFingeringPosition(game.GetFingeringForString(placed.placedOnStringObject), placed.placedOnStringObject.transform.position.x), placed.transform.position);
		// A 16-frame drag from x 1.6 to x 6 at y -3 yields the strum line checked for the B
		// string.
		Drag(run, new Vector3(1.6f, -3, 0), new Vector3(6, -3, 0), 16);
		ChordList.GuitarFingering b = game.selectedChord.stringB;
		Assert.Contains("Strum: B3 at " + b.position + " yields: " + b.note, run.Output);
		Press(run, "Check your answer");
		// The trailing space keeps this from matching a longer count, such as 60.
		Assert.Contains("Correct: 6 ", run.Output);
		Assert.NotEqual(first, game.selectedChordName);
		BuildChord(run, game);
		Press(run, "Check your answer");
		BuildChord(run, game);
		Press(run, "Check your answer");
		// After the third right chord, a wait of 1.2 s lets the results screen come up.
		run.Until(Time.time + 1.2f);
		Assert.Contains(Gui.Controls, c => c.text == "CONGRATULATIONS!!!");
		Assert.Equal(1f, PlayerPrefs.GetFloat("ChordGamePlaceFingerings"));
	}

	[Fact]
	public void CopiesOfTheOpenMarkerOnOneStringCountAsOneRightString() {
		var run = ChordGame(0);
		var game = Object.FindObjectOfType<ChordGameManager>();
		string chord = game.selectedChordName;
		ChordList.GuitarFingering open = game.selectedChord.AllFingerings().First(f => f.finger == "O");
		Vector3 spot = game.GetFingeringPosition(open, open.correctStringObject.transform.position.x);
		// The supply marker makes a copy on each drag; six copies on one spot still count as one
		// correct string, and the chord does not advance.
		PlacedFingerPosition supply = Object.FindObjectsOfType<PlacedFingerPosition>().First(p => p.finger == "O" && p.makesMultiple);
		for (int k = 0; k < 6; k++) Drag(run, supply.transform.position, spot + new Vector3(0.2f, -0.25f, 0));
		Press(run, "Check your answer");
		Assert.Equal((1, chord), (game.corrects, game.selectedChordName));
	}

	[Fact]
	public void IdentifyingAChordCountsOnlyTheRightPicture() {
		var run = ChordGame(1, true);
		// The first visit explains this mode, not the first one.
		Assert.Contains(Gui.Controls, c => c.text == "Select the name of the chord shown on the finger board.");
		Press(run, "OK");
		var game = Object.FindObjectOfType<ChordGameManager>();
		string shown = game.selectedChordName;
		// The first of the three names that is not the shown chord.
		string wrong = new[] { "G", "C", "D7" }.First(c => c != shown);
		Press(run, "Chord" + wrong);
		// A wrong pick counts as incorrect and leaves the chord in place.
		Assert.Equal((1, 0, shown), (game.incorrects, game.corrects, game.selectedChordName));
		Press(run, "Chord" + shown);
		Assert.Equal(1, game.corrects);
		Assert.Contains("Advanced to next chord", run.Output);
		Assert.NotEqual(shown, game.selectedChordName);
	}

	[Fact]
	public void ThePlayButtonPlaysTheChordToBuild() {
		var run = ChordGame(2);
		var game = Object.FindObjectOfType<ChordGameManager>();
		Press(run, "PlayChord");
		run.Until(Time.time + 1);
		// Every string not marked "X" must be played; "000" pads the note number to three digits,
		// so 7 becomes "007".
		foreach (ChordList.GuitarFingering gf in game.selectedChord.AllFingerings().Where(f => f.finger != "X"))
			Assert.Contains("Play: _" + gf.note.numericalNote.ToString("000"), run.Output);
		Assert.Contains(Gui.Controls, c => c.text == "Hearing Chords");
	}

	const int Rate = Tone.Rate;

	/// <summary>A WAV of sine tones one after another, each (frequency, seconds).</summary>
	static string Tones(IEnumerable<(float freq, float seconds)> tones) {
		// Sines at amplitude 0.4, each seconds × Rate samples long, truncated and joined with no
		// gap.
		return Tone.WavFile("racers", tones.SelectMany(t => Enumerable.Range(0, (int)(t.seconds * Rate)).Select(i => 0.4 * Math.Sin(2 * Math.PI * t.freq * i / Rate))));
	}

	/// <summary>A chord strummed on the guitar, low string first, each string dying away.</summary>
	static float[] Strum(string chord) {
		ChordList.Chord c = ChordList.i.GetChord(chord);
		c.CreateNotes();
		float[] strings = c.AllFingerings().Where(f => f.finger != "X").Select(f => f.note.GetFrequency()).ToArray();
		// Two seconds long; string k starts 15 ms after string k-1 and dies as e^(-t/1.2). Each
		// string is scaled by 0.6 divided by the string count, so with 5 strings each peaks at
		// 0.12.
		return Enumerable.Range(0, Rate * 2).Select(i => (float)strings.Select((f, k) => {
			double t = (double)i / Rate - 0.015 * k;
			return t < 0 ? 0 : Math.Sin(2 * Math.PI * f * t) * Math.Exp(-t / 1.2) * 0.6 / strings.Length;
		}).Sum()).ToArray();
	}

	/// <summary>A racer build from its menu: the options opened, the choices pressed, Play pressed at 0.6 s; the race listens from about 4.9 s.</summary>
	static Run FromMenu(string build, string[] choices, params string[] args) {
		// Race at 0.3 s, the choices 0.05 s apart from 0.4 s, and Play at 0.6 s; with up to four
		// choices, all come before Play.
		var run = new Run(new[] { "--build", build }.Concat(args).ToArray());
		run.host.PressAt("Race", 0.3f);
		for (int i = 0; i < choices.Length; i++) run.host.PressAt(choices[i], 0.4f + 0.05f * i);
		run.host.PressAt("Play", 0.6f);
		return run;
	}

	static Run NoteRace(params string[] args) {
		return FromMenu("NoteRacer", new string[0], args).Until(1);
	}

	/// <summary>The race's first notes, each held 0.7 s, the first of each later group sounding on through the pass.</summary>
	static string FirstNotes(int count) {
		// A throwaway run so that the singleton holds the race's notes; the mic file built from
		// them is played into the next run.
		NoteRace();
		// Index 0 and every later index that is a multiple of 4 is checked, but index 0 is
		// excluded, so notes 4, 8 and so on are held 2 s. Eight notes last 7 × 0.7 + 2 = 6.9 s.
		return Tones(NoteRacerGameManager.i.notes.Take(count).Select((n, k) => (n.GetFrequency(), k % 4 == 0 && k > 0 ? 2f : 0.7f)));
	}

	[Fact]
	public void PlayingTheShownNotesPassesCarsUntilTheFuelRunsOut() {
		var run = NoteRace("--mic", FirstNotes(8) + "@4.9");
		run.Until(12);
		Assert.Equal(2, NoteRacerGameManager.i.carsPassed);
		Assert.Equal(100, NoteRacerGameManager.i.fuelRemaining);
		run.Until(28);
		Assert.Equal("Nice Race!\nYou passed: 2", NoteRacerGameManager.i._chordText.text);
		float best = PlayerPrefs.GetFloat("BestTime");
		// The leaderboard gets the best time × 100, truncated to a long.
		Assert.Contains("Submit leaderboard score key: BestTime_NoteRacerRecorder value: " + (long)(best * 100), run.Output);
		Press(run, "Done");
		Assert.Equal("NoteRacerMainMenu", Application.loadedLevelName);
		Assert.Equal(Utility.toMinuteSubSeconds(best), GameObject.Find("BestTime").GetComponent<UnityEngine.UI.Text>().text);
	}

	[Fact]
	public void ANoteThatIsNotTheShownOneNeverMovesTheRaceOn() {
		NoteRace();
		float shown = NoteRacerGameManager.i.notes[0].GetFrequency();
		// One semitone (a factor of 2^(1/12)) above the shown note, held for 3 s.
		var run = NoteRace("--mic", Tones(new[] { (shown * Mathf.Pow(2, 1 / 12f), 3f) }) + "@4.9");
		run.Until(8);
		Assert.Equal((0, 0), (NoteRacerGameManager.i.noteIndex, NoteRacerGameManager.i.carsPassed));
	}

	[Fact]
	public void ARampOfOneNoteGivesThatNoteThreeTimes() {
		NoteRace();
		NoteRacerGameManager race = NoteRacerGameManager.i;
		race.ratingRamp = new[] { new NoteRacerGameManager.RatingRamp { numberOfNotes = 1 } };
		// Aside from the test's thread, so that a reshuffle that never ends fails the test.
		Assert.True(System.Threading.Tasks.Task.Run(() => race.CreateNotePalette(0)).Wait(5000));
		// Even a ramp of one note yields three notes in the list.
		Assert.Equal(3, race.notes.Count);
	}

	[Fact]
	public void TheRaceUsesTheMenusSpeedAndNoteSetAndShowsEachNoteOnItsStaff() {
		var run = FromMenu("NoteRacer", new[] { "Medium", "Sharps and Flats" }).Until(4.2f);
		// The Medium and Sharps and Flats choices show up in the race as speed 1.5, index 1 and
		// note set 3.
		Assert.Contains("speed: 1.5 with index: 1 and noteset: 3", run.Output);
		NoteRacerNoteBox[] boxes = NoteRacerCanvasManager.i.boxes.ToArray();
		Assert.Equal(new[] { "C#", "D", "F", "G" }, boxes.Select(b => b.noteText.text));
		Assert.All(boxes, b => Assert.True(b.trebleClef.gameObject.activeSelf && !b.bassClef.gameObject.activeSelf));
		// The first box shows a sharp and a bottom ledger line; the second has neither a sharp nor
		// any ledger line.
		Assert.Equal((true, true), (boxes[0].sharp.gameObject.activeSelf, boxes[0].transform.Find("LedgerLineBottom: -10") != null));
		Assert.Equal((false, 0), (boxes[1].sharp.gameObject.activeSelf, boxes[1].GetComponentsInChildren<Transform>().Count(t => t.name.StartsWith("LedgerLine"))));
	}

	/// <summary>Strums the chord shown once the race listens, and waits for the move up.</summary>
	static void StrumShown(Run run) {
		var race = JumpDuckGameManager.i;
		while (SceneryScroller.i.status != SceneryScroller.Status.Ready) Frame(run);
		// The waiting loop above polls one frame at a time until the scroller is Ready; the
		// position is then kept so the move up can be seen.
		int position = race.playerPosition;
		Microphone.AddInput(Strum(race._chordText.text), Rate, Time.time);
		// Waits at most 2 s for the position to change, so a strum that goes unheard does not hang
		// the test.
		for (float until = Time.time + 2; race.playerPosition == position && Time.time < until; ) Frame(run);
	}

	[Fact]
	public void StrummingTheShownChordMovesUpARivalPassesWhenSlowAndFirstWins() {
		var run = FromMenu("JumpDuck", new[] { "C,G", "Medium" }).Until(5);
		var race = JumpDuckGameManager.i;
		string chord = race._chordText.text;
		Assert.Contains(chord, new[] { "C", "G" });
		// 3.6 + 2 / 1.5 + 0.1 ≈ 5.03 s, by which time the chord's picture is shown.
		run.Until(3.6f + 2 / 1.5f + 0.1f);
		Assert.Equal("Chord" + chord, race._chordImage.texture.name);
		StrumShown(run);
		Assert.Equal("4/5", race._positionText.text);
		// Waiting 6 / 1.5 = 4 s lets a rival pass back, from 4/5 to 5/5.
		run.Until(Time.time + 6 / 1.5f);
		Assert.Equal("5/5", race._positionText.text);
		for (int i = 0; i < 4; i++) StrumShown(run);
		Assert.Equal("You Won!", race._chordText.text);
		float best = PlayerPrefs.GetFloat("BestScore_C,G_1");
		// Saved under "BestScore_C,G_1", but submitted under a different key, as the best × 1000
		// truncated to a long.
		Assert.Contains("Submit leaderboard score key: BestScore_CG_2_chordRacer value: " + (long)(best * 1000), run.Output);
		Press(run, "Done");
		Assert.Equal(Utility.toMinuteSubSeconds(best), GameObject.Find("Best C,G").GetComponent<UnityEngine.UI.Text>().text);
		Press(run, "Tune");
		Assert.Contains("LoadingManager: PushScene TuningGameChordRacer", run.Output);
	}

	[Fact]
	public void ARaceWonOnTheFirstPassSavesItsTime() {
		var run = FromMenu("JumpDuck", new string[0]).Until(1);
		// A race against one rival, as a scene with two cars holds.
		JumpDuckGameManager.i.numberOfCars = JumpDuckGameManager.i.playerPosition = 2;
		StrumShown(run);
		Assert.Equal("You Won!", JumpDuckGameManager.i._chordText.text);
		Assert.True(PlayerPrefs.HasKey("BestScore_C,D7_0"));
	}
}
