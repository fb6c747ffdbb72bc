/*
 * Runs a chord race: it reads a chord set and a speed index from the loading context, then watches
 * the pitch detector's neural-net output and amplitude to decide when the player has held the
 * prompted chord. Each accepted chord moves the player up one place and asks SceneryScroller to
 * animate a pass. A repeating timer lets rivals pass back, moving the player down. Reaching place
 * 1 finishes the race, stores the best time and submits it to a leaderboard. OnEnable uses the
 * detector created in Awake, which Unity calls first.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;

public class JumpDuckGameManager : SingletonScript<JumpDuckGameManager> {

  /// <summary>
  /// Total field size; the player starts at this value, meaning last place.
  /// </summary>
  public int numberOfCars;

  /// <summary>
  /// Added to in Update while the scroller status is not Discard; it is the time Finish saves.
  /// </summary>
  float _elapsedRaceTime;
  int _playerPosition;
  /// <summary>
  /// The setter also refreshes the label, so position 3 of 5 cars shows "3/5"; 1 means first.
  /// </summary>
  public int playerPosition {
    get { return _playerPosition; }
    set {
      _playerPosition = value;
      _positionText.text = _playerPosition + "/" + numberOfCars;
    }
  }

  /// <summary>
  /// Indexed by the speed index from the context; the chosen entry divides both delays below.
  /// </summary>
  public float[] difficultySpeeds;
  public float currentSpeedMultiplier;
  /// <summary>
  /// With _showChordDelay 4 and a multiplier of 2, the chord diagram appears 2 seconds after the
  /// chord name.
  /// </summary>
  float timeToShowChord { get { return _showChordDelay / currentSpeedMultiplier; } }
  /// <summary>
  /// _getPassedDelay grows after every rival pass, so this interval lengthens over the race.
  /// </summary>
  float timeToGetPassed { get { return _getPassedDelay / currentSpeedMultiplier; } }

  PitchDetector _detector;
  /// <summary>
  /// The two smoothers are chained: the second smooths the output of the first.
  /// </summary>
  PitchDetectionManager.Smoother _amplitudeSmooth1;
  PitchDetectionManager.Smoother _amplitudeSmooth2;
  /// <summary>
  /// The derivative from the previous detector frame; a change from positive to zero or negative
  /// marks an amplitude peak.
  /// </summary>
  float _previousAmplitudeDerivative;
  /// <summary>
  /// _holdTimer sums positive-NN time that began at a peak; _negativeTimer sums negative-NN time
  /// while a hold is running.
  /// </summary>
  float _holdTimer;
  float _negativeTimer;
  public bool UseElectricNN;

  public Text _chordText;
  /// <summary>
  /// Parallel to _chordImages: ShowChord uses a name's index here to pick the texture.
  /// </summary>
  public List<string> _chordNames;
  public List<Texture> _chordImages;
  public RawImage _chordImage;
  public float _showChordDelay;
  Coroutine _showChordTimer;

  public float _getPassedDelay;
  public float _getPassedIncrement;
  Coroutine _getPassedTimer;

  public Text _positionText;
  public Text _timeText;
  public Text _countdownText;

  private string[] allowedChords;
  private string _gameNameForSaving;
  private string _gameNameForLeaderboard;
  private int _speedIndex;

  /// <summary>
  /// Shows the text after the delay, then scales it up by half and fades it out over one second;
  /// the returned animation coroutine lets the "Go!" step wait on it before hiding the text.
  /// </summary>
  Coroutine Countdown(float delay, string text, Color color) {
    var c = AddDelayed(delay, () => {
      _countdownText.text = text;
      _countdownText.enabled = true;
    });
    return AddAnimation(1, t => {
      _countdownText.transform.localScale = Mathf.Lerp(1, 1.5f, t) * Vector3.one;
      _countdownText.color = Color.Lerp(color, Color.clear, t);
    }, c);
  }

  string _chordString;
  void Awake() {
    // Default chord set, kept when the context supplies no ChordSet.
    _chordString = "C,G,D7";
    _speedIndex = 0;
    // The lines below read _chordString and _speedIndex straight away, so they see the context
    // values only if these callbacks have already run.
    SingletonScript<LoadingManager>.i.GetContext("ChordSet", delegate(System.Object newChords) {

        if(newChords != null) {
          _chordString = (string)newChords;
        }
    });
    SingletonScript<LoadingManager>.i.GetContext("Speed", delegate(System.Object index) {
      Debug.Log("Speed registered as index: " + (int)index);
      _speedIndex = (int)index;

    });
    // _speedIndex must be a valid index into difficultySpeeds.
    currentSpeedMultiplier = difficultySpeeds[_speedIndex];
    this.allowedChords = _chordString.Split(',');
    // The save key uses the zero-based index and the leaderboard key the one-based one. For
    // example, "C,G,D7" at speed 0 gives "C,G,D7_0" and "C,G,D7_1". The main menu reads best times
    // with the zero-based form.
    _gameNameForSaving = _chordString + "_" + _speedIndex;
    _gameNameForLeaderboard = _chordString + "_" + (_speedIndex + 1);

    // More than two chords picks one of the two forests at random; two or fewer gives the desert.
    if(allowedChords.Length > 2) {      
      SceneryScroller.i._trackArt = UnityEngine.Random.value > .5 ? 
        SceneryScroller.TrackArt.LeafyForest : 
        SceneryScroller.TrackArt.PineForest;
    } else {
      SceneryScroller.i._trackArt = SceneryScroller.TrackArt.Desert;
    }

    Debug.Log("New chords: " + allowedChords.Length + " and speed: " + currentSpeedMultiplier + " with index: " + _speedIndex);

    _detector = new PitchDetector();
    PitchThresholdManager.i.detector = _detector;
    PitchThresholdManager.i.threshold = .05f;
    _amplitudeSmooth1 = new PitchDetectionManager.Smoother(7);
    _amplitudeSmooth2 = new PitchDetectionManager.Smoother(7);

    // Start in last place.
    playerPosition = numberOfCars;

    // Shows "3", "2" and "1" at 0, 1 and 2 seconds. At 3 seconds "Go!" appears, the first rival
    // pass starts and the first chord is chosen.
    Countdown(0, "3", Color.red);
    Countdown(1, "2", Color.red);
    Countdown(2, "1", Color.red);
    AddDelayed(3, () => {
      var d = Countdown(0, "Go!", Color.green);
      AddDelayed(d, () => {
        _countdownText.enabled = false;
      });

      SceneryScroller.i.Pass(true);
      ChooseNextChord();
    });

		BuildMode.i.NNDisplayMode = false;

    // Timed analytics event, which Finish closes.
    FlurryAnalytics.logEvent("PlayedChordRacer", true);

    _elapsedRaceTime = 0;
	}

  void OnEnable() {
    _detector.Start();
    _detector.ClearQueue();
  }

  void OnDisable() {
    _detector.Stop();
  }

  /// <summary>
  /// A null name hides the diagram's parent object; any other name must be present in _chordNames.
  /// </summary>
  protected void ShowChord(string chordName) {
    if(chordName != null) {
      var i = _chordNames.IndexOf(chordName);
      _chordImage.texture = _chordImages[i];
    }
    _chordImage.parent().SetActive(chordName != null);
  }

  /// <summary>
  /// Only one get-passed timer is pending at a time, and it only runs while the player is not last.
  /// Each firing moves the player back a place, lengthens the delay and rearms itself. With a delay
  /// of 5, an increment of 1 and a multiplier of 1, rivals pass after 5 s, then 6 s, then 7 s.
  /// </summary>
  public void StartGetPassedTimer() {
    if(_getPassedTimer != null) StopCoroutine(_getPassedTimer);

    if(playerPosition < numberOfCars) {
      _getPassedTimer = AddDelayed(timeToGetPassed, () => {
        SceneryScroller.i.GetPassed();
        playerPosition++;
        _getPassedDelay += _getPassedIncrement;
        StartGetPassedTimer();
      });
    }
  }

  /// <summary>
  /// Ignored unless the scroller is Ready, so input during a pass is dropped. Going from 2 to 1
  /// finishes the race; going from 5 to 4 picks a new chord, passes a car and rearms the rival
  /// timer.
  /// </summary>
  public void NextChord() {
    if(SceneryScroller.i.status == SceneryScroller.Status.Ready) {
      playerPosition = Mathf.Max(playerPosition - 1, 1);
      if(playerPosition == 1) {
        Finish();
      } else {
        ChooseNextChord();
        SceneryScroller.i.Pass();
        StartGetPassedTimer();
      }
    }
  }
  public void Finish() {
    _chordText.text = "You Won!";
    SceneryScroller.i.Finish();

    // The chord timer runs from the first chord; the get-passed timer not yet when the first pass
    // wins.
    StopCoroutine(_showChordTimer);
    if(_getPassedTimer != null) StopCoroutine(_getPassedTimer);

    var saveId = "BestScore_" + _gameNameForSaving;
    // A missing key reads as float.MaxValue, so the first finish is always stored.
    var cur = PlayerPrefs.GetFloat(saveId, float.MaxValue);
    cur = Mathf.Min(_elapsedRaceTime, cur);
    PlayerPrefs.SetFloat(saveId, cur);
    Debug.Log("Player Pref saved: " + saveId + " val: " + cur);

    // Seconds become whole milliseconds, so 83.25 s is submitted as 83250.
    long milliseconds = (long)(cur * 1000);
    string leaderboardId = "BestScore_" + _gameNameForLeaderboard;
    // Commas are stripped, so "BestScore_C,G,D7_1" becomes "BestScore_CGD71" before the suffix is
    // added.
    leaderboardId = leaderboardId.Replace(",", string.Empty);
    leaderboardId = leaderboardId + StoreKitDelegate.suffix;
    Debug.Log("Submit leaderboard score key: " + leaderboardId + " value: " + milliseconds);
    SingletonScript<GameCenterManager>.i.SetLeaderboardScore(leaderboardId, milliseconds);

    FlurryAnalytics.endTimedEvent("PlayedChordRacer");
    var dict = new Dictionary<string, string>();
    dict["Speed"] = "" + _speedIndex;
    dict["Chords"] = _chordString;
    FlurryAnalytics.logEventWithParameters("Finished", dict, false);
  }

  /// <summary>
  /// Picks a random allowed chord, which may repeat the current one. It loads that chord's network
  /// file, pops the chord label, hides the diagram and schedules it to show after timeToShowChord.
  /// </summary>
  private void ChooseNextChord() {
    var chordName = allowedChords[UnityEngine.Random.Range(0, allowedChords.Length)];

    if(UseElectricNN) {
      // For chord "C" this loads "CElectric.nn" from the streaming assets folder.
      _detector.SetNN(Application.streamingAssetsPath + "/" + chordName + "Electric.nn");
    } else {
      _detector.SetNN(Application.streamingAssetsPath + "/" + chordName + "Acoustic.nn");
    }

    _chordText.text = chordName;
    AddAnimation(.2f, f => {
      // The scale runs from 1.7 at f = 0 down to 1 at f = 1.
      var k = (1 - f) * .7f + 1;
      _chordText.GetComponent<RectTransform>().localScale = new Vector3(k, k, k);
    });

    // Cancelling the previous timer means only the latest chord's diagram can appear.
    if(_showChordTimer != null) StopCoroutine(_showChordTimer);
    _showChordTimer = AddDelayed(timeToShowChord, () => {
      ShowChord(chordName);
    });
    ShowChord(null);
  }

  /// <summary>
  /// The clock runs in Ready and Delay. Status is Discard before the first pass and after Finish,
  /// so the race time runs from "Go!" to the finish.
  /// </summary>
  void Update() {
    if(SceneryScroller.i.status != SceneryScroller.Status.Discard) {
      _elapsedRaceTime += Time.deltaTime;
      string timeString = Utility.toMinuteSubSeconds(_elapsedRaceTime);
      _timeText.text = timeString;
    }

    if(SceneryScroller.i.status == SceneryScroller.Status.Ready) {
      _detector.ProcessNN(ProcessNN);
    } else {
      // Frames that arrive outside Ready are discarded, so sound during a pass does not count
      // toward the next chord.
      _detector.ClearQueue();
    }
  }

  void ProcessNN(float dt, float nnValue, float amplitude) {
    NNGraphDrawer.i.SetColor(new Color(.8f, 0.30588236f, 0.6313726f));

    // a is the second smoother's value before this frame and c the value after, so c - a is the
    // per-frame change of the doubly smoothed amplitude.
    var a = _amplitudeSmooth2.GetValue();
    var b = _amplitudeSmooth1.AddSmoothedInput(amplitude);
    var c = _amplitudeSmooth2.AddSmoothedInput(b);

    var amplitudeDerivative = c - a;

    if(NNGraphDrawer.i.enabled) {
      NNGraphDrawer.i.AddDataPoint(dt, nnValue);
      if(NNGraphDrawer.i.drawDerivative) {
        NNGraphDrawer.i.AddDataAmplitudePoint(dt, amplitudeDerivative, true);
      } else {
        NNGraphDrawer.i.AddDataAmplitudePoint(dt, c, false);
      }
    }

    var isAmplitudePeak = amplitudeDerivative <= 0 && _previousAmplitudeDerivative >0;
    _previousAmplitudeDerivative = amplitudeDerivative;

    float minAmpLevel = 0;
    // A hold starts only on a peak with positive NN output and continues on later positive frames.
    // Negative frames during a hold feed _negativeTimer, and frames with an NN value of exactly 0
    // change neither timer.
    if(isAmplitudePeak && amplitude >= minAmpLevel && nnValue > 0) {
      _holdTimer += dt;
      _negativeTimer = 0;
      NNGraphDrawer.i.AddMarker(Color.cyan);
    } else if(nnValue > 0 && _holdTimer > 0) {
      _holdTimer += dt;
      _negativeTimer = 0;
    } else if(nnValue < 0 && _holdTimer > 0) {
      _negativeTimer += dt;
    }

    if(isAmplitudePeak && nnValue <= 0) {
      NNGraphDrawer.i.AddMarker(Color.blue);
    }

    float durationToPass = .3f;
    // With 0.2 s frames of positive output from a peak onward, the hold reaches 0.4 s on the
    // second frame and the chord counts.
    if(_holdTimer > durationToPass) {
      NextChord();
      NNGraphDrawer.i.AddMarker(Color.green);
      _holdTimer = 0;
      _negativeTimer = 0;
    }

    float durationToFail = .2f;
    // A positive frame resets _negativeTimer, so 0.2 s of negative frames with no positive frame
    // between them cancels the hold.
    if(_negativeTimer > durationToFail) {
      NNGraphDrawer.i.AddMarker(Color.red);
      _holdTimer = 0;
      _negativeTimer = 0;
    }
  }

  /// <summary>
  /// An ad is shown only after races longer than 5 seconds; the scene is popped either way.
  /// </summary>
  public void Done() {
    if(_elapsedRaceTime > 5) {
      Debug.Log("Will show ad");
      TestUnityAds.i.ShowAd();
    } else {
      Debug.Log("Short play, no ad.");
    }

    LoadingManager.i.PopScene();
  }
}
