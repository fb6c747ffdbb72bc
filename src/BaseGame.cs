/*
 * Abstract base for a minigame scene: Unity's Start, Update and OnGUI forward to the subclass
 * hooks BeginFromStart, UpdateGame and DrawGUI. On the first visit to a scene, Start plays the
 * intro clip and shows the help dialog before BeginFromStart; the help button repeats that later.
 * WinGame closes the game: it stops recording, spawns the end-game UI, destroys this object, logs
 * analytics and keeps the best score. LightNotes lights up to three note indicators, tracked in
 * lightedNotes.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class BaseGame : Script {

	public AudioClip introClip;

	AudioSource introSource;

	public GameObject note1;
	public GameObject note2;
	public GameObject note3;

	public Texture2D onTexture;

	/// <summary>
	/// Count of lit note indicators, 0 to 3; LightNotes only ever raises it.
	/// </summary>
	protected int lightedNotes = 0;

    public GameObject endGameUIPrefab;

    float counterStartTime = 0;

    public abstract void ShowHelpDialog();
    public abstract void BeginFromStart();
    public abstract void DrawGUI();
    public abstract void UpdateGame();

    public virtual bool showPoints {
        get {
            return false;
        }
    }

    public virtual void EndRecording() {

    }

    public virtual void EndGameSetup(EndGameUI eg) {
    }

    public virtual void DrawHelpButton() {
		float buttonWidth = 80;
		// An 80-pixel square 5 pixels in from the top-right of the scaled base width; for a base
		// width of 1024, x is 939.
		if(Button(new Rect(ScalableUI.baseWidth -buttonWidth-5, 5, buttonWidth, buttonWidth),"?")) {
			AudioRecorderBinding.enableMetering(false);
			NativeCodeManager.ResetAudioSessionCategory();
			ConsiderShowingHelpDialogAndVO();
		}
	}



    public void WinGame(float score, string scoreSaveString) {

		// Runs first so the subclass stops recording before the end UI appears and this object is
		// destroyed.
		EndRecording();

        //Do game winning stuff

        GameObject gameUI = Instantiate(endGameUIPrefab, Vector3.zero, Quaternion.identity);
        EndGameUI endGameUI = gameUI.GetComponent<EndGameUI>();
        // The subclass hook runs before Setup(score), so it can configure the UI before the score
        // is applied.
        EndGameSetup(endGameUI);
        endGameUI.Setup(score);

		// Unity destroys the object at the end of the frame, so the analytics and score code below
		// still runs.
		Destroy(gameObject);

		//Do analytic event marking completion
		Dictionary<string, string> param = new Dictionary<string, string>();
		param["gameName"] = "" + scoreSaveString;
		FlurryAnalytics.logEventWithParameters("CompletedGame", param, false);
		
		//Mark score
		float highestScore = PlayerPrefs.GetFloat(scoreSaveString, 0);
		// Keeps only the best score; a stored 80 and a new 65 leave 80. A missing key reads as 0.
		PlayerPrefs.SetFloat(scoreSaveString, Mathf.Max(highestScore, score));

	}


	public virtual void Start () {

		if(SingletonScript<MainMenuManager>.Exists_VERY_EXPENSIVE()) {
			SingletonScript<MainMenuManager>.i.FadeOut();
		}

		Debug.Log("Starting game in lesson mode: "+LessonManager.InLessonMode()+" in "+Application.loadedLevelName);

		string prefString = "showFirstTime" + Application.loadedLevelName;
		// The key is per scene name. It is set to 1 before the help is shown, so help appears
		// automatically only once per scene.
		bool first = PlayerPrefs.GetInt(prefString, 0) == 0;
		if(first) {
			Debug.Log("First time here. Show dialog and/or voiceover help.");
			PlayerPrefs.SetInt(prefString,1);
			ConsiderShowingHelpDialogAndVO();
		} else {
			Debug.Log("We've been here before, not showing help: " + prefString);
		}

		BeginFromStart();
	}

	public virtual void ConsiderShowingHelpDialogAndVO() {
		if(introClip != null)
			StartIntroClip();

		ShowHelpDialog();
	}

	public bool isIntroPlaying() {
		return introSource != null && introSource.isPlaying;
	}

	public void StartIntroClip() {
		if(introClip == null)
			return;
		
		// The AudioSource is created lazily on the first call and reused afterwards.
		if(introSource==null) {
			introSource = gameObject.AddComponent<AudioSource>();
			introSource.loop = false;
		}
        // Subclasses may return a different clip or null; nothing plays when it is null.
        introSource.clip = GetIntroClip();
        if(introSource.clip != null)
		    introSource.Play();
	}

    public virtual AudioClip GetIntroClip() {
        return introClip;
    }

	public void LightNotes(int i) {
		if(note1 == null) {
			return;
		}

		// Ignores counts at or below the current one. With 2 lit, LightNotes(1) does nothing and
		// LightNotes(3) sets all three textures.
		if(i > lightedNotes) {
			lightedNotes = i;
			if(i >= 1) {
				note1.GetComponent<Renderer>().material.mainTexture = onTexture;
			}
			if(i >= 2) {
				note2.GetComponent<Renderer>().material.mainTexture = onTexture;
			}
			if(i >= 3) {
				note3.GetComponent<Renderer>().material.mainTexture = onTexture;
			}
		}
	}

	public virtual void OnGUI() {
		DrawGUI();
	}
	
	public void Update() {
		UpdateGame();
	}

    public static bool Button(Rect r, string name, GUIStyle style = null, bool suppressAudio = false) {
        if(style == null ? GUI.Button(r, name) : GUI.Button(r, name, style)) {
            // On a click, raises InputManager.swallowInput and plays the menu tick unless
            // suppressAudio is set; returns GUI.Button's result.
            InputManager.swallowInput = true;
            if(!suppressAudio)
    		    SingletonScript<SoundEffectManager>.i.PlayMenuTick();

            return true;
        }
        return false;
    }

    public static bool Button(Rect r, Texture2D name, GUIStyle style = null, bool suppressAudio = false) {
        if (style == null ? GUI.Button(r, name) : GUI.Button(r, name, style)) {
            InputManager.swallowInput = true;
            if(!suppressAudio)
    		    SingletonScript<SoundEffectManager>.i.PlayMenuTick();

            return true;
        }
        return false;
    }
}
