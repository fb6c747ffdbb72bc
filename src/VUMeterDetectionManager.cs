/*
 * Turns detected pitch peaks into decaying per-band volume levels and a decaying loudest peak.
 * Start creates the detector, registers it with PitchThresholdManager and zeroes the threshold;
 * each Update hands ProcessPeaks to the detector as its peak callback, and OnDisable stops the
 * detector.
 */
using System.Collections.Generic;
using UnityEngine;

public class VUMeterDetectionManager : SingletonScript<VUMeterDetectionManager>
{
    private PitchDetector _detector;
    /// <summary>
    /// Each entry is a band's upper edge in Hz, matching volumes by index. A peak goes to the first
    /// band whose edge is above its frequency; for example, 450 Hz lands in index 3 (edge 500).
    /// Peaks at 16000 Hz or above match no band and are dropped.
    /// </summary>
    public float[] bands = { 50, 160, 300, 500, 900, 1600, 3000, 4000, 6000, 8000, 12000, 16000 };
    public float[] volumes = new float[12];
    public PitchDetector.FFTPeak loudestPeak = new PitchDetector.FFTPeak();

    // Use this for initialization
    void Start ()
    {
        _detector = new PitchDetector();
        PitchThresholdManager.i.detector = _detector;
        PitchThresholdManager.i.threshold = 0;
        _detector.Start();
    }
	
    void OnDisable()
    {
        if (_detector != null)
        {
            _detector.Stop();
        }
    }

    void ProcessPeaks(float dt, PitchDetector.FFTPeak[] peakArr)
    {
        for (int volIAt = 0; volIAt < volumes.Length; volIAt ++)
        {
            // Every call first moves each band 20% toward zero, so a band with no new peaks fades,
            // for example from 1.0 to 0.8.
            volumes[volIAt] = Mathf.Lerp(volumes[volIAt], 0, 0.2f);
        }
        loudestPeak.volume = Util.ConstantLerp(loudestPeak.volume, 0, 0.3f);
        loudestPeak.volume = Mathf.Clamp01(loudestPeak.volume);

        List<PitchDetector.FFTPeak> peaks = new List<PitchDetector.FFTPeak>(peakArr);
        foreach (PitchDetector.FFTPeak p in peaks)
        {
            if (p.volume > loudestPeak.volume)
            {
                loudestPeak = p;
            }

            var bandPointer = 0;
            foreach (var bandEdge in bands)
            {
                if (p.freq < bandEdge)
                {
                    volumes[bandPointer] += p.volume;
                    break;
                }
                else
                {
                    bandPointer++;
                }
            }
        }
    }

	// Update is called once per frame
	void Update () {
	    if (_detector != null)
	    {
	        _detector.ProcessPeaks(ProcessPeaks);
	    }
	}
}
