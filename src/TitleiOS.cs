/*
 * A title screen that draws a splash texture fitted to the base height and a spinner in the
 * bottom-right corner that turns 270 degrees per second. On Start it sets the first-launch flag
 * and loads the dressing room scene asynchronously, after a three-second wait that happens only in
 * the editor.
 */
using UnityEngine;
 
class TitleiOS : ScalableUI
{
	
	public void OnGUI()
	{
        ScalableUI.ScaleGUIToCenter();
        Texture2D tex = SingletonScript<BuildMode>.i.extraSplashAsset;
        
        float h = baseHeight;
        float h2 = baseHeight / tex.height;
        
        float w = h2 * tex.width;
        
        GUI.DrawTexture(new Rect(-(w-baseWidth)/2,0,w,h),tex);
		const float baseSize = 90;
		
        float padding = 5;
        // The spinner's centre sits 95 units times Scale() in from the right and bottom screen
        // edges.
        float s = (baseSize + padding) * Scale();
		
		// This matrix replaces the one set by ScaleGUIToCenter, so the spinner is placed in raw
		// screen pixels and scaled by Scale() itself.
		GUI.matrix = 
					Matrix4x4.TRS(new Vector3(Screen.width - s, Screen.height - s), 
					Quaternion.Euler(new Vector3(0,0,Time.time*270)), Vector3.one*Scale());
		GUI.DrawTexture(new Rect(-baseSize/2,-baseSize/2,baseSize,baseSize),SingletonScript<LoadingManager>.i.spinner);
	}
	
	public void Start()
	{
		StartCoroutine("DoThing");
	}
	
	public System.Collections.IEnumerator DoThing()
	{
		if(Application.isEditor)
		{
			yield return new WaitForSeconds(3);
		}
	    PlayerPrefs.SetInt("ComingFromFirstLaunch",1);
		SingletonScript<LoadingManager>.i.ReplaceSceneAsync(SingletonScript<BuildMode>.i.DressingRoomScene());
	}
}
