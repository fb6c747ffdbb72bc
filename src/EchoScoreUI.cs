/*
 * Runs the score screen shown after a performance: it sets which buttons are visible, plays back
 * the saved recording and sends a report email with a screenshot. Start reads scene context from
 * LoadingManager to pick the song and the mode, then shows or hides buttons from those values and
 * from BuildMode flags. SetupForMail stores the title and report that SendEmailButton later builds
 * the email body from. The preview button toggles between playing and stopping the recorded WAV,
 * and UpdateButtonState swaps its sprites to match. Update keeps the history button's visibility
 * current every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class EchoScoreUI : SingletonScript<EchoScoreUI>
{

    public Button mailButton;
    public Button previewRecordingButton;
    /// <summary>
    /// Used both as the initial preview label and as the label StopSound restores.
    /// </summary>
    public const string DEFAULT_BUTTON_STRING = "Play my performance";//If this changes, then ALSO edit value in story corpus data.

    public SongParser.Song currentSong;

    public Button twitterButton;
    public Button replayButton;
    public Button continueButton;
    public Button backButton;
    public Button historyButton;
    public Button statsButton;

    public Sprite stopSpriteDown;
    public Sprite stopSpriteUp;
    private Sprite playSpriteDown;
    private Sprite playSpriteUp;

    /// <summary>
    /// Plays the loaded recording, and its isPlaying state decides whether the preview button
    /// starts or stops playback.
    /// </summary>
    public AudioSource asrc;


    /// <summary>
    /// Read only in Start, so a hideMail value passed to SetupForMail after Start does not change
    /// the mail button.
    /// </summary>
    bool hideMailButton = false;


    /// <summary>
    /// Tracks the preview state ("Loading...", "Stop Playback" or the default), but is only written
    /// to the log.
    /// </summary>
    private string previewButtonString = DEFAULT_BUTTON_STRING;
    private string songTitle;
    private string songSummaryTextReport;
    public void Start()
    {
        // The callback casts the context value to a Song, so the "ShowHistoryFor" context must
        // hold a SongParser.Song.
        SingletonScript<LoadingManager>.i.GetContext("ShowHistoryFor", delegate(object v)
        {
            currentSong = (SongParser.Song)v;
        });

        // Falls back to the chromatic scale when no song was passed, so later code never works
        // with a null currentSong.
        if (currentSong == null)
        {
            currentSong = SingletonScript<SongList>.i.GetSong("ChromaticScale");
        }


        twitterButton.gameObject.SetActive(!SingletonScript<BuildMode>.i.hideSocialMediaButtons);

        // Starts true and is cleared only if the "showRecordedStuff" callback runs; its value then
        // decides whether the preview button is shown.
        showRecordedStuff = true;
        SingletonScript<LoadingManager>.i.GetContext("showRecordedStuff", delegate(object v)
        {
            showRecordedStuff = false;
        });

        // Defaults to SongMode; the context value is stored as an int and cast back to the enum.
        SingletonPAGGameScript.GameMode mode = SingletonPAGGameScript.GameMode.SongMode;
        SingletonScript<LoadingManager>.i.GetContext("Mode", delegate(object v)
        {
            mode = (SingletonPAGGameScript.GameMode)((int)v);
        });

        // The history button is allowed only in SongMode, and Update narrows this further every
        // frame.
        canShowHistory = (mode == SingletonPAGGameScript.GameMode.SongMode);
        Debug.Log("Can show history: " + canShowHistory);

        backButton.gameObject.SetActive(mode == SingletonPAGGameScript.GameMode.CameFromHistory);
        statsButton.gameObject.SetActive(mode == SingletonPAGGameScript.GameMode.SongMode);
        historyButton.gameObject.SetActive(canShowHistory);

        continueButton.gameObject.SetActive(mode == SingletonPAGGameScript.GameMode.LessonExerciseMode ||
                                            mode == SingletonPAGGameScript.GameMode.LessonSongMode);

        // These handlers are added on every Start and removed in OnDestroy.
        AudioRecorderManager.audioRecorderDidFinish += audioRecorderDidFinish;
        AudioRecorderManager.audioRecorderFailed += audioRecorderFailed;


        // Captures the button's starting play sprites before anything swaps them, so that
        // UpdateButtonState(true) can put them back later.
        playSpriteDown = previewRecordingButton.spriteState.pressedSprite;
        playSpriteUp = previewRecordingButton.image.sprite;

        previewRecordingButton.gameObject.SetActive(showRecordedStuff);

        // OR-ing keeps a hide request from SetupForMail, so the BuildMode flag can hide the button
        // but never bring it back.
        hideMailButton |= SingletonScript<BuildMode>.i.dordaTroResearchReports;
        mailButton.gameObject.SetActive(!hideMailButton);

        statusMessage = "No email sent yet. And iOS composer available: " + NativeCodeManager.isEmailAvailable();
        Debug.Log(statusMessage);
    }

    bool showRecordedStuff = false;
    bool canShowHistory = false;
    public void Update()
    {
        // Hides the history button while a fingering chart is open; this runs every frame and
        // overrides the value set in Start.
        historyButton.gameObject.SetActive(canShowHistory && SingletonScript<EchoScorePageManager>.i.fingeringChart == null);
    }

    void OnDestroy()
    {
        AudioRecorderManager.audioRecorderDidFinish -= audioRecorderDidFinish;
        AudioRecorderManager.audioRecorderFailed -= audioRecorderFailed;
    }

    /// <summary>
    /// Must run before SendEmailButton, because the email body and the send call both read
    /// songTitle and songSummaryTextReport.
    /// </summary>
    public void SetupForMail(string title, string report, bool hideMail)
    {
        songTitle = title;
        songSummaryTextReport = report;
        hideMailButton = hideMail;
    }


    public void TwitterButton()
    {
        SingletonScript<EchoScorePageManager>.i.TwitterButton();
    }


    public void PlayMenuTick()
    {
        SingletonScript<SoundEffectManager>.i.PlayMenuTick();
        InputManager.swallowInput = true;
    }

    /// <summary>
    /// Passing false shows the stop sprites while audio plays; passing true restores the play
    /// sprites captured in Start.
    /// </summary>
    public void UpdateButtonState(bool stopped)
    {
        // SpriteState is a struct, so this is a copy, and assigning it back at the end is what
        // applies the new pressed sprite.
        var spriteState = previewRecordingButton.spriteState;

        if (!stopped)
        {
            previewRecordingButton.image.sprite = stopSpriteUp;
            spriteState.pressedSprite = stopSpriteDown;
        }
        else
        {
            previewRecordingButton.image.sprite = playSpriteUp;
            spriteState.pressedSprite = playSpriteDown;
        }

        previewRecordingButton.spriteState = spriteState;
    }


    public void PreviewRecordingButton()
    {
        StartCoroutine(PreviewRecording());
    }

    public void audioRecorderDidFinish(string filePath)
    {
        Debug.Log("audioRecorderDidFinish event: " + filePath);
        statusMessage = "audioRecorderDidFinish event. Wrote successfully to: " + filePath;
        Debug.Log(statusMessage);
    }

    public void audioRecorderFailed(string error)
    {
        Debug.Log("audioRecorderFailed event: " + error);
        statusMessage = "audioRecorderFailed event: " + error;
        Debug.Log(statusMessage);
    }

    /// <summary>
    /// Static, so the latest recorder or email status message is shared by every instance.
    /// </summary>
    private static string statusMessage = "No email sent.";


    /// <summary>
    /// Captures the screen, waits for the file to appear, then hands it to the Android mail sender
    /// together with the title from SetupForMail.
    /// </summary>
    public IEnumerator RunScreenshotCoroutine(string emailBody)
    {
        string screenshotName = "TempScreenshot.png";

        Debug.Log(Time.time + " - Starting screenshot save to: " + screenshotName);
        // Waiting for the end of the frame lets the capture include the fully rendered UI.
        yield return new WaitForEndOfFrame();
        Debug.Log(Time.time + " - Capture called.");
        Application.CaptureScreenshot(screenshotName);
        Debug.Log(Time.time + " - Capture returned.");

        // Assumes the screenshot is written under persistentDataPath, and builds the path polled
        // below from it.
        string path = Application.persistentDataPath + "/" + screenshotName;

        // Polls once per frame for at most 300 frames, then continues and sends the mail whether
        // or not the file was found.
        int frame = 0;
        while (!File.Exists(path) && frame < 300)
        {//twice as long as it takes to write file if everything is going alright
            yield return new WaitForEndOfFrame();
            frame++;
        }

        yield return new WaitForEndOfFrame();
        Debug.Log(Time.time + " - Screenshot save done after frames: " + frame);

        FlurryAnalytics.logEvent("AndroidSendMailAttempt", false);
        SingletonScript<NativeCodeManager>.i.SendAndroidEmail(songTitle, emailBody, screenshotName);
    }


    public void SendEmailButton()
    {
        //Capture string...
        string instString = SingletonScript<BuildMode>.i.displayName;

        Dictionary<string,string> args = new Dictionary<string, string>();
        args["songTitle"] = songTitle;
        args["instrument"] = instString;
        FlurryAnalytics.logEventWithParameters("Mail Composer Opened", args, false);

        string bodyStr = "I just played " + songTitle + " on my " + instString + " using the PlayAlong " + instString +
                         " app!\nCheck out my score!\n\n"
                         + songSummaryTextReport
                         + "\n\nhttp://www.songapp.example/";


        StartCoroutine(RunScreenshotCoroutine(bodyStr));

    }


    /// <summary>
    /// Toggles playback: if audio is already playing it stops it, otherwise it loads and plays the
    /// saved recording.
    /// </summary>
    IEnumerator PreviewRecording()
    {
        Debug.Log("Preview recording");

        if (asrc.isPlaying)
        {
            StopSound();
        }
        else
        {

            UpdateButtonState(false);
            FlurryAnalytics.logEvent("Mail Play Preview", false);

            previewButtonString = "Loading...";
            Debug.Log(previewButtonString);

            string url = "file://" + Application.persistentDataPath + "/savedMailRecording.wav";

            WWW www = new WWW(url);

            Debug.Log("Preview URL: " + url + " with reported size: " + www.size);

            // Yields until the WWW load of the local file has finished.
            yield return www;

            previewButtonString = "Stop Playback";
            Debug.Log(previewButtonString);

            Debug.Log("Loading complete. " + www.isDone + " error: <" + www.error + ">");

            // On a load error the button goes back to the play sprite and nothing is played.
            if (!string.IsNullOrEmpty(www.error))
            {
                UpdateButtonState(true);
                yield break;
            }


            AudioClip clip = www.GetAudioClip(false, false, AudioType.AUDIOQUEUE);

            asrc.clip = clip;

            asrc.Play();
            Debug.Log("Playing: " + (clip == null ? " clip was null" : clip.length + " seconds"));

            // Schedules StopSound to run when the clip ends, so the button and label reset without
            // the user pressing stop.
            Invoke("StopSound", clip.length);
        }
    }


    /// <summary>
    /// Called both by the user's stop press and by the scheduled Invoke at the clip's end.
    /// </summary>
    public void StopSound()
    {
        asrc.Stop();
        UpdateButtonState(true);
        previewButtonString = DEFAULT_BUTTON_STRING;
        Debug.Log(previewButtonString);

        // Cancels any pending scheduled stop, so an Invoke left over from a playback the user
        // stopped early cannot cut off a later one.
        CancelInvoke("StopSound");
    }
}
