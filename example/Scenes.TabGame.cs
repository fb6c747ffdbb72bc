/*
 * Builds the guitar chord play-along scene and registers it under its scene name, along with the
 * helpers it uses: the chord list, flat quads, colored materials and a text-mesh prefab.
 * GuitarTabPAG sets up, in order, the camera, the TabDrawer staff, the PAGTabsManager with its
 * prefabs, icons and audio, the chord help page and dialogs, and the listening objects. The
 * staff's gold bar must exist before the PitchDetectionManager is made, because the listener takes
 * that bar's MeshRenderer. A single help page is shared by the help UI and the options dialog.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The guitar chord play-along scene: a tab staff, chord-name boxes, the chord art strip and the chord graph.</summary>
public static partial class Scenes {
	static partial void RegisterTabGame() {
		Engine.SceneBuilders["GuitarTabPAG"] = GuitarTabPAG;
	}

	/// <summary>A chord of the chord list: its frets and fingers ("O" open, "X" not played) from the low E string to the high E string.</summary>
	static ChordList.Chord Chord(string name, string frets, string fingers) {
		// The character at each index s of frets goes to string s. 'X' becomes position 0 and any
		// other character its digit value, so "X32010" gives 0,3,2,0,1,0. The finger is the
		// character at the same index of fingers, so fingers must be at least as long as frets.
		ChordList.GuitarFingering[] f = frets.Select((fret, s) => new ChordList.GuitarFingering {
			position = fret == 'X' ? 0 : fret - '0', finger = fingers[s].ToString()
		}).ToArray();
		// The first six fingerings go to the strings from low E up. A frets string shorter than
		// six throws on indexing, and anything past the sixth is ignored. The art names come from
		// the chord name, e.g. "ChordG" and "ChordFingersG".
		return new ChordList.Chord {
			name = name, artwork = Art("Chord" + name), chordFingerArt = Art("ChordFingers" + name),
			stringELow = f[0], stringA = f[1], stringD = f[2], stringG = f[3], stringB = f[4], stringEHigh = f[5]
		};
	}

	/// <summary>The chords the guitar lessons use, kept across scenes.</summary>
	static void MakeChordList(Transform parent) {
		// The score page calls this with no parent when no ChordList exists. MakePersistent calls
		// it under the persistent root for guitar-chart instruments.
		Make<ChordList>("ChordList", parent).chords = new List<ChordList.Chord> {
			Chord("G", "320003", "21OOO3"), Chord("C", "X32010", "X32O1O"), Chord("D7", "XX0212", "XXO213")
		};
	}

	static Material Mat(string name, Color color) {
		// Each call returns a new material, so two calls with the same name still give separate
		// objects. GuitarTabPAG makes one black material and hands it to both the staff and the
		// graph.
		return new Material { name = name, color = color };
	}

	/// <summary>A flat quad covering the rect about its object, drawn with the material.</summary>
	static GameObject Quad(string name, Transform parent, Rect r, Material material) {
		// The corners are the rect's edges about the object's origin. For the gold bar's
		// Rect(-0.5, -24, 1, 28), x runs from -0.5 to 0.5 and y from -24 to 4.
		return Util.MakeGameObject(new Vector3(r.xMax, r.yMax), new Vector3(r.xMax, r.yMin),
			new Vector3(r.xMin, r.yMax), new Vector3(r.xMin, r.yMin), name, parent, material);
	}

	static GameObject Text3D(string name) {
		return Engine.Prefab(() => {
			// Every call builds its own black "Font Material" for the text's MeshRenderer, so the
			// two text prefabs below do not share a material.
			GameObject text = Make(name, null, typeof(MeshRenderer), typeof(TextMesh));
			text.GetComponent<MeshRenderer>().sharedMaterial = Mat("Font Material", Color.black);
			return text;
		});
	}

	static void GuitarTabPAG() {
		// An orthographic size of 50 gives a view 100 units tall. That holds the staff corner at y
		// 12 and the chord art and graph at y -32.
		MainCamera(new Vector3(0, 0, -10), 50);
		Material black = Mat("Black", Color.black);

		// The staff: six strings of two measures a line, one line a page, scrolled up a page at a time.
		var drawer = Make<TabDrawer>("TabDrawer");
		// Notes advance 6 world units per tick, start 4 units past the staff corner, and staff
		// spaces are 4 units apart.
		drawer._xPerTick = 6;
		drawer.noteStartOffsetX = 4;
		drawer.staffSpaceWidth = 4;
		drawer.staffLineWidth = 0.3f;
		// Equal to the camera's 100-unit view height set above.
		drawer.pageSpacing = 100;
		drawer.blackMat = black;
		drawer.noteDestination = Make("Notes", drawer.transform).transform;
		drawer.staffCorner = Make("StaffCorner", drawer.transform).transform;
		drawer.staffCorner.position = new Vector3(-52, 12, 0);
		drawer.goldBar = Quad("GoldBar", drawer.transform, new Rect(-0.5f, -24, 1, 28), Mat("Gold", new Color(1, 0.8f, 0))).transform;
		drawer.tabFingeringTextPrefab = Text3D("TabFingeringText");
		drawer.generic3DTextPrefab = Text3D("Generic3DText");

		var manager = Make<PAGTabsManager>("PAGTabsManager");
		// The name boxes hang under the drawer's transform, so they move with the staff, 8 units
		// above the offset point.
		manager.tabNameDestination = Make("TabNames", drawer.transform).transform;
		manager.tabNameOffset = new Vector3(0, 8, 0);
		manager.tabNamePrefab = Engine.Prefab(() => {
			var box = Make<GuitarTabNameBox>("TabName");
			box.boxHeight = 6;
			box.text = Make<TextMesh>("Text", box.transform);
			return box.gameObject;
		});
		manager.chordArtHolder = Make("ChordArt").transform;
		manager.chordArtHolder.position = new Vector3(0, -32, 0);
		manager.artWidth = 20;
		manager.GenericChordPrefab = Engine.Prefab(() => {
			// The quad spans -9 to 9 on both axes, matching chartWidth and boxHeight of 18. The
			// yOffset of 9 is half of that height.
			GameObject art = Quad("ChordChart", null, new Rect(-9, -9, 18, 18), Mat("ChordChart", Color.white));
			var chart = art.AddComponent<FingeringChartBoxTab>();
			chart.rend = art.GetComponent<Renderer>();
			chart.chartWidth = 18;
			chart.boxHeight = 18;
			chart.yOffset = 9;
			return art;
		});
		manager.iconG = Art("IconG");
		manager.iconC = Art("IconC");
		manager.iconCG = Art("IconCG");
		manager.iconD7 = Art("IconD7");
		manager.iconCGD7 = Art("IconCGD7");
		manager.iconRiff1 = Art("IconRiff1");
		manager.endGameUIPrefab = EndGameUIPrefab();
		manager.skin = Skin("PlayAlongSkin");
		// Resources.Load returns null when no asset exists at this path.
		manager.testingSong = Resources.Load<TextAsset>("Songs/GTR_L01_065b_Learn_CG");
		manager.notePlayer = NotePlayer.i;
		manager.gearIcon = Art("GearIcon");
		manager.gearIconSubdued = Art("GearIconSubdued");
		manager.pageIndicatorOpen = Art("PageIndicatorOpen");
		manager.pageIndicatorClosed = Art("PageIndicatorClosed");
		manager.pageIndicatorEveryFifth = Art("PageIndicatorEveryFifth");
		manager.centerOfPageIndicator = new Vector2(512, 700);
		manager.buttonSpacing = 10;
		manager.buttonEdgeSpacing = 10;
		// Two-second blank clips; the intro source is a second AudioSource on the manager's own
		// object.
		manager.boyAudio = Clip("IntroBoy", 2);
		manager.girlAudio = Clip("IntroGirl", 2);
		manager.specialAudioClipForIntro = manager.gameObject.AddComponent<AudioSource>();
		manager.LansaRaLogo = Make("LansaRaLogo");
		manager.pianoBackground = Make("PianoBackground");
		manager.nonPianoBackground = Make("GuitarBackground");
		manager.indicatorDotParent = Make("IndicatorDots");

		// Help pages for chord songs; the last page's Next closes the help.
		RectTransform canvas = Canvas();
		// The help object sits under the canvas with a RectTransform. Its one page holds a Next
		// button wired to NextPage.
		var help = Make("HelpUI", canvas, typeof(RectTransform)).AddComponent<HelpForDifferentInstrumentsUI>();
		GameObject page = Make("HelpChordsPage", help.transform, typeof(RectTransform));
		UiButton("Next", page.transform, "Next", help.NextPage);
		help.guitarChordPages = new[] { page };
		help.guitarChordSettingPages = new[] { page };
		// The normal, piano and plain guitar page lists, and their setting lists, are left empty.
		help.normalPages = help.pianoPages = help.guitarPages = new GameObject[0];
		help.normalSettingPages = help.pianoSettingPages = help.guitarSettingPages = new GameObject[0];
		manager.helpUI = help;
		// The options dialog gets the same help UI the manager holds.
		var options = Make<EchoOptionsDialog>("EchoOptionsDialog");
		options.skin = Skin("OptionsSkin");
		options.helpUI = help;
		Make<EchoGameTweakDialog>("EchoGameTweakDialog").skin = Skin("TweakSkin");

		Make<HistoryManager>("HistoryManager");

		// Listening: the chord judgement, and its graph in place of the chord art.
		var graph = Make<NNGraphDrawer>("NNGraphDrawer");
		// The graph shares the staff's black material. It is placed at y -32, the same height as
		// the chord art holder.
		graph.blackMat = black;
		graph.destination = Make("Graph", graph.transform);
		graph.destination.transform.position = new Vector3(-60, -32, 0);
		graph.width = 0.4f;
		graph.xScale = 20;
		graph.yScale = 10;
		graph.amplitudeYScale = 60;
		graph.barWidth = 100;
		var listener = Make<PitchDetectionManager>("PitchDetectionManager");
		// The listener is handed the very renderer of the staff's gold bar, not a copy of the
		// quad.
		listener.goldBar = drawer.goldBar.GetComponent<MeshRenderer>();
		var fft = Make<UnityFFT>("UnityFFT");
		// As in the calibration scene, the FFT gets its own AudioSource on its own object.
		fft.audioSauce = fft.gameObject.AddComponent<AudioSource>();
	}
}
