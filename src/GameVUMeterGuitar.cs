/*
 * Drives a needle and a bar equalizer from the VU meter detection singleton. Each UpdateGame reads
 * the loudest peak volume, scales it linearly and then by a power, and turns the result into a Z
 * rotation for the needle pivot. DrawGUI draws a help button and a Continue button that runs the
 * next lesson scene or pops the current scene. It also draws one column of stacked coloured boxes
 * for each entry of the detector's volume array, taller for louder entries on a log scale. In
 * debug mode, sliders tune the pitch threshold and these display settings live, and disabling the
 * component resets the native audio session category.
 */
using UnityEngine;

public class GameVUMeterGuitar : BaseGame {

    public GUISkin skin;
       public Transform needlePivot;
    public float microphone;
    float rot;

    public Texture2D box;

    public float logBase = 5f;
    public float needleLinearMult = 1f;
    public float needleExpMult = 1f;
    public float clampHighSide = 50f;

    public float equalizerXStart = 50f;
    public float barWidth = 20f;
    public float volumePerBar = 10f;

    public override void BeginFromStart() {}

    public override void UpdateGame() {
        float input = SingletonScript<VUMeterDetectionManager>.i.loudestPeak.volume;
        input *= needleLinearMult;
        // The power is applied after the linear multiply, so exponents below 1 lift quiet inputs
        // between 0 and 1 and exponents above 1 push them down.
        input = Mathf.Pow(input, needleExpMult);
        // Input 0 points the needle at +50 degrees, and each unit of input swings it 100 degrees
        // the other way: input 0.5 gives 0 and input 1 gives -50.
        rot = input * -100f + 50f;
        // Only the positive side is capped, so a clampHighSide below 50 becomes the rest position,
        // while input above 1 can still go past -50.
        rot = Mathf.Min(clampHighSide, rot);
        needlePivot.rotation = Quaternion.Euler(0, 0, rot);
    }

    public override void ShowHelpDialog() {
        string helpText = "Strum your guitar and get the needle to move.";
        SingletonDialog<MsgBox>.i.ShowOKMessage(helpText);
    }
    
    void OnDisable()
    {
        NativeCodeManager.ResetAudioSessionCategory();
    }

    public override void DrawHelpButton() {
        float bigHelpButtonSize = 80f;
        if( Button(new Rect(ScalableUI.baseWidth - bigHelpButtonSize - 5f, 5f, bigHelpButtonSize, bigHelpButtonSize), "?", (GUIStyle)null, false) ) {
            ConsiderShowingHelpDialogAndVO();
        }
    }

    public override void DrawGUI() {
        GUI.skin = skin;
        // Scaling comes first, so the fixed rects below, such as the Continue button, are laid out
        // in ScalableUI base units.
        ScalableUI.ScaleGUIToCenter();
        DrawHelpButton();

        if (GUI.Button(new Rect(716, 657, 280, 101), "Continue")) {
            if (LessonManager.InLessonMode()) {
                LessonManager.RunNextLessonScene();
            } else {
                SingletonScript<LoadingManager>.i.PopScene();
            }
        }

        for (int i = 0; i < SingletonScript<VUMeterDetectionManager>.i.volumes.Length; i++)
        {
            float x = equalizerXStart + (i * barWidth);
            float volume = SingletonScript<VUMeterDetectionManager>.i.volumes[i];

            float cur = 0;
            // Volumes below 1 give a negative log and draw no segment, and a volume of exactly 1
            // draws one segment.
            float logarithmicBar = Mathf.Log(volume, logBase);
            // Draws one segment per volumePerBar step from 0 up to the log, so volumePerBar must
            // stay positive. With volumePerBar 1 and a log of 3, steps 0 and 1 draw green, steps 2
            // and 3 draw yellow, and steps above 4 would draw red.
            for (float logarithmicBarMax = 0; logarithmicBarMax <= logarithmicBar; logarithmicBarMax += volumePerBar) {
                if (logarithmicBarMax > volumePerBar * 4f) {
                    GUI.color = Color.red;
                } else if (logarithmicBarMax > volumePerBar * 1f) {
                    GUI.color = Color.yellow;
                } else {
                    GUI.color = Color.green;
                }
                // Each segment is 3/5 of barWidth tall, which is 12 for a width of 20, and the
                // segments stack upward from the bottom edge.
                float scaledBarWidth = (barWidth * 3f/5);
                cur += scaledBarWidth;
                GUI.DrawTexture(new Rect(x, ScalableUI.baseHeight - cur, barWidth, scaledBarWidth), box);
            }
        }
        // Resets the tint left by the last segment so that later GUI draws come out uncoloured.
        GUI.color = Color.white;
        if (NativeCodeManager.DEBUG_MODE) {
            GUI.Label(new Rect(400, 720, 450, 150), "VU input: " + SingletonScript<VUMeterDetectionManager>.i.loudestPeak.volume);
            SingletonScript<PitchThresholdManager>.i.threshold = GUI.HorizontalSlider(new Rect(10, 10, 420, 40), SingletonScript<PitchThresholdManager>.i.threshold, 0, 2);
            GUI.Label(new Rect(440, 10, 400, 40), string.Format("Thresh: {0:0.00}", SingletonScript<PitchThresholdManager>.i.threshold), "Font25LeftTop");

            volumePerBar = GUI.HorizontalSlider(new Rect(10, 40, 420, 40), volumePerBar, 0.0025f, 1f);
            GUI.Label(new Rect(440, 40, 400, 40), string.Format("volumePerBar: {0:0.00}", volumePerBar), "Font25LeftTop");

            // A base of 1 would make every log infinite and the segment loop above endless.
            logBase = GUI.HorizontalSlider(new Rect(10, 70, 420, 40), logBase, 1.1f, 50);
            GUI.Label(new Rect(440, 70, 400, 40), string.Format("Logarithmic base scale: {0:0.00}", logBase), "Font25LeftTop");

            needleLinearMult = GUI.HorizontalSlider(new Rect(10, 600, 420, 40), needleLinearMult, 0.5f, 4);
            GUI.Label(new Rect(440, 600, 400, 40), string.Format("Linear Needle Mult: {0:0.00}", needleLinearMult), "Font25LeftTop");

            needleExpMult = GUI.HorizontalSlider(new Rect(10, 640, 420, 40), needleExpMult, .2f, 5f);
            GUI.Label(new Rect(440, 640, 400, 40), string.Format("Logarithmic base scale: {0:0.00}", needleExpMult), "Font25LeftTop");

            clampHighSide = GUI.HorizontalSlider(new Rect(10, 680, 420, 40), clampHighSide, 40, 80);
            GUI.Label(new Rect(440, 680, 400, 40), string.Format("Clamp Right Side At: {0:0.00}", clampHighSide), "Font25LeftTop");
        }
    }
}
