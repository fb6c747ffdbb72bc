/*
 * On Awake, multiplies the mesh's primary UVs by the object's local scale on the chosen plane
 * times multiplier, so a texture repeats in step with size. Turning off tiling on an axis fixes
 * that axis at multiplier and rescales the other. The result goes into a fresh Mesh built from the
 * old mesh's attributes, and then the component destroys itself.
 */
using UnityEngine;

public class MeshUVScaler : Script {

	[System.Serializable]
	public enum Plane{
		XZ,
		XY,
		YZ
	}
	public Plane planeOrientation;
	public float multiplier = 1;
	public bool tileX = true;
	public bool tileY = true;

	public void Awake(){
		MeshFilter meshfilter = GetComponent<MeshFilter> ();
		Mesh mesh = meshfilter.mesh;
		Vector2[] uvs = mesh.uv;

		Vector2 whd = new Vector2();
		switch (planeOrientation) {
		case Plane.XY:
			whd.x = transform.localScale.x;
			whd.y = transform.localScale.y;
			break;
		case Plane.XZ:
			whd.x = transform.localScale.x;
			whd.y = transform.localScale.z;
			break;
		case Plane.YZ:
			whd.x = transform.localScale.z;
			whd.y = transform.localScale.y;
			break;
		// Never hit for defined values; it falls back to the XZ choice.
		default:
			whd.x = transform.localScale.x;
			whd.y = transform.localScale.z;
			break;
		}
		
		Vector2 multiplierA = whd * multiplier;
		
		// Example with scale (4,2) and multiplier 1: turning off X gives (1, 2/4) = (1, 0.5).
		if (!tileX) {
			multiplierA.x = 1 * multiplier;
			multiplierA.y = multiplierA.y / whd.x;
		}

		// Runs after the X branch and sees its result, so with both off, (1, 0.5) becomes (1/2, 1)
		// = (0.5, 1).
		if (!tileY) {
			multiplierA.y = 1 * multiplier;
			multiplierA.x = multiplierA.x / whd.y;
		}
		
		for (int i = 0, l = uvs.Length; i < l; i++) {
			uvs [i] = Vector2.Scale (uvs[i], multiplierA);
		}
		
		Mesh newMesh = new Mesh ();
		newMesh.vertices = mesh.vertices;
		newMesh.normals = mesh.normals;
		newMesh.tangents = mesh.tangents;
		newMesh.uv = uvs;
		newMesh.uv2 = mesh.uv2;
		newMesh.colors = mesh.colors;
		
		newMesh.triangles = mesh.triangles;
		meshfilter.mesh = newMesh;
		// Removing the component right after rescaling keeps the UVs from being scaled again by
		// this instance.
		DestroyImmediate (this);
	}
}
