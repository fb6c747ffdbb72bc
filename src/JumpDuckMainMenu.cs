/*
 * Race options menu. It restores the last chord set and speed from PlayerPrefs, wires toggles that
 * save new choices and refresh the best-time labels, and on Play pushes the race scene with both
 * values in a context. The OpenOnStart flag set on Play reopens the options panel the next time
 * this menu starts.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class JumpDuckMainMenu : Script {
  public bool noteRacerMode;
  const string ChordRacerSpeedKey = "ChordRacerSpeed";
  const string ChordRacerChordKey = "ChordRacerChords";

  private string _chordString;
	private int _speed;

  /// <summary>
  /// The setter saves to PlayerPrefs; Start assigns the field directly, so loading does not rewrite
  /// the chord key.
  /// </summary>
  public string chordString {
    get {
      return _chordString;
    }
    set {
      _chordString = value;
      Debug.Log("Chord string key: " + value);
      PlayerPrefs.SetString(ChordRacerChordKey, value);
    }
  }

  public int speed {
    get { return _speed; }
    set { 
			_speed = value; 
			PlayerPrefs.SetInt(ChordRacerSpeedKey, value);
		}
  }

  public CanvasGroup raceOptionsPanel;
  public Toggle[] _speedToggles;
  public Toggle[] _chordToggles;

  public Text[] _chordBestTimes;

  public GameObject[] hideInCheatMode;

  public void Start() {
    // The listed objects are hidden whenever the cheat flag is off.
    if(!NativeCodeManager.i.showCheatModeButton) {
      foreach(var i in hideInCheatMode) {
          i.SetActive(false);
      }
    }

    this._chordString = PlayerPrefs.GetString(ChordRacerChordKey, "C,D7");
    this.speed = PlayerPrefs.GetInt(ChordRacerSpeedKey, 0);

    for(int i = 0; i < _speedToggles.Length; i++) {
      Toggle toggle = _speedToggles[i];
      // Listeners are removed before isOn is set, so setting it fires no old handlers and a
      // repeated Start does not stack them.
      toggle.onValueChanged.RemoveAllListeners();

      toggle.isOn = this.speed == i;
      // The copy gives each listener its own index instead of the shared loop variable.
      int localI = i;
      toggle.onValueChanged.AddListener(delegate(bool b) { 
        // A toggle turning off only refreshes the labels; the one turning on stores its value.
        if(b) {
          speed = localI;
          Debug.Log("Speed set to: " + speed);
        }
        UpdateBestTimes();
      });
    }

    foreach(var t in _chordToggles) {
      t.onValueChanged.RemoveAllListeners();
      // A toggle's GameObject name must equal a chord string, compared without regard to case; if
      // none matches the saved "C,D7" default, no chord toggle starts on.
      t.isOn = t.gameObject.name.Equals(this._chordString, StringComparison.InvariantCultureIgnoreCase);
    
      var chordName = t.gameObject.name;
      t.onValueChanged.AddListener(delegate(bool b) { 
        if(b) {
          this.chordString = chordName;
        }
        UpdateBestTimes();
      });
    }

    UpdateBestTimes();


    // Stays false, leaving the panel hidden, unless the OpenOnStart callback runs before the panel
    // is activated below.
    bool isActive = false;
    SingletonScript<LoadingManager>.i.GetContext("OpenOnStart", 
      delegate(System.Object b) {
        isActive = (bool)b;
      });
    raceOptionsPanel.gameObject.SetActive(isActive);
  }

  /// <summary>
  /// Labels are matched to toggles by position, so _chordBestTimes needs at least as many entries.
  /// Toggle "C,D7" at speed 1 reads "BestScore_C,D7_1", the same zero-based form the game manager
  /// writes.
  /// </summary>
  public void UpdateBestTimes() {
    var speedIndex = "" + speed;
    int i = 0;
    foreach(var t in _chordToggles) {
      var saveId = "BestScore_" + t.gameObject.name + "_" + speedIndex;  
      if(PlayerPrefs.HasKey(saveId)){
        float saveVal = PlayerPrefs.GetFloat(saveId);
        _chordBestTimes[i].text = Utility.toMinuteSubSeconds(saveVal);
      } else {
        _chordBestTimes[i].text = "--:--.--";
      }
      i++;
    }
  }

  public void Play() {
    CloseMenu();
    SingletonScript<LoadingManager>.i.SetContext("OpenOnStart", true);
    // The "ChordSet" and "Speed" entries are what the game manager's Awake reads.
    var ch = SingletonScript<LoadingManager>.i.CreateContext("ChordSet", chordString);
    ch["Speed"] = speed;
    SingletonScript<LoadingManager>.i.PushScene(this.noteRacerMode ? "NoteRacerGame" : "JumpDuckGameScene", ch);

    var dict = new Dictionary<string, string>();
    dict["Speed"] = "" + speed;
    dict["Chords"] = chordString;
    FlurryAnalytics.logEventWithParameters(this.noteRacerMode ? "PlayNoteRacer" : "PlayChordRacer", dict, false);
  }
  public void Tune() {
    LoadingManager.i.PushScene("TuningGameChordRacer");
    FlurryAnalytics.logEvent("OpenTuner", false);
  }

  public void OpenMenu()
  {
    raceOptionsPanel.gameObject.SetActive(true);
    RectTransform rt = raceOptionsPanel.GetComponent<RectTransform>();

    // Over 0.3 s the panel fades in and slides up from -300 to 0.
    AddAnimation(.3f, alpha => {
      raceOptionsPanel.alpha = alpha;
      rt.anchoredPosition = new Vector2(0, -300 * (1-alpha));
    });
  }

  public void Reset()
  {
    // This clears every stored value, including best times and saved choices, before reloading the
    // scene.
    PlayerPrefs.DeleteAll();
		Application.LoadLevel(Application.loadedLevel);
  }

  public void CloseMenu()
  {
    RectTransform rt = raceOptionsPanel.GetComponent<RectTransform>();
    // Fades out and slides down to -300 over 0.1 s; deactivation is scheduled for the same moment.
    AddAnimation(.1f, alpha => {
      raceOptionsPanel.alpha = 1 - alpha;
      rt.anchoredPosition = new Vector2(0, -300 * (alpha));
    });

    AddDelayed(.1f, () => {
      raceOptionsPanel.gameObject.SetActive(false);
    });
  }

  public void ViewAd()
  {
    TestUnityAds.i.ShowAd();
  }

  public void GameCenterLeaderboard() {
    FlurryAnalytics.logEvent("GameCenterLeaderboard", false);
    GameCenterManager.i.ShowLeaderboardUI();
  }
}
