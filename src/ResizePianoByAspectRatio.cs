/*
 * Scales the object's width by the camera aspect divided by 4:3. A 16:9 camera (about 1.778)
 * multiplies x by about 1.333.
 */
using UnityEngine;
 
public class ResizePianoByAspectRatio : MonoBehaviour
{
	void Start()
	{
		float aspectRatio = 1333.3334f/1000.0f;
		float currentAspect = Camera.main.aspect;
	    Debug.Log("currentAspect: " + currentAspect);
		
		Vector3 scale = transform.localScale;
	    scale.x *= (currentAspect/aspectRatio);
	    transform.localScale = scale;
    }
}
