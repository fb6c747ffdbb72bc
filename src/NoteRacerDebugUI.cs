/*
 * Runs a debug panel whose sliders and text appear only when NativeCodeManager's cheat-mode flag
 * is set. Start seeds the sliders and PitchThresholdManager's thresholds from BuildMode. Done
 * leaves the scene, either advancing the lesson or popping the loading stack.
 */
using UnityEngine;
using UnityEngine.UI;

public class NoteRacerDebugUI : SingletonScript<NoteRacerDebugUI>
{
    public Slider thresholdSlider;
    public Slider minThresholdSlider;
    public Slider playDurationSlider;
    public Text debugText;
    
    public void Done()
    {
        if (LessonManager.InLessonMode())
            LessonManager.RunNextLessonScene();
        else
            SingletonScript<LoadingManager>.i.PopScene();
    }
    
    public void Start ()
    {
        debugText.gameObject.SetActive(SingletonScript<NativeCodeManager>.i.showCheatModeButton);
        thresholdSlider.gameObject.SetActive(SingletonScript<NativeCodeManager>.i.showCheatModeButton);
        // The duration slider is optional, so it is null-checked both here and when its value is
        // set.
        if (playDurationSlider)
            playDurationSlider.gameObject.SetActive(SingletonScript<NativeCodeManager>.i.showCheatModeButton);
        minThresholdSlider.gameObject.SetActive(SingletonScript<NativeCodeManager>.i.showCheatModeButton);
        float androidDeviceListeningThreshold = SingletonScript<BuildMode>.i.androidDeviceListeningThreshold;
        float androidDeviceLlisteningMinFactorThreshold = SingletonScript<BuildMode>.i.androidDeviceLlisteningMinFactorThreshold;
        // In C# a chained assignment yields the assigned value, so the manager gets the BuildMode
        // value itself, not the slider's value after any clamping.
        SingletonScript<PitchThresholdManager>.i.threshold = thresholdSlider.value = androidDeviceListeningThreshold;
        SingletonScript<PitchThresholdManager>.i.threshMinFactor = minThresholdSlider.value = androidDeviceLlisteningMinFactorThreshold;
        if (playDurationSlider)
            playDurationSlider.value = 0.3f;
    }
    
    public void PlayMenuTick()
    {
        // Only raises the shared static flag; nothing in this class clears it.
        InputManager.swallowInput = true;
    }
    

}
