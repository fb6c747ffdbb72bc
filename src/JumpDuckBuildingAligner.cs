/*
 * On Start, places the object at a random X between the local bounds on a random side, with Z near
 * 0.75. It then turns the object about its forward axis by up to rotateDegrees, adding 180 on the
 * negative side.
 */
using UnityEngine;

public class JumpDuckBuildingAligner : MonoBehaviour {
    public float localMinX;
    public float localMaxX;
    public float zVariation;
    public float rotateDegrees;

    private void Start() {
        float left = Random.value > .5f ? 1 : -1;
        float zDiff = Random.Range(-zVariation, zVariation);
        gameObject.transform.localPosition = new Vector3(Mathf.Lerp(localMinX, localMaxX, Random.value) * left, 0, .75f + zDiff);

        float degrees = Random.Range(-1f,1f) * rotateDegrees + (left < 0 ? 180 : 0);
        transform.RotateAround(gameObject.transform.position, gameObject.transform.forward, degrees);
    }
}
