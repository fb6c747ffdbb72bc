/*
 * Initializes Unity Ads with the platform's game ID from BuildMode when ads are supported. It
 * shows an ad with the game paused and logs the attempt and result to analytics. Update mirrors
 * the ad state into an optional label.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

public class TestUnityAds : SingletonScript<TestUnityAds> {

  public bool testMode = false;
	void Awake () {
    if (Advertisement.isSupported) {
      Advertisement.allowPrecache = true;
      if (Application.platform == RuntimePlatform.Android)
        // google play services ID
        Advertisement.Initialize(BuildMode.i.UnityAdIDAndroid , testMode);
      else
        // itunes connect ID
        Advertisement.Initialize(BuildMode.i.UnityAdID, testMode);
    } else {
      Debug.Log("Platform not supported");
    }
  }

  public void ShowAd() {
    FlurryAnalytics.logEvent("ShowAdAttempt", false);
    ShowOptions showOptions = new ShowOptions();
    showOptions.pause = true;
    // Every result other than Failed, including a skipped ad, is logged as a success.
    showOptions.resultCallback = delegate(ShowResult result) {
      Debug.Log("Ad callback: " + result);
      if(result == ShowResult.Failed) {
        FlurryAnalytics.logEvent("ShowAdFailed", false);
      } else {
        FlurryAnalytics.logEvent("ShowAdSuccess", false);
      }
    };
    Advertisement.Show(null, showOptions);
  
  }

  public bool isAdReady() {
    return Advertisement.isReady();
  }

  public Text adStatus;
  /// <summary>
  /// The label is refreshed every frame, and only when one is assigned.
  /// </summary>
  public void Update() {
    if(adStatus != null) {
      adStatus.text = "Ready: " + Advertisement.isReady() + " IsShowing: " + Advertisement.isShowing + 
        " isSupported: " + Advertisement.isSupported;
    }
  }
}
