/*
 * On Start, finds each child MeshFilter that has both a MeshRenderer and a mesh, and gives each a
 * size taken from its renderer's bounding-box diagonal, scaled by a LightmapSizeBias if one is
 * present. Each size becomes a square rect, and the rects are packed into a binary-tree atlas. If
 * any rect fails to fit, the atlas is rebuilt from scratch at a larger side. Each mesh's uv2 is
 * then rewritten so its source UVs land inside its packed rect, normalized to the atlas side. Item
 * carries one mesh's data between these passes, and Node.Insert does the packing.
 */
using UnityEngine;
using System.Collections;

public class CreateLightmapUVs : MonoBehaviour {

	public enum CreationType{
		BakeUVsIntoMeshes
	}

	public CreationType creationType;

	public CreateLightmapUVs(){

	}
	
	/// <summary>
	/// Integer rectangle whose size is max minus min, so (0,0,4,4) is 4 wide and 4 high.
	/// </summary>
	private struct IntRect {
		public int xMin, yMin, xMax, yMax;
		public IntRect(int xMin, int yMin, int xMax, int yMax){
			this.xMin = xMin;
			this.yMin = yMin;
			this.xMax = xMax;
			this.yMax = yMax;
		}

		public int width{
			get {
				return xMax - xMin;       
			}
		}
		
		public int height{
			get {
				return yMax - yMin;       
			}
		}

		public bool SameSizeAs (IntRect other) {
			return width == other.width && height == other.height;
		}

		public bool WillFitIn (IntRect other) {
			return width <= other.width && height <= other.height;
    	}
	}
	
	/// <summary>
	/// Packing tree node: a leaf is free, marked used, or split into exactly two children that
	/// cover its area.
	/// </summary>
	private class Node {
		Node[] child;
		bool used;
		public IntRect rect;

		public Node() {
			child = new Node[2];
			child[0] = null;
			child[1] = null;
			used = false;
		}
		public Node( IntRect rect ) {
			this.rect = rect;
			child = new Node[2];
			child[0] = null;
			child[1] = null;
			used = false;
		}
		/// <summary>
		/// Searches child[0] before child[1]. A free leaf of exactly r's size is claimed, and a
		/// larger free leaf is split and r is placed in its first part. Example: leaf (0,0,10,10)
		/// and r 4x4 have equal slack, so it splits into rows (0,0,10,4) and (0,5,10,10). The row's
		/// slack is then 6 wide and 0 high, so it splits into (0,0,4,4) and (5,0,10,4), and
		/// (0,0,4,4) is claimed.
		/// </summary>
		public Node Insert(IntRect r) {
			if (child[0] != null) {
				Node newNode = child[0].Insert(r);
				if (newNode != null)
					return newNode;

				return child[1].Insert(r);
			}
			else {
				if (used)
					return null;
				else if (!r.WillFitIn(rect))
					return null;
				else if (r.SameSizeAs(rect)) {
					used = true;
					return this;
				}
				else {
					child[0] = new Node();
					child[1] = new Node();
					float width = rect.width - r.width;
					float height = rect.height - r.height;

					// Cuts across the axis with more slack. The first child is sized to r on that
					// axis, and the second starts one unit past it, leaving a one-unit gap.
					if (width > height) {
						child[0].rect = new IntRect(rect.xMin, rect.yMin, rect.xMin + r.width, rect.yMax);
						child[1].rect = new IntRect(rect.xMin + r.width + 1, rect.yMin, rect.xMax, rect.yMax);
					} else {
						child[0].rect = new IntRect(rect.xMin, rect.yMin, rect.xMax, rect.yMin + r.height);
						child[1].rect = new IntRect(rect.xMin, rect.yMin + r.height + 1, rect.xMax, rect.yMax);
					}

					return child[0].Insert(r);
				}
			}
		}
	}

