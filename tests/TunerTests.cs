/*
 * Feeds made-up plucked strings and tones to the microphone and checks what the manual, automatic,
 * cello and calibration tuner screens show: labels, the material names of drawn objects, and the
 * log. Pluck builds each sound as a WAV file, with its pitch shifted by a number of cents.
 * StringButton gives the screen point of each manual string strip. Press taps a labelled button at
 * the current time and then runs 0.2 s more. The "@" after a file path sets the second at which
 * the microphone starts hearing it.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class TunerTests {
	/// <summary>A plucked string: its note with two overtones, dying away, the given cents off.</summary>
	static string Pluck(float frequency, float cents = 0, float seconds = 2) {
		const int rate = Tone.Rate;
		// The shift in cents becomes a frequency ratio of 2^(cents/1200). For example, 110 Hz at
		// -20 cents gives about 108.74 Hz.
		double f = frequency * Math.Pow(2, cents / 1200);
		var samples = new double[(int)(seconds * rate)];
		for (int i = 0; i < samples.Length; i++) {
			double t = (double)i / rate, w = 2 * Math.PI * f * t;
			// The note and its second and third harmonics are mixed at weights 1, 0.5 and 0.25.
			// Dividing by their sum, 1.75, keeps the peak within ±1, and the 0.6 factor keeps it
			// lower still. The sound decays with a 2 s time constant, so after 2 s it is at about
			// 37%.
			double v = (Math.Sin(w) + 0.5 * Math.Sin(2 * w) + 0.25 * Math.Sin(3 * w)) / 1.75 * 0.6 * Math.Exp(-t / 2);
			samples[i] = v;
		}
		return Tone.WavFile("pluck", samples);
	}

	static string Label(string start) {
		// Returns the first control text starting with start, skipping controls with no text, or
		// null if none matches.
		return Gui.Controls.Select(c => c.text).FirstOrDefault(t => t != null && t.StartsWith(start));
	}

	static Renderer Drawn(string name) {
		return GameObject.Find(name).GetComponent<Renderer>();
	}

	static TunerAutomaticManager Tuner() {
		return UnityEngine.Object.FindObjectOfType<TunerAutomaticManager>();
	}

	static Run Press(Run run, string label) {
		run.host.PressAt(label, Time.time);
		return run.Until(Time.time + 0.2f);
	}

	// The manual tuner's string buttons, strips over the strings, in the order E2 A2 D3 G3 B3 E4.
	static Vector2 StringButton(int index) {
		// Strips are 128 apart from x = 242, so A2 (index 1) is at (370, 350).
		return new Vector2(242 + 128 * index, 350);
	}

	[Fact]
	public void PickingAStringPlaysItAndAFlatStringIsToldToTighten() {
		var run = new Run("--build", "GuitarLesson", "--mic", Pluck(110, -20) + "@1", "TuningGame").Until(0.5f);
		run.host.TapAt(StringButton(1), 0.5f);
		run.Until(0.7f);
		// Tapping the A2 strip plays note 45, which is A2.
		Assert.Contains("Play: _045_4", run.Output);
		run.Until(2.5f);
		Assert.Equal("Target: 110.00 Hz", Label("Target"));
		float heard = float.Parse(Label("Your Frequency: ").Split(' ')[2], System.Globalization.CultureInfo.InvariantCulture);
		// Turns the heard frequency into cents from 110 Hz and accepts anything within 2 cents of
		// the -20 the pluck was built with.
		Assert.InRange(1200 * Math.Log(heard / 110, 2), -22, -18);
		Assert.Equal("LightOff", Drawn("TuneLight").sharedMaterial.name);
		Assert.True(Drawn("TuneText").enabled);
		Assert.Equal("Tighten", Drawn("TuneText").sharedMaterial.name);
	}

	[Fact]
	public void AStringInTuneLightsTheLightAndNextStringMovesOn() {
		// This is E2 at 82.41 Hz, only 2 cents sharp, which is close enough to light the light and
		// hide the text.
		var run = new Run("--build", "GuitarLesson", "--mic", Pluck(82.41f, 2) + "@0.5", "TuningGame").Until(2);
		Assert.Equal("Target: 82.41 Hz", Label("Target"));
		Assert.Equal("LightOn", Drawn("TuneLight").sharedMaterial.name);
		Assert.False(Drawn("TuneText").enabled);
		Press(run, "Next String");
		Assert.Equal("Target: 110.00 Hz", Label("Target"));
		Assert.Contains("Play: _045_4", run.Output);
		Assert.Equal("StringSelected", Drawn("A2").sharedMaterial.name);
		Assert.Equal("StringNormal", Drawn("E2").sharedMaterial.name);
	}

	[Fact]
	public void DoneGoesToTheNextLessonSceneInALessonElseBack() {
		var run = new Run("--build", "GuitarLesson").Until(0.1f);
		// The scene is pushed here, so Done pops back to the scene underneath. The stack check
		// confirms there was one to go back to.
		LoadingManager.i.PushScene(BuildMode.i.TuningGameScene());
		Press(run.Until(0.3f), "Done");
		Assert.Contains("LoadingManager: PopScene ", run.Output);
		Assert.DoesNotContain("empty scene stack", run.Output);

		// Running the scene as a lesson segment makes Done replace it with the next lesson scene
		// instead.
		LoadingManager.i.FindAndRunScene("TuningGame", true);
		Press(run.Until(Time.time + 0.2f), "Done");
		// The lesson is cleared before the assertion, so a failing check still leaves lesson mode
		// ended.
		LessonManager.SetLessonIndex(-1);
		LessonManager.EndLessonMode();
		Assert.Contains("LoadingManager: ReplaceScene EG_L01_019d_021", run.Output);
	}

	[Fact]
	public void TheAutomaticTunerNamesTheNearestStringAndMovesItsIndicatorThere() {
		var run = new Run("--build", "JumpDuck", "--mic", Pluck(146.83f, 30) + "@1").Until(0.1f);
		LoadingManager.i.PushScene("TuningGameChordRacer");
		run.Until(0.9f);
		TunerAutomaticManager tuner = Tuner();
		Assert.Equal("Play a string...", tuner.centerText.text);
		run.Until(2.5f);
		string[] lines = tuner.centerText.text.Split('\n');
		Assert.Equal("D3 = 146.83 Hz", lines[1]);
		float cents = float.Parse(lines[2].Substring("Cents: ".Length), System.Globalization.CultureInfo.InvariantCulture);
		// The pluck is 30 cents sharp of D3, yet the label reads about -30.
		Assert.InRange(cents, -32, -28);
		Transform d3 = tuner.strings[2].stringObject;
		Assert.InRange(tuner.indicatorPill.position.x - d3.position.x, 0, 0.2f);
		// Green in tune, red from 90 cents off, in between by how far off.
		Color color = tuner.indicatorPill.GetComponent<Renderer>().material.color;
		// The off-ness runs from 0 at 10 cents to 1 at 90 cents. At 30 cents it is (30 - 10) / 80
		// = 0.25, so the expected red is sin(π/8), about 0.38, give or take 0.05.
		float offness = (Math.Abs(cents) - 10) / 80;
		Assert.InRange(color.r, Mathf.Sin(offness * Mathf.PI / 2) - 0.05f, Mathf.Sin(offness * Mathf.PI / 2) + 0.05f);
		Assert.Equal(1, color.a);
		Press(run, "Done");
		Assert.Contains("LoadingManager: PopScene ", run.Output);
		Assert.DoesNotContain("empty scene stack", run.Output);
	}

	[Fact]
	public void EachInstrumentsTunerKnowsItsStrings() {
		// C2 played 20 cents flat on the cello build. The tuning scene this build picks is
		// TuningGameCello, with four strings.
		var run = new Run("--build", "StandaloneEcho", "--instrument", "Cello", "--prefs", "SeenTutorialVideo=1", "--mic", Pluck(65.41f, -20) + "@1").Until(0.5f);
		LoadingManager.i.PushScene(BuildMode.i.TuningGameScene());
		run.Until(2.5f);
		Assert.Equal("TuningGameCello", Application.loadedLevelName);
		Assert.Equal(new[] { "C2", "G2", "D3", "A3" }, Tuner().strings.Select(s => s.stringObject.name));
		Assert.Equal("C2 = 65.41 Hz", Tuner().centerText.text.Split('\n')[1]);
	}

	[Fact]
	public void TheCalibrationScreenMarksTheNoteHeardAndItsSlidersSetTheThresholds() {
		var run = new Run("--build", "StandaloneEcho", "--platform", "Android", "--prefs", "SeenTutorialVideo=1", "--mic", Tone.Wav(0.6f, 440) + "@1").Until(0.5f);
		NativeCodeManager.i.showCheatModeButton = true;
		Press(run.Until(0.6f), "Development Calibration Tools");
		Assert.Equal("FFTSpectrumTest", Application.loadedLevelName);
		run.Until(1.4f);
		// While the 0.6 s tone plays, from 1 s to 1.6 s, there is exactly one peak object. By 2.4
		// s there are none.
		Assert.Single(Engine.SceneObjects(), go => go.name.StartsWith("Peak: 69 A5 "));
		run.Until(2.4f);
		Assert.DoesNotContain(Engine.SceneObjects(), go => go.name.StartsWith("Peak: "));

		// Half way along the threshold slider (square roots 0.3 to 1.5), 80% along the factor's, a quarter along the scale's.
		run.host.TapAt(new Vector2(520, 750), Time.time);
		run.host.TapAt(new Vector2(820, 690), Time.time + 0.1f);
		run.host.TapAt(new Vector2(270, 620), Time.time + 0.2f);
		run.Until(Time.time + 0.4f);
		// Half way between the square roots 0.3 and 1.5 is 0.9, and 0.9 squared is 0.81.
		Assert.Equal("Thresh: 0.81000", Label("Thresh: "));
		Assert.Equal("Thresh Min Coeff: 0.4000", Label("Thresh Min Coeff: "));
		Assert.Equal("YScale: 1625", Label("YScale: "));
		Assert.Equal(0.81f, BuildMode.i.listeningThreshold, 4);
		Assert.Equal(0.81f, BuildMode.i.androidDeviceListeningThreshold, 4);
		Assert.Equal(0.4f, BuildMode.i.listeningMinFactorThreshold, 4);
		Assert.Equal(0.4f, BuildMode.i.androidDeviceLlisteningMinFactorThreshold, 4);
		Assert.Equal(0.0208f, PitchThresholdManager.i.threshMax, 4);

		Press(run, "Done");
		// PAG_Opening is loaded once at start-up and once more by Done.
		Assert.Equal(2, run.Output.Split('\n').Count(l => l.Contains("ReplaceScene PAG_Opening")));
		Assert.Equal("PAG_Opening", Application.loadedLevelName);
	}

	[Fact]
	public void AStringAnOctaveTooLowIsNotTakenForTheStringItsOvertoneMatches() {
		// A1 at 55 Hz is an octave below A2, and its second harmonic falls on A2's 110 Hz. The
		// manual tuner must not light for it, and the automatic tuner must name no string.
		string a1 = Pluck(55);
		var manual = new Run("--build", "GuitarLesson", "--mic", a1 + "@0.5", "TuningGame").Until(0.2f);
		manual.host.TapAt(StringButton(1), 0.2f);
		manual.Until(2);
		Assert.Equal("Target: 110.00 Hz", Label("Target"));
		Assert.Equal("LightOff", Drawn("TuneLight").sharedMaterial.name);

		new Run("--build", "JumpDuck", "--mic", a1 + "@0.5", "TuningGameChordRacer").Until(2);
		Assert.Equal("Play a string...", Tuner().centerText.text);
	}
}
