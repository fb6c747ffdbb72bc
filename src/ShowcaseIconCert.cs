/*
 * Certificate variant of the showcase icon: its image shows whether the lesson's certificate was
 * earned, and a tap opens that lesson's conclusion scene.
 */
using UnityEngine;

public class ShowcaseIconCert : ShowcaseIcon
{
    public int lessonNumber;

    protected override void Start()
    {
        Texture tex = GetComponent<Renderer>().material.mainTexture;
        base.Start();

        GetComponent<Renderer>().material.mainTexture = tex;
        
        // Any saved value other than -1 counts as earned and picks image 1; lesson 0 reads
        // "EarnedCert", and every other number reads "EarnedCert2".
        int index = PlayerPrefs.GetInt(lessonNumber == 0 ? "EarnedCert" : "EarnedCert2", -1) != -1 ? 1 : 0;
        GetComponent<Renderer>().material.mainTexture = imageForPoints[index];
    }

    public override void EndTouch(float duration)
    {
        {
            if (InputManager.swallowInput)
                return;
            InputManager.swallowInput = true;
			
            Debug.Log(Time.time + ": Showcase cert icon tapped: " + gameObject.name);
            
            // There is no store check here, and numbers other than 0 and 2 open nothing.
            if (lessonNumber == 0)
                SingletonScript<LoadingManager>.i.ReplaceScene("LessonL00_Conclusion", true);
            else if (lessonNumber == 2)
                SingletonScript<LoadingManager>.i.ReplaceScene("LessonL02_Conclusion", true);

        }
    }
}
