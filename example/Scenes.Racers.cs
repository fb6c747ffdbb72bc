using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The chord game, the Note Racer and the Chord Racer ("JumpDuck") scenes.</summary>
public static partial class Scenes {
	static partial void RegisterRacers() {
		Engine.SceneBuilders["ChordGame"] = ChordGame;
	}

	// ---- the chord list: the guitar chords the lessons, the tab songs and the chord game use ----

	/// <summary>A chord as the list's inspector holds it: fret and finger on each string, low E to high E.</summary>
	static ChordList.Chord Chord(string name, params string[] fretAndFinger) {
		ChordList.GuitarFingering[] f = fretAndFinger.Select(s => new ChordList.GuitarFingering {
			position = s[0] - '0', finger = s.Substring(1)
		}).ToArray();
		return new ChordList.Chord {
			name = name, artwork = Art("Chord" + name, 290, 120), chordFingerArt = Art("ChordFingers" + name, 120, 140),
			stringELow = f[0], stringA = f[1], stringD = f[2], stringG = f[3], stringB = f[4], stringEHigh = f[5]
		};
	}

	/// <summary>Fret 0 holds "O" (open) and "X" (not played).</summary>
	static void MakeChordList(Transform parent) {
		Make<ChordList>("ChordList", parent).chords = new List<ChordList.Chord> {
			Chord("G", "32", "21", "0O", "0O", "0O", "33"),
			Chord("C", "0X", "33", "22", "0O", "11", "0O"),
			Chord("D7", "0X", "0X", "0O", "22", "11", "23")
		};
	}

	static GameObject EndGameUIPrefab(string icon) {
		return Engine.Prefab(() => {
			var ui = Make<EndGameUI>("EndGameUI");
			ui.skin = Skin("EndGameSkin");
			ui.background = Art("EndGameBackground", 1024, 768);
			ui.emptyLozenge = Art("LozengeEmpty", 360, 40);
			ui.fullLozenge = Art("LozengeFull", 360, 40);
			ui.gameIcon = Art(icon, 400, 400);
			return ui.gameObject;
		});
	}

	// ---- the chord game: a six-string neck on the right, frets downwards, low E on the left ----

	static readonly string[] FingerNames = { "O", "1", "2", "3", "4", "5", "X" };

	static GameObject FingerMarker(string finger) {
		return Engine.Prefab(() => {
			GameObject go = Make("Finger" + finger, null, typeof(PlacedFingerPosition), typeof(BoxCollider), typeof(MeshRenderer));
			go.layer = LayerMask.NameToLayer("DraggyThingy");
			go.GetComponent<BoxCollider>().size = new Vector3(0.6f, 0.6f, 0.2f);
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
		game.mode01AudioIntro = game.introClip = Clip("ChordGameIntroBuild", 4);
		game.mode02AudioIntro = Clip("ChordGameIntroIdentify", 4);
		game.mode03AudioIntro = Clip("ChordGameIntroHear", 4);
		game.backButtonRect = new Rect(520, 690, 160, 70);
		game.xOffsetFingerPositions = 0;
		game.fingerArtSpacing = -1.2f;
		game.snapDistance = 0.6f;
		game.endGameUIPrefab = EndGameUIPrefab("ChordGameBuild");
		game.fingerArtPrefabs = FingerNames.Select(FingerMarker).ToArray();

		Transform neck = Make("Neck").transform;
		game.allStringObjects = ChordList.Chord.NoteNames.Select((note, i) => {
			Transform art = Make("String " + note, neck).transform;
			art.position = new Vector3(2 + 0.7f * i, 0.5f, 0);
			GameObject s = Make(note, art, typeof(BoxCollider), typeof(Strummable));
			s.layer = LayerMask.NameToLayer("StrummyThingy");
			s.GetComponent<BoxCollider>().size = new Vector3(0.3f, 7, 1);
			return s;
		}).ToArray();
		// Fret 0 is above the nut, where open and muted strings are marked.
		game.fingerYPositions = Enumerable.Range(0, 5).Select(fret => {
			Transform t = Make("Fret " + fret, neck).transform;
			t.position = new Vector3(3.75f, 3.4f - 1.4f * fret, 0);
			return t;
		}).ToArray();
		game.leftOfNeck = Make("LeftOfNeck", neck);
		game.leftOfNeck.transform.position = new Vector3(1, 3.4f, 0);
		game.fingerArtLocation = Make("FingerArt").transform;
	}
}
