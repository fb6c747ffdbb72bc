/*
 * Plays the tutorial movie on first launch, or whenever a comeFromButton context entry exists, and
 * records that it was seen. It then replaces the scene with one of three scenes, chosen by
 * scholastic mode and the BuildMode opening flag.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
 

public class PlayTutorialMovie : Script
{
    public string movieName;
	
    public IEnumerator Start()
    {
		Debug.Log("Starting movie: " + movieName + "!");
		
		
		bool comeFromButton = false;
		// The flag becomes true only if GetContext invokes this callback. The value it passes is
		// ignored.
		SingletonScript<LoadingManager>.i.GetContext("comeFromButton",(object v) => {
			comeFromButton = true;
		});
		if(comeFromButton || PlayerPrefs.GetInt("SeenTutorialVideo",0) == 0)
		{
			if(!Application.isEditor)
        	{
				Handheld.PlayFullScreenMovie(movieName, Color.black, FullScreenMovieControlMode.CancelOnInput);
			}
			else
			{
				yield return new WaitForSeconds(4.0f);
			}
			// The seen flag is set only after a playback or the editor wait, so later launches
			// skip the movie unless it was reached from the button.
			PlayerPrefs.SetInt("SeenTutorialVideo",1);
		}

		
		
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		
		if(SingletonScript<PersistManager>.i.scholasticMode)
		{	
			SingletonScript<LoadingManager>.i.ReplaceScene("InstrumentSelectionScroller",true);       
        }
        else
        {
			if(SingletonScript<BuildMode>.i.dordaTroOpening)
			{
				SingletonScript<LoadingManager>.i.ReplaceScene("DordaTro_Opening",true);       
       		}
        	else
        	{
				SingletonScript<LoadingManager>.i.ReplaceScene("PAG_Opening",true);        
        	}
        }

		
		
	}

	
	
}
