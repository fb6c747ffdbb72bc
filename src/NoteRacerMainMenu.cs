/*
 * Title and options screen for Note Racer. It shows the instrument name and best time, and stores
 * the chosen speed and note set in PlayerPrefs under keys NoteRacerGameManager reads at race
 * start. Play pushes the race scene, and the options panel slides and fades in and out.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

public class NoteRacerMainMenu : Script 
{
	public CanvasGroup raceOptionsPanel;
	public Text bestTime;
	public Text titleText;

	/// <summary>
	/// Both keys are read by NoteRacerGameManager.Awake, so renaming one here changes which saved
	/// value a race picks up.
	/// </summary>
	public const string NoteRacerSpeedKey = "NoteRacerSpeed";
	public const string NoteRacerNoteSetKey = "NoteRacerChords";

	public GameObject[] hideInCheatMode;

	public Text moreAppsText;

	public Image appIconImage;
	public Button gameCenterButton;

	int _noteSet;
	/// <summary>
	/// Every assignment is written to PlayerPrefs immediately.
	/// </summary>
	public int noteSet
	{
		get { return _noteSet; }
		set
		{
			_noteSet = value;
			Debug.Log("note set string key: " + value);
			PlayerPrefs.SetInt(NoteRacerNoteSetKey, value);
		}
	}

	int _speed;
	public int speed
	{
		get { return _speed; }
		set
		{
			_speed = value;
			PlayerPrefs.SetInt(NoteRacerSpeedKey, value);
		}
	}

	/// <summary>
	/// Loads the saved settings. The note set is written to the field, so it is not saved again,
	/// while speed goes through its property and is saved back unchanged.
	/// </summary>
	public void Start()
	{
		if (!NativeCodeManager.i.showCheatModeButton)
		{
			foreach (GameObject g in hideInCheatMode)
				g.SetActive(false);
		}

		if (Application.platform == RuntimePlatform.Android)
		{
			Destroy(gameCenterButton.gameObject);
			Destroy(appIconImage.gameObject);
		}

		titleText.text = BuildMode.i.displayName.ToUpper() + "\nRACER"; // BuildMode dictates instrument name on title screen

		// Read and update options
		_noteSet = PlayerPrefs.GetInt(NoteRacerNoteSetKey, 0);
		speed = PlayerPrefs.GetInt(NoteRacerSpeedKey, 0);

		appIconImage.sprite = BuildMode.i.instrumentSelectionSprite;

		UpdateBestTimes();
	}

	public void UpdateBestTimes()
	{
		string key = "BestTime";
		// NoteRacerGameManager.Finish writes BestTime; until a race has finished, a placeholder is
		// shown.
		if (PlayerPrefs.HasKey(key))
		{
			float seconds = PlayerPrefs.GetFloat(key);

			bestTime.text = Utility.toMinuteSubSeconds(seconds);
		}
		else
			bestTime.text = "--:--.--";
	}

	/// <summary>
	/// Closes the panel, then pushes the race scene with OpenOnStart set in the loading context.
	/// </summary>
	public void Play()
	{
		CloseMenu();
		LoadingManager.i.SetContext("OpenOnStart", true);
		LoadingManager.i.PushScene("NoteRacerGame");

		var flurryParams = new Dictionary<string, string>();
		flurryParams["Speed"] = string.Empty + speed;
		flurryParams["NoteSet"] = string.Empty + noteSet;
		FlurryAnalytics.logEventWithParameters("PlayNoteRacer", flurryParams, false);
	}

	public void OpenMenu()
	{
		raceOptionsPanel.gameObject.SetActive(true);

		RectTransform rt = raceOptionsPanel.GetComponent<RectTransform>();

		// Over 0.3 s the alpha rises from 0 to 1 while the panel moves up from 300 units below to
		// its resting place.
		AddAnimation(0.3f, alpha => 
			{
				raceOptionsPanel.alpha = alpha;
				rt.anchoredPosition = new Vector2(0, -300 * (1 - alpha));
			});
	}

	/// <summary>
	/// Deletes every PlayerPrefs entry, including the best time and race options, then reloads the
	/// current scene.
	/// </summary>
	public void Reset()
	{
		PlayerPrefs.DeleteAll();
		Application.LoadLevel(Application.loadedLevel);
	}

	public void CloseMenu()
	{
		RectTransform rt = raceOptionsPanel.GetComponent<RectTransform>();

		var fade = AddAnimation(0.1f, alpha => 
			{
				raceOptionsPanel.alpha = 1 - alpha;
				rt.anchoredPosition = new Vector2(0, -300 * (alpha));
			});

		// Deactivates the panel once the 0.1 s fade has run its length.
		AddDelayed(0.1f, () => raceOptionsPanel.gameObject.SetActive(false));
	}

	public void ViewAd()
	{
		TestUnityAds.i.ShowAd();
	}

	public void GameCenterLeaderboard()
	{
		FlurryAnalytics.logEvent("GameCenterLeaderboard", false);
		GameCenterManager.i.ShowLeaderboardUI();
	}

	public void MoreApps()
	{
		FlurryAnalytics.logEvent("NoteRacerMoreApps", false);

		Application.OpenURL(BuildMode.i.urlForCrossPromotingPAGandNR);
	}

	public void Facebook()
	{
		FlurryAnalytics.logEvent("FacebookClick", false);
		Application.OpenURL("http://facebook.com/SampleMusicStudio");
	}

	public void DevelopmentCalibrationTools()
	{
		LoadingManager.i.ReplaceScene("FFTSpectrumTest", true);
	}
}
