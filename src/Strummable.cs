/*
 * Makes the parent object pulse when strummed. With alpha 0 the parent is at twice its Start scale
 * in x and y; with alpha 1 it is back at that scale. Its z scale is kept.
 */
using UnityEngine;

class Strummable : Script
{
	public ChordList.GuitarFingering gf;
	private Vector3 originalScale;
	
	float animationTime = 0.2f;
	
	protected void Start()
	{
		// The scale is saved once on Start, so a strum during a running animation still returns to
		// the original size.
		originalScale = transform.parent.localScale;
	}
	
	public void Strum()
	{
		Transform t = transform.parent;
		
		Vector3 scale = originalScale;
		
		this.AddAnimation(animationTime, delegate(float alpha) {
			float factor = 1.0f - alpha;
			t.localScale = new Vector3(scale.x*(factor+1), scale.y*(factor+1), scale.z);
		});
	}
}
