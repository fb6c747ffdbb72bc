using UnityEngine;

public static class Matrix4x4x {

	/// <summary>
	/// Scales by scale about origin instead of about zero.
	/// </summary>
	public static Matrix4x4 ScaleAtOrigin(Vector3 origin, Vector3 scale) {
		return Matrix4x4.TRS(origin, Quaternion.identity, scale) * Matrix4x4.TRS(-origin, Quaternion.identity, Vector3.one);
	}
}
