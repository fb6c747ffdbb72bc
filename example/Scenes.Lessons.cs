using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The lessons: their segment scenes (a narrated 3D scene with the player's avatar, or a movie),
// their conclusions, the showcase walls and the dressing rooms.
public static partial class Scenes {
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
		foreach (string scene in LoadingManager.lessonScenes.Concat(new[] { "LessonL00_NW_With_Tablet", "LessonL02_030C" }))
			if ((scene.StartsWith("Lesson") || scene.StartsWith("EG_L01_")) && !scene.EndsWith("_Conclusion"))
				Engine.SceneBuilders[scene] = () => LessonSegment(scene);
		Engine.SceneBuilders["LessonL00_Conclusion"] = () => Conclusion(1);
		Engine.SceneBuilders["LessonL02_Conclusion"] = () => Conclusion(2);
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

	static Animation Animated(string name, string clip, float seconds) {
		var animation = Make<Animation>(name);
		animation.clip = new AnimationClip { name = clip, length = seconds };
		animation.AddClip(animation.clip, clip);
		return animation;
	}

	static void LessonSegment(string scene) {
		if (LessonMovies.TryGetValue(scene, out string after)) {
			LessonMovie(scene, after);
			return;
		}
		Transform stage = Make("Stage").transform;
		stage.position = new Vector3(0, 1, 0);
		Camera camera = MainCamera(new Vector3(0, 1.5f, -5));
		camera.orthographic = false;
		var orbit = camera.gameObject.AddComponent<MouseOrbit2>();
		orbit.target = stage;
		orbit.autodriftMode = false;

		Animation rig = Animated(scene + "_FBX", scene, LessonSeconds);
		var player = Make<LessonAudioPlayer>("LessonAudioPlayer");
		AudioSource narration = player.GetComponent<AudioSource>();
		narration.clip = Clip(scene + "_Narration", LessonSeconds);
		narration.playOnAwake = false;
		player.gameObjectWithAnimation = rig.gameObject;
		string prop = scene.StartsWith("EG_") ? "Guitar" : "Recorder";
		Animated(prop, prop + "_" + scene, LessonSeconds).gameObject.AddComponent<ExtraAnimatedLessonObject>();

		Make<LoadCharacterInto>("LoadCharacterInto").into = Make("AvatarSpot", stage).transform;
		var ui = Make<LessonUI>("LessonUI");
		ui.skin = Skin("LessonSkin", "Reverse", "Play", "Pause", "Forward", "SegmentButton");
		ui.hideWhileLoading = true;
		Make<IconOverlay>("IconOverlay").t = Art("SegmentListIcon", 80, 80);
		Make<LeaveLesson>("LeaveLesson");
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

	static void LessonMovie(string scene, string after) {
		MainCamera(new Vector3(0, 0, -10));
		var movie = Make<PlayLessonMovie>("PlayLessonMovie");
		movie.movieName = scene + ".mp4";
		movie.popWhenDone = after == "pop";
		if (after == "results")
			movie.showEndScreen = Engine.Prefab(() => {
				var ui = Make<EndGameUI>("EndGameUI");
				ui.skin = Skin("EndGameSkin");
				ui.background = Art("EndGameBackground", 1024, 768);
				ui.emptyLozenge = Art("EmptyLozenge", 360, 40);
				ui.fullLozenge = Art("FullLozenge", 360, 40);
				ui.gameIcon = Art(scene + "Icon", 400, 400);
				return ui.gameObject;
			});
	}
}
