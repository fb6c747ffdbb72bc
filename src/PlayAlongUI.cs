/*
 * Plays the menu tick sound and sets InputManager.swallowInput.
 */
using UnityEngine;

public class PlayAlongUI : SingletonScript<PlayAlongUI>
{
    public void PlayMenuTick()
    {
        SingletonScript<SoundEffectManager>.i.PlayMenuTick();
        InputManager.swallowInput = true;
    }
}
