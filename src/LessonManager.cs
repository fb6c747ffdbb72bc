using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Lesson mode: while it is on, finishing a lesson scene runs the next one from
/// LoadingManager.lessonScenes. The index is the next scene to run and outlives EndLessonMode, so
/// the dressing room can resume the lessons where they stopped.
/// </summary>
public static class LessonManager {

	const string FirstGuitarLessonScene = "EG_L01_001_005";

	static bool lessonMode;
	static int lessonIndex = -1;

	public static bool InLessonMode() {
		return lessonMode;
	}

	public static void EndLessonMode() {
		lessonMode = false;
	}

	public static void SetLessonIndex(int index) {
		lessonIndex = index;
		lessonMode = true;
	}

	/// <summary>
	/// Replaces the current scene with the next lesson scene of this build (the guitar lesson in
	/// the guitar build, the recorder lessons otherwise). Past the build's last lesson scene it
	/// leaves lesson mode and goes back.
	/// </summary>
	public static void RunNextLessonScene() {
		int firstGuitarLesson = LoadingManager.i.LookupIndex(FirstGuitarLessonScene);
		bool guitar = BuildMode.i.buildMode == BuildMode.BuildTypeMode.GuitarLesson;
		if (lessonIndex < 0) {
			lessonIndex = guitar ? firstGuitarLesson : 0;
		}
		int end = guitar ? LoadingManager.lessonScenes.Length : firstGuitarLesson;

		if (lessonIndex >= end) {
			EndLessonMode();
			LoadingManager.i.PopScene();
			return;
		}

		string spec = LoadingManager.lessonScenes[lessonIndex];
		SetLessonIndex(lessonIndex + 1);
		Dictionary<string, object> context;
		string scene = LoadingManager.i.SceneForSpec(spec, out context);
		LoadingManager.i.ReplaceScene(scene, context);
	}
}
