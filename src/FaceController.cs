/*
 * Swaps a face material's texture among five textures according to a normalized level from 0 to 1,
 * and remembers the last threshold crossed so that the next reading can be adjusted around it
 * before the thresholds are tested again.
 */
using UnityEngine;

public class FaceController : Script {
	public GUISkin skin;
	public Material faceMat;
	public Texture face1;
	public Texture face2;
	public Texture face3;
	public Texture face4;
	public Texture face5;
	
	/// <summary>
	/// -1 means no face has been chosen since Start, so the first SetFace call tests the raw level
	/// without adjustment.
	/// </summary>
	private float lastHisteresis = -1;
	
	public void Start(){
		lastHisteresis = -1;
		faceMat.mainTexture = face1;
	}
	
	public void SetFace(float f){
		// histeresis on each transition:
		const float HESTERESISMARGIN = 0.015f;
		if (lastHisteresis != -1){
			f = Util.ConstantLerp( f, lastHisteresis + HESTERESISMARGIN, HESTERESISMARGIN);	
		}
		// Thresholds are tested from highest to lowest, so f = 0.91 picks face4 and stores 0.9 for
		// the next call's adjustment; anything at or below 0.7 falls back to face1.
		if(f > 0.95f){
			faceMat.mainTexture = face5;
			lastHisteresis = 0.95f;
		}else if(f > 0.9f){
			faceMat.mainTexture = face4;
			lastHisteresis = 0.9f;
		}else if(f > 0.82f){
			faceMat.mainTexture = face3;
			lastHisteresis = 0.82f;
		}else if(f > 0.7f){
			faceMat.mainTexture = face2;
			lastHisteresis = 0.7f;
		}else{
			lastHisteresis = 0.1f;
			faceMat.mainTexture = face1;
		}
	}
	
}
