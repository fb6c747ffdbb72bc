/*
 * Registers builders for the chord game and both racers in Engine.SceneBuilders, keyed by scene
 * name. Each builder makes a camera and a manager component, then fills the manager's fields with
 * new objects, art, clips and prefabs made through Engine.Prefab from a factory lambda. The two
 * racer menus share RaceOptions, which puts a JumpDuckMainMenu and its toggle groups on the
 * canvas. The two race scenes share RaceCamera, Scenery and RaceTexts, so a change to those
 * reaches both racers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The chord game, the Note Racer and the Chord Racer ("JumpDuck") scenes.</summary>
public static partial class Scenes {
	/// <summary>
	/// The JumpDuck scene names map to the Chord Racer builders; the other three keys map to
	/// builders named after their scenes.
	/// </summary>
	static partial void RegisterRacers() {
		Engine.SceneBuilders["ChordGame"] = ChordGame;
		Engine.SceneBuilders["NoteRacerMainMenu"] = NoteRacerMenu;
		Engine.SceneBuilders["NoteRacerGame"] = NoteRacerGame;
		Engine.SceneBuilders["JumpDuckMainMenu"] = ChordRacerMenu;
		Engine.SceneBuilders["JumpDuckGameScene"] = ChordRacerGame;
	}

	// ---- the chord game: a six-string neck on the right, frets downwards, low E on the left ----

	static readonly string[] FingerNames = { "O", "1", "2", "3", "4", "5", "X" };

	/// <summary>
	/// Builds one prefab per finger name: it sits on the DraggyThingy layer, as the puzzle parts
	/// do, with a 0.6 by 0.6 collider, the same as the chord game's snapDistance.
	/// </summary>
	static GameObject FingerMarker(string finger) {
		return Engine.Prefab(() => {
			GameObject go = Make("Finger" + finger, null, typeof(PlacedFingerPosition), typeof(BoxCollider), typeof(MeshRenderer));
			go.layer = LayerMask.NameToLayer("DraggyThingy");
			go.GetComponent<BoxCollider>().size = new Vector3(0.6f, 0.6f, 0.2f);
			// Each marker gets its own material, textured with the art named after the marker,
			// such as Finger3.
			go.GetComponent<MeshRenderer>().material = new Material { name = "Finger" + finger, mainTexture = Art("Finger" + finger) };
			return go;
		});
	}

	static void ChordGame() {
		MainCamera(new Vector3(0, 0, -10));
		var game = Make<ChordGameManager>("ChordGameManager");
		game.skin = Skin("ChordGameSkin");
		game.game1Art = Art("ChordGameBuild", 400, 400);
		game.game2Art = Art("ChordGameIdentify", 400, 400);
		game.game3Art = Art("ChordGameHear", 400, 400);
		game.playButton = Art("PlayChord", 175, 175);
		// The build mode's intro clip serves both as mode 1's intro and as the game's introClip.
		game.mode01AudioIntro = game.introClip = Clip("ChordGameIntroBuild", 4);
		game.mode02AudioIntro = Clip("ChordGameIntroIdentify", 4);
		game.mode03AudioIntro = Clip("ChordGameIntroHear", 4);
		// Covers x 520 to 680 and y 690 to 760.
		game.backButtonRect = new Rect(520, 690, 160, 70);
		game.xOffsetFingerPositions = 0;
		game.fingerArtSpacing = -1.2f;
		game.snapDistance = 0.6f;
		game.endGameUIPrefab = EndGameUIPrefab();
		// Seven prefabs in FingerNames order: index 0 is O, 1 to 5 are the numbered fingers and 6
		// is X.
		game.fingerArtPrefabs = FingerNames.Select(FingerMarker).ToArray();

		Transform neck = Make("Neck").transform;
		// One string per note name, with index 0 leftmost; for six names x runs 2, 2.7 and so on
		// up to 5.5.
		game.allStringObjects = ChordList.Chord.NoteNames.Select((note, i) => {
			Transform art = Make("String " + note, neck).transform;
			art.position = new Vector3(2 + 0.7f * i, 0.5f, 0);
			// The array holds this child, named by its note, not the art parent. Its tall, thin
			// collider on the StrummyThingy layer spans the neck.
			GameObject s = Make(note, art, typeof(BoxCollider), typeof(Strummable));
			s.layer = LayerMask.NameToLayer("StrummyThingy");
			s.GetComponent<BoxCollider>().size = new Vector3(0.3f, 8, 1);
			return s;
		}).ToArray();
		// Fret 0 is above the nut, where open and muted strings are marked.
		game.fingerYPositions = Enumerable.Range(0, 5).Select(fret => {
			// Frets 0 to 4 sit at y 3.4, 2.0, 0.6, -0.8 and -2.2. x 3.75 is halfway between the
			// first and sixth strings (2 and 5.5).
			Transform t = Make("Fret " + fret, neck).transform;
			t.position = new Vector3(3.75f, 3.4f - 1.4f * fret, 0);
			return t;
		}).ToArray();
		game.leftOfNeck = Make("LeftOfNeck", neck);
		// One unit left of the first string, at fret 0's height.
		game.leftOfNeck.transform.position = new Vector3(1, 3.4f, 0);
		game.fingerArtLocation = Make("FingerArt").transform;
	}

	// ---- the racers' parts ----

	static Text UiText(string name, Transform parent, string text = "") {
		var t = Make(name, parent, typeof(RectTransform)).AddComponent<Text>();
		t.text = text;
		return t;
	}

	static Image UiImage(string name, Transform parent) {
		var image = Make(name, parent, typeof(RectTransform)).AddComponent<Image>();
		// The sprite is looked up by the object's own name, so the object name and the art name
		// must match.
		image.sprite = SpriteArt(name);
		return image;
	}

	/// <summary>Toggles of one group, each named and labelled, the first on as the scene is saved.</summary>
	static Toggle[] Toggles(Transform parent, string groupName, string[] names, string[] labels) {
		// labels is read by index, so it needs at least as many entries as names.
		var group = Make(groupName, parent, typeof(RectTransform)).AddComponent<ToggleGroup>();
		return names.Select((name, i) => {
			var toggle = Make(name, group.transform, typeof(RectTransform)).AddComponent<Toggle>();
			toggle.group = group;
			toggle.isOn = i == 0;
			UiText(name + " Label", toggle.transform, labels[i]);
			return toggle;
		}).ToArray();
	}

	/// <summary>The race options panel: speed, the set to race with and Play, run by JumpDuckMainMenu in both racers.</summary>
	static JumpDuckMainMenu RaceOptions(RectTransform canvas, bool noteRacerMode, string[] sets, string[] setLabels) {
		var panel = Make("RaceOptions", canvas, typeof(RectTransform), typeof(CanvasGroup));
		// The menu component goes on the canvas, not on the panel. The panel reaches it through
		// raceOptionsPanel's CanvasGroup.
		var options = canvas.gameObject.AddComponent<JumpDuckMainMenu>();
		options.noteRacerMode = noteRacerMode;
		options.hideInCheatMode = new GameObject[0];
		options.raceOptionsPanel = panel.GetComponent<CanvasGroup>();
		options._speedToggles = Toggles(panel.transform, "Speeds", new[] { "Slow", "Medium", "Fast" }, new[] { "Slow", "Medium", "Fast" });
		options._chordToggles = Toggles(panel.transform, "Sets", sets, setLabels);
		// One best-time text per set, in the same order as the set toggles.
		options._chordBestTimes = sets.Select(set => UiText("Best " + set, panel.transform)).ToArray();
		UiButton("Play", panel.transform, "Play", options.Play);
		UiButton("Close", panel.transform, "Close", options.CloseMenu);
		return options;
	}

	/// <summary>
	/// out parameters let callers write the texts straight into their manager's fields.
	/// </summary>
	static void RaceTexts(Transform canvas, out Text chord, out Text position, out Text time, out Text countdown) {
		chord = UiText("ChordText", canvas);
		position = UiText("PositionText", canvas);
		time = UiText("TimeText", canvas);
		countdown = UiText("CountdownText", canvas);
	}

	static Camera RaceCamera() {
		// A perspective camera, 1.2 units up and 2.5 units back.
		Camera camera = MainCamera(new Vector3(0, 1.2f, -2.5f));
		camera.orthographic = false;
		return camera;
	}

	static GameObject Prop(string name, Transform parent, params Type[] components) {
		// MeshRenderer is appended to the requested components, so callers never pass it
		// themselves.
		GameObject go = Make(name, parent, components.Concat(new[] { typeof(MeshRenderer) }).ToArray());
		go.GetComponent<MeshRenderer>().material = new Material { name = name, mainTexture = Art(name) };
		return go;
	}

	/// <summary>A track art's sections: three to pick from at random, then the plain one, then the finish.</summary>
	static GameObject[] TrackSections(string art) {
		// Five prefabs, always in the order 1, 2, 3, Plain, Finish.
		return new[] { "1", "2", "3", "Plain", "Finish" }.Select(section => Engine.Prefab(() => {
			GameObject go = Prop(art + "Track" + section, null);
			// Only the one-character sections 1 to 3 get a building, a rock and a bush. Plain and
			// Finish (Length 5 and 6) come back bare.
			if (section.Length > 1) return go;
			var building = Prop(art + "Building", go.transform, typeof(JumpDuckBuildingAligner)).GetComponent<JumpDuckBuildingAligner>();
			building.localMinX = 2;
			building.localMaxX = 4;
			building.zVariation = 0.3f;
			building.rotateDegrees = 10;
			var parts = go.AddComponent<JumpDuckTrackPartEnabler>();
			// The rock and the bush are children of the section, handed to the part enabler.
			parts.enablables = new List<GameObject> { Prop(art + "Rock", go.transform), Prop(art + "Bush", go.transform) };
			return go;
		})).ToArray();
	}

	static SceneryScroller Scenery() {
		var scroller = Make<SceneryScroller>("SceneryScroller");
		scroller._track = Make("Track").transform;
		// Each of the three scenery kinds gets its own five sections, named by the Desert,
		// LeafyForest and PineForest art.
		scroller._trackPrefabs = TrackSections("Desert");
		scroller._forestPrefabs = TrackSections("LeafyForest");
		scroller._pineForestPrefabs = TrackSections("PineForest");
		scroller._trackAngle = 2;
		scroller._cars = Make("Cars").transform;
		scroller._playerCar = Prop("PlayerCar", null, typeof(PlayerCar));
		scroller._rightLane = Make("RightLane").transform;
		// Lanes lie half a unit either side of the centre, one unit ahead; the player's car starts
		// in the right lane.
		scroller._rightLane.position = new Vector3(0.5f, 0, 1);
		scroller._leftLane = Make("LeftLane").transform;
		scroller._leftLane.position = new Vector3(-0.5f, 0, 1);
		scroller._playerCar.transform.position = scroller._rightLane.position;
		// Where rivals draw level, as local positions among the cars.
		scroller._otherRight = Make("OtherRight").transform;
		scroller._otherRight.localPosition = new Vector3(0.5f, 0, 0);
		scroller._otherLeft = Make("OtherLeft").transform;
		scroller._otherLeft.localPosition = new Vector3(-0.5f, 0, 0);
		// Ten rival prefabs, RivalCar0 to RivalCar9, each with a RaceCar. The Note Racer asks for
		// 10 cars and the Chord Racer for 5.
		scroller._otherCarPrefabs = Enumerable.Range(0, 10).Select(i => Engine.Prefab(() => Prop("RivalCar" + i, null, typeof(RaceCar)))).ToArray();
		return scroller;
	}

	// ---- Note Racer ----

	static void NoteRacerMenu() {
		MainCamera(new Vector3(0, 0, -10));
		RectTransform canvas = Canvas();
		var menu = canvas.gameObject.AddComponent<NoteRacerMainMenu>();
		menu.titleText = UiText("Title", canvas);
		menu.bestTime = UiText("BestTime", canvas);
		menu.appIconImage = UiImage("AppIcon", canvas);
		menu.gameCenterButton = UiButton("GameCenter", canvas, null, menu.GameCenterLeaderboard);
		UiButton("MoreApps", canvas, "More Apps", menu.MoreApps);
		UiButton("Facebook", canvas, null, menu.Facebook);
		// Only the calibration button is hidden in cheat mode.
		menu.hideInCheatMode = new[] { UiButton("CalibrationTools", canvas, "Calibrate", menu.DevelopmentCalibrationTools).gameObject };
		// The note sets are the race's rating ramps, named by their index.
		JumpDuckMainMenu options = RaceOptions(canvas, true, new[] { "0", "1", "2", "3" }, new[] { "3 Notes", "5 Notes", "Octave", "Sharps and Flats" });
		// The menu and the options share one panel, which the Race button opens through the
		// options.
		menu.raceOptionsPanel = options.raceOptionsPanel;
		UiButton("Race", canvas, "Race", options.OpenMenu);
	}

	static GameObject NoteBoxPrefab() {
		return Engine.Prefab(() => {
			GameObject go = Make("NoteBox", null, typeof(RectTransform), typeof(CanvasGroup));
			((RectTransform)go.transform).sizeDelta = new Vector2(110, 160);
			var box = go.AddComponent<NoteRacerNoteBox>();
			box.cg = go.GetComponent<CanvasGroup>();
			box.noteText = UiText("NoteName", go.transform);
			box.centerOfStaff = UiImage("Staff", go.transform).transform;
			((RectTransform)box.centerOfStaff).anchoredPosition = new Vector2(0, 13.125f);
			box.trebleClef = UiImage("TrebleClef", box.centerOfStaff);
			box.bassClef = UiImage("BassClef", box.centerOfStaff);
			box.altoClef = UiImage("AltoClef", box.centerOfStaff);
			box.note = UiImage("NoteHead", go.transform).rectTransform;
			// The accidentals are children of the note head, so they follow its position.
			box.sharp = UiImage("Sharp", box.note);
			box.flat = UiImage("Flat", box.note);
			// A prefab nested inside the box prefab, so the box can make as many ledger lines as a
			// note needs.
			box.ledgerLinePrefab = Engine.Prefab(() => UiImage("LedgerLine", null).gameObject);
			return go;
		});
	}

	static Slider UiSlider(string name, Transform parent, float min, float max) {
		var slider = Make(name, parent, typeof(RectTransform)).AddComponent<Slider>();
		slider.minValue = min;
		slider.maxValue = max;
		return slider;
	}

	static NoteRacerGameManager.RatingRamp Ramp(int notes, bool allSemitones = false) {
		// Leaves out accidentals unless allSemitones is passed.
		return new NoteRacerGameManager.RatingRamp { numberOfNotes = notes, includeAllSemitones = allSemitones };
	}

	static void NoteRacerGame() {
		RaceCamera();
		Scenery();
		RectTransform canvas = Canvas();
		var race = Make<NoteRacerGameManager>("NoteRacerGameManager");
		race.ratingRamp = new[] { Ramp(3), Ramp(5), Ramp(8), Ramp(8, true), Ramp(13, true) };
		// Three speed factors, as many as the Slow, Medium and Fast toggles.
		race.difficultySpeeds = new[] { 1, 1.5f, 2 };
		race.numberOfCars = 10;
		race.maxFrequency = 1400;
		race._getPassedDelay = 8;
		race._getPassedIncrement = 2;
		RaceTexts(canvas, out race._chordText, out race._positionText, out race._timeText, out race._countdownText);
		var boxes = canvas.gameObject.AddComponent<NoteRacerCanvasManager>();
		boxes.noteBoxLocation = Make("NoteBoxes", canvas, typeof(RectTransform)).transform;
		boxes.noteBoxPrefab = NoteBoxPrefab();
		boxes.fuelBar = Make("FuelBar", canvas, typeof(RectTransform)).AddComponent<ProgressBarElement>();
		boxes.fuelBar.foreground = UiImage("Fuel", boxes.fuelBar.transform);
		boxes.fuelBar.foreground.rectTransform.sizeDelta = new Vector2(300, 30);
		// Skip and Inf Fuel go into hideButtons; Done stays out of it.
		boxes.hideButtons = new[] { UiButton("Skip", canvas, "Skip", boxes.Skip), UiButton("InfFuel", canvas, "Inf Fuel", boxes.ToggleInfFuel) };
		UiButton("Done", canvas, "Done", boxes.Done);
		var debug = canvas.gameObject.AddComponent<NoteRacerDebugUI>();
		debug.thresholdSlider = UiSlider("Threshold", canvas, 0, 1);
		debug.minThresholdSlider = UiSlider("MinThreshold", canvas, 0, 1);
		debug.playDurationSlider = UiSlider("PlayDuration", canvas, 0, 1);
		debug.debugText = UiText("DebugText", canvas);
		var fft = Make<UnityFFT>("UnityFFT");
		// The analyser gets an AudioSource on its own object.
		fft.audioSauce = fft.gameObject.AddComponent<AudioSource>();
	}

	// ---- Chord Racer ----

	static readonly string[] ChordSets = { "C,G", "C,D7", "G,D7", "C,G,D7" };

	static void ChordRacerMenu() {
		MainCamera(new Vector3(0, 0, -10));
		RectTransform canvas = Canvas();
		// The set strings serve as both the toggle names and their labels.
		JumpDuckMainMenu menu = RaceOptions(canvas, false, ChordSets, ChordSets);
		UiButton("Race", canvas, "Race", menu.OpenMenu);
		UiButton("Tune", canvas, "Tune", menu.Tune);
		UiButton("GameCenter", canvas, null, menu.GameCenterLeaderboard);
	}

	static void ChordRacerGame() {
		RaceCamera();
		Scenery();
		RectTransform canvas = Canvas();
		var race = Make<JumpDuckGameManager>("JumpDuckGameManager");
		race.numberOfCars = 5;
		race.difficultySpeeds = new[] { 1, 1.5f, 2 };
		race.UseElectricNN = true;
		race._chordNames = new List<string> { "C", "G", "D7" };
		// Chord art is read in _chordNames order, as ChordC, ChordG and ChordD7, each 290 by 120.
		race._chordImages = race._chordNames.Select(chord => (Texture)Art("Chord" + chord, 290, 120)).ToList();
		// The race shows and hides the picture's parent.
		Transform picture = Make("ChordPicture", canvas, typeof(RectTransform)).transform;
		race._chordImage = Make("ChordImage", picture, typeof(RectTransform)).AddComponent<RawImage>();
		race._showChordDelay = 2;
		race._getPassedDelay = 6;
		// Compared with the Note Racer's 8 and 2, rivals start passing sooner (6) and in smaller
		// steps (1).
		race._getPassedIncrement = 1;
		RaceTexts(canvas, out race._chordText, out race._positionText, out race._timeText, out race._countdownText);
		var ui = canvas.gameObject.AddComponent<JumpDuckGameUI>();
		ui.skipButton = UiButton("Skip", canvas, "Skip", ui.Skip);
		UiButton("Done", canvas, "Done", ui.Done);
		var graph = Make<NNGraphDrawer>("NNGraphDrawer");
		graph.blackMat = Mat("Black", Color.black);
		// The graph is drawn under its own empty NNGraph object, with a black material.
		// UseElectricNN is set above for this scene.
		graph.destination = Make("NNGraph");
	}
}
