/*
 * Handles the FAQ screen's buttons: tutorial video, contact page, back and a debug info dialog.
 * The debug button only appears once the page is scrolled near its bottom.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class FAQUI : SingletonScript<FAQUI> {

    public Button debugButton;

    public void LateUpdate()
    {
        // Shows the debug button only past 90 percent of the maximum scroll; with clampMax.y at
        // 1000 it appears when scrollPos.y exceeds 900.
        debugButton.gameObject.SetActive( SingletonScript<FullPageScrollManager>.i.scrollPos.y > 0.9f * SingletonScript<FullPageScrollManager>.i.clampMax.y );
    }

    public void TutorialVideo()
    {
        Dictionary<string, object> args = new Dictionary<string, object>();
        // Marks that the tutorial scene was opened from a button rather than on its own.
        args.Add("comeFromButton", true);
        SingletonScript<LoadingManager>.i.PushScene("PAGTutorialVideo", args);
	}

    public void ContactUs()
    {
        Application.OpenURL("http://www.songapp.example/contact/");
    }

    public void Back()
    {

        SingletonScript<LoadingManager>.i.PopScene();
    }


    public void PlayMenuTick()
    {
        SingletonScript<SoundEffectManager>.i.PlayMenuTick();
        InputManager.swallowInput = true;
    }

    /// <summary>
    /// Builds a multi-line message from the build number, instrument, build mode, graphics and OS
    /// details, device type and model, the saved transaction count and the last native warning,
    /// replacing a null warning with "No Errors Recorded.".
    /// </summary>
    public void ShowDebugDialog()
    {
        string lastWarning = NativeCodeManager.mostRecentWarning == null ? "No Errors Recorded." : NativeCodeManager.mostRecentWarning;
        SingletonDialog<MsgBox>.i.ShowOKMessage("Build Number: " + SingletonScript<PersistManager>.i.versionString + "\n" +
                                                "Build Modes: " + SingletonScript<BuildMode>.i.currentInstrument + " - " + SingletonScript<BuildMode>.i.buildMode + "\n" +
                                                "Graphics Mode: " + SystemInfo.graphicsDeviceVersion + "\n" +
                                                " deviceType: " + SystemInfo.deviceType + "\n" +
                                                " OS Version: " + SystemInfo.operatingSystem + "\n" +
                                                " deviceModel: " + SystemInfo.deviceModel + "\n" +
                                                "Transaction Queue Size: " + StoreKitBinding.getAllSavedTransactions().Count + "\n" +
                                                "Last Error: " + lastWarning );
    }

}
