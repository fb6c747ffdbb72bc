using UnityEngine;

/// <summary>
/// Scales this object's share of the lightmap when CreateLightmapUVs packs it: its square's side is
/// its bounding box's diagonal times bias.
/// </summary>
public class LightmapSizeBias : MonoBehaviour {
	public float bias = 1;
}
