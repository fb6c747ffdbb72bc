/*
 * Shows a lesson activity icon whose texture and fill bar follow the best saved score, and opens
 * the matching scene when tapped. Start sizes a hit box from the renderer bounds, reads the scores
 * from PlayerPrefs and picks the image. clickedAtPoint and the editor gizmo both use that box.
 * EndTouch claims the shared swallowInput flag, sends free users to the store when the icon is
 * blocked, and chooses a scene from sceneName and songName.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShowcaseIcon : Touchable
{
    public Texture2D[] imageForPoints;

    public string scoreKey;

    public ChordGameManager.ChordGameMode chordGameMode;

    public string songName;

    public string sceneName;

    /// <summary>
    /// Hit-box size in world units; it stays 20 until Start replaces it.
    /// </summary>
    private float w = 20, h = 20;
	public bool blockedInFreeMode = true;

    public Renderer full;

    public Transform fullPivot;

    public float score;

    protected override void Start()
    {
        base.Start();

        Vector2 extents = GetComponent<Renderer>().bounds.extents;
        // The extents go in with w = 0, so the camera matrix only rotates and scales them and its
        // translation is ignored.
        Vector2 pointCalc = Camera.main.cameraToWorldMatrix * (new Vector4(extents.x, extents.y, 0, 0));

        w = pointCalc.x*2;
        h = pointCalc.y*2;
        
        // Takes the best of the per-icon key and the song's own key, and a missing key reads as 0.
        // Tab songs use the "TabGameFloat-" prefix, and every other scene uses "EchoGame-".
        if (sceneName.Equals("TabGame"))
            score = Mathf.Max( PlayerPrefs.GetFloat(scoreKey, 0),PlayerPrefs.GetFloat("TabGameFloat-"+songName));
        else
            score = Mathf.Max( PlayerPrefs.GetFloat(scoreKey, 0),PlayerPrefs.GetFloat("EchoGame-"+songName));
        
        // The score, clamped to 0..1, is spread over the images, so the last image shows only at a
        // full score of 1; with two images, any score below 1 shows the first.
        score = Mathf.Clamp01(score);
        if (imageForPoints.Length > 0)
        {
            // With three images, a score of 0.7 gives (int)(0.7 * 2) = 1, the middle image.
            int index = (int)(score * (imageForPoints.Length - 1));
            if (index >= imageForPoints.Length)
                index = imageForPoints.Length - 1;

            GetComponent<Renderer>().material.mainTexture = imageForPoints[index];
        }

        if (full != null)
        {
            // Reading Renderer.material gives this renderer its own material instance, so the
            // scale change below affects only this bar.
            full.material = full.material;
            // A score of 0.5 shows half the texture and halves the pivot's x scale; fullPivot must
            // be assigned whenever full is.
            full.material.mainTextureScale = new Vector2(score, 1);
            fullPivot.localScale = new Vector3(score, 1, 1);
        }
    }

    public override bool clickedAtPoint(Vector3 p)
    {
        // The rectangle is centred on the icon's x and y, and the z of p is ignored.
        Rect r = new Rect(transform.position.x + -w / 2.0f, transform.position.y + -h / 2.0f, w, h);
        return r.Contains(p);
    }

    protected void OnDrawGizmos()
    {

        Gizmos.color = Color.blue;
        Rect r = new Rect(-w / 2.0f , -h / 2.0f , w, h);
        Gizmos.DrawWireCube(r.center + new Vector2(transform.position.x, transform.position.y), new Vector3(r.width, r.height, 1));
    }



    public override void EndTouch(float duration)
    {
        Debug.Log( Time.time +" end touch" );
        
        {
            // The first touch handler to set swallowInput wins, and this method never clears it.
            if (InputManager.swallowInput)
                return;
            InputManager.swallowInput = true;

            Debug.Log(Time.time + ": Showcase icon tapped: " + gameObject.name);
			if(blockedInFreeMode && !SingletonScript<NativeCodeManager>.i.purchaseLessonContent)
			{
				SingletonScript<LoadingManager>.i.PushScene("StoreLessons");
				return;
			}
			
            if( sceneName.Equals("ChordGame"))
            {
                Dictionary <string,object> context = SingletonScript<LoadingManager>.i.CreateContext( "Mode", chordGameMode);
                SingletonScript<LoadingManager>.i.PushScene("ChordGame", context);
                
            }
            else if (sceneName.Equals("TabGame"))
            {
                // A TabGame icon without a song does nothing beyond swallowing input.
                if (songName == null || songName.Equals(string.Empty)) return;
                Dictionary<string, object> context = SingletonScript<LoadingManager>.i.CreateEchoGameSongContext(
					songName, SingletonPAGGameScript.GameMode.LessonExerciseMode);
                SingletonScript<LoadingManager>.i.PushScene("GuitarTabPAG", context);
            }
            else
            {
                // An empty sceneName makes the icon launch the echo game for songName in exercise
                // mode.
                if (sceneName == null || sceneName.Equals(string.Empty))
                {
                    if (songName == null || songName.Equals(string.Empty)) return;
                    Dictionary<string, object> context = SingletonScript<LoadingManager>.i.CreateEchoGameSongContext(
                        songName, SingletonPAGGameScript.GameMode.LessonExerciseMode);
                    SingletonScript<LoadingManager>.i.PushScene("EchoGameScene", context);
                }
                else
                    SingletonScript<LoadingManager>.i.PushScene(sceneName);
            }
        }
    }
}
