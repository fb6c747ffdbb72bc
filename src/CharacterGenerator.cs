using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Builds the avatar from one element per category with its colours, and reads and writes its
/// config string "character|category|element|category|element|...", where an element may carry
/// its colours as "element:property=RRGGBB:...". The elements, each category's colour channels and
/// the avatar's animations come from the element database the game ships
/// (Resources/CharacterElementDatabase); the generator is ready once that is loaded.
/// </summary>
public class CharacterGenerator {

	const string DatabaseName = "CharacterElementDatabase";

	static CharacterElementHolder database;
	static readonly Dictionary<string, string[]> categoryColors = new Dictionary<string, string[]>();
	static readonly List<AnimationClip> animations = new List<AnimationClip>();

	/// <summary>
	/// The element worn in each category; a category with nothing worn (glasses) is absent.
	/// </summary>
	public static Dictionary<string, CharacterElement> currentConfiguration = new Dictionary<string, CharacterElement>();

	/// <summary>
	/// Each category's colour channels, as material colour properties; channel 0 is the skin.
	/// </summary>
	public Dictionary<string, string[]> elementColors = categoryColors;

	string character;

	public static bool ReadyToUse {
		get {
			if (database == null) {
				LoadDatabase();
			}
			return database != null;
		}
	}

	/// <summary>
	/// The configured elements come from the database, so they are ready with it.
	/// </summary>
	public bool ConfigReady {
		get { return ReadyToUse; }
	}

	/// <summary>
	/// Throws a FormatException for a config that names an unknown character, category, element or
	/// colour.
	/// </summary>
	public static CharacterGenerator CreateWithConfig(string config) {
		if (!ReadyToUse) {
			throw new InvalidOperationException("The character element database is not loaded.");
		}
		CharacterGenerator generator = new CharacterGenerator();
		generator.Apply(config);
		return generator;
	}

	public static CharacterElement FindElementEasily(string name) {
		if (!ReadyToUse) {
			return null;
		}
		return database.content.Find(e => e.name == name);
	}

	void Apply(string config) {
		string[] parts = config.Split('|');
		if (parts.Length % 2 == 0 || (parts[0] != "male" && parts[0] != "female")) {
			throw new FormatException("Not an avatar config: " + config);
		}
		Dictionary<string, CharacterElement> configuration = new Dictionary<string, CharacterElement>();
		List<KeyValuePair<CharacterElement, string>> colors = new List<KeyValuePair<CharacterElement, string>>();
		for (int i = 1; i < parts.Length; i += 2) {
			string[] fields = parts[i + 1].Split(':');
			CharacterElement element = FindElementEasily(fields[0]);
			if (element == null || element.category != parts[i]) {
				throw new FormatException("No " + parts[i] + " element " + fields[0]);
			}
			configuration[parts[i]] = element;
			for (int f = 1; f < fields.Length; f++) {
				colors.Add(new KeyValuePair<CharacterElement, string>(element, fields[f]));
			}
		}
		List<KeyValuePair<string, Color>> parsed = new List<KeyValuePair<string, Color>>();
		foreach (KeyValuePair<CharacterElement, string> c in colors) {
			int eq = c.Value.IndexOf('=');
			if (eq < 0) {
				throw new FormatException("Not a colour channel: " + c.Value);
			}
			parsed.Add(new KeyValuePair<string, Color>(c.Value.Substring(0, eq), Colorx.FromHex(c.Value.Substring(eq + 1))));
		}

		// Every element starts again from its shipped colours; the config's colours go on top.
		foreach (CharacterElement element in database.content) {
			element.material = NewMaterial(element);
		}
		for (int i = 0; i < colors.Count; i++) {
			colors[i].Key.SetColorFor(parsed[i].Key, parsed[i].Value);
		}
		character = parts[0];
		currentConfiguration = configuration;
		NativeCodeManager.i.isMale = character == "male";
	}

	static Material NewMaterial(CharacterElement element) {
		if (element.colorProperties.Count == 0) {
			return null;
		}
		Material material = new Material();
		material.name = element.name;
		for (int i = 0; i < element.colorProperties.Count; i++) {
			material.SetColor(element.colorProperties[i], element.defaultColors[i]);
		}
		return material;
	}

	public string GetConfig() {
		string config = character;
		foreach (string category in categoryColors.Keys) {
			CharacterElement element;
			if (!currentConfiguration.TryGetValue(category, out element)) {
				continue;
			}
			config += "|" + category + "|" + element.name;
			foreach (string property in element.colorProperties) {
				config += ":" + property + "=" + Colorx.ToHex(element.GetColorFor(property));
			}
		}
		return config;
	}

