using UnityEngine;

public static class Mathfx {

	/// <summary>
	/// Lerp from start to end eased in and out (smoothstep); exactly start at 0 and end at 1.
	/// </summary>
	public static float Hermite(float start, float end, float value) {
		float t = Mathf.Clamp01(value * value * (3f - 2f * value));
		return start * (1f - t) + end * t;
	}
}
