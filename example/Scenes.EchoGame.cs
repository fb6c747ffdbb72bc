/*
 * Builds the play-along scene from placeholder objects and wires them into the game's components:
 * a camera, a UI canvas with help pages, a staff NoteDrawer, the notes manager with its art,
 * prefabs and listening dots, pitch detection, a guitar neck, piano keys and the Echo dialogs.
 * Prefabs are handed over as Engine.Prefab factories built from lambdas, not as objects made up
 * front. RegisterEchoGame puts EchoGame into Engine.SceneBuilders as "EchoGameScene". The staff is
 * built before the finger-box parent and the pitch detector, because both take parts of it.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The play-along scene: the staff, its notes and fingering charts, the listening, the guitar neck or
/// piano keys by instrument, the help pages and the Echo dialogs. World units: the camera shows
/// x -40..40 and y -30..30; the staff's top line is at y 4, the charts above it, the neck or keys below.
/// </summary>
public static partial class Scenes {
	static partial void RegisterEchoGame() {
		Engine.SceneBuilders["EchoGameScene"] = EchoGame;
	}

	/// <summary>
	/// Both prefab arrays are built in this order, so index i of notePrefabs and of restPrefabs is
	/// the same length, and each entry's art is named like "NoteQuarter" or "RestQuarter".
	/// </summary>
	static readonly string[] NoteLengths = {
		"DottedWhole", "Whole", "DottedHalf", "Half", "DottedQuarter", "Quarter", "DottedEighth", "Eighth", "EighthTriplet", "Sixteenth"
	};

	/// <summary>
	/// A null texture leaves the material with a plain colour only.
	/// </summary>
	static Material Mat(string name, Color color, Texture texture = null) {
		return new Material { name = name, color = color, mainTexture = texture };
	}

	/// <summary>A drawn object: a unit quad with its placeholder art.</summary>
	static GameObject Quad(string name, Transform parent = null, string art = null) {
		GameObject go = Make(name, parent);
		// A unit square centred on the origin, so localScale alone sets the drawn size; the UVs
		// run from (0,0) at the bottom left to (1,1) at the top right.
		Vector3[] corners = { new Vector3(-0.5f, 0.5f), new Vector3(-0.5f, -0.5f), new Vector3(0.5f, 0.5f), new Vector3(0.5f, -0.5f) };
		go.AddComponent<MeshFilter>().mesh = new Mesh { vertices = corners, uv = new[] { new Vector2(0, 1), Vector2.zero, Vector2.one, new Vector2(1, 0) }, triangles = new[] { 1, 0, 3, 0, 2, 3 } };
		// The material starts black and takes both its name and its texture from art, or from the
		// object's name when no art is given.
		go.AddComponent<MeshRenderer>().sharedMaterial = Mat(art ?? name, Color.black, Art(art ?? name));
		return go;
	}

	/// <summary>
	/// The quad is made by the factory handed to Engine.Prefab, not at this call.
	/// </summary>
	static GameObject QuadPrefab(string name) {
		return Engine.Prefab(() => Quad(name));
	}

	static GameObject TextPrefab(string name, string text) {
		return Engine.Prefab(() => {
			GameObject go = Quad(name);
			go.AddComponent<TextMesh>().text = text;
			return go;
		});
	}

	/// <summary>A chart box with its note-name text and no holes: the small chart, and the start of the big one.</summary>
	static T ChartBox<T>(string name) where T : FingeringChartBox {
		var box = Make<T>(name);
		box.whiteMaterial = Mat("ChartWhite", Color.white);
		box.blackMaterial = Mat("ChartBlack", Color.black);
		box.whiteStringMat = Mat("StringWhite", Color.white);
		box.blackStringMat = Mat("StringBlack", Color.black);
		box.text = Make<TextMesh>("Text", box.transform);
		// The note-name text sits one unit up and one unit nearer the camera, which looks along +z
		// from z -10.
		box.text.transform.localPosition = new Vector3(0, 1, -1);
		// Empty arrays rather than nulls, so the small chart has no holes or strings;
		// FingeringChartPrefab replaces them for the big chart.
		box.touchHoles = new Renderer[0];
		box.colorableViolinStrings = new Renderer[0];
		box.holeTextures = new Texture[0];
		return box;
	}

	/// <summary>The instrument's big fingering chart: holes (or finger spots and strings) under a note-name text.</summary>
	static GameObject FingeringChartPrefab<T>(BuildMode bm) where T : FingeringChartBox {
		return Engine.Prefab(() => {
			// Named by chart type and instrument, for example "FingeringChartBox Trombone".
			T box = ChartBox<T>(typeof(T).Name + " " + bm.currentInstrument);
			GameObject go = box.gameObject;
			box.boxHeight = 12;
			box.contents = Quad("Contents", go.transform, "ChartContents");
			box.contents.transform.localPosition = new Vector3(0, -4, -0.5f);
			int holes, strings = 0;
			// Stringed instruments and guitar charts get one spot per finger position on each
			// string: with 4 strings and 4 spots a string, 16 holes and 4 strings.
			if (bm.CurrentInstrumentIsStringed() || bm.CurrentInstrumentGuitarChart()) {
				strings = bm.NumberOfStrings();
				holes = strings * bm.FingerspotsPerString();
			} else if (bm.currentInstrument == BuildMode.Instrument.Trombone) {
				// Seven holes, which the loop below labels 1 to 7 as positions.
				holes = 7;
			} else {
				var table = FingeringChartBox.FingeringsFor(bm.currentInstrument);
				// Otherwise the longest fingering string in the instrument's table sets the hole
				// count; a missing or empty table gives 0.
				holes = table == null ? 0 : table.Values.Select(s => s.Length).DefaultIfEmpty(0).Max();
			}
			// Hole art: a closed and an open picture for each hole (the bassoon's order), and the
			// other woodwinds' keys, up to 23.
			box.holeTextures = Enumerable.Range(0, Math.Max(24, 2 * holes)).Select(i => (Texture)Art("Hole" + i)).ToArray();
			box.touchHoles = Enumerable.Range(0, holes).Select(i => {
				// Every hole starts with the Hole0 art at a tenth of the contents' size.
				GameObject hole = Quad("Hole" + i, box.contents.transform, "Hole0");
				hole.transform.localScale = Vector3.one * 0.1f;
				if (bm.currentInstrument == BuildMode.Instrument.Trombone) Make<TextMesh>("Position", hole.transform).text = "" + (i + 1);
				return hole.GetComponent<Renderer>();
			}).ToArray();
			// Strings are made only when strings > 0, which happens only on the stringed or
			// guitar-chart branch.
			box.colorableViolinStrings = Enumerable.Range(0, strings).Select(i => Quad("String" + i, box.contents.transform, "String").GetComponent<Renderer>()).ToArray();
			return go;
		});
	}

	/// <summary>
	/// Builds the staff root with a Notes parent, a corner at (-36,4) and a gold bar 10 units tall,
	/// then gives the NoteDrawer its spacing numbers and its note, rest, accidental, tuplet and
	/// clef prefabs.
	/// </summary>
	static NoteDrawer Staff() {
		GameObject staff = Make("Staff");
		Transform corner = Make("StaffCorner", staff.transform).transform;
		corner.localPosition = new Vector3(-36, 4, 0);
		Transform notes = Make("Notes", staff.transform).transform;
		GameObject goldBar = Quad("GoldBar", staff.transform);
		goldBar.transform.localScale = new Vector3(0.5f, 10, 1);
		var drawer = staff.AddComponent<NoteDrawer>();
		drawer.noteDestination = notes;
		drawer.staffCorner = corner;
		drawer.goldBar = goldBar.transform;
		drawer._xPerTick = 4;
		drawer.noteStartOffsetX = 6;
		drawer.staffSpaceWidth = 2;
		drawer.staffLineWidth = 0.2f;
		drawer.xMeasureBarSpacing = 1;
		drawer.lineSpacingEasy = 30;
		drawer.lineSpacingMed = 22;
		drawer.lineSpacingHard = 16;
		drawer.pageSpacing = 100;
		drawer.ledgerLineLength = 2.5f;
		drawer.blackMat = Mat("Black", Color.black);
		drawer.whiteMaterial = Mat("White", Color.white);
		drawer.notePrefabs = NoteLengths.Select(n => QuadPrefab("Note" + n)).ToArray();
		drawer.restPrefabs = NoteLengths.Select(n => QuadPrefab("Rest" + n)).ToArray();
		drawer.eighthNoteFlippedFlag = QuadPrefab("NoteEighthFlipped");
		drawer.sixteenthNoteFlippedFlag = QuadPrefab("NoteSixteenthFlipped");
		drawer.sharpPrefab = QuadPrefab("Sharp");
		drawer.flatPrefab = QuadPrefab("Flat");
		drawer.naturalPrefab = QuadPrefab("Natural");
		drawer.dotPrefab = QuadPrefab("Dot");
		drawer.tiePrefab = QuadPrefab("Tie");
		drawer.tupletBarPrefab = QuadPrefab("TupletBar");
		drawer.tupletNumberPrefab = TextPrefab("TupletNumber", "3");
		drawer.trebleClefPrefab = QuadPrefab("TrebleClef");
		drawer.treble8VAClefPrefab = QuadPrefab("Treble8vaClef");
		drawer.bassClefPrefab = QuadPrefab("BassClef");
		drawer.altoClefPrefab = QuadPrefab("AltoClef");
		// All four clefs share one offset of (3,-4,0).
		drawer.trebleG4ClefOffset = drawer.treble8VAG4ClefOffset = new Vector3(3, -4, 0);
		drawer.bassF3ClefOffset = drawer.altoC4ClefOffset = new Vector3(3, -4, 0);
		return drawer;
	}

	/// <summary>A six-string neck: fret spots named "&lt;string&gt;&lt;fret&gt;" and string ends "&lt;string&gt;A" / "B".</summary>
	static Transform NeckLocations(string name, Transform parent, int strings, bool ends) {
		Transform t = Make(name, parent).transform;
		for (int s = 0; s < strings; s++) {
			// Strings are 2.5 units apart going up from y -26, so six strings span y -26 to -13.5
			// and four span -26 to -18.5.
			float y = -26 + 2.5f * s;
			if (ends) {
				// String ends mode marks each string at x -36 and 36, the neck's full width.
				Make(s + "A", t).transform.position = new Vector3(-36, y);
				Make(s + "B", t).transform.position = new Vector3(36, y);
			} else {
				// Frets 1 to 9 sit in the middle of 7-unit frets: fret 1 at x -32.5 and fret 9 at
				// x 23.5. String 0, fret 1 is named "01".
				for (int fret = 1; fret <= 9; fret++) Make(s + "" + fret, t).transform.position = new Vector3(-36 + 7 * fret - 3.5f, y);
			}
		}
		return t;
	}

	/// <summary>
	/// One neck object holds the art, separate fret maps and string-end maps for the acoustic,
	/// electric and four-string bass necks, the parents for string indicators and a factory for
	/// note markers.
	/// </summary>
	static GuitarFingeringManager GuitarNeck() {
		GameObject neck = Make("GuitarNeck");
		var guitar = neck.AddComponent<GuitarFingeringManager>();
		guitar.guitarBG = Quad("GuitarNeckArt", neck.transform);
		// The art sits behind the spots at z 1 and measures 76 by 16 around y -20, so it covers y
		// -28 to -12 and takes in every string row.
		guitar.guitarBG.transform.position = new Vector3(0, -20, 1);
		guitar.guitarBG.transform.localScale = new Vector3(76, 16, 1);
		guitar.acoutsticFingeringLocations = NeckLocations("AcousticFrets", neck.transform, 6, false);
		guitar.electricFingeringLocations = NeckLocations("ElectricFrets", neck.transform, 6, false);
		guitar.bassFingeringLocations = NeckLocations("BassFrets", neck.transform, 4, false);
		guitar.acoutsticStringsLocations = NeckLocations("AcousticStrings", neck.transform, 6, true);
		guitar.electricStringsLocations = NeckLocations("ElectricStrings", neck.transform, 6, true);
		guitar.bassStringsLocations = NeckLocations("BassStrings", neck.transform, 4, true);
		guitar.stringIndicatorParent = Make("StringIndicators", neck.transform).transform;
		guitar.nextStringIndicatorParent = Make("NextStringIndicators", neck.transform).transform;
		guitar.guitarStringHighlightMat = Mat("StringHighlight", Color.yellow);
		// Yellow at 40% opacity, for both the next note and the next string.
		guitar.nextHighlightColor = guitar.nextStringHighlightColor = new Color(1, 1, 0, 0.4f);
		guitar.noteMarkerPrefab = Engine.Prefab(() => {
			GameObject marker = Quad("NoteMarker");
			marker.transform.localScale = new Vector3(2, 2, 1);
			marker.AddComponent<GuitarFingeringIndicator>().colorableRenderer = marker.GetComponent<Renderer>();
			return marker;
		});
		return guitar;
	}

	/// <summary>
	/// Indexed by MIDI note number modulo 12: 60 is "C" and 61 is "C#".
	/// </summary>
	static readonly string[] KeyNames = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };

	/// <summary>Two octaves of keys, C4 to B5, along the bottom; a key's note is its noteString an octave up.</summary>
	static PianoFingeringManager Piano() {
		GameObject piano = Make("Piano");
		Transform keys = Make("Keys", piano.transform).transform;
		int white = 0;
		// MIDI notes 60 to 83 make 24 keys; a name with a sharp marks a black key.
		for (int nn = 60; nn < 84; nn++) {
			string name = KeyNames[nn % 12];
			bool black = name.Length > 1;
			// Note 60 is named "PianoKey C4" (octave nn/12 - 1) and gets the noteString "1C3"
			// (octave nn/12 - 2).
			GameObject key = Quad("PianoKey " + name + (nn / 12 - 1), keys, black ? "PianoKeyBlack" : "PianoKeyWhite");
			var pk = key.AddComponent<PianoKey>();
			pk.noteString = "1" + name + (nn / 12 - 2);
			pk.isBlackKey = black;
			pk.downKey = Art(black ? "PianoKeyBlackDown" : "PianoKeyWhiteDown");
			pk.boxWidth = black ? 3 : 5.5f;
			pk.boxHeight = black ? 9 : 14;
			// Moves the key's reference point half a width left and half a height up from its
			// centre.
			pk.offsetX = -pk.boxWidth / 2;
			pk.offsetY = pk.boxHeight / 2;
			// White keys are 6 units apart from x -33. A black key sits half a step left of the
			// next white key, so C#4, after one white key, is at x -30. Black keys are placed
			// higher (y -18.5) and in front (z -1).
			float x = -33 + 6 * (black ? white - 0.5f : white);
			key.transform.position = new Vector3(x, black ? -18.5f : -21, black ? -1 : 0);
			key.transform.localScale = new Vector3(pk.boxWidth, pk.boxHeight, 1);
			// white counts up only after a white key is placed, and that count sets where the next
			// black key goes.
			if (!black) white++;
		}
		var manager = piano.AddComponent<PianoFingeringManager>();
		manager.pianoKeyParent = keys;
		return manager;
	}

	/// <summary>A help page: a panel with its text and a Next button that pages on.</summary>
	static GameObject HelpPage(HelpForDifferentInstrumentsUI help, Transform canvas, string name) {
		GameObject page = Make(name, help.transform, typeof(RectTransform), typeof(Image));
		Make(name + " Text", page.transform, typeof(RectTransform)).AddComponent<Text>().text = name;
		// Next plays the menu tick and then turns the help to its next page.
		UiButton("Next", page.transform, "Next", () => {
			PlayAlongUI.i.PlayMenuTick();
			help.NextPage();
		});
		return page;
	}

	/// <summary>
	/// Makes one page set per category: two normal pages, and one page each for piano, guitar and
	/// the three settings sets. Both guitar chord lists share one empty array.
	/// </summary>
	static HelpForDifferentInstrumentsUI Help(RectTransform canvas) {
		var help = Make("HelpForDifferentInstrumentsUI", canvas, typeof(RectTransform)).AddComponent<HelpForDifferentInstrumentsUI>();
		help.normalPages = new[] { HelpPage(help, canvas, "Help Listening"), HelpPage(help, canvas, "Help Charts") };
		help.pianoPages = new[] { HelpPage(help, canvas, "Help Piano Keys") };
		help.guitarPages = new[] { HelpPage(help, canvas, "Help Guitar Neck") };
		help.normalSettingPages = new[] { HelpPage(help, canvas, "Help Settings") };
		help.pianoSettingPages = new[] { HelpPage(help, canvas, "Help Piano Settings") };
		help.guitarSettingPages = new[] { HelpPage(help, canvas, "Help Guitar Settings") };
		help.guitarChordPages = help.guitarChordSettingPages = new GameObject[0];
		return help;
	}

	static void EchoGame() {
		MainCamera(new Vector3(0, 0, -10), 30);
		RectTransform canvas = Canvas();
		canvas.gameObject.AddComponent<PlayAlongUI>();
		HelpForDifferentInstrumentsUI help = Help(canvas);

		NoteDrawer staff = Staff();
		// The finger boxes hang under the staff; the manager places them 14 units up, or 8 for
		// guitar and piano.
		Transform boxes = Make("FingerBoxes", staff.transform).transform;

		GameObject managerObject = Make("PAGNotesManager");
		var manager = managerObject.AddComponent<PAGNotesManager>();
		// Takes the NotePlayer singleton from the objects that live across scenes.
		manager.notePlayer = NotePlayer.i;
		manager.helpUI = help;
		manager.skin = Skin("PlayAlongSkin");
		// The test song is the ChromaticScale text asset under Resources/Songs.
		manager.testingSong = Resources.Load<TextAsset>("Songs/ChromaticScale");
		manager.specialAudioClipForIntro = Make<AudioSource>("IntroVoice");
		manager.boyAudio = Clip("IntroBoy", 3);
		manager.girlAudio = Clip("IntroGirl", 3);
		manager.fingerBoxDestination = boxes;
		manager.fingerBoxOffset = new Vector3(0, 14, 0);
		manager.guitarFingerBoxOffset = new Vector3(0, 8, 0);
		manager.pianoFingerBoxOffset = new Vector3(0, 8, 0);
		// The small chart is a plain ChartBox, without the holes and strings the big chart adds.
		manager.fingeringChartSmallPrefab = Engine.Prefab(() => ChartBox<FingeringChartBox>("FingeringChartSmall").gameObject);
		manager.wrongNotePrefab = QuadPrefab("WrongNote");
		manager.genericRecorderPAG = Art("GenericRecorderPAG", 400, 400);
		manager.endGameUIPrefab = EndGameUIPrefab();
		manager.endGameUIPrefab.GetComponent<EndGameUI>().gameIcon = Art("PlayAlongIcon", 400, 400);
		manager.vignette = Art("Vignette", 1024, 300);
		manager.gearIcon = Art("Gear", 80, 80);
		manager.gearIconSubdued = Art("GearSubdued", 80, 80);
		manager.centerOfPageIndicator = new Vector2(512, 700);
		manager.buttonSpacing = 30;
		manager.buttonEdgeSpacing = 20;
		manager.gearDX = manager.gearDY = 0;
		manager.whiteBox = Art("WhiteBox");
		manager.dotOpen = Art("DotOpen", 32, 32);
		manager.dotClosed = Art("DotClosed", 32, 32);
		manager.pageIndicatorOpen = Art("PageIndicatorOpen", 35, 35);
		manager.pageIndicatorClosed = Art("PageIndicatorClosed", 35, 35);
		manager.pageIndicatorEveryFifth = Art("PageIndicatorEveryFifth", 35, 35);
		manager.HalLeonardLogo = Quad("HalLeonardLogo");
		manager.AlfredLogo = Quad("AlfredLogo");
		manager.LansaRaLogo = Quad("LansaRaLogo");
		manager.CysaniaLogo = Quad("CysaniaLogo");
		manager.pianoBackground = Quad("PianoBackground");
		manager.nonPianoBackground = Quad("Background");
		manager.indicatorDotParent = Make("ListeningDots");
		// DOT_COUNT listening dots along the bottom at y -29, starting at x -38 and 1.6 units
		// apart.
		for (int i = 0; i < SingletonPAGGameScript.DOT_COUNT; i++)
			Quad("Dot" + i, manager.indicatorDotParent.transform, "ListeningDot").transform.position = new Vector3(-38 + 1.6f * i, -29, 0);

		var detection = Make<PitchDetectionManager>("PitchDetectionManager");
		// The detector gets the renderer of the same gold bar that the staff drawer holds.
		detection.goldBar = staff.goldBar.GetComponent<MeshRenderer>();
		// The FFT reads from its own AudioSource named MicrophoneSource.
		Make<UnityFFT>("UnityFFT").audioSauce = Make<AudioSource>("MicrophoneSource");
		Make<HistoryManager>("HistoryManager");

		manager.guitarFingeringManager = GuitarNeck();
		manager.pianoFingeringManager = Piano();

		var options = Make<EchoOptionsDialog>("EchoOptionsDialog");
		options.skin = Skin("EchoDialogSkin");
		options.helpUI = help;
		options.height = 620;
		options.bottomButtonY = 30;
		Make<EchoGameTweakDialog>("EchoGameTweakDialog").skin = Skin("EchoDialogSkin");
		var tutorial = Make<EchoTutorialDialog>("EchoTutorialDialog");
		tutorial.skin = Skin("EchoDialogSkin");
		// Four tutorial pages, EchoTutorialPage1 to EchoTutorialPage4, each 690 by 360.
		tutorial.pages = Enumerable.Range(1, 4).Select(i => Art("EchoTutorialPage" + i, 690, 360)).ToArray();
	}
}
