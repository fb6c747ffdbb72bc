/*
 * Draws a scrolling line graph of two data streams as line segments parented under the destination
 * object. AddDataPoint and AddDataAmplitudePoint each join the previous value to the new one with
 * a short segment at the fixed x of barWidth. AddDataAmplitudePoint also slides the destination
 * left by the time that AddDataPoint accumulates. Every segment and marker goes into one FIFO
 * queue, and the oldest are destroyed once they scroll past the left edge.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NNGraphDrawer : SingletonScript<NNGraphDrawer>
{
	/// <summary>
	/// Number of destroyed segments between calls to Resources.UnloadUnusedAssets.
	/// </summary>
	const int UNLOAD_COUNT = 200;
	public float width = .04f;
	public Material blackMat;
	public float xScale = 1f;
	public float yScale = 1f;
	public float amplitudeYScale = 1f;
	public float barWidth = 100f;
	public bool drawDerivative = false;
	public GameObject destination;
	/// <summary>
	/// Advanced only by AddDataPoint, yet it drives the scroll offset applied in
	/// AddDataAmplitudePoint.
	/// </summary>
	float currentTime = 0f;
	float currentAmpTime = 0f;
	Vector3 startPosition;
	Vector3 scrollPosition;
	/// <summary>
	/// One material per color, each cloned from blackMat, so repeated colors reuse one instance.
	/// </summary>
	Dictionary<Color, Material> colors = new Dictionary<Color, Material>();
	/// <summary>
	/// Drawn segments and markers in creation order; the front is always the oldest, so pruning
	/// only needs to look at the front.
	/// </summary>
	Queue<GameObject> gos = new Queue<GameObject>();
	Material colored;
	
	public void Start ()
	{
		// Start needs destination to be assigned; startPosition stays the fixed origin for all
		// later segments.
		colored = blackMat;
		startPosition = scrollPosition = destination.transform.position;
		Setup ();
	}
	
	public int GameObjectCount()
	{
		return gos.Count;
	}
	
	/// <summary>
	/// Counts down on each destroyed segment; Unload resets it, so the first unload happens after
	/// 201 destructions (checks at 200 down to 0).
	/// </summary>
	int unloadCounter = UNLOAD_COUNT;
	public void Unload()
	{
		Resources.UnloadUnusedAssets ();
		unloadCounter = UNLOAD_COUNT;
	}
	
	public bool pause = false;
	public void AddDataAmplitudePoint(float dt, float amplitude, bool derivative = false)
	{
		if(pause || !SingletonScript<BuildMode>.i.NNDisplayMode)
		{
			return;
		}
		currentAmpTime += dt * xScale;
		// Shifts the value down by yScale and caps it at 2*yScale; e.g. amplitude 0.5 with both
		// scales 1 gives min(2, -0.5) = -0.5. Derivative values are instead clamped to ±yScale.
		float amplitude_new = Mathf.Min (2f * yScale, amplitude * amplitudeYScale - yScale);
		if (derivative) {
			amplitude_new = Mathf.Clamp (amplitude * amplitudeYScale, -yScale, yScale);
		}
		// A previous value of exactly 0 counts as no previous point, so no segment is drawn for
		// this step.
		if (previousAmplitude != 0f) {
			Vector3 start = new Vector3 (barWidth, previousAmplitude) + startPosition;
			Vector3 end = new Vector3 (barWidth + dt * xScale, amplitude_new) + startPosition;
			GameObject line = Util.CreateLine (start, end, width, GetMatForColor (Color.yellow), "Amplitude: " + currentAmpTime, destination.transform);
			gos.Enqueue (line);
			// Destroys queued objects from the front while their x is within 3 units of the start.
			while (gos.Peek ().transform.position.x < startPosition.x + 3f)
			{
				GameObject old = gos.Dequeue ();
				GameObject.Destroy (old);
				if (unloadCounter-- <= 0)
				{
					Unload ();
				}
			}
		}
		previousAmplitude = amplitude_new;
		// Moving the parent scrolls every child segment left by currentTime.
		scrollPosition = startPosition + new Vector3 (-currentTime, 0);
		destination.transform.position = scrollPosition;
	}

	public void AddDataPoint(float dt, float amplitude)
	{
		if(pause || !SingletonScript<BuildMode>.i.NNDisplayMode)
		{
			return;
		}
		currentTime += dt * xScale;
		float amplitude_new = amplitude * yScale;
		if (previous != 0f) {
			Vector3 start = new Vector3(barWidth, previous) + startPosition;
			Vector3 end = new Vector3(barWidth + dt * xScale, amplitude_new) + startPosition;
			GameObject line = Util.CreateLine(start, end, width, colored, "DataPoint: " + currentTime, destination.transform);
			gos.Enqueue(line);
			while (gos.Peek().transform.position.x < startPosition.x+3f)
			{
				GameObject old = gos.Dequeue();
				GameObject.Destroy(old);
				if(unloadCounter-- <=0)
				{
					Unload();
				}
			}
		}		
		previous = amplitude_new;
	}
	
	public void PausePlay()
	{
		pause = !pause;
	}
	
	/// <summary>
	/// Lazily creates and caches the material, so calling this for any color is cheap after the
	/// first time.
	/// </summary>
	public Material GetMatForColor(Color c)
	{
		if (!colors.ContainsKey(c)) {
			Material newMat = new Material(blackMat);
			newMat.color = c;
			colors.Add (c, newMat);
		}
		return colors[c];
	}
	
	public void SetColor(Color c)
	{
		colored = GetMatForColor(c);
	}
	
	public void AddMarker(Color c)
	{
		if(pause || !SingletonScript<BuildMode>.i.NNDisplayMode)
		{
			return;
		}
		// Vertical line from 1.1*yScale down to -1.1*yScale; it is queued, so it is pruned like
		// the data segments.
		Vector3 start = new Vector3(barWidth, 1.1f * yScale, 0f) + startPosition;
		Vector3 end = start + Vector3.down * yScale * 2.2f;
		Material thisMat = GetMatForColor (c);
		GameObject line = Util.CreateLine(start, end, width, thisMat, "Marker", destination.transform);
		gos.Enqueue(line);
	}

	public void Setup()
	{
		Vector3 start = new Vector3(0f, 0f, 0f) + scrollPosition;
		// Grey baseline of length barWidth*xScale; it is not queued and so is never pruned.
		Vector3 end = start + Vector3.right * barWidth * xScale;

		Util.CreateLine(start, end, width, GetMatForColor(Color.grey), "Line", destination.transform);
	}

	float previous = 0;
	float previousAmplitude = 0f;
	public void Update ()
	{

	}
}
