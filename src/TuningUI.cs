/*
 * Leaves the tuning screen. In lesson mode it goes on to the next lesson scene; otherwise it
 * returns to the previous scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class TuningUI : SingletonScript<TuningUI>
{

    public Slider debugSlider;
    public Slider additiveFactorSlider;

    public void Done()
    {
        if (LessonManager.InLessonMode())
        {
            LessonManager.RunNextLessonScene();
            return;
        }

        SingletonScript<LoadingManager>.i.PopScene();
    }

    public void PlayMenuTick()
    {
        InputManager.swallowInput = true;
    }
}
