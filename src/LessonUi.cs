/*
 * Draws an immediate-mode lesson control bar in a fixed 1024×768 layout that is scaled to the
 * screen. Rewind, play/pause and forward buttons are centered near the bottom, and a button at the
 * right edge returns to the segment list. Rewind and forward move the LessonAudioPlayer time by
 * three seconds. With hideWhileLoading set, nothing is drawn while the character loads, and the
 * controls then fade in. In debug mode the scene name, the animated object's name and the clip
 * name are printed at the top.
 */
using UnityEngine;

internal class LessonUI : ScalableUI {
	public GUISkin skin;
	
	public bool hideWhileLoading;
	float buttonSize = 80.0f;
	float buttonSpacing = 85f;
	
	private float alpha;
	
	public void Start() {
		SingletonScript<MainMenuManager>.i.FadeInNow();
		if (!LessonManager.InLessonMode()) Debug.LogWarning("We're in a lesson, but not in lesson mode!");
	}
	
	public void OnGUI () {
		// Once loading is over, alpha rises by Time.deltaTime on each OnGUI call, capped at 1,
		// giving the fade-in.
		if (hideWhileLoading && SingletonScript<LoadCharacterInto>.i.loading) return;
		if (hideWhileLoading) alpha = Mathf.Min(1.0f, alpha + Time.deltaTime);
		else alpha = 1.0f;
		
		GUI.skin = skin;
		GUI.color = new Color(1.0f, 1.0f, 1.0f, alpha);
		ScaleGUIToCenter();
		if (NativeCodeManager.DEBUG_MODE) {
			GUI.Label (new Rect(5, 5, 900, 100), "[Debug] "+ Application.loadedLevelName, "Font35Left");	
			GUI.Label (new Rect(5, 50, 900, 100), "[FBX] "+ SingletonScript<LessonAudioPlayer>.i.gameObjectWithAnimation.name, "Font35Left");	
			GUI.Label (new Rect(5, 95, 900, 100), "[Audio] "+ SingletonScript<LessonAudioPlayer>.i.ClipName(), "Font35Left");
		}
			
		// The visible right edge in base units, valid only after ScaleGUIToCenter has set offset.
		// For example, on 2048×768 the scale is 1 and offset.x is 512, so right is 1536.
		float right = offset.x / Scale() + baseWidth;

        float aspect = (float)Screen.width / Screen.height;
        const float BASE_WIDE_ASPECT = 1.34f;

        float multiplier = 1.0f;
        // Screens wider than about 4:3 get buttons 1.5 times larger, so an 80-unit button becomes
        // 120.
        if (aspect > BASE_WIDE_ASPECT) {
            multiplier = 1.5f;
        }

        float w = buttonSize * multiplier; 
        float h = buttonSize * multiplier;
        // The buttons leave a gap of 10 base units above the bottom edge, since buttonSize * 0.125
        // is 10; with 120-unit buttons, y is 768 - 120 - 10 = 638.
        float y = baseHeight - h - buttonSize * 0.125f;
       
		// The three transport buttons are symmetric about x = 512. With w 80 and multiplier 1,
		// rewind spans 389.5 to 469.5, play spans 472 to 552, and forward starts at 554.5.
		if (GUI.Button(new Rect((baseWidth - w - w - buttonSpacing * multiplier) / 2, y, w, h), "", "Reverse")) {
			SingletonScript<LessonAudioPlayer>.i.SetTime(SingletonScript<LessonAudioPlayer>.i.GetTime() - 3.0f);
		}
		
		if (GUI.Button(new Rect((baseWidth - w) / 2, y, w, h), "", SingletonScript<LessonAudioPlayer>.i.IsPlaying() ? "Pause" : "Play")) {
			Debug.Log("Pushed Lesson GUI PausePlay Button");
			SingletonScript<LessonAudioPlayer>.i.TogglePlayPause();
		}
			
		if (GUI.Button(new Rect((baseWidth + buttonSpacing * multiplier) / 2, y, w, h), "", "Forward")) {
			SingletonScript<LessonAudioPlayer>.i.SetTime(SingletonScript<LessonAudioPlayer>.i.GetTime() + 3.0f);
		}
			
		// This button is placed from right rather than baseWidth, so on wide screens it sits
		// against the real screen edge.
		if (GUI.Button (new Rect(right - 10 - w, baseHeight - 10 - h, w, h), "", "SegmentButton")) {
			// The lesson number comes from the loaded scene's name; a name containing neither L02
			// nor L00 leaves nextLessonNumber unchanged.
			if (Application.loadedLevelName.Contains("L02")) SingletonScript<LoadingManager>.i.nextLessonNumber = 2;
			else if (Application.loadedLevelName.Contains("L00")) SingletonScript<LoadingManager>.i.nextLessonNumber = 0;
			
			// Both branches push SegmentScroller; only non-guitar builds also put LessonScroller
			// on the scene stack without playing it.
			if (SingletonScript<BuildMode>.i.buildMode == BuildMode.BuildTypeMode.GuitarLesson) SingletonScript<LoadingManager>.i.PushScene("SegmentScroller");
			else {
				SingletonScript<LoadingManager>.i.PushScene("SegmentScroller");
				SingletonScript<LoadingManager>.i.PushSceneWithoutPlayingIt("LessonScroller");
			}
		}

		float tipScale = .8f;

		w = 256 * tipScale;
		h = 80 * tipScale;

    }
}
