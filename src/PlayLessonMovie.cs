/*
 * Plays a lesson movie full-screen on a device, or waits four seconds in the editor. It then picks
 * one of three follow-ups: show an end screen and record a score, pop the scene, or run the next
 * lesson. Its OnGUI overlay shows the scene name in debug mode and, in the editor, a note that
 * movies only play on the device.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
 

public class PlayLessonMovie : Script
{
	public string unlockWhenDone;
    public string movieName;
    public bool popWhenDone;
    public GameObject showEndScreen;
	
    public IEnumerator Start()
    {
		Debug.Log("Starting movie: " + movieName + "!");
		if(!Application.isEditor)
    	{
			Handheld.PlayFullScreenMovie(movieName, Color.black, FullScreenMovieControlMode.CancelOnInput);
		}
		else
		{
			yield return new WaitForSeconds(4.0f);
		}
		
		// Waits three frames after playback before any follow-up step runs.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		if(showEndScreen)
		{
			GameObject go = Instantiate(showEndScreen,Vector3.zero,Quaternion.identity) as GameObject;
			EndGameUI eg = go.GetComponent<EndGameUI>();
			
			// The unlock flag is written only for a key that is neither empty nor null.
			if(unlockWhenDone != string.Empty && unlockWhenDone != null)
			{
				PlayerPrefs.SetInt(unlockWhenDone, 1); 
			}
			
			eg.Setup(3.0f);
			string scoreSaveString = Application.loadedLevelName;
			
			// The saved score for this scene is raised to at least 3 and never lowered: an old
			// score of 2 becomes 3, while an old score of 5 stays 5.
			int oldScore = PlayerPrefs.GetInt(scoreSaveString,0);
			PlayerPrefs.SetInt(scoreSaveString, Mathf.Max(oldScore,3));
		}
		else if(popWhenDone)
		{
			SingletonScript<LoadingManager>.i.PopScene();
		}
		else
		{
			LessonManager.RunNextLessonScene();
		}
	}
	
	public void OnGUI()
	{
		GUI.skin = SingletonScript<MainMenuManager>.i.skin;
		ScalableUI.ScaleGUIToCenter();
    	if(NativeCodeManager.DEBUG_MODE)
		{
			GUI.Label(new Rect(5,5,600,100),"[Debug] " + Application.loadedLevelName, "Font78");
		}
		
		if(Application.isEditor)
		{
			GUI.Label(new Rect(5,300,1000,200),"Movies cannot be played in the editor, but will play normally on the device.","Font45");
		}
			
	}
	
	
}
