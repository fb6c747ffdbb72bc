/*
 * Draws the showcase wall with immediate-mode GUI and makes it follow the horizontal scroll, which
 * is saved in and restored from PlayerPrefs. Start reads two context flags: one shows a
 * certificate hint dialog, the other plays an intro clip and then moves to a lesson scene. OnGUI
 * draws either a reset-confirmation dialog or the normal header, back, leaderboard and reset
 * buttons. Only the back button and the header remain while the main menu is less than half open.
 */
using UnityEngine;
using System.Collections.Generic;

public class WallUI : ScalableUI
{

    public Rect pointsRect;
    public Rect resetRect;
    public Rect resetDialogRect;
    public Rect resetDialogLabelRect;
    public Rect resetDialogResetRect;
    public Rect resetDialogCancelRect;
    /// <summary>
    /// Switches OnGUI between the reset-confirmation dialog and the normal view.
    /// </summary>
    bool showResetDialog = false;

    public GUISkin skin;

    /// <summary>
    /// The wall's world position before any scroll, which LateUpdate offsets from each frame.
    /// </summary>
    Vector3 startPos;

    /// <summary>
    /// Set while the intro clip flow runs; OnGUI draws nothing while it is true.
    /// </summary>
    protected bool playSpecialClip;
    public AudioSource specialAudioClipForIntro;
    public AudioClip boyAudio;
    public AudioClip girlAudio;

    /// <summary>
    /// Stores the horizontal scroll under the same key that Start reads back.
    /// </summary>
    protected void SaveContext()
    {
        PlayerPrefs.SetFloat("ShowcaseScrollX", SingletonScript<FullPageScrollManager>.i.scrollPos.x);
    }

    public void Start()
    {
        LessonManager.EndLessonMode();//clear excess state when hitting the top

        SingletonScript<MainMenuManager>.i.FadeInNow();
        startPos = transform.position;

        float scrollX = PlayerPrefs.GetFloat("ShowcaseScrollX", 0f);
        // Restores only x; vertical scroll always starts at 0.
        SingletonScript<FullPageScrollManager>.i.scrollPos = new Vector2(scrollX, 0);

        bool ShowDialog = false;
        SingletonScript<LoadingManager>.i.GetContext("ShowDialog", delegate(object v)
            {
                ShowDialog = true;
            });

        if (ShowDialog)
        {
            string msg = "To earn your certificate, complete all of the activities in the showcase, then click on the certificate icon.";
            SingletonDialog<MsgBox>.i.ShowOKMessage(msg);
        }

        playSpecialClip = false;
        SingletonScript<LoadingManager>.i.GetContext("PlaySpecialClip", delegate(object v)
            {
                playSpecialClip = true;
            });

        if (playSpecialClip)
        {
            // The clip is picked by isMale, and the scene change waits for the clip length plus 3
            // seconds; for example, a 12-second clip gives 15 seconds.
            specialAudioClipForIntro.clip = SingletonScript<NativeCodeManager>.i.isMale ? boyAudio : girlAudio;
            specialAudioClipForIntro.Play();
            AddDelayed(specialAudioClipForIntro.clip.length + 3, delegate()
                { 
                    SingletonScript<LoadingManager>.i.ReplaceScene("LessonL02_030C", null, true);
                });
        }

        Debug.Log("ShowDialog: " + ShowDialog + " playSpecialClip: " + playSpecialClip);
    }

    public void PushEchoGameSong(string songFileName)
    {
        Dictionary<string, object> ctx = SingletonScript<LoadingManager>.i.CreateEchoGameSongContext(songFileName,
            SingletonPAGGameScript.GameMode.SongMode);
        SingletonScript<LoadingManager>.i.PushScene("EchoGameScene", ctx);
    }


    /// <summary>
    /// Converts the start position to screen space, adds the scroll offset in pixels, and converts
    /// back. The screen depth is kept, so the wall shifts in the plane of the screen.
    /// </summary>
    public void LateUpdate()
    {
        Vector3 scrollPos = SingletonScript<FullPageScrollManager>.i.scrollPos;
        transform.position = Camera.main.ScreenToWorldPoint(Camera.main.WorldToScreenPoint(startPos) + scrollPos);
    }

    protected void OnGUI()
    {
        GUI.depth = 400;
        GUI.skin = skin;
        ScaleGUIToCenter();

        // While the intro clip plays or a message box is up, nothing is drawn and input is
        // swallowed.
        if (playSpecialClip || SingletonDialog<MsgBox>.i.isOn)
        {
            InputManager.swallowInput = true;
            return;
        }

        if (showResetDialog)
        {
            GUI.Box(resetDialogRect, string.Empty);
            GUI.Label(resetDialogLabelRect, "Are you sure you want to permanently reset all data?");


            // Both buttons are checked in the same pass, Cancel first.
            if (GUI.Button(resetDialogCancelRect, "Cancel"))
            {
                InputManager.swallowInput = true;
                showResetDialog = false;

            }

            if (GUI.Button(resetDialogResetRect, "Reset Data"))
            {
                InputManager.swallowInput = true;
                SingletonScript<NativeCodeManager>.i.ResetData();
                // After the data reset, it loads the title scene directly instead of popping back.
                Application.LoadLevel(SingletonScript<BuildMode>.i.TitleScene());

            }
        }
        else
        {
            Rect noteRect = new Rect(298, -50, 410, 178);
            GUI.Box(noteRect, string.Empty);
            const float gcWidth = 410f;
            // Centers the title; for example, with a baseWidth of 1024 the 410-wide label starts
            // at x = 307.
            GUI.Label(new Rect((baseWidth - gcWidth) / 2f, 4, gcWidth, 115f), "Showcase", "bigCenteredText");

            if (GUI.Button(new Rect(20, 40, 225, 80), "Back"))
            {
                Debug.Log("Back button.");
                InputManager.swallowInput = true;

                SingletonScript<LoadingManager>.i.PopScene();
            }

            // Everything below the back button waits until the main menu is at least half open.
            if (SingletonScript<MainMenuManager>.i.MenuOpenAmount() < .5f) return;


            if (!SingletonScript<BuildMode>.i.useSubduedColors)

            {
                // Places the leaderboard icon 15 units right of the title; with the example above,
                // at x = 732.
                if (GUI.Button(new Rect((baseWidth - gcWidth) / 2f + gcWidth + 15, 8, 110, 110), string.Empty, "GameCenterIcon"))
                {
                    FlurryAnalytics.logEvent("GameCenterLeaderboardShowcase", false);
                    SingletonScript<GameCenterManager>.i.ShowLeaderboardUI();
                }
            }

            if (GUI.Button(resetRect, "Reset Game"))
            {
                InputManager.swallowInput = true;
                showResetDialog = true;
            }
        }

    }

    /// <summary>
    /// Returns the texture at index i; an index outside the arguments throws
    /// IndexOutOfRangeException.
    /// </summary>
    public Texture2D PickTex(int i, params Texture2D[] texes)
    {
        return texes[i];
    }
}