	/// <summary>
	/// Per-mesh record: the estimated size, the unplaced square rect at the origin, and the rect it
	/// got in the atlas.
	/// </summary>
	private class Item
	{
		public Mesh mesh;
		public MeshRenderer meshRenderer;
		public IntRect rect;
		public float size;
		
		public IntRect finalRect;
		
		public Item( Mesh mesh, MeshRenderer meshRenderer, float size) {
			this.mesh = mesh;
			this.meshRenderer = meshRenderer;
			this.size = size;
		}
	}
	
	void Start() {
		Component[] filters = GetComponentsInChildren(typeof(MeshFilter));
		ArrayList items = new ArrayList(filters.Length);
		
		float minSize = Mathf.Infinity;
		float maxSize = 0;
		foreach( MeshFilter f in filters ) {
			MeshRenderer r = f.GetComponent(typeof(MeshRenderer)) as MeshRenderer;
			Mesh m = f.mesh;
			// Filters without a renderer or a mesh get no Item, so their UVs are left alone.
			if (!r || !m) continue;
			
			// size is estimated from bounding box size
			float s = r.bounds.size.magnitude;
			
			LightmapSizeBias b = r.GetComponent(typeof(LightmapSizeBias)) as LightmapSizeBias;
			if (b) s *= b.bias;
			
			s = Mathf.Max( 0.00001f, s ); // avoid zeroes.
			if (s < minSize) minSize = s;
			if (s > maxSize) maxSize = s;
			items.Add( new Item( m, r, s ) );
		}
		
		// compute rectangle sizes
		foreach( Item i in items ) {
			// The cast truncates the size; a size under 1 still gets a side of 1, so each mesh gets
			// room of its own in an atlas at least 1 wide.
			int side = Mathf.Max( 1, (int)i.size );
			i.rect = new IntRect( 0, 0, side, side );
		}
		
		// pack it with ever increasing rect if things don't fit
		bool done = false;
		// Attempt n tries an atlas of side (int)(maxSize*n). For maxSize 7.3 that is 7, then 14,
		// then 21. Items are inserted in gathering order, not sorted by size.
		int tries = 0;
		int maxSide = 0;
		while( !done ) {
			++tries;
			Node n = new Node( new IntRect( 0, 0, (int) (maxSize * tries), (int) (maxSize * tries) ) );
			bool doesntFit = false;
			foreach( Item i in items ) {
				Node nn = n.Insert( i.rect );
				if (nn != null) {
					i.finalRect = nn.rect;
				}
				else
				{
					doesntFit = true;
					break;
				}
			}

			// A whole pass fitting ends the loop, and that side becomes the divisor for
			// normalizing UVs.
			if (!doesntFit) {
				done = true;
				maxSide = (int) (maxSize * tries);
			}
		}
		
		
		switch (creationType) {
		case CreationType.BakeUVsIntoMeshes: {

			// apply rects
			float k = 1.0f / maxSide;
			foreach( Item i in items ) {
				Mesh m = i.mesh;
				
				// use original UVs if exist.
				Vector2[] uvs;
				if (m.uv2 != null && m.uv2.Length > 0) {
					uvs = m.uv2;
				} else {
					uvs = m.uv;
				}
				
				
				int count = uvs.Length;

				Vector2[] outputUvs = new Vector2[count];
				IntRect ri = i.finalRect;
				for (int j=0;j<count;j++)
				{
					Vector2 uv = uvs[j];
					// Interpolates each source UV across the rect and then divides by the atlas
					// side. For xMin 5, xMax 10, uv.x 0.5 and side 20, this gives 7.5 * 0.05 =
					// 0.375.
					outputUvs[j] = new Vector2((1.0f-uv.x)*ri.xMin + uv.x*ri.xMax, (1.0f-uv.y)*ri.yMin + uv.y*ri.yMax) * k;
				}
				m.uv2 = outputUvs;
			}

		} break;
		// Reached only if creationType holds a value that is not a defined enum member.
		default: {
			Debug.LogError("Invalid CreateLightmapUVs script creation type", gameObject);
		} break;
		}
	}
}
