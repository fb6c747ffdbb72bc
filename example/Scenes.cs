using System;
using UnityEngine;

/// <summary>
/// The host's part of Unity's scene files: the objects that live across scenes and, for each scene
/// the game loads, the objects and components that scene holds, with the inspector values the code reads.
/// </summary>
public static class Scenes {
	static GameObject Make(string name, Transform parent = null, params Type[] components) {
		var go = new GameObject(name, components);
		if (parent != null) go.transform.SetParent(parent, false);
		return go;
	}

	static T Make<T>(string name, Transform parent = null) where T : Component {
		return Make(name, parent).AddComponent<T>();
	}

	/// <summary>A blank clip of the given length for a sound the project does not ship.</summary>
	static AudioClip Clip(string name, float seconds = 0.2f) {
		return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
	}

	static GUISkin Skin(string name) {
		return new GUISkin { name = name };
	}

	public static void Register() {
		Engine.SceneBuilders.Clear();
	}

	public static string FirstScene(Host host) {
		return "TitleiOS";
	}

	/// <summary>The objects the game's first scene makes and keeps with DontDestroyOnLoad.</summary>
	public static void MakePersistent(Host host) {
		var root = new GameObject("Persistent");
		UnityEngine.Object.DontDestroyOnLoad(root);
		Make<InputManager>("InputManager", root.transform);
		Make<TimeManager>("TimeManager", root.transform);
		Make<NativeCodeManager>("NativeCodeManager", root.transform);
		var sounds = Make<SoundEffectManager>("SoundEffectManager", root.transform);
		sounds.menuTick = Clip("menuTick");
		sounds.menuIn = Clip("menuIn");
		sounds.menuOut = Clip("menuOut");
		sounds.menuExit = Clip("menuExit");
		sounds.menuDeny = Clip("menuDeny");
		sounds.winSound = Clip("winSound", 1);
		sounds.loseSound = Clip("loseSound", 1);
		sounds.happyBellSound = Clip("happyBellSound", 1);
		sounds.levelUpSound = Clip("levelUpSound", 1);
		sounds.TickBambooHi = Clip("TickBambooHi");
		sounds.cheer = Clip("cheer", 1);
		Make<MsgBox>("MsgBox", root.transform).skin = Skin("MsgBoxSkin");
	}
}
