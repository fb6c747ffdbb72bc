using UnityEngine;

public static class Util {

	/// <summary>
	/// Moves from toward to by at most step.
	/// </summary>
	public static float ConstantLerp(float from, float to, float step) {
		if (from < to) {
			return Mathf.Min(from + step, to);
		}
		return Mathf.Max(from - step, to);
	}

	/// <summary>
	/// A quad of the given thickness from start to end, in world space at z = 0. The object sits at
	/// start; parent keeps its world placement.
	/// </summary>
	public static GameObject CreateLine(Vector2 start, Vector2 end, float width, Material material, string name, Transform parent) {
		Vector2 along = end - start;
		float length = along.magnitude;
		Vector2 side = length > 0f ? new Vector2(-along.y, along.x) * (width / 2f / length) : Vector2.zero;
		GameObject go = MakeMesh(
			side,
			-side,
			along + side,
			along - side,
			name, material);
		go.transform.position = start;
		go.transform.parent = parent;
		return go;
	}

	/// <summary>
	/// A quad from its corners in parent's local space, given as top right, bottom right, top left,
	/// bottom left. The object sits at parent's origin.
	/// </summary>
	public static GameObject MakeGameObject(Vector3 a, Vector3 b, Vector3 c, Vector3 d, string name, Transform parent, Material material) {
		GameObject go = MakeMesh(c, d, a, b, name, material);
		go.transform.SetParent(parent, false);
		return go;
	}

	// Corners: start top, start bottom, end top, end bottom; front faces towards -z.
	static GameObject MakeMesh(Vector3 startTop, Vector3 startBottom, Vector3 endTop, Vector3 endBottom, string name, Material material) {
		Mesh mesh = new Mesh();
		mesh.vertices = new Vector3[] { startTop, startBottom, endTop, endBottom };
		mesh.uv = new Vector2[] { new Vector2(0, 1), new Vector2(0, 0), new Vector2(1, 1), new Vector2(1, 0) };
		mesh.triangles = new int[] { 1, 0, 3, 0, 2, 3 };

		GameObject go = new GameObject(name);
		go.AddComponent<MeshFilter>().mesh = mesh;
		go.AddComponent<MeshRenderer>().sharedMaterial = material;
		return go;
	}
}