	/// <summary>
	/// A new avatar: the base with its animations and a renderer, wearing the configured elements.
	/// </summary>
	public GameObject Generate() {
		GameObject root = new GameObject("Character");
		Animation animation = root.AddComponent<Animation>();
		foreach (AnimationClip clip in animations) {
			animation.AddClip(clip, clip.name);
		}
		root.AddComponent<SkinnedMeshRenderer>();
		return Generate(root);
	}

	/// <summary>
	/// Dresses an avatar made by Generate() in the configured elements, in place of what it wore.
	/// </summary>
	public GameObject Generate(GameObject root) {
		List<GameObject> old = new List<GameObject>();
		foreach (Transform part in root.transform) {
			old.Add(part.gameObject);
		}
		foreach (GameObject part in old) {
			UnityEngine.Object.DestroyImmediate(part);
		}
		foreach (string category in categoryColors.Keys) {
			CharacterElement element;
			if (!currentConfiguration.TryGetValue(category, out element)) {
				continue;
			}
			GameObject part = new GameObject(element.name);
			part.transform.SetParent(root.transform, false);
			part.AddComponent<SkinnedMeshRenderer>().sharedMaterial = element.material;
		}
		Debug.Log("Avatar: " + GetConfig());
		return root;
	}

	public void SetElement(string category, CharacterElement element) {
		if (element == null) {
			currentConfiguration.Remove(category);
		} else {
			currentConfiguration[category] = element;
		}
	}

	/// <summary>
	/// Every worn element that shows skin takes the face's skin colour.
	/// </summary>
	public void SyncMatchedColors() {
		CharacterElement face;
		if (!currentConfiguration.TryGetValue("face", out face) || !face.hasMaterial()) {
			return;
		}
		string skin = categoryColors["face"][0];
		Color color = face.GetColorFor(skin);
		foreach (CharacterElement element in currentConfiguration.Values) {
			if (element.colorProperties.Contains(skin)) {
				element.SetColorFor(skin, color);
			}
		}
	}

	/// <summary>
	/// The colour channels shown for an element: a category whose only channel is the skin (the
	/// face) shows that one, the others those after the skin that the element has.
	/// </summary>
	public int GetColorCount(string category, CharacterElement element) {
		if (element == null || !element.hasMaterial()) {
			return 0;
		}
		string[] channels = elementColors[category];
		if (channels.Length == 1) {
			return element.colorProperties.Contains(channels[0]) ? 1 : 0;
		}
		int count = 0;
		while (count + 1 < channels.Length && element.colorProperties.Contains(channels[count + 1])) {
			count++;
		}
		return count;
	}

	/// <summary>
	/// Switches to the other character in its default clothes; with two characters, next and
	/// previous are the same.
	/// </summary>
	public void ChangeCharacter(bool next) {
		NativeCodeManager.i.isMale = character != "male";
		Apply(NativeCodeManager.i.GetDefaultCharacterString());
	}

	/// <summary>
	/// Lines of the database: "animation NAME SECONDS", "category NAME CHANNEL...", and
	/// "element NAME CATEGORY GENDER [store] CHANNEL=RRGGBB..."; "#" starts a comment.
	/// </summary>
	static void LoadDatabase() {
		TextAsset text = Resources.Load(DatabaseName, typeof(TextAsset)) as TextAsset;
		if (text == null) {
			Debug.LogError("No " + DatabaseName + " in Resources.");
			return;
		}
		CharacterElementHolder holder = ScriptableObject.CreateInstance<CharacterElementHolder>();
		holder.content = new List<CharacterElement>();
		foreach (string line in text.text.Split('\n')) {
			string[] f = line.Split(new char[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
			if (f.Length == 0 || f[0].StartsWith("#")) {
				continue;
			}
			if (f[0] == "animation") {
				AnimationClip clip = new AnimationClip();
				clip.name = f[1];
				clip.length = float.Parse(f[2], CultureInfo.InvariantCulture);
				animations.Add(clip);
			} else if (f[0] == "category") {
				categoryColors[f[1]] = new ArraySegment<string>(f, 2, f.Length - 2).ToArray();
			} else if (f[0] == "element") {
				CharacterElement element = new CharacterElement();
				element.name = f[1];
				element.category = f[2];
				element.bundleName = f[2] + "/" + f[1];
				element.gender = f[3];
				for (int i = 4; i < f.Length; i++) {
					if (f[i] == "store") {
						element.soldInStore = true;
						continue;
					}
					int eq = f[i].IndexOf('=');
					element.colorProperties.Add(f[i].Substring(0, eq));
					element.defaultColors.Add(Colorx.FromHex(f[i].Substring(eq + 1)));
				}
				holder.content.Add(element);
			}
		}
		database = holder;
	}
}
