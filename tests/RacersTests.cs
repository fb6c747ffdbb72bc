using System.Linq;
using UnityEngine;
using Xunit;

public class RacersTests {
	static Run ChordGame(int mode, bool firstVisit = false) {
		return new Run("--build", "GuitarLesson", "--prefs", "showFirstTimeChordGame=" + (firstVisit ? 0 : 1), "ChordGame?" + mode).Until(0.5f);
	}

	static void Frame(Run run) {
		run.Until(Time.time + Engine.FrameTime);
	}

	/// <summary>Presses at one world point, moves to another over a few frames and lets go there.</summary>
	static void Drag(Run run, Vector3 from, Vector3 to, int frames = 4) {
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
		foreach (ChordList.GuitarFingering gf in game.selectedChord.AllFingerings()) {
			PlacedFingerPosition marker = Object.FindObjectsOfType<PlacedFingerPosition>().First(p => p.finger == gf.finger && p.placedOnStringObject == null);
			Vector3 spot = game.GetFingeringPosition(gf, gf.correctStringObject.transform.position.x);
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
		Assert.Equal(game.GetFingeringPosition(game.GetFingeringForString(placed.placedOnStringObject), placed.placedOnStringObject.transform.position.x), placed.transform.position);
		Drag(run, new Vector3(1.6f, -3, 0), new Vector3(6, -3, 0), 16);
		ChordList.GuitarFingering b = game.selectedChord.stringB;
		Assert.Contains("Strum: B3 at " + b.position + " yields: " + b.note, run.Output);
		Press(run, "Check your answer");
		Assert.Contains("Correct: 6 ", run.Output);
		Assert.NotEqual(first, game.selectedChordName);
		BuildChord(run, game);
		Press(run, "Check your answer");
		BuildChord(run, game);
		Press(run, "Check your answer");
		run.Until(Time.time + 1.2f);
		Assert.Contains(Gui.Controls, c => c.text == "CONGRATULATIONS!!!");
		Assert.Equal(1f, PlayerPrefs.GetFloat("ChordGamePlaceFingerings"));
	}

	[Fact]
	public void IdentifyingAChordCountsOnlyTheRightPicture() {
		var run = ChordGame(1, true);
		// The first visit explains this mode, not the first one.
		Assert.Contains(Gui.Controls, c => c.text == "Select the name of the chord shown on the finger board.");
		Press(run, "OK");
		var game = Object.FindObjectOfType<ChordGameManager>();
		string shown = game.selectedChordName;
		string wrong = new[] { "G", "C", "D7" }.First(c => c != shown);
		Press(run, "Chord" + wrong);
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
		foreach (ChordList.GuitarFingering gf in game.selectedChord.AllFingerings().Where(f => f.finger != "X"))
			Assert.Contains("Play: _" + gf.note.numericalNote.ToString("000"), run.Output);
		Assert.Contains(Gui.Controls, c => c.text == "Hearing Chords");
	}
}
