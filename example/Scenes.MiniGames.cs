using System.Linq;
using UnityEngine;

// The mini-games on BaseGame and their results screen. The cameras look at the z = 0 plane with one
// world unit to a screen pixel, as the puzzle's snap distance (in world units) reads.
public static partial class Scenes {
	static partial void RegisterMiniGames() {
		Engine.SceneBuilders["PinwheelGame"] = Pinwheel;
		Engine.SceneBuilders["VUMeterRecorderGame"] = Meter;
		Engine.SceneBuilders["CupGame"] = Cups;
		Engine.SceneBuilders["VUMeterGuitarGame"] = SoundCheck;
		Engine.SceneBuilders["PuzzleGame"] = () => Puzzle("RecorderPuzzle", "Mouthpiece", "Window", "Thumb Hole", "Body", "Foot");
		Engine.SceneBuilders["GuitarPuzzleGame"] = () => Puzzle("GuitarPuzzle", "Headstock", "Tuning Pegs", "Neck", "Pickups", "Bridge", "Strap Button");
	}

	/// <summary>A mini-game's camera and its game object with a 3 s voice-over and the results screen's prefab.</summary>
	static T MiniGame<T>(string name) where T : BaseGame {
		MainCamera(new Vector3(0, 0, -10), Screen.height / 2f);
		T game = Make<T>(name);
		game.introClip = Clip(name + "VO", 3);
		game.endGameUIPrefab = EndGameUIPrefab();
		return game;
	}

	static GameObject EndGameUIPrefab() {
		return Engine.Prefab(() => {
			var ui = Make<EndGameUI>("EndGameUI");
			ui.skin = Skin("EndGameSkin");
			ui.background = Art("EndGameBackground", 1024, 768);
			ui.emptyLozenge = Art("EmptyLozenge", 360, 40);
			ui.fullLozenge = Art("FullLozenge", 360, 40);
			return ui.gameObject;
		});
	}

	/// <summary>An object drawn with a material of its own.</summary>
	static GameObject Drawn(string name, Vector3 position, Vector3 size, Texture texture = null) {
		GameObject go = Make(name);
		go.AddComponent<MeshRenderer>().sharedMaterial = new Material { name = name, mainTexture = texture };
		go.transform.position = position;
		go.transform.localScale = size;
		return go;
	}

	/// <summary>The breath face whose five looks follow the level.</summary>
	static FaceController Face() {
		var face = Drawn("Face", new Vector3(-300, 100, 0), new Vector3(200, 200, 1)).AddComponent<FaceController>();
		face.faceMat = face.GetComponent<Renderer>().sharedMaterial;
		face.face1 = Art("Face1");
		face.face2 = Art("Face2");
		face.face3 = Art("Face3");
		face.face4 = Art("Face4");
		face.face5 = Art("Face5");
		return face;
	}

	/// <summary>The three notes that light up with the score.</summary>
	static void Notes(BaseGame game) {
		game.onTexture = Art("NoteOn");
		game.note1 = Drawn("Note1", new Vector3(-100, 300, 0), new Vector3(60, 60, 1), Art("NoteOff"));
		game.note2 = Drawn("Note2", new Vector3(0, 300, 0), new Vector3(60, 60, 1), Art("NoteOff"));
		game.note3 = Drawn("Note3", new Vector3(100, 300, 0), new Vector3(60, 60, 1), Art("NoteOff"));
	}

	static void Pinwheel() {
		var game = MiniGame<PinwheelGame>("PinwheelGame");
		game.skin = Skin("MiniGameSkin");
		game.gameIcon = Art("PinwheelIcon", 400, 400);
		game.shake = Make("Shake").transform;
		game.pinwheel = Drawn("Pinwheel", Vector3.zero, new Vector3(300, 300, 1), Art("Pinwheel")).transform;
		game.pinwheel.SetParent(game.shake, false);
		game.faceController = Face();
		game.bellEnabled = true;
		game.canWinOrLose = true;
	}

	static void Meter() {
		var game = MiniGame<GameVUMeter>("VUMeterRecorderGame");
		game.skin = Skin("MiniGameSkin");
		game.gameIcon = Art("MeterIcon", 400, 400);
		game.needlePivot = Drawn("Needle", new Vector3(0, -200, 0), new Vector3(10, 300, 1)).transform;
		game.needle2Pivot = Drawn("Needle2", new Vector3(0, -200, 0), new Vector3(10, 300, 1)).transform;
		game.faceController = Face();
		game.offTex = Art("BandOff");
		game.onTex = Art("BandOn");
		game.changeOnOffMat = Drawn("BandLight", new Vector3(0, 100, 0), new Vector3(300, 60, 1), game.offTex).GetComponent<Renderer>().sharedMaterial;
		Notes(game);
		game.bellAudioEnabled = true;
		game.canWinOrLose = true;
	}

	/// <summary>The cups fill one after another in one 6 s animation at 60 frames a second: each cup's
	/// stretch is 2 s, and it fills on its own from three quarters on.</summary>
	static void Cups() {
		var game = MiniGame<CupGame>("CupGame");
		game.skin = Skin("MiniGameSkin");
		game.gameIcon = Art("CupIcon", 400, 400);
		game.cups = Drawn("Cups", Vector3.zero, new Vector3(600, 200, 1), Art("Cups"));
		game.cups.AddComponent<Animation>().clip = new AnimationClip { name = "FillCups", length = 6 };
		game.cup1Frame = 0;
		game.cup1FrameEnd = 90;
		game.cup2Frame = 120;
		game.cup2FrameEnd = 210;
		game.cup3Frame = 240;
		game.cup3FrameEnd = 330;
		Notes(game);
		game.bellEnabled = true;
		game.canWinOrLose = true;
	}

	static void SoundCheck() {
		var game = MiniGame<GameVUMeterGuitar>("VUMeterGuitarGame");
		game.skin = Skin("MiniGameSkin", "Font25LeftTop");
		game.needlePivot = Drawn("Needle", new Vector3(0, -200, 0), new Vector3(10, 300, 1)).transform;
		game.box = Art("EqualizerBox", 20, 12);
		// A segment for each quarter of the band volume's log to base 5: a held sine at half of full scale lights 3.
		game.volumePerBar = 0.25f;
		Make<VUMeterDetectionManager>("VUMeterDetectionManager");
	}

	/// <summary>The instrument drawn on the right with a place for each part, and the parts' names on the
	/// left to be dragged there, on the DraggyThingy layer.</summary>
	static void Puzzle(string instrument, params string[] parts) {
		var game = MiniGame<PuzzleGame>("PuzzleGame");
		game.skin = Skin("MiniGameSkin");
		game.gameIcon = Art(instrument + "Icon", 400, 400);
		game.successMat = new Material { name = "PlaceRight" };
		game.failMat = new Material { name = "PlaceWrong" };
		Drawn(instrument, new Vector3(300, 0, 1), new Vector3(300, 700, 1), Art(instrument));
		var size = new Vector3(200, 60, 1);
		game.pieces = parts.Select((part, i) => {
			float y = 250 - i * 500f / (parts.Length - 1);
			GameObject name = Drawn(part, new Vector3(-300, y, 0), size, Art("PartName"));
			name.AddComponent<TextMesh>().text = part;
			name.AddComponent<BoxCollider>();
			name.layer = LayerMask.NameToLayer("DraggyThingy");
			return new PuzzleGame.Puzzle { target = name, destination = Drawn(part + " Place", new Vector3(150, y, 0), size, Art("PartPlace")) };
		}).ToArray();
	}
}
