using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Test view with one cube per group of bins, bars for the min and max thresholds, and a marker per
/// tracked note, plus sliders that tune and store the thresholds.
/// </summary>
public class UnityFFTSpectrumTest : SingletonScript<UnityFFTSpectrumTest> {
	Transform [] spectrumMarkers;
	public float yScale = 5000f;
	public int cubeCount = 1000;
	public int elementsPerCube = 3;
	private Dictionary<int, PitchDetectionManager.NotePD> _notes = new Dictionary<int, PitchDetectionManager.NotePD>();
    public GameObject prefab;

    private GameObject threshMinLine, threshMaxLine;
	// Use this for initialization
	public void Start () {
		UnityFFT.i.StartUnityFFT();
		spectrumMarkers = new Transform[cubeCount];
		// Each cube averages elementsPerCube bins, so cube i starts near 3 * i * 2.69 Hz, and 1000
		// cubes span 3000 bins, about 8 kHz. cubeCount * elementsPerCube must not exceed
		// WINDOW_SIZE or DrawSpectrum reads past the spectrum.
		for (int index = 0; index < cubeCount; index++) {
            // Tell us what the frequency is.
            float freqRaw = elementsPerCube * index * UnityFFT.OMEGA;
            // Instantiate our gameObject placeholders, save their transforms in an array,
            // so we dont have to do any search in any upadte cycle for them.
            spectrumMarkers[index] = Instantiate(prefab, new Vector3(index, 0, 0), Quaternion.identity).transform;
			spectrumMarkers[index].gameObject.name = "Spectrum: " + index + " " + freqRaw;
            // Useful for clean up after we are done.
			spectrumMarkers[index].parent = gameObject.transform;

        }
        threshMinLine = Instantiate(prefab, new Vector3(cubeCount/2, 0, 10), Quaternion.identity) as GameObject;
		threshMinLine.GetComponent<Renderer>().material.color = Color.red;
        threshMinLine.name = "threshMinLine";
		threshMaxLine = Instantiate(prefab, new Vector3(cubeCount/2, 0, 20), Quaternion.identity) as GameObject;
		threshMaxLine.GetComponent<Renderer>().material.color = Color.green;
        threshMaxLine.name = "threshMaxLine";
    }
	
	// Update is called once per frame
	public void Update () {
		// Update is what causes our cube transforms to be redrawn w/ the proper data.
		UnityFFT.i.ProcessCSharpPeaks(DrawPeaks, DrawSpectrum);
	}

    public delegate void SpectrumDelegate(float dt, float[] spectrum);
    private void DrawPeaks(float dt, PitchDetector.FFTPeak[] peakArr)
    {
        Dictionary<int, PitchDetectionManager.NotePD> seenList = new Dictionary<int, PitchDetectionManager.NotePD>();
        foreach (var peak in peakArr)
        {
            // The upper limit matches MAX_FREQ.
            if (peak.freq < 120 || peak.freq > 3000) { // Out of supported range.
                continue;
            }
            PitchDetectionManager.NotePD newPD = new PitchDetectionManager.NotePD(peak.freq, dt);
            var numericalNote = newPD.numericalNote;
            PitchDetectionManager.NotePD trackedPD;
            // A note already tracked continues at any volume that passed the min threshold. A new
            // note must exceed threshMax before it gets a marker.
            if (_notes.TryGetValue(numericalNote, out trackedPD))
            {
                // We are tracking this note.
                newPD = trackedPD;
                newPD.DurationPlayed += dt;
                newPD.durationNotHeard = 0;
                newPD.debugTrack.GetComponent<Renderer>().material.color = new Color(0, 0, Mathf.Clamp01(0.5f + newPD.DurationPlayed));
                if (peak.volume > PitchThresholdManager.i.threshMax)
                {
                    newPD.debugTrack.GetComponent<Renderer>().material.color = new Color(1, 0, Mathf.Clamp01(0.5f + newPD.DurationPlayed));
                }
                seenList[numericalNote] = newPD;
            }
            else if (peak.volume > PitchThresholdManager.i.threshMax)
            {
                // We see this note for the first time.
                float xVal = peak.freq / UnityFFT.OMEGA / elementsPerCube;
                _notes[numericalNote] = newPD;

                // xVal converts Hz to cube x: 440 Hz lands near 440 / 2.69 / 3 ≈ 54.5.
                GameObject temp = Instantiate(prefab, new Vector3(xVal, 0, 0), Quaternion.identity) as GameObject;
                temp.transform.localScale = new Vector3(temp.transform.localScale.x, 200, 2);
                temp.GetComponent<Renderer>().material.color = Color.blue;
                temp.name = "Peak: " + numericalNote + " " + newPD.ToString();
                newPD.debugTrack = temp;
                seenList[numericalNote] = newPD;
            }
        }
		// Now clean up notes we are no longer tracking.
		// As we already iterated over all peaks, we just need to test maibn state, and and tick the frames we did not hear a note.
		List<int> notesNotPlayed = new List<int>();
		// Except compares key-value pairs, so both branches above put the same object in seenList
		// as in _notes. What remains is the notes not heard this frame.
		foreach (var notpad in _notes.Except(seenList)) {
			var pad = notpad.Value;
			// A note must go unheard for 75 ms before its marker is destroyed.
			if (pad.durationNotHeard < 0.075f) {
				pad.durationNotHeard += dt;
			} else {
				// Can be cached if this is too expensive.
				Destroy(pad.debugTrack);
				notesNotPlayed.Add(pad.numericalNote);
			}
		}
		// Removal waits until here because Except enumerates _notes lazily, and changing it
		// mid-loop throws.
		foreach (var npi in notesNotPlayed) {
			_notes.Remove(npi);
		}
    }

