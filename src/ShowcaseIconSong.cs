/*
 * Song variant of the showcase icon: the score display comes from the base class, and a tap opens
 * either the named scene or the echo game in song mode.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShowcaseIconSong : ShowcaseIcon
{
   

    protected override void Start()
    {
        base.Start();
    }

    public override void EndTouch(float duration)
    {
        Debug.Log(Time.time + " end touch");
        {
            if (InputManager.swallowInput)
                return;
            InputManager.swallowInput = true;

            Debug.Log(Time.time + ": Showcase song icon tapped: " + gameObject.name);
            // Unlike the base icon, there is no free-mode store check and no TabGame branch.
            if (sceneName == null || sceneName.Equals(string.Empty))
            {
                Dictionary<string, object> context = SingletonScript<LoadingManager>.i.CreateEchoGameSongContext(songName, SingletonPAGGameScript.GameMode.LessonSongMode);
                SingletonScript<LoadingManager>.i.PushScene("EchoGameScene", context);
            }
            else
                SingletonScript<LoadingManager>.i.PushScene(sceneName);

        }
    }
}
