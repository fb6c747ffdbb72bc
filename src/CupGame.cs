/*
 * Runs a microphone game in which loud input plays a cup-filling animation forward, one cup
 * segment at a time, and quiet input rewinds it. currentCup picks the segment bounds from frame
 * numbers read at 60 per second. Reaching a segment's autofill point rings the bell and keeps
 * filling even while quiet. Reaching its end advances the cup and waits for a quiet reading. Going
 * quiet partway through marks the cup failed, so its bell skips LightNotes.
 */
using UnityEngine;

public class CupGame : MicrophoneGame
{
    public int pointsPerDing = 10;

    public GameObject cups;
    public GUISkin skin;
    public float microphone;
    public bool bellEnabled;
    public bool canWinOrLose;
    /// <summary>
    /// 0 to 2 picks the current segment; 3 means all cups are done.
    /// </summary>
    int currentCup;
    public int cup1Frame;
    public int cup2Frame;
    public int cup3Frame;

    public int cup1FrameEnd;
    public int cup2FrameEnd;
    public int cup3FrameEnd;
    Animation anim;
    AnimationState state;
    public bool haveStoppedSinceLastFill;
    public bool autoFilling;
    public bool waitForPause;
    public bool failedACup;

    public override void Start()
    {
        base.Start();
        anim = cups.GetComponent<Animation>();
        state = anim[anim.clip.name];
    }

    public override void ShowHelpDialog() {
        string msg = "Play your recorder until each cup is filled. Take a break between each cup.";
        SingletonDialog<MsgBox>.i.ShowOKMessage(msg);
    }

    public void DingBell()
    {

        if (SingletonScript<SoundEffectManager>.i.happyBellSound) AudioSourcex.PlayClip(SingletonScript<SoundEffectManager>.i.happyBellSound);
        LightNotes(NotesAwarded()+1);
    }
    public void DingBellNoPoints()
    {

        if (SingletonScript<SoundEffectManager>.i.happyBellSound) AudioSourcex.PlayClip(SingletonScript<SoundEffectManager>.i.happyBellSound);
    }

    /// <summary>
    /// Frames convert to seconds at 60 per second, so frame 120 is 2 s.
    /// </summary>
    public float ReachedAutofillTime() {
        if (currentCup == 0) {
            return cup1FrameEnd / 60f;
        }
        else if (currentCup == 1) {
            return cup2FrameEnd / 60f;
        }
        else {
            return cup3FrameEnd / 60f;
        }
    }

    public float LastCupTimeReached() {
        if (currentCup == 0) {
            return cup1Frame / 60f;
        }
        else if (currentCup == 1) {
            return cup2Frame / 60f;
        }
        else {
            return cup3Frame / 60f;
        }
    }

    public float NextCupTime() {
        if (currentCup == 0) {
            return cup2Frame / 60f;
        }
        else if (currentCup == 1) {
            return cup3Frame / 60f;
        }
        else {
            // The third cup's segment runs to the end of the clip.
            return state.length;
        }
    }

    public override void SetDB(float power)
    {
        microphone = power;
        // Readings above -20 count as playing, and an autofill in progress keeps filling
        // regardless of volume.
        if (power > -20f || autoFilling)
        {
            if (waitForPause) {
                return;
            }
            anim.Play();
            state.speed = 1;
            float nextCupTime = NextCupTime();
            // Clamping keeps playback inside the current cup's segment.
            state.time = Mathf.Clamp(state.time, LastCupTimeReached(), nextCupTime);
            if (state.time >= ReachedAutofillTime() && !autoFilling) {
                autoFilling = true;
                if (failedACup) {
                    DingBellNoPoints();
                }else{
                    DingBell();
                }
            }
            // Within 0.1 s of the segment end the cup counts as full: playback snaps to the end,
            // stops, and waits for a pause.
            if (state.time >= nextCupTime - 0.1f) {
                currentCup++;
                state.time = nextCupTime;
                waitForPause = true;
                failedACup = false;
                autoFilling = false;
                Debug.Log("Waiting and unfailing.");
                anim.Stop();
            }
        }
        else
        {
            if(waitForPause)
            {
                Debug.Log("Pause detected, releasing");
                waitForPause = false;
            }
            // Going quiet more than 0.05 s past the segment start marks this cup failed.
            if (state.time > LastCupTimeReached() + 0.05f && !failedACup) {
                Debug.Log("failed cup detected");
                failedACup = true;
            }

            anim.Play();
            state.speed = -1;
            // Rewinding stops at the segment start, so earlier cups never drain.
            state.time = Mathf.Clamp(state.time, LastCupTimeReached(), NextCupTime());
        }

        if (canWinOrLose) {
            // After the third cup the game ends with a third for each cup filled without failing,
            // but only if winning is enabled.
            if (currentCup >= 3) {
                WinGame(NotesAwarded()/3f, "CupGameScore");
            }
        }
    }

    /// <summary>
    /// Only SetDB drives this game; power readings are ignored.
    /// </summary>
    public override void SetPower(float f) { }

    public override void DrawGUI()
    {
        GUI.skin = skin;

        ScalableUI.ScaleGUIToCenter();
        DrawHelpButton();
        if (GUI.Button(new Rect(716, 657, 280, 101), "Continue"))
        { WinGame(NotesAwarded()/3f, "CupGameScore"); }
    }
}
