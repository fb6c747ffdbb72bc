using UnityEngine;

public class FadeAudioSource : MonoBehaviour {
	public bool isFading;
	public AudioSource sauce;
	// loses fadeRate units of volume per second while fading.
	public float fadeRate = 3.0f;

	// Use this for initialization
	void Start () 
	{
		sauce = GetComponent<AudioSource>();
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(isFading && sauce != null)
		{
			// reduce the volume of this audio source
			sauce.volume = Mathf.Max(0, sauce.volume - (Time.deltaTime * fadeRate));
		}
		// Runs whether or not fading is on, so a source that starts at volume 0 also gets
		// destroyed.
		if(sauce != null && sauce.volume <= 0)
		{
			// Runs every frame until the object goes, asking for destruction each time.
			Destroy(this.gameObject, 0.2f);
		}
	}
}
