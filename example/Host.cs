/*
 * Runs the game without a player from a command line. Parse turns options into fields and into
 * timed input actions, and Boot points the Engine at the repository's resources, writes
 * PlayerPrefs, queues microphone input, builds the persistent objects and loads the first scene.
 * Each RunUntil frame starts the actions that are due, advances every running input coroutine by
 * one step, prints any screens that are due and then calls Engine.Step. Start must come before
 * RunUntil, and Finish comes last; Run chains the three. All input coroutines set the one shared
 * Input mouse state, one after another within a frame.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Starts the game as the Unity player would: makes the objects that live across scenes, loads the
/// first scene, runs the frames, feeds the scripted input and prints what the game does.
/// </summary>
public class Host {
	public string build = "RecorderLesson";
	public string instrument;
	public string scene;
	/// <summary>
	/// Game time, in seconds, that Run steps to; --seconds replaces it.
	/// </summary>
	public float seconds = 5;
	public string data = "userdata";
	public string platform = "IPhonePlayer";
	/// <summary>
	/// Passed to Engine.Reset together with the data folder name.
	/// </summary>
	public int seed;
	/// <summary>
	/// Values from --context, typed by Typed and merged over the start scene's own context in Boot,
	/// which first swaps Song, ShowHistoryFor and Mode strings for the objects the game expects.
	/// </summary>
	public readonly Dictionary<string, object> context = new Dictionary<string, object>();
	/// <summary>
	/// KEY=VALUE text from --prefs, kept as strings until Boot types and writes each pair.
	/// </summary>
	public readonly List<KeyValuePair<string, string>> prefs = new List<KeyValuePair<string, string>>();
	/// <summary>
	/// Game times at which RunUntil prints the screen; each entry is removed once it has been
	/// printed.
	/// </summary>
	public readonly List<float> screenAt = new List<float>();
	public readonly List<string> show = new List<string>();
	/// <summary>
	/// Recording files with their start times from --mic FILE@T; a +D part is parsed but not kept.
	/// </summary>
	public readonly List<KeyValuePair<string, float>> mic = new List<KeyValuePair<string, float>>();
	/// <summary>
	/// Actions not yet started, in no particular order; RunUntil moves each one into running once
	/// its time has come.
	/// </summary>
	readonly List<Action> pending = new List<Action>();
	/// <summary>
	/// Input coroutines in progress: one MoveNext is one frame of input, and a finished coroutine
	/// is removed.
	/// </summary>
	readonly List<IEnumerator<bool>> running = new List<IEnumerator<bool>>();

	/// <summary>
	/// Deferred input: the game time at which it starts, and a factory that makes the coroutine
	/// only at that moment, so lookups such as OnScreen see the scene as it is then.
	/// </summary>
	class Action {
		public float at;
		public Func<IEnumerator<bool>> start;
	}

	/// <summary>
	/// Exit code 0 on success and 2 when parsing, booting or a scheduled lookup throws
	/// ArgumentException; any other exception is not caught here.
	/// </summary>
	public static int Main(string[] args) {
		try {
			Run(args, Console.Out);
			return 0;
		} catch (ArgumentException e) {
			Console.Error.WriteLine(e.Message);
			return 2;
		}
	}

	/// <summary>Starts the game with the command line's options, runs it for its seconds and prints the end.</summary>
	public static Host Run(string[] args, TextWriter output) {
		Host host = Start(args, output);
		host.RunUntil(host.seconds);
		host.Finish();
		return host;
	}

	/// <summary>Parses the options and starts the game; frames are then run with RunUntil.</summary>
	public static Host Start(string[] args, TextWriter output) {
		var host = new Host();
		host.Parse(args);
		host.Boot(output);
		return host;
	}

	/// <summary>
	/// Advances i past the option's argument, so the loop in Parse skips over it; an option that is
	/// the last argument has no value and is refused.
	/// </summary>
	static string Value(string[] args, ref int i) {
		if (i + 1 >= args.Length) throw new ArgumentException(args[i] + " needs a value");
		return args[++i];
	}

	/// <summary>
	/// Splits at the first '=', so the value may itself contain '='. eq &lt;= 0 refuses both a
	/// missing '=' and an empty key such as "=x".
	/// </summary>
	static KeyValuePair<string, string> Pair(string s) {
		int eq = s.IndexOf('=');
		if (eq <= 0) throw new ArgumentException("expected KEY=VALUE, got " + s);
		return new KeyValuePair<string, string>(s.Substring(0, eq), s.Substring(eq + 1));
	}

	/// <summary>Splits "WHAT@T+D" into its parts; T and D default to 0 and one frame.</summary>
	static string When(string s, out float at, out float hold) {
		at = 0;
		hold = 0;
		// A '+' counts as a hold only when it comes after the last '@' and is not the first
		// character. So "Play@2+0.5" gives "Play", at 2 and hold 0.5, while "+x" stays whole.
		int plus = s.LastIndexOf('+');
		if (plus > s.LastIndexOf('@') && plus > 0) {
			hold = Number(s.Substring(plus + 1));
			s = s.Substring(0, plus);
		}
		int atSign = s.LastIndexOf('@');
		// atSign > 0 leaves a leading '@' as part of WHAT.
		if (atSign > 0) {
			at = Number(s.Substring(atSign + 1));
			s = s.Substring(0, atSign);
		}
		return s;
	}

	/// <summary>
	/// Uses the invariant culture, so '.' is always the decimal point whatever the machine's
	/// locale.
	/// </summary>
	static float Number(string s) {
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Returns null instead of throwing, which lets --tap fall back to an object name; "120,45"
	/// gives (120,45), while "Play" or "1,2,3" gives null.
	/// </summary>
	static Vector2? Point(string s) {
		string[] p = s.Split(',');
		if (p.Length != 2 || !float.TryParse(p[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
			|| !float.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y)) return null;
		return new Vector2(x, y);
	}

	/// <summary>
	/// The order of tests decides the type: "true" becomes a bool, "3" an int rather than a float,
	/// "3.5" a float, and anything else stays a string.
	/// </summary>
	static object Typed(string v) {
		if (bool.TryParse(v, out bool b)) return b;
		if (int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) return i;
		if (float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) return f;
		return v;
	}

	/// <summary>
	/// Options may come in any order and may repeat. List options add up, single-value options keep
	/// the last value given, and each argument without "--" sets the scene, the last one winning.
	/// </summary>
	void Parse(string[] args) {
		for (int i = 0; i < args.Length; i++) {
			string a = args[i];
			float at, hold;
			switch (a) {
				case "--build": build = Value(args, ref i); break;
				case "--instrument": instrument = Value(args, ref i); break;
				case "--seconds": seconds = Number(Value(args, ref i)); break;
				case "--data": data = Value(args, ref i); break;
				case "--platform": platform = Value(args, ref i); break;
				case "--seed": seed = int.Parse(Value(args, ref i), CultureInfo.InvariantCulture); break;
				case "--screen-at": screenAt.Add(Number(Value(args, ref i))); break;
				case "--show": show.Add(Value(args, ref i)); break;
				case "--mic": {
					string file = When(Value(args, ref i), out at, out hold);
					mic.Add(new KeyValuePair<string, float>(file, at));
					break;
				}
				case "--context": {
					var kv = Pair(Value(args, ref i));
					context[kv.Key] = Typed(kv.Value);
					break;
				}
				case "--prefs": {
					var kv = Pair(Value(args, ref i));
					// The key is lowercased and matched by substring, so names such as
					// "LessonPurchased" or "IsUnlocked" are refused as well.
					string k = kv.Key.ToLowerInvariant();
					if (k.Contains("purchas") || k.Contains("unlock") || k.Contains("owned"))
						throw new ArgumentException("--prefs can't set a purchase or unlock key: " + kv.Key);
					prefs.Add(kv);
					break;
				}
				case "--press": {
					string label = When(Value(args, ref i), out at, out hold);
					Schedule(at, () => Press(label));
					break;
				}
				case "--tap": {
					string what = When(Value(args, ref i), out at, out hold);
					Vector2? p = Point(what);
					// The choice is made when the tap starts: a parsed point is read in top-left
					// pixels, and any other text is found as an object by name at that moment. p
					// and what are fresh locals for each option, so each lambda keeps its own
					// values.
					Schedule(at, () => Hold(p.HasValue ? FromTopLeft(p.Value) : OnScreen(what), hold));
					break;
				}
				case "--drag": {
					string what = When(Value(args, ref i), out at, out hold);
					string[] ends = what.Split(':');
					// Both ends must parse. For example, "0,0:100,50@1+0.5" drags from (0,0) to
					// (100,50), starting at 1 s and lasting about half a second.
					Vector2? from = ends.Length == 2 ? Point(ends[0]) : null, to = ends.Length == 2 ? Point(ends[1]) : null;
					if (from == null || to == null) throw new ArgumentException("--drag takes X1,Y1:X2,Y2");
					Schedule(at, () => Drag(FromTopLeft(from.Value), FromTopLeft(to.Value), hold));
					break;
				}
				default:
					if (a.StartsWith("--")) throw new ArgumentException("unknown option " + a);
					scene = a;
					break;
			}
		}
	}

	void Schedule(float at, Func<IEnumerator<bool>> start) {
		pending.Add(new Action { at = at, start = start });
	}

	/// <summary>
	/// Walks up from the executable's folder to the first folder that holds
	/// src/Assembly-CSharp.csproj; if none does, it uses the working directory.
	/// </summary>
	static string RepositoryRoot() {
		for (string dir = AppContext.BaseDirectory; dir != null; dir = Path.GetDirectoryName(dir))
			if (File.Exists(Path.Combine(dir, "src", "Assembly-CSharp.csproj"))) return dir;
		return Directory.GetCurrentDirectory();
	}

	void Boot(TextWriter output) {
		// Set first, so that logging during boot and every later PrintScreen go to the caller's
		// writer.
		Engine.Out = output;
		string root = RepositoryRoot();
		Engine.ResourcesPath = Path.Combine(root, "src", "Resources");
		Engine.StreamingAssetsPath = Path.Combine(root, "src", "StreamingAssets");
		// Enum.TryParse here is case-sensitive and also accepts a numeric string.
		if (!Enum.TryParse(platform, out Engine.Platform)) throw new ArgumentException("unknown platform " + platform);
		Engine.Reset(data, seed);
		foreach (var kv in prefs) {
			// A value that parses as a bool is neither an int nor a float, so "true" is stored as
			// the string "true".
			object v = Typed(kv.Value);
			if (v is int n) PlayerPrefs.SetInt(kv.Key, n);
			else if (v is float f) PlayerPrefs.SetFloat(kv.Key, f);
			else PlayerPrefs.SetString(kv.Key, kv.Value);
		}
		foreach (var input in mic) {
			float[] samples = Wav.Read(input.Key, out int rate);
			Microphone.AddInput(samples, rate, input.Value);
		}
		Scenes.Register();
		// Builds the objects that live across scenes; it must come before the conversions below,
		// which use SongList.i and the GameMode enum.
		Engine.Build(() => Scenes.MakePersistent(this));
		// The loading manager hands on a song as the song itself and a mode as a GameMode; the command line names them.
		foreach (string key in new[] { "Song", "ShowHistoryFor" })
			if (context.TryGetValue(key, out object song) && song is string filename) context[key] = SongList.i.GetSong(filename);
		// A Mode given as text must name a GameMode member; otherwise Enum.Parse throws
		// ArgumentException, which Main reports as a bad option.
		if (context.TryGetValue("Mode", out object mode) && mode is string modeName) context["Mode"] = Enum.Parse<SingletonPAGGameScript.GameMode>(modeName);
		// The build's scene list, as Application.LoadLevel(index) reads it: the first scene is number 0.
		string first = Scenes.FirstScene(this);
		// Rebuilt from scratch each boot: the first scene at index 0, then every other registered
		// builder in the dictionary's order.
		Engine.SceneNames.Clear();
		Engine.SceneNames.AddRange(new[] { first }.Concat(Engine.SceneBuilders.Keys.Where(n => n != first)));
		// SCENE may be a lesson spec as the lesson list holds it, e.g. "ChordGame?1" (Mode 1).
		string start = LoadingManager.i.SceneForSpec(scene ?? first, out Dictionary<string, object> startContext);
		// Command-line context wins over any value the spec set for the same key.
		foreach (var kv in context) startContext[kv.Key] = kv.Value;
		LoadingManager.i.ReplaceScene(start, startContext, true);
	}

	/// <summary>Runs frames, feeding the scripted input, until the game time reaches the second given.</summary>
	public void RunUntil(float until) {
		// The 1e-4 s tolerance absorbs rounding that builds up in Time.time, so the run does not
		// take one frame too many, and an action set for exactly t starts on the frame whose time
		// is t.
		while (Time.time < until - 1e-4f) {
			// The due actions are copied with ToArray before removal, so the list is not changed
			// while it is enumerated; a coroutine started here gets its first step in the loop
			// just below, in the same frame.
			foreach (Action a in pending.Where(p => p.at <= Time.time + 1e-4f).ToArray()) {
				pending.Remove(a);
				running.Add(a.start());
			}
			// One step per coroutine per frame, so the mouse state it sets is seen by the
			// Engine.Step that follows. A coroutine that yields nothing, such as Press on a UI
			// button, is removed at once.
			foreach (IEnumerator<bool> r in running.ToArray())
				if (!r.MoveNext()) running.Remove(r);
			// Screens print before the step, so a print made at time t shows the state the
			// previous frame left.
			foreach (float t in screenAt.Where(t => t <= Time.time + 1e-4f).ToArray()) {
				screenAt.Remove(t);
				PrintScreen();
			}
			Engine.Step();
		}
	}

	/// <summary>Schedules a press of the control labelled so at the given time.</summary>
	public void PressAt(string label, float at) {
		Schedule(at, () => Press(label));
	}

	/// <summary>Schedules a tap at a point (top-left origin, as the screen is printed) held for the given seconds.</summary>
	public void TapAt(Vector2 point, float at, float hold = 0) {
		Schedule(at, () => Hold(FromTopLeft(point), hold));
	}

	/// <summary>Schedules a tap at the named object's place on screen.</summary>
	public void TapOn(string objectName, float at, float hold = 0) {
		Schedule(at, () => Hold(OnScreen(objectName), hold));
	}

	/// <summary>
	/// Turns top-left printed coordinates into Unity's bottom-left screen coordinates: on a screen
	/// 768 pixels high, (100,50) becomes (100,718).
	/// </summary>
	static Vector2 FromTopLeft(Vector2 p) {
		return new Vector2(p.x, Screen.height - p.y);
	}

	/// <summary>
	/// Only objects active when the action starts can be found; the depth that WorldToScreenPoint
	/// returns is dropped.
	/// </summary>
	static Vector2 OnScreen(string objectName) {
		GameObject go = GameObject.Find(objectName);
		if (go == null) throw new ArgumentException("no object named " + objectName);
		Vector3 s = Camera.main.WorldToScreenPoint(go.transform.position);
		return new Vector2(s.x, s.y);
	}

	/// <summary>
	/// Keeps the button down for round(seconds / FrameTime) frames, at least one, and releases it
	/// on the next step. For example, 0.5 s at a 0.02 s frame is 25 frames down plus one release
	/// step, and a hold of 0 is one frame down.
	/// </summary>
	IEnumerator<bool> Hold(Vector2 p, float seconds) {
		int frames = Math.Max(1, (int)Math.Round(seconds / Engine.FrameTime));
		for (int i = 0; i < frames; i++) {
			Input.SetMouse(p, true);
			yield return true;
		}
		Input.SetMouse(p, false);
	}

	/// <summary>
	/// Loops frames + 1 times so that both ends are reached exactly: with 4 frames it presses at 0,
	/// 0.25, 0.5, 0.75 and 1 of the way, then releases at the end point.
	/// </summary>
	IEnumerator<bool> Drag(Vector2 from, Vector2 to, float seconds) {
		int frames = Math.Max(1, (int)Math.Round(seconds / Engine.FrameTime));
		for (int i = 0; i <= frames; i++) {
			Input.SetMouse(Vector2.Lerp(from, to, (float)i / frames), true);
			yield return true;
		}
		Input.SetMouse(to, false);
	}

	/// <summary>
	/// Not an iterator, so its lookup runs when the action starts. It first tries the last
	/// clickable GUI control that answers to the label and shows on screen, tapped at the centre of
	/// its visible part. Next it tries a UI Button found by name or by a Text label belonging to
	/// that button, then a Toggle. If nothing is pressed it logs a line, and it always returns a
	/// coroutine with no steps, except for the GUI-control tap.
	/// </summary>
	IEnumerator<bool> Press(string label) {
		GuiControl c = Gui.Controls.LastOrDefault(x => x.clickable && x.Answers(label) && Visible(x.rect).width > 0);
		if (c != null) {
			Gui.ExpectLabel(label);
			return Hold(FromTopLeft(Visible(c.rect).center), 0);
		}
		Button b = UiButtons().FirstOrDefault(x => x.name == label || x.GetComponentsInChildren<Text>().Any(t => t.text == label && t.GetComponentInParent<Button>() == x));
		Toggle t = b == null ? UnityEngine.Object.FindObjectsOfType<Toggle>().FirstOrDefault(x => x.name == label || x.GetComponentsInChildren<Text>().Any(l => l.text == label)) : null;
		if (b != null ? !b.Press() : t == null || !t.Press()) Engine.Log("", "Nothing to press: " + label);
		return Enumerable.Empty<bool>().GetEnumerator();
	}

	/// <summary>The part of a rect that lies on the screen; a player can only press there.</summary>
	static Rect Visible(Rect r) {
		// Clips the rect to 0..Screen.width and 0..Screen.height: on a 1024-wide screen,
		// (-20,10,100,40) gives (0,10,80,40). A rect entirely off screen gives an empty Rect,
		// whose zero width makes Press skip that control.
		float x0 = Mathf.Max(r.xMin, 0), y0 = Mathf.Max(r.yMin, 0);
		float x1 = Mathf.Min(r.xMax, Screen.width), y1 = Mathf.Min(r.yMax, Screen.height);
		return x1 > x0 && y1 > y0 ? new Rect(x0, y0, x1 - x0, y1 - y0) : new Rect();
	}

	static IEnumerable<Button> UiButtons() {
		return UnityEngine.Object.FindObjectsOfType<Button>();
	}

	/// <summary>The controls and texts on screen in the last frame.</summary>
	public static IEnumerable<string> ScreenLines() {
		foreach (GuiControl c in Gui.Controls) yield return c.ToString();
		// Disabled Texts are left out, and newlines are escaped so each item stays on one printed
		// line.
		foreach (Text t in UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.enabled)) yield return "Text \"" + t.text.Replace("\n", "\\n") + "\" (" + t.name + ")";
		// TextMeshes are listed only when there is a main camera, since their position is turned
		// into top-left screen pixels through it.
		foreach (TextMesh t in UnityEngine.Object.FindObjectsOfType<TextMesh>().Where(t => t.text != "" && Camera.main != null)) {
			Vector3 p = Camera.main.WorldToScreenPoint(t.transform.position);
			yield return "TextMesh \"" + t.text.Replace("\n", "\\n") + "\" (" + t.name + ") at (" + Mathf.RoundToInt(p.x) + "," + Mathf.RoundToInt(Screen.height - p.y) + ")";
		}
		// A Button's line adds its sprite name when it has one and notes when it can't be used.
		foreach (Button b in UiButtons()) yield return "UIButton " + b.name + (b.image != null && b.image.sprite != null ? " sprite=" + b.image.sprite.name : "") + (b.interactable ? "" : " (not interactable)");
		foreach (Toggle t in UnityEngine.Object.FindObjectsOfType<Toggle>()) yield return "UIToggle " + t.name + (t.isOn ? " (on)" : "");
	}

	public void PrintScreen() {
		Engine.Out.WriteLine("--- screen (" + Application.loadedLevelName + " at " + Time.time.ToString("0.00", CultureInfo.InvariantCulture) + " s) ---");
		foreach (string line in ScreenLines()) Engine.Out.WriteLine(line);
		foreach (string line in ObjectLines(show)) Engine.Out.WriteLine(line);
	}

	/// <summary>The objects whose names begin with one of the given words: where they are on screen and how they are drawn.</summary>
	public static IEnumerable<string> ObjectLines(IEnumerable<string> names) {
		var ci = CultureInfo.InvariantCulture;
		// Matches active objects by name prefix. Without a main camera, the raw world position is
		// printed in place of screen pixels, with y still taken from Screen.height.
		foreach (GameObject go in Engine.SceneObjects().Where(g => g.activeInHierarchy && names.Any(n => g.name.StartsWith(n)))) {
			Vector3 s = Camera.main != null ? Camera.main.WorldToScreenPoint(go.transform.position) : go.transform.position;
			Renderer r = go.GetComponent<Renderer>();
			// Empty for an object with no renderer or no material, " hidden" for a disabled
			// renderer, and otherwise the material's name and colour.
			string look = r == null ? "" : !r.enabled ? " hidden" : r.sharedMaterial == null ? "" : " material=" + r.sharedMaterial.name + " color=" + r.sharedMaterial.color;
			yield return "Object \"" + go.name + "\" at (" + s.x.ToString("0", ci) + "," + (Screen.height - s.y).ToString("0", ci) + ")" + look;
		}
	}

	/// <summary>
	/// Prints a last screen, then each PlayerPrefs line as Describe gives it.
	/// </summary>
	public void Finish() {
		PrintScreen();
		Engine.Out.WriteLine("--- PlayerPrefs ---");
		foreach (string line in PlayerPrefs.Describe()) Engine.Out.WriteLine(line);
	}
}
