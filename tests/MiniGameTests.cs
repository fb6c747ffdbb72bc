/*
 * Runs the breath, sound-check and puzzle mini-games as the command line would, through Run, and
 * checks what they print, draw and save. Microphone input is synthesized: Breath builds noise at a
 * set loudness and Strum builds a guitar chord, and each is passed as "--mic file@start". Drags
 * are made frame by frame with Input.SetMouse. Every Until takes an absolute time in seconds, so
 * each assertion is tied to where the synthesized sound has reached by then. Tests that switch on
 * lesson mode or the native debug flag turn it off again before they end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class MiniGameTests {
	/// <summary>Microphone input for the breath games: white noise at a level in dB of full scale for
	/// each stretch of seconds, silence where the level is null.</summary>
	static string Breath(params (float seconds, float? dB)[] stretches) {
		// The fixed seed makes the noise the same on every run, so timings and scores repeat
		// exactly.
		var random = new System.Random(1);
		var samples = new List<double>();
		// For -30 dB the RMS is 10^(-30/20) ≈ 0.0316, so a ≈ 0.0548. A null level gives a = 0,
		// which is silence.
		foreach (var (seconds, dB) in stretches) {
			// Uniform noise in -a..a has an RMS of a/sqrt(3).
			double a = dB.HasValue ? Math.Pow(10, dB.Value / 20) * Math.Sqrt(3) : 0;
			// The sample count truncates seconds × Tone.Rate, and stretches follow one another
			// with no gap.
			for (int i = 0; i < (int)(seconds * Tone.Rate); i++)
				samples.Add((random.NextDouble() * 2 - 1) * a);
		}
		// The returned string is what the tests put before "@start" in a --mic argument.
		return Tone.WavFile("breath", samples);
	}

	/// <summary>
	/// Matches the whole text of any control drawn this frame, not a substring.
	/// </summary>
	static bool Shows(string text) {
		return Gui.Controls.Any(c => c.text == text);
	}

	[Fact]
	public void TheFirstVisitShowsTheHelpOnceAndTheHelpButtonShowsItAgain() {
		const string help = "The pinwheel turns while you blow into your recorder.";
		var first = new Run("PinwheelGame").Until(1);
		Assert.True(Shows(help));
		Assert.Contains("Play: PinwheelGameVO", first.Output);
		first.host.PressAt("OK", 1);
		first.Until(2.5f);
		Assert.False(Shows(help));
		// The game listens once the voice-over has ended.
		Assert.DoesNotContain("Microphone hardware init", first.Output);
		first.Until(3.5f);
		Assert.Contains("Microphone hardware init", first.Output);

		// Reusing the first run's data folder carries over what that run saved, so this visit
		// counts as a return and the help stays hidden until "?" is pressed.
		var second = Run.In(first.data, "PinwheelGame").Until(1);
		Assert.Contains("We've been here before", second.Output);
		Assert.False(Shows(help));
		Assert.DoesNotContain("Play: PinwheelGameVO", second.Output);
		second.host.PressAt("?", 1);
		second.Until(2);
		Assert.True(Shows(help));
		Assert.Contains("Play: PinwheelGameVO", second.Output);
	}

	/// <summary>
	/// Counts lines, not occurrences, so a text printed twice on one line counts once.
	/// </summary>
	static int Count(string output, string text) {
		return output.Split('\n').Count(l => l.Contains(text));
	}

	[Fact]
	public void BlowingSpinsThePinwheelAndStoppingOrContinueEndsTheGame() {
		// Five seconds at -30 dB starting at 0.5 s, so blowing lasts from 0.5 s to 5.5 s.
		string breath = Breath((5, -30));
		var run = new Run("--prefs", "showFirstTimePinwheelGame=1", "--mic", breath + "@0.5", "PinwheelGame").Until(2);
		var game = UnityEngine.Object.FindObjectOfType<PinwheelGame>();
		FaceController face = game.faceController;
		// Values taken at 2 s and compared at 3 s, one second into steady blowing.
		float rate = game.rotationRate, timer = game.timer, angle = game.pinwheel.eulerAngles.z;
		run.Until(3);
		Assert.True(game.rotationRate > rate && game.timer > timer + 0.9f && game.pinwheel.eulerAngles.z != angle);
		Assert.Equal("Face4", face.faceMat.mainTexture.name);
		run.Until(7);
		// More than 3.9 s of blowing, then a stop, wins with 3: one results screen, one save.
		Assert.Equal(1, Count(run.Output, "Score for this game: "));
		Assert.Contains("Score for this game: 3", run.Output);
		Assert.Equal(3, PlayerPrefs.GetFloat("PinwheelGameScore"));
		Assert.Equal("Face1", face.faceMat.mainTexture.name);

		// Continue after 2.6 s of blowing scores the whole seconds less one.
		run = new Run("--prefs", "showFirstTimePinwheelGame=1", "--mic", breath + "@0.5", "--press", "Continue@3.2", "PinwheelGame").Until(4);
		Assert.Contains("Score for this game: 1", run.Output);
	}

	[Fact]
	public void ThePinwheelListensAgainWhenItsScreenComesBack() {
		var run = new Run("--prefs", "showFirstTimePinwheelGame=1", "--mic", Breath((3, -30)) + "@1", "PinwheelGame").Until(0.5f);
		var game = UnityEngine.Object.FindObjectOfType<PinwheelGame>();
		game.gameObject.SetActive(false);
		run.Until(0.7f);
		game.gameObject.SetActive(true);
		run.Until(2.5f);
		// The breath starts at 1 s, after the object has been switched off and on again. A second
		// init line and a timer above 1 s by 2.5 s show the game reopened the microphone and heard
		// the breath.
		Assert.Equal(2, Count(run.Output, "Microphone hardware init"));
		Assert.True(game.timer > 1);
	}

	/// <summary>
	/// GameObject.Find returns null for a missing name, so this throws rather than returning a
	/// name.
	/// </summary>
	static string Texture(string objectName) {
		return GameObject.Find(objectName).GetComponent<Renderer>().material.mainTexture.name;
	}

	[Fact]
	public void ABreathHeldInTheMetersBandLightsANoteEachBellAndThreeWin() {
		const string seen = "showFirstTimeVUMeterRecorderGame=1";
		// At -45 dB the breath is quieter than the pinwheel's -30 dB; it starts at 0.5 s and lasts
		// 5 s.
		var run = new Run("--prefs", seen, "--mic", Breath((5, -45)) + "@0.5", "VUMeterRecorderGame").Until(2);
		Assert.Equal("BandOn", Texture("BandLight"));
		Assert.Equal(1, Count(run.Output, "Play: happyBellSound"));
		Assert.Equal(new[] { "NoteOn", "NoteOff" }, new[] { Texture("Note1"), Texture("Note2") });
		run.Until(6);
		Assert.Contains("Score for this game: 1", run.Output);
		Assert.Equal("NoteOn", Texture("Note3"));
		Assert.Equal(1, PlayerPrefs.GetFloat("MeterGameScore"));

		// Leaving the band after the first bell ends the game with a third.
		run = new Run("--prefs", seen, "--mic", Breath((1.6f, -45)) + "@0.5", "VUMeterRecorderGame").Until(4);
		// The breath runs from 0.5 s to 2.1 s, so one note of three is lit; 1/3 as a float prints
		// as 0.33333334.
		Assert.Contains("Score for this game: 0.33333334", run.Output);
	}

	[Fact]
	public void HeldNotesWithRestsFillTheThreeCupsAndContinueScoresTheCupsFilled() {
		const string seen = "showFirstTimeCupGame=1";
		(float, float?) note = (2.5f, -25), rest = (0.6f, null);
		// From 0.5 s: notes at 0.5–3.0, 3.6–6.1 and 6.7–9.2 s, with silence in between. At 3.5 s
		// the first rest has begun, so one note has been awarded and the pause has been logged.
		var run = new Run("--prefs", seen, "--mic", Breath(note, rest, note, rest, note) + "@0.5", "CupGame").Until(3.5f);
		CupGame game = UnityEngine.Object.FindObjectOfType<CupGame>();
		Assert.Equal(1, game.NotesAwarded());
		Assert.Contains("Pause detected, releasing", run.Output);
		// The second cup fills from where the first ended.
		Assert.Equal(2, game.cups.GetComponent<Animation>()["FillCups"].time, 1);
		run.Until(10);
		Assert.Equal(3, Count(run.Output, "Waiting and unfailing."));
		Assert.Contains("Score for this game: 1", run.Output);
		Assert.Equal(1, PlayerPrefs.GetFloat("CupGameScore"));

		// A single note (0.5–3.0 s) and then Continue at 4 s gives one cup of three.
		run = new Run("--prefs", seen, "--mic", Breath(note) + "@0.5", "--press", "Continue@4", "CupGame").Until(5);
		Assert.Contains("Score for this game: 0.33333334", run.Output);
	}

	[Fact]
	public void ACupFailedByGoingQuietRingsWithoutLightingANote() {
		(float, float?) note = (2.5f, -25), rest = (0.6f, null);
		// A 0.5 s blip and then 0.3 s of silence fail the first cup. The three full notes that
		// follow run 1.3–3.8, 4.4–6.9 and 7.5–10.0 s, so the result is 2/3, printed as 0.6666667.
		var run = new Run("--prefs", "showFirstTimeCupGame=1", "--mic", Breath((0.5f, -25), (0.3f, null), note, rest, note, rest, note) + "@0.5", "CupGame").Until(3.5f);
		Assert.Contains("failed cup detected", run.Output);
		Assert.Equal(1, Count(run.Output, "Play: happyBellSound"));
		Assert.Equal(0, UnityEngine.Object.FindObjectOfType<CupGame>().NotesAwarded());
		run.Until(11);
		Assert.Contains("Score for this game: 0.6666667", run.Output);
	}

	/// <summary>A strummed G chord: six strings with their overtones and a pick's click, dying away.</summary>
	static string Strum() {
		// One second of audio at the shared sample rate.
		const int rate = Tone.Rate;
		float[] strings = { 98, 123.47f, 146.83f, 196, 246.94f, 392 };
		var random = new System.Random(1);
		var samples = new double[rate];
		for (int i = 0; i < rate; i++) {
			double t = (double)i / rate, v = 0;
			foreach (float f in strings)
				for (int n = 1; n <= 8; n++) v += Math.Sin(2 * Math.PI * f * n * t) / n / 8;
			// The harmonics die as e^(-2t), while a noise click for the pick dies far faster, as
			// e^(-40t).
			v = v * Math.Exp(-2 * t) + (random.NextDouble() * 2 - 1) * 0.5 * Math.Exp(-40 * t);
			// Harmonic n of each string has amplitude 1/(8n), so the sum can exceed 1; scaling by
			// 0.9 and clamping keep samples in -1..1.
			samples[i] = Math.Clamp(v * 0.9, -1, 1);
		}
		return Tone.WavFile("strum", samples);
	}

	[Fact]
	public void StrummingMovesTheSoundChecksNeedleAndLightsItsBarsAndContinueGoesOnInALesson() {
		// The strum starts at 1 s, so at 0.9 s the needle is still at rest.
		string[] args = { "--build", "GuitarLesson", "--prefs", "showFirstTimeVUMeterGuitarGame=1", "--mic", Strum() + "@1", "VUMeterGuitarGame" };
		var run = new Run(args).Until(0.9f);
		Transform needle = GameObject.Find("Needle").transform;
		Assert.Equal(50, needle.eulerAngles.z, 2);
		run.Until(1.5f);
		Assert.InRange(needle.eulerAngles.z, 30, 40);
		// The bands from 50 Hz to 500 Hz light a segment each; the bands above 3 kHz hear no peaks.
		var segments = Gui.Controls.Where(c => c.texture == "EqualizerBox").ToLookup(c => (int)(c.rect.x - 50) / 20);
		// The band index truncates x - 50 before dividing by 20: a segment at x = 110 gives 60 /
		// 20 = band 3.
		Assert.True(Enumerable.Range(1, 3).All(band => segments[band].Count() == 1));
		Assert.True(Enumerable.Range(7, 5).All(band => !segments[band].Any()));
		run.host.PressAt("Continue", 1.5f);
		run.Until(1.6f);
		Assert.Contains("LoadingManager: PopScene", run.Output);

		// Setting the lesson index to the entry after this scene makes Continue replace the scene
		// with the lesson's next one instead of popping.
		LessonManager.SetLessonIndex(LoadingManager.i.LookupIndex("VUMeterGuitarGame") + 1);
		run = new Run(args).Until(0.5f);
		run.host.PressAt("Continue", 0.5f);
		run.Until(0.6f);
		Assert.Contains("LoadingManager: ReplaceScene EG_L01_013_015a", run.Output);
		// Lesson state is static and tests run one at a time, so it is cleared here to keep it out
		// of later tests.
		LessonManager.SetLessonIndex(-1);
		LessonManager.EndLessonMode();
	}

	[Fact]
	public void TheSoundChecksLogBaseSliderStopsAboveOneSoAStrumStillDrawsItsBars() {
		// A static flag, reset in finally so that a failed assertion still leaves it off for later
		// tests.
		NativeCodeManager.DEBUG_MODE = true;
		try {
			var run = new Run("--build", "GuitarLesson", "--prefs", "showFirstTimeVUMeterGuitarGame=1", "--mic", Strum() + "@1", "VUMeterGuitarGame").Until(0.5f);
			// The third slider is the log base; its left end is the least base.
			Rect slider = Gui.Controls.Where(c => c.kind == "Slider").ElementAt(2).rect;
			// Taps the left end of the slider at its vertical middle.
			run.host.TapAt(new Vector2(slider.xMin, slider.center.y), 0.5f, 0.1f);
			run.Until(0.7f);
			Assert.True(UnityEngine.Object.FindObjectOfType<GameVUMeterGuitar>().logBase > 1);
			run.Until(1.5f);
			Assert.Contains(Gui.Controls, c => c.texture == "EqualizerBox");
		} finally {
			NativeCodeManager.DEBUG_MODE = false;
		}
	}

	/// <summary>Drags with the mouse, as a player does, from an object to a little off another's middle.</summary>
	static void Drag(Run run, GameObject from, GameObject to) {
		// Screen points of the source and of the target's middle; the drop lands 10 pixels right
		// and 6 pixels down of that middle, so it must snap into place.
		Vector2 a = Camera.main.WorldToScreenPoint(from.transform.position);
		Vector2 b = (Vector2)Camera.main.WorldToScreenPoint(to.transform.position) + new Vector2(10, -6);
		// Six pressed positions, from 0 to 1 in steps of 0.2, each held for one frame; the release
		// follows one frame later.
		for (int i = 0; i <= 5; i++) {
			Input.SetMouse(Vector2.Lerp(a, b, i / 5f), true);
			run.Until(Time.time + Engine.FrameTime);
		}
		Input.SetMouse(b, false);
		run.Until(Time.time + Engine.FrameTime);
	}

	[Fact]
	public void PartsDraggedOntoTheirPlacesSnapAndContinueScoresThePlacedShare() {
		var run = new Run("--prefs", "showFirstTimePuzzleGame=1", "PuzzleGame").Until(0.5f);
		PuzzleGame.Puzzle[] pieces = UnityEngine.Object.FindObjectOfType<PuzzleGame>().pieces;
		// Piece 0 dropped on piece 1's place is a wrong fit: that place turns PlaceWrong and no
		// bell rings.
		Drag(run, pieces[0].target, pieces[1].destination);
		Assert.Equal("PlaceWrong", pieces[1].destination.GetComponent<Renderer>().material.name);
		Assert.DoesNotContain("Play: happyBellSound", run.Output);
		foreach (PuzzleGame.Puzzle p in pieces) {
			Drag(run, p.target, p.destination);
			// A snapped part sits exactly on its place, offset by -0.001 on z.
			Assert.Equal(p.destination.transform.position + new Vector3(0, 0, -0.001f), p.target.transform.position);
			Assert.Equal("PlaceRight", p.destination.GetComponent<Renderer>().material.name);
		}
		Assert.Equal(pieces.Length, Count(run.Output, "Play: happyBellSound"));
		Assert.Contains("Play: cheer", run.Output);

		run = new Run("--build", "GuitarLesson", "--prefs", "showFirstTimeGuitarPuzzleGame=1", "GuitarPuzzleGame").Until(0.5f);
		pieces = UnityEngine.Object.FindObjectOfType<PuzzleGame>().pieces;
		// Three of the guitar puzzle's six parts placed, then Continue, gives 3/6 = 0.5, and no
		// cheer sounds because the puzzle is not complete.
		foreach (PuzzleGame.Puzzle p in pieces.Take(3)) Drag(run, p.target, p.destination);
		run.host.PressAt("Continue", Time.time);
		run.Until(Time.time + 0.1f);
		Assert.Contains("Count: 3 of 6", run.Output);
		Assert.Contains("Score for this game: 0.5", run.Output);
		Assert.DoesNotContain("Play: cheer", run.Output);
	}

	/// <summary>
	/// Single throws unless exactly one full bar is drawn.
	/// </summary>
	static float BarWidth() {
		return Gui.Controls.Single(c => c.texture == "FullLozenge").rect.width;
	}

	static void Press(Run run, string label) {
		run.host.PressAt(label, Time.time);
		run.Until(Time.time + 0.1f);
	}

	[Fact]
	public void TheResultsScreenEasesToTheScoreKeepsTheBestAndPlaysAgainOrGoesOn() {
		const string seen = "showFirstTimeVUMeterRecorderGame=1";
		var run = new Run("--prefs", seen, "--mic", Breath((5, -45)) + "@0.5", "VUMeterRecorderGame").Until(4.8f);
		// The score is printed at 4.03 s. At 4.8 s the bar is still easing, and by 5.5 s it is
		// full.
		Assert.Contains("[4.03] Score for this game: 1", run.Output);
		float halfway = BarWidth();
		run.Until(5.5f);
		// The bar is 360 wide: 400 of icon less 20 on each side.
		Assert.InRange(halfway, 90, 270);
		Assert.Equal(360, BarWidth(), 1);
		Assert.True(Shows("CONGRATULATIONS!!!"));
		Press(run, "Continue");
		// Outside lesson mode, Continue pops the scene; Play Again then reloads it.
		Assert.Contains("not Lesson mode, popping.", run.Output);
		Press(run, "Play Again");
		Assert.Contains("LoadingManager: ReloadScene VUMeterRecorderGame", run.Output);
		Assert.Equal(2, Count(run.Output, "Starting game in lesson mode"));

		// A run in lesson mode on the same data: Continue with no score shows the consolation
		// message, and the earlier best of 1 stays saved.
		LessonManager.SetLessonIndex(LoadingManager.i.LookupIndex("VUMeterRecorderGame") + 1);
		run = Run.In(run.data, "VUMeterRecorderGame").Until(0.5f);
		Press(run, "Continue");
		Assert.True(Shows("Maybe next time!"));
		Assert.Equal(1, PlayerPrefs.GetFloat("MeterGameScore"));
		Press(run, "Continue");
		Assert.Contains("In lesson mode, continuing.", run.Output);
		Assert.Contains("LoadingManager: ReplaceScene CupGame", run.Output);
		LessonManager.SetLessonIndex(-1);
		LessonManager.EndLessonMode();
	}

	[Theory]
	[InlineData("PinwheelGame", "PinwheelGameScore")]
	[InlineData("VUMeterRecorderGame", "MeterGameScore")]
	[InlineData("CupGame", "CupGameScore")]
	public void AQuietMicrophoneNeverWins(string scene, string scoreKey) {
		// Eight seconds at -60 dB from 0.5 s. The microphone opens, but by 9 s nothing is scored
		// or saved in any of the three games.
		var run = new Run("--prefs", "showFirstTime" + scene + "=1", "--mic", Breath((8, -60)) + "@0.5", scene).Until(9);
		Assert.Contains("Microphone hardware init", run.Output);
		Assert.DoesNotContain("Score for this game", run.Output);
		Assert.False(PlayerPrefs.HasKey(scoreKey));
	}
}
