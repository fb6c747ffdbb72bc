/*
 * Registers the tuner scenes and the spectrum calibration scene, and builds them. The manual
 * guitar tuner lays out six strings one unit apart, each with a Strummable, and gives
 * TuningManager pixel rects for its string buttons, Next and Back. Each automatic tuner is the
 * same builder fed a table of open strings and frequencies; the bass guitar and string bass scenes
 * pass the same table. Quads here are MeshRenderers with a position and material, and materials
 * carry only a name.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The tuners and the listening calibration screen.</summary>
public static partial class Scenes {
	// Open strings, low to high, named as the note the reference plays: (name, Hz).
	static readonly (string, float)[] GuitarStrings = { ("E2", 82.41f), ("A2", 110f), ("D3", 146.83f), ("G3", 196f), ("B3", 246.94f), ("E4", 329.63f) };
	/// <summary>
	/// Each table must run low to high with distinct end frequencies. AutomaticTuner takes the
	/// first and last entries as the two ends of its scale.
	/// </summary>
	static readonly (string, float)[] ViolinStrings = { ("G3", 196f), ("D4", 293.66f), ("A4", 440f), ("E5", 659.26f) };
	static readonly (string, float)[] ViolaStrings = { ("C3", 130.81f), ("G3", 196f), ("D4", 293.66f), ("A4", 440f) };
	static readonly (string, float)[] CelloStrings = { ("C2", 65.41f), ("G2", 98f), ("D3", 146.83f), ("A3", 220f) };
	static readonly (string, float)[] BassStrings = { ("E1", 41.2f), ("A1", 55f), ("D2", 73.42f), ("G2", 98f) };

	static partial void RegisterTuners() {
		Engine.SceneBuilders["TuningGame"] = TuningGame;
		// The chord racer's tuner uses the guitar's six strings.
		Engine.SceneBuilders["TuningGameChordRacer"] = () => AutomaticTuner(GuitarStrings);
		Engine.SceneBuilders["TuningGameViolin"] = () => AutomaticTuner(ViolinStrings);
		Engine.SceneBuilders["TuningGameViola"] = () => AutomaticTuner(ViolaStrings);
		Engine.SceneBuilders["TuningGameCello"] = () => AutomaticTuner(CelloStrings);
		Engine.SceneBuilders["TuningGameBassGuitar"] = () => AutomaticTuner(BassStrings);
		// Both bass scenes share one four-string table, E1 to G2.
		Engine.SceneBuilders["TuningGameStringBass"] = () => AutomaticTuner(BassStrings);
		Engine.SceneBuilders["FFTSpectrumTest"] = SpectrumTest;
	}

	/// <summary>
	/// This overload, unlike the colored one in the tab game file, gives a material with only a
	/// name.
	/// </summary>
	static Material Mat(string name) {
		return new Material { name = name };
	}

	static Renderer Quad(string name, Transform parent, Vector3 position, Material material) {
		// The renderer goes on a new object. Its position is local, so under a parent it is an
		// offset from that parent.
		var r = Make<MeshRenderer>(name, parent);
		r.transform.localPosition = position;
		r.sharedMaterial = material;
		return r;
	}

	/// <summary>The manual guitar tuner: six vertical strings, each under an invisible button, a needle, a light and a hint.</summary>
	static void TuningGame() {
		MainCamera(new Vector3(0, 0, -10));
		var tuner = Make<TuningManager>("TuningManager");
		tuner.skin = Skin("TuningSkin");
		tuner.normalStringMat = Mat("StringNormal");
		tuner.selectedStringMat = Mat("StringSelected");
		var strings = new GameObject[6];
		for (int k = 0; k < 6; k++) {
			// String k's holder is named from the 1-based index and sits at x = -2.5 + k, so the
			// six run from -2.5 to 2.5. The quad itself takes the note name from GuitarStrings, E2
			// first.
			Transform holder = Make("String" + (k + 1)).transform;
			holder.position = new Vector3(-2.5f + k, 0, 0);
			strings[k] = Quad(GuitarStrings[k].Item1, holder, Vector3.zero, tuner.normalStringMat).gameObject;
			strings[k].AddComponent<Strummable>();
		}
		// Index 0 is the low E string, so string1 is E2 and string6 is E4.
		tuner.string1 = strings[0];
		tuner.string2 = strings[1];
		tuner.string3 = strings[2];
		tuner.string4 = strings[3];
		tuner.string5 = strings[4];
		tuner.string6 = strings[5];
		// Every string's threshold is 0.5, the same single value the automatic tuner uses.
		tuner.thresholdString1 = tuner.thresholdString2 = tuner.thresholdString3 = 0.5f;
		tuner.thresholdString4 = tuner.thresholdString5 = tuner.thresholdString6 = 0.5f;
		// Each button is the strip over its string, 1024 / 8 wide, in the 1024 x 768 layout.
		tuner.button1 = new Rect(192, 100, 100, 500);
		// The rects step 128 pixels from x 192 to 832. Each is 100 wide and 500 tall from y 100.
		tuner.button2 = new Rect(320, 100, 100, 500);
		tuner.button3 = new Rect(448, 100, 100, 500);
		tuner.button4 = new Rect(576, 100, 100, 500);
		tuner.button5 = new Rect(704, 100, 100, 500);
		tuner.button6 = new Rect(832, 100, 100, 500);
		// Next and Back are each 200 by 80 and sit 20 pixels in from the right and left edges of
		// the 1024-wide layout.
		tuner.nextRect = new Rect(804, 660, 200, 80);
		tuner.backButtonRect = new Rect(20, 660, 200, 80);
		// The needle is at y 3, the light to its right at (3, 3), and the hint below at y -3.
		tuner.arrowRenderer = Quad("Needle", null, new Vector3(0, 3, 0), Mat("Needle"));
		tuner.arrow = tuner.arrowRenderer.transform;
		tuner.lightOffMat = Mat("LightOff");
		tuner.lightOnMat = Mat("LightOn");
		tuner.tuneLight = Quad("TuneLight", null, new Vector3(3, 3, 0), tuner.lightOffMat).gameObject;
		tuner.tuneTextLoosen = Mat("Loosen");
		tuner.tuneTextTighten = Mat("Tighten");
		// The hint is hidden at first and starts with the Tighten material.
		Renderer hint = Quad("TuneText", null, new Vector3(0, -3, 0), tuner.tuneTextTighten);
		hint.enabled = false;
		tuner.tuneTextSprite = hint.gameObject;
	}

	/// <summary>The automatic tuner: the strings laid out on a log scale of their pitch, so the pill sits on the one heard.</summary>
	static void AutomaticTuner((string, float)[] openStrings) {
		MainCamera(new Vector3(0, 0, -10));
		var tuner = Make<TunerAutomaticManager>("TunerAutomaticManager");
		// Each string's x is -4 + 8 * (log2 f - low) / (high - low), so the lowest string sits at
		// -4 and the highest at 4. For the violin, log2 of 196, 293.66, 440 and 659.26 is about
		// 7.61, 8.20, 8.78 and 9.36, which places the strings near -4, -1.33, 1.33 and 4.
		float low = Mathf.Log(openStrings[0].Item2, 2), high = Mathf.Log(openStrings.Last().Item2, 2);
		tuner.strings = openStrings.Select(s => new TunerAutomaticManager.FreqAndString {
			stringObject = Quad(s.Item1, null, new Vector3(-4 + 8 * (Mathf.Log(s.Item2, 2) - low) / (high - low), 0, 0), Mat("String")).transform,
			freq = s.Item2
		}).ToArray();
		// A single threshold applies to every string.
		tuner.thresholdForAllStrings = 0.5f;
		tuner.indicatorPill = Quad("IndicatorPill", null, new Vector3(0, -1, 0), Mat("IndicatorPill")).transform;
		RectTransform canvas = Canvas();
		tuner.centerText = Make("CenterText", canvas, typeof(RectTransform)).AddComponent<Text>();
		tuner.debugText = Make("DebugText", canvas, typeof(RectTransform)).AddComponent<Text>();
		var ui = canvas.gameObject.AddComponent<TuningUI>();
		ui.debugSlider = Make("DebugSlider", canvas, typeof(RectTransform)).AddComponent<Slider>();
		// Only the maximum is raised to 2.
		ui.debugSlider.maxValue = 2;
		ui.additiveFactorSlider = Make("AdditiveFactorSlider", canvas, typeof(RectTransform)).AddComponent<Slider>();
		// The Done button is wired to TuningUI.Done.
		UiButton("Done", canvas, "Done", ui.Done);
	}

	/// <summary>The calibration screen: the microphone's spectrum as a row of cubes, with the threshold bars.</summary>
	static void SpectrumTest() {
		// Centred at x 500 with an orthographic size of 400, the view is 800 units tall.
		MainCamera(new Vector3(500, 0, -10), 400);
		var fft = Make<UnityFFT>("UnityFFT");
		fft.audioSauce = fft.gameObject.AddComponent<AudioSource>();
		var view = Make<UnityFFTSpectrumTest>("UnityFFTSpectrumTest");
		// Each spectrum cube comes from this prefab, a named quad at the origin.
		view.prefab = Engine.Prefab(() => Quad("Cube", null, Vector3.zero, Mat("Cube")).gameObject);
	}
}