    public static float baseWidth = 512f;
    public static float baseHeight = 384f;
    public static Vector3 offset;
    private void DrawSpectrum(float dt, float[] spectrum)
    {
		// Uses the same yScale as the cubes so the bars line up with bin heights. The + 1 keeps a
		// zero threshold visible.
		threshMinLine.transform.localScale = new Vector3 (cubeCount, yScale * PitchThresholdManager.i.threshMin + 1, 0.5f);
		threshMaxLine.transform.localScale = new Vector3 (cubeCount, yScale * PitchThresholdManager.i.threshMax + 1, 0.6f);
        for (int spectrumIndex = 0; spectrumIndex < cubeCount; spectrumIndex++) {
			float amplitude = 0;
			for (int subIndex = 0; subIndex < elementsPerCube; subIndex ++) {
                amplitude += spectrum [spectrumIndex * elementsPerCube + subIndex];
			}
			amplitude /= elementsPerCube;
			Transform cubeT = spectrumMarkers [spectrumIndex];
            cubeT.localScale = new Vector3(cubeT.localScale.x, amplitude * yScale + 1, 1);

		}
	}

	public static void ScaleGUIToCenter() {
		var screenWidth = Screen.width;
		var screenHeight = Screen.height;
		//Check how much we need to scale the GUI
		float scale = Scale();
		//Find the top left corner of our GUI, from which it will be scaled
		offset = new Vector3((screenWidth - baseWidth * scale) / 2, (screenHeight - baseHeight * scale) / 2);
		//Apply the scaled GUI matrix, everything inside GUI.BeginGroup and GUI.EndGroup will be scaled too
		GUI.matrix = Matrix4x4.TRS(offset, Quaternion.identity, Vector3.one * scale);
	}
	
	/// <summary>
	/// Largest uniform scale that fits the 512 × 384 layout: 1920 × 1080 gives min(3.75, 2.81) =
	/// 2.81, centred by offset (240, 0).
	/// </summary>
	public static float Scale() {
		var screenWidth = Screen.width;
		var screenHeight = Screen.height;
		return Mathf.Min(screenWidth / baseWidth, screenHeight / baseHeight);
	}

    public void OnGUI()
    {
        ScaleGUIToCenter();
        if (GUI.Button(new Rect(baseWidth - 130, baseHeight - 120, 120, 30), "Done"))
        {
			Application.LoadLevel(0);
        }
        float pow = 2;
		// The slider works on the square root, so 0.3..1.5 maps to thresholds 0.09..2.25, with
		// finer steps at low values.
		float logAttempt = Mathf.Pow(PitchThresholdManager.i.threshold, 1 / pow);
		logAttempt = GUI.HorizontalSlider(new Rect(10, baseHeight - 30, 500, 40), logAttempt, 0.3f, 1.5f);
		PitchThresholdManager.i.threshold = Mathf.Pow (logAttempt, pow);
        // Send info to the Build Saves, for retrieval
        SingletonScript<BuildMode>.i.listeningThreshold = Mathf.Pow(logAttempt, pow);
		GUI.Label(new Rect(350, baseHeight - 30, 400, 40), string.Format("Thresh: {0:0.00000}", PitchThresholdManager.i.threshold));

        float preT = PitchThresholdManager.i.threshMinFactor;
        preT = GUI.HorizontalSlider(new Rect(10, baseHeight - 60, 500, 40), preT, 0, 0.5f);
        PitchThresholdManager.i.threshMinFactor = preT;
        // Send info to the Build Saves, for retrieval
        SingletonScript<BuildMode>.i.listeningMinFactorThreshold = preT;
		GUI.Label(new Rect(350, baseHeight - 60, 400, 40), string.Format("Thresh Min Coeff: {0:0.0000}", PitchThresholdManager.i.threshMinFactor));

		yScale = GUI.HorizontalSlider(new Rect(10, baseHeight - 90, 500, 40), yScale, 500, 5000f);
		GUI.Label(new Rect(350, baseHeight - 90, 400, 40), string.Format("YScale: {0:0.}", yScale));
    }

}
