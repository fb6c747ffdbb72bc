/*
 * Holds shared sound clips that other scripts play directly. PlayMenuTick passes a random value
 * between 0.9 and 1.1 with each tick, so repeated ticks vary.
 */
using UnityEngine;
 
public class SoundEffectManager : SingletonScript<SoundEffectManager>
{
	public AudioClip menuTick, menuIn, menuOut, menuExit, menuDeny;
	
	public AudioClip winSound;
	public AudioClip loseSound;
	public AudioClip happyBellSound;
	public AudioClip levelUpSound;
	public AudioClip TickBambooHi;
	
	public AudioClip cheer;
	
	public void PlayMenuTick()
	{
		// An unassigned tick clip makes the call do nothing.
		if(menuTick)
		{
			AudioSourcex.PlayClip(menuTick,Random.Range(0.9f,1.1f));
		}
	}
}
