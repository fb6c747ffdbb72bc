/*
 * Registers this object's Animation component with the lesson audio player when the object starts.
 */
using UnityEngine;

class ExtraAnimatedLessonObject : Script
{
    public void Start()
    {
        SingletonScript<LessonAudioPlayer>.i.AddAnimation(GetComponent<Animation>());
    }
}
