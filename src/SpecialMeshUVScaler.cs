/*
 * On Awake, multiplies the mesh's primary UVs by the parent's local scale on the chosen plane
 * times multiplier. Disabling tiling on one axis fixes that axis at multiplier and divides the
 * other by the disabled axis's scale. Disabling both gives multiplier on each axis. A fresh Mesh
 * is built from the old mesh's attributes, named after the factors, and assigned before the
 * component destroys itself. A flag makes a second Awake log an error and do nothing.
 */
using UnityEngine;

public class SpecialMeshUVScaler : Script {
	[System.Serializable]
	public 		enum Plane{
		XZ,
		XY,
		YZ
	}
	private bool multipleAwakes = false;
	public Plane orientationRelativeToParent;

		
	public bool tileX = true;
	public bool tileY = true;

	public float multiplier = 1;
	public void Awake(){

		// Set on the first run, so any later call on the same instance only logs and returns.
		if (multipleAwakes) {
			Debug.LogError("Unity called awake more than once on this object!!");
			return;
		}
		multipleAwakes = true;
		MeshFilter meshfilter = GetComponent<MeshFilter> ();
		Mesh mesh = meshfilter.mesh;
		Vector2[] uvs = mesh.uv;

		Vector2 multiplierA;
		// Reads the parent's scale, not this object's, so an object without a parent cannot run
		// this.
		Vector3 relativeScale = transform.parent.transform.localScale; //Relative, not standard scale!
		Vector2 relativeSizes;

		switch (orientationRelativeToParent) {
		case Plane.XY:
			relativeSizes.x = relativeScale.x;
			relativeSizes.y = relativeScale.y;
			break;
		case Plane.XZ:
			relativeSizes.x = relativeScale.x;
			relativeSizes.y = relativeScale.z;
			break;
		case Plane.YZ:
			relativeSizes.x = relativeScale.z;
			relativeSizes.y = relativeScale.y;
			break;
		default:
			relativeSizes.x = relativeScale.x;
			relativeSizes.y = relativeScale.z;
			break;
		}
		multiplierA = relativeSizes * multiplier;

		// The branches are exclusive and each reads the unmodified product. With parent scale
		// (4,2) and multiplier 1, X off gives (1, 0.5), Y off gives (2, 1), and both off give (1,
		// 1).
		if (!tileX && tileY) {
			multiplierA.x = 1 * multiplier;
			multiplierA.y = multiplierA.y / relativeSizes.x;
		}else if(!tileY && tileX){
			multiplierA.y = 1 * multiplier;
			multiplierA.x = multiplierA.x / relativeSizes.y;
		}else if(!tileY && !tileX){
			multiplierA.y = 1 * multiplier;
			multiplierA.x = 1 * multiplier;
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
		// Records the applied factors in the mesh name, such as "Rescaled to 1, 0.5".
		newMesh.name = "Rescaled to " + multiplierA.x + ", " + multiplierA.y;
		meshfilter.mesh = newMesh;

		// Removing the component keeps this instance from rescaling again.
		DestroyImmediate (this);
	}
}
