/*
 * Floating text that faces the camera, drifts under a randomized starting velocity and a constant
 * acceleration, fades out, and destroys itself when its randomly chosen lifetime runs out. Start
 * caches the components and sets the velocity and energy that Update relies on.
 */
using UnityEngine;



[RequireComponent(typeof(TextMesh))]
[RequireComponent(typeof(MeshRenderer))]
public class FlyingText : Script {

	public string text = string.Empty;
	public Color color = Color.white;

	public Vector3 startVelocity;
	public Vector3 randomVelocity;
	public Vector3 acceleration;
	public Rangef energy;


	TextMesh textMesh;
	Vector3 velocity;
	Transform myTransform;
	MeshRenderer meshRenderer;

	float currentEnergy;
	float maxEnergy;

	public float fadePoint = 0.2f;

	// Use this for initialization
	void Start () {

		meshRenderer = GetComponent<MeshRenderer>();
		meshRenderer.material.color = color;

		
		textMesh = GetComponent<TextMesh>();
		
		textMesh.text = text;

		myTransform = transform;

		myTransform.LookAt(Camera.main.transform);

		// LookAt turns the local forward axis toward the camera. The extra half turn flips the
		// text so it reads correctly instead of being seen from behind.
		myTransform.Rotate(0, 180, 0);

		velocity = startVelocity;

		velocity.x += Random.Range(-randomVelocity.x, randomVelocity.x);
		velocity.y += Random.Range(-randomVelocity.y, randomVelocity.y);
		velocity.z += Random.Range(-randomVelocity.z, randomVelocity.z);

		// Both values share one random draw, so the fade ratio below starts at 1.
		currentEnergy = maxEnergy = energy.random;
	}
	
	// Update is called once per frame
	void Update () {

		float delta = Time.deltaTime;

		velocity += acceleration * delta;

		myTransform.position+= velocity * delta;

		currentEnergy -= delta; 

		if(currentEnergy < 0) {
			Destroy(gameObject);
		}

		// Lerp clamps its ratio, so alpha stays full until energy falls below fadePoint of the
		// maximum. With a maximum of 2 and fadePoint 0.2, fading begins with 0.4 seconds left and
		// alpha is half at 0.2.
		meshRenderer.material.color = new Color(color.r, color.g, color.b, Mathf.Lerp(0 , color.a, currentEnergy / (maxEnergy * fadePoint)));
	}

}
