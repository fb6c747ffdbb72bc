/*
 * Shows a full-screen image, hides the loading indicator on Start, and after 0.7 seconds accepts a
 * key press or touch. The input schedules the next scene 0.2 seconds later. Once showAd is
 * cleared, the image fades at twice the frame time per frame, going from fully shown to clear in
 * about half a second.
 */
using UnityEngine;
 
class SpecialFullScreenAd : ScalableUI
{
	   public Texture2D advert;
    
    private float t = 0f;
    
    private float alpha = 1.0f;
    
    
    public bool showAd = true;
    
    public void Start()
    {
        SingletonScript<LoadingManager>.i.showLoadingIndicator = false;
        t = 0f;
    }
    
    public void Update()
    {
        t += Time.deltaTime;
        // Input during the first 0.7 seconds is ignored.
        if(t > 0.7f)
        {
            // A touch held over several frames schedules Next only once.
            if((Input.anyKeyDown || Input.touches.Length > 0) && !IsInvoking("Next"))
            {
                Invoke("Next", 0.2f); 
            }
        }
    }
    
    public void OnGUI()
    {
        if(showAd)
		{
			alpha = 1.0f;	
		}
		else
		{
			alpha = Mathf.Clamp01(alpha - Time.deltaTime*2.0f);
		}
		
		if(alpha >0)
		{
			GUI.color = new Color(1,1,1,alpha);
			ScalableUI.ScaleGUIToCenter(); 
			Texture2D tex = advert;
	        
	        float h = baseHeight;
	        // The texture keeps its aspect ratio at the base height. The negative x offset centres
	        // an image wider than baseWidth, so it overhangs equally on both sides.
	        float h2 = baseHeight / tex.height;
	        
	        float w = h2 * tex.width;
	        
	        GUI.DrawTexture(new Rect(-(w-baseWidth)/2,0,w,h),tex);
        
        }
        GUI.color = Color.white;
    }
    
    public void Next()
    {
        // The next scene depends only on the BuildMode opening flag.
        if(SingletonScript<BuildMode>.i.dordaTroOpening)
        {
            SingletonScript<LoadingManager>.i.ReplaceScene("SongScroller",true);       
        }
        else
        {
            SingletonScript<LoadingManager>.i.ReplaceScene("PAG_Opening",true);        
        }
    }
}
