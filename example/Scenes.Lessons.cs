/*
 * Registers and builds the lesson scenes and the scenes around them. Each lesson segment becomes
 * either a movie player or a narrated 3D stage with an orbiting camera, an animated rig and prop,
 * narration, a spot for the avatar and the lesson UI. Conclusions get their certificate and
 * keep-going art. The two showcase walls lay out activity, song and certificate icons in rows, and
 * the dressing rooms get the avatar UI, option pictures and a room whose surfaces are lightmapped.
 * RegisterLessons maps each scene name to its builder, and LessonSegment picks a movie or a stage
 * by looking the name up in LessonMovies.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The lessons: their segment scenes (a narrated 3D scene with the player's avatar, or a movie),
// their conclusions, the showcase walls and the dressing rooms.
public static partial class Scenes {
	/// <summary>
	/// The rig, the prop animation and the narration of every stage segment all use this length, so
	/// they end together.
	/// </summary>
	const float LessonSeconds = 30;

	// The segments that are a movie, and what follows it: the results screen, a pop, or the next
	// lesson scene.
	static readonly Dictionary<string, string> LessonMovies = new Dictionary<string, string> {
		{ "LessonL00_IntroRecorderFlythrough", "next" },
		{ "LessonL00_REC01_Review", "results" },
		{ "LessonL02_030C", "pop" },
		{ "EG_L01_006_AmpVideo", "next" },
		{ "EG_L01_010_GuitarVideo", "next" },
		{ "EG_L01_099_100", "next" }
	};

	static partial void RegisterLessons() {
		// The lesson list plus two extra scenes. Names starting with "Lesson" or "EG_L01_" become
		// segments, and "_Conclusion" names are left to the builders registered below.
		foreach (string scene in LoadingManager.lessonScenes.Concat(new[] { "LessonL00_NW_With_Tablet", "LessonL02_030C" }))
			if ((scene.StartsWith("Lesson") || scene.StartsWith("EG_L01_")) && !scene.EndsWith("_Conclusion"))
				Engine.SceneBuilders[scene] = () => LessonSegment(scene);
		// L00's conclusion is numbered 1 and L02's is numbered 2, which picks CertificateLesson1
		// and KeepGoingLesson1, or the same art ending in 2.
		Engine.SceneBuilders["LessonL00_Conclusion"] = () => Conclusion(1);
		Engine.SceneBuilders["LessonL02_Conclusion"] = () => Conclusion(2);
		Engine.SceneBuilders["DressingRoomRecorder"] = () => DressingRoom(false);
		Engine.SceneBuilders["DressingRoomGuitar"] = () => DressingRoom(true);
		Engine.SceneBuilders["ShowcaseRecorder"] = ShowcaseRecorder;
		Engine.SceneBuilders["ShowcaseGuitar"] = ShowcaseGuitar;
		Engine.SceneBuilders["EG_L01_Conclusion"] = () => {
			MainCamera(new Vector3(0, 0, -10));
			Make<ConclusionGuitarUI>("ConclusionGuitarUI").skin = Skin("ConclusionSkin");
		};
	}

	static void Conclusion(int lessonNumber) {
		MainCamera(new Vector3(0, 0, -10));
		var ui = Make<ConclusionUI>("ConclusionUI");
		ui.lessonNumber = lessonNumber;
		ui.skin = Skin("ConclusionSkin");
		ui.winnerBG = Art("CertificateLesson" + lessonNumber, 1024, 768);
		ui.loserBG = Art("KeepGoingLesson" + lessonNumber, 1024, 768);
	}

	/// <summary>
	/// Makes one clip of the given length, sets it as the default clip and also adds it under its
	/// own name, so it can be played by that name.
	/// </summary>
	static Animation Animated(string name, string clip, float seconds) {
		var animation = Make<Animation>(name);
		animation.clip = new AnimationClip { name = clip, length = seconds };
		animation.AddClip(animation.clip, clip);
		return animation;
	}

	static void LessonSegment(string scene) {
		// Movie segments leave out the 3D stage entirely.
		if (LessonMovies.TryGetValue(scene, out string after)) {
			LessonMovie(scene, after);
			return;
		}
		Transform stage = Make("Stage").transform;
		stage.position = new Vector3(0, 1, 0);
		// A perspective camera 5 units back and half a unit above the stage, orbiting the stage
		// with automatic drift turned off.
		Camera camera = MainCamera(new Vector3(0, 1.5f, -5));
		camera.orthographic = false;
		var orbit = camera.gameObject.AddComponent<MouseOrbit2>();
		orbit.target = stage;
		orbit.autodriftMode = false;

		// The rig object is named after the scene plus "_FBX", and its clip is named after the
		// scene itself.
		Animation rig = Animated(scene + "_FBX", scene, LessonSeconds);
		var player = Make<LessonAudioPlayer>("LessonAudioPlayer");
		AudioSource narration = player.GetComponent<AudioSource>();
		narration.clip = Clip(scene + "_Narration", LessonSeconds);
		// playOnAwake is off, so the narration does not start as soon as the scene loads.
		narration.playOnAwake = false;
		player.gameObjectWithAnimation = rig.gameObject;
		// Segments starting "EG_" animate a guitar prop and all others a recorder; the prop's clip
		// is named like "Recorder_" plus the scene name.
		string prop = scene.StartsWith("EG_") ? "Guitar" : "Recorder";
		Animated(prop, prop + "_" + scene, LessonSeconds).gameObject.AddComponent<ExtraAnimatedLessonObject>();

		Make<LoadCharacterInto>("LoadCharacterInto").into = Make("AvatarSpot", stage).transform;
		var ui = Make<LessonUI>("LessonUI");
		ui.skin = Skin("LessonSkin", "Reverse", "Play", "Pause", "Forward", "SegmentButton");
		ui.hideWhileLoading = true;
		Make<IconOverlay>("IconOverlay").t = Art("SegmentListIcon", 80, 80);
		Make<LeaveLesson>("LeaveLesson");
		// Only the first segment of each course adds the intro character: a 4 s intro clip, a 2 s
		// idle clip added by name, a 4 s greeting and its own AudioSource.
		if (scene == "LessonL00_IntroIntro_001" || scene == "EG_L01_001_005") {
			Animation guy = Animated("Noteworthy", "NoteworthyIntro", 4);
			var intro = guy.gameObject.AddComponent<IntroAnimationPlayer>();
			intro.animatedGuy = guy;
			intro.introClip = guy.clip;
			intro.idleClip = new AnimationClip { name = "NoteworthyIdle", length = 2 };
			guy.AddClip(intro.idleClip, intro.idleClip.name);
			intro.intro = Clip("NoteworthyHello", 4);
			intro.audioSource = guy.gameObject.AddComponent<AudioSource>();
		}
	}

	/// <summary>
	/// The movie file is the scene name plus ".mp4". "pop" sets popWhenDone, "results" adds an end
	/// screen with the scene's icon, and "next" sets neither.
	/// </summary>
	static void LessonMovie(string scene, string after) {
		MainCamera(new Vector3(0, 0, -10));
		var movie = Make<PlayLessonMovie>("PlayLessonMovie");
		movie.movieName = scene + ".mp4";
		movie.popWhenDone = after == "pop";
		if (after == "results") {
			movie.showEndScreen = EndGameUIPrefab();
			movie.showEndScreen.GetComponent<EndGameUI>().gameIcon = Art(scene + "Icon", 400, 400);
		}
	}

	// ---- the showcase walls: one row of icons a lesson, wider than the screen, scrolled sideways ----

	const float IconSpacing = 2, IconSize = 1.5f;

	/// <summary>
	/// The base of both showcase scenes: a camera, a scroll manager with a minimum of (-1000,0),
	/// the wall UI with its reset button and dialog rects in screen pixels, and the intro voices.
	/// Icons are parented to the transform it returns.
	/// </summary>
	static Transform Wall() {
		MainCamera(new Vector3(0, 0, -10));
		var scroll = Make<FullPageScrollManager>("FullPageScrollManager");
		scroll.clampMin = new Vector2(-1000, 0);
		var wall = Make<WallUI>("Wall");
		wall.skin = Skin("ShowcaseSkin");
		wall.resetRect = new Rect(779, 668, 225, 80);
		wall.resetDialogRect = new Rect(212, 234, 600, 300);
		wall.resetDialogLabelRect = new Rect(232, 254, 560, 140);
		wall.resetDialogResetRect = new Rect(232, 414, 270, 100);
		wall.resetDialogCancelRect = new Rect(522, 414, 270, 100);
		wall.specialAudioClipForIntro = wall.gameObject.AddComponent<AudioSource>();
		wall.specialAudioClipForIntro.playOnAwake = false;
		wall.boyAudio = Clip("ShowcaseIntroBoy", 4);
		wall.girlAudio = Clip("ShowcaseIntroGirl", 4);
		return wall.transform;
	}

	/// <summary>An icon at a place of the wall's rows, with its two images (not yet done, done) and
	/// its best-score bar.</summary>
	static T Icon<T>(Transform wall, string name, int row, int column, bool bar = true) where T : ShowcaseIcon {
		GameObject go = Make(name, wall);
		// Column c sits at x -5.6 + 2c and row r at y 2.6 - 2.6r, so row 1, column 3 is at (0.4,
		// 0).
		go.transform.localPosition = new Vector3(-5.6f + column * IconSpacing, 2.6f - row * 2.6f, 0);
		go.transform.localScale = new Vector3(IconSize, IconSize, 1);
		go.AddComponent<MeshRenderer>().sharedMaterial = new Material { name = name };
		T icon = go.AddComponent<T>();
		// Scene, song and score key start empty, so an icon carries only what its caller sets.
		icon.sceneName = icon.songName = icon.scoreKey = "";
		icon.imageForPoints = new[] { Art(name), Art(name + "Done") };
		if (bar) {
			// The pivot sits at the icon's left edge, just below it. The full bar is shifted half
			// its width to the right, so it runs from the pivot across the icon's width.
			icon.fullPivot = Make(name + "Bar", go.transform).transform;
			icon.fullPivot.localPosition = new Vector3(-0.5f, -0.6f, -0.1f);
			GameObject full = Make(name + "BarFull", icon.fullPivot);
			full.transform.localPosition = new Vector3(0.5f, 0, 0);
			full.transform.localScale = new Vector3(1, 0.1f, 1);
			icon.full = full.AddComponent<MeshRenderer>();
			icon.full.sharedMaterial = new Material { name = "BarFull", mainTexture = Art("BarFull") };
		}
		return icon;
	}

	static void Activity(Transform wall, string scene, string scoreKey, int row, int column, bool blocked = false) {
		var icon = Icon<ShowcaseIcon>(wall, scene, row, column);
		icon.sceneName = scene;
		icon.scoreKey = scoreKey;
		icon.blockedInFreeMode = blocked;
	}

	static void EchoSong(Transform wall, string song, int row, int column, bool blocked) {
		var icon = Icon<ShowcaseIcon>(wall, song, row, column);
		icon.songName = song;
		icon.blockedInFreeMode = blocked;
	}

	/// <summary>
	/// Certificates have no best-score bar.
	/// </summary>
	static void Certificate(Transform wall, int lessonNumber, int row, int column) {
		var cert = Icon<ShowcaseIconCert>(wall, "Certificate" + lessonNumber, row, column, false);
		cert.lessonNumber = lessonNumber;
	}

	static void ShowcaseRecorder() {
		Transform wall = Wall();
		Activity(wall, "PinwheelGame", "PinwheelGameScore", 0, 0);
		Activity(wall, "PuzzleGame", "PuzzleGameScore", 0, 1);
		Activity(wall, "VUMeterRecorderGame", "MeterGameScore", 0, 2);
		Activity(wall, "CupGame", "CupGameScore", 0, 3);
		// Lesson 1's notes A and B and all of lesson 2 come with the lesson purchase.
		string[] lesson1 = { "REC_L00_G01", "REC_L00_G02", "REC_L00_A01", "REC_L00_A02", "REC_L00_B01", "REC_L00_B02" };
		// Columns 4 to 9 of row 0: G01 and G02 are open in free mode, while the A and B songs (i
		// >= 2) are blocked. The certificate follows at column 10.
		for (int i = 0; i < lesson1.Length; i++) EchoSong(wall, lesson1[i], 0, 4 + i, i >= 2);
		Certificate(wall, 0, 0, 4 + lesson1.Length);
		string[] lesson2 = { "REC_L02_02b_BAG", "REC_L02_04_C", "REC_L02_06_CBAG", "REC_L02_08_C4", "REC_L02_10_CBAGC", "REC_L02_13_D",
			"REC_L02_18_E", "REC_L02_15_CDBAGC", "REC_L02_20_CDEGABC", "REC_L02_23_F", "REC_L02_25_Cscale", "OdeToJoy" };
		// Row 1: all twelve lesson 2 songs are blocked in free mode, followed by the certificate
		// at column 12.
		for (int i = 0; i < lesson2.Length; i++) EchoSong(wall, lesson2[i], 1, i, true);
		Certificate(wall, 2, 1, lesson2.Length);
		string[] songs = { "HotCrossBuns", "MaryHadALittleLamb", "OdeToJoy", "TwinkleTwinkleLittleStar", "On_Top_of_Old_Smokey", "Old_MacDonald" };
		// Row 2 holds songs whose object names start with "Song", so this row's OdeToJoy does not
		// share a name with row 1's.
		for (int i = 0; i < songs.Length; i++) Icon<ShowcaseIconSong>(wall, "Song" + songs[i], 2, i).songName = songs[i];
	}

	/// <summary>
	/// Row 0 holds two activities, row 1 the tab songs, each opening TabGame, and row 2 one
	/// ChordGame icon for each ChordGameMode, each with its own score key; all are open in free
	/// mode.
	/// </summary>
	static void ShowcaseGuitar() {
		Transform wall = Wall();
		Activity(wall, "GuitarPuzzleGame", "PuzzleGameScore", 0, 0);
		Activity(wall, "VUMeterGuitarGame", "MeterGameScore", 0, 1);
		string[] tabs = { "GTR_L01_041_Learn_G", "GTR_L01_064_Learn_C", "GTR_L01_065b_Learn_CG", "GTR_L01_076_Learn_D7",
			"GTR_L01_090b_Learn_Everything", "Riff_01" };
		for (int i = 0; i < tabs.Length; i++) {
			var icon = Icon<ShowcaseIcon>(wall, tabs[i], 1, i);
			icon.sceneName = "TabGame";
			icon.songName = tabs[i];
			icon.blockedInFreeMode = false;
		}
		// One icon per enum value, in the order of the values.
		var modes = (ChordGameManager.ChordGameMode[])System.Enum.GetValues(typeof(ChordGameManager.ChordGameMode));
		for (int i = 0; i < modes.Length; i++) {
			var icon = Icon<ShowcaseIcon>(wall, "ChordGame" + modes[i], 2, i);
			icon.sceneName = "ChordGame";
			icon.scoreKey = "ChordGame" + modes[i];
			icon.chordGameMode = modes[i];
			icon.blockedInFreeMode = false;
		}
	}

	// ---- the dressing rooms ----

	/// <summary>A category's option pictures: each is named "Options_" and the element it puts on.</summary>
	static Texture2D[] Options(params string[] elements) {
		return elements.Select(e => Art("Options_" + e)).ToArray();
	}

	static void DressingRoom(bool guitar) {
		// A perspective camera orbiting a target 1 unit up, where the avatar stands.
		Camera camera = MainCamera(new Vector3(0, 1.2f, -4));
		camera.orthographic = false;
		var orbit = camera.gameObject.AddComponent<MouseOrbit2>();
		orbit.target = Make("CameraTarget").transform;
		orbit.target.position = new Vector3(0, 1, 0);

		var ui = Make<DressupUI>("DressupUI");
		ui.skin = Skin("DressupSkin");
		ui.iconHead = Art("IconHead", 80, 80);
		ui.iconHair = Art("IconHair", 80, 80);
		ui.iconShirt = Art("IconShirt", 80, 80);
		ui.iconPants = Art("IconPants", 80, 80);
		ui.iconShoes = Art("IconShoes", 80, 80);
		ui.iconAccessories = Art("IconAccessories", 80, 80);
		ui.categoryHeight = 80;
		ui.spacingHeight = 30;
		ui.categoryOffset = ui.palleteOffset = 240;
		ui.optionsHair = Options("male_hairstyle", "male_hairstyle_spiky", "female_hairstyle", "female_hairstyle_ponytail", "female_hairstyle_bob");
		ui.optionsShirt = Options("male_shirt", "male_shirt_hoodie", "female_shirt", "female_shirt_blouse", "band_tshirt");
		ui.optionsPants = Options("male_pants", "male_pants_shorts", "female_pants", "female_skirt");
		ui.optionsShoes = Options("male_shoes", "female_shoes", "sneakers");
		ui.optionsAccessories = Options("glasses_round", "glasses_star");

		var options = Make<CharacterOptionUI>("CharacterOptionUI");
		options.skin = Skin("DressupWindowSkin");
		options.style = new GUIStyle { name = "OptionButton" };
		options.size = 60;
		options.spacing = 6;
		options.rows = 6;
		// The list the popup shows, empty until a category opens it, as Unity loads an unset array.
		options.options = new Texture2D[0];
		var palette = Make<ColorPalleteUI>("ColorPalleteUI");
		palette.skin = options.skin;
		palette.style = new GUIStyle { name = "Swatch" };
		palette.swatch = Art("Swatch", 30, 50);
		palette.swatchOverlay = Art("SwatchOverlay", 30, 50);

		// Both rooms share Room; the guitar room adds a guitar model and its texture changer.
		Room();
		if (guitar) {
			var body = new Material { name = "GuitarBody" };
			GameObject model = Make("Guitar");
			model.transform.position = new Vector3(1.5f, 1, 0);
			model.AddComponent<MeshRenderer>().sharedMaterial = body;
			var changer = Make<GuitarTextureChanger>("GuitarTextureChanger");
			// The changer's list holds the same material object that the model renders with.
			changer.bodyMaterials = new List<Material> { body };
			changer.bodies = new List<Texture2D> { Art("GuitarBodyRed"), Art("GuitarBodySunburst"), Art("GuitarBodyBlack") };
			changer.iconGuitar = Art("GuitarIcon", 200, 400);
			changer.skin = Skin("GuitarSkin");
			changer.guitarX = 780;
			changer.guitarY = 180;
			changer.guitarHeight = 440;
			changer.showGUI = true;
		}
	}

	/// <summary>A flat unit square facing up (XZ) or towards the camera (XY), its UVs and lightmap UVs over 0..1.</summary>
	static Mesh Square(string name, bool upright) {
		var mesh = new Mesh { name = name };
		// Upright lies in the XY plane and flat in the XZ plane; in both, the vertices go
		// bottom-left, bottom-right, top-left, top-right.
		mesh.vertices = upright
			? new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0) }
			: new[] { new Vector3(-0.5f, 0, -0.5f), new Vector3(0.5f, 0, -0.5f), new Vector3(-0.5f, 0, 0.5f), new Vector3(0.5f, 0, 0.5f) };
		mesh.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
		// uv2 is a separate copy of uv, so the lightmap UVs start equal to the texture UVs.
		mesh.uv2 = (Vector2[])mesh.uv.Clone();
		// With Unity's clockwise front faces, the upright square faces -z, toward the camera, and
		// the flat one faces +y, upward.
		mesh.triangles = new[] { 0, 2, 1, 1, 2, 3 };
		return mesh;
	}

	/// <summary>
	/// Each surface gets its own mesh, and a material whose texture is the art of the same name.
	/// </summary>
	static GameObject Surface(string name, Transform parent, bool upright, Vector3 position, Vector3 scale) {
		GameObject go = Make(name, parent);
		go.transform.localPosition = position;
		go.transform.localScale = scale;
		go.AddComponent<MeshFilter>().sharedMesh = Square(name, upright);
		go.AddComponent<MeshRenderer>().sharedMaterial = new Material { name = name, mainTexture = Art(name) };
		return go;
	}

	/// <summary>The room around the avatar: its tiled floor and wallpaper get their lightmap UVs packed
	/// together; the piano by the wall is left out of the lightmapped export.</summary>
	static void Room() {
		// Room carries CreateLightmapUVs, and the floor, wall and rug are its children.
		Transform room = Make<CreateLightmapUVs>("Room").transform;
		// The floor is 8 by 6 in XZ, so it spans z -3 to 3.
		Surface("Floor", room, false, Vector3.zero, new Vector3(8, 1, 6)).AddComponent<MeshUVScaler>();
		Transform frame = Make("WallFrame", room).transform;
		// An 8 by 3 frame centred at y 1.5 and z 3 stands on the floor's back edge, from y 0 to 3.
		frame.localPosition = new Vector3(0, 1.5f, 3);
		frame.localScale = new Vector3(8, 3, 1);
		// The wallpaper is upright, and its size comes from the parent frame; its UV scaler is
		// told it lies in the parent's XY plane.
		Surface("Wallpaper", frame, true, Vector3.zero, Vector3.one).AddComponent<SpecialMeshUVScaler>().orientationRelativeToParent = SpecialMeshUVScaler.Plane.XY;
		// The rug sits 0.01 above the floor so the two surfaces do not share a depth; its lightmap
		// size bias is 2.
		Surface("Rug", room, false, new Vector3(0, 0.01f, 0), new Vector3(2, 1, 1.5f)).AddComponent<LightmapSizeBias>().bias = 2;
		// The piano is a scene root, not a child of Room, standing near the left end of the back
		// wall.
		GameObject piano = Make("Piano");
		piano.transform.position = new Vector3(-2.5f, 0.5f, 2.5f);
		piano.transform.localScale = new Vector3(1.5f, 1, 0.5f);
		piano.AddComponent<ResizePianoByAspectRatio>();
		piano.AddComponent<DontExportToOBJ>();
	}
}
