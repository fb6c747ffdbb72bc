using UnityEngine;

public static class AudioSourcex {

	public static void PlayClip(this AudioClip clip) {
		PlayClip(clip, 1f);
	}

	/// <summary>
	/// Plays clip once on a throwaway object that survives scene loads and is destroyed when the
	/// clip has finished. A null clip plays nothing.
	/// </summary>
	public static void PlayClip(this AudioClip clip, float pitch) {
		if (clip == null) {
			return;
		}
		GameObject go = new GameObject(clip.name + " Instantiation");
		AudioSource source = go.AddComponent<AudioSource>();
		source.clip = clip;
		source.pitch = pitch;
		source.Play();
		Object.DontDestroyOnLoad(go);
		Object.Destroy(go, clip.length / pitch + 0.2f);
	}
}
