/*
 * Runs an automatic guitar tuner. BeginFromStart starts a PitchDetector, shares it with
 * PitchThresholdManager and sets the detection range from the first and last entries of strings,
 * which are read as the lowest and highest. Each UpdateGame passes ProcessPeaks to the detector,
 * which keeps the loudest in-range peak after adding the volume of its overtones. The result moves
 * and colours an indicator between the string objects and picks the nearest string as the target,
 * and UpdateUI prints frequency, target, cents and debug values.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class TunerAutomaticManager : BaseGame {
	
	/// <summary>
	/// Half-width of the window, in the peaks' frequency units, for matching a peak to an expected
	/// harmonic.
	/// </summary>
	private const float OMEGA = 5.383301f;
	
	private PitchDetector _detector;
	private PitchDetector.FFTPeak _loudest;
	public Transform indicatorPill;
	private float alpha = 0f;
	
	[System.Serializable] 
	public class FreqAndString{
		public Transform stringObject;
		public float freq;
		
	}
	public FreqAndString[] strings;
	private float targetFreq = 82.41f; //E2
	string currentNote = string.Empty;
	/// <summary>
	/// One semitone below 82.41, about 77.78; BeginFromStart replaces it with a range built from
	/// the string frequencies.
	/// </summary>
	public float minFrequency = Semitones(82.41f, -1f);
	public float maxFrequency = 400f;
	private List<float> frequencies;
	private float lowestF;
	private float highestF;
	public float thresholdForAllStrings;
	public Text centerText;
	public Text debugText;
	private float additivePeakFactorThreshold = 0.2f;

	public override void ShowHelpDialog()
	{
		
	}

	public override void BeginFromStart () {

		targetFreq = strings[0].freq;

		UnityEngine.Debug.Log("Pitch detection code initialized. Target Freq: " + targetFreq);
		_detector = new PitchDetector();
		SingletonScript<PitchThresholdManager>.i.detector = _detector;
		_detector.Start();
		SingletonScript<PitchThresholdManager>.i.threshold = thresholdForAllStrings;
		lowestF = strings.First().freq;
		highestF = strings.Last().freq;
		frequencies = strings.Select(arg=>arg.freq).ToList();
		// Two semitones either side of the outer strings: a lowest string at 82.41 gives about
		// 73.42, and a highest at 329.63 gives about 370.0.
		minFrequency = Semitones(lowestF, -2);
		maxFrequency = Semitones(highestF, 2);


		// The debug text and both sliders show only when showCheatModeButton is on.
		debugText.gameObject.SetActive(SingletonScript<NativeCodeManager>.i.showCheatModeButton);
		SingletonScript<TuningUI>.i.debugSlider.gameObject.SetActive(SingletonScript<NativeCodeManager>.i.showCheatModeButton);
		SingletonScript<TuningUI>.i.additiveFactorSlider.gameObject.SetActive(SingletonScript<NativeCodeManager>.i.showCheatModeButton);

		SingletonScript<TuningUI>.i.debugSlider.value = SingletonScript<PitchThresholdManager>.i.threshold;
		SingletonScript<TuningUI>.i.additiveFactorSlider.value = additivePeakFactorThreshold;
	}
	
	void OnDisable()
	{
		_detector.Stop();
		NativeCodeManager.ResetAudioSessionCategory();
	}
	
	/// <summary>
	/// Cents from a to b, 1200 * log2(b / a); 440 to 445 gives about 19.56. When a is 0 the result
	/// is positive infinity, which the callers treat as no pitch.
	/// </summary>
	private static float Cents(float a, float b) {
		return 1200.0f * Mathf.Log(b / a) / Mathf.Log(2.0f);
	}
	
	private static float Semitones(float freq, float steps)
	{
		return freq * Mathf.Pow(2f, steps / 12f);
	}
	
	/// <summary>
	/// For each peak, walks later peaks for the next harmonic of the last matched one: from 100, n
	/// = 1 expects 200; a match at 201 sets n = 2 and expects 1.5 * 201 = 301.5. A match adds its
	/// volume only if it beats additivePeakFactorThreshold times the last match's volume. Overtones
	/// of an out-of-range peak are removed so they are not scored as fundamentals later. The winner
	/// keeps its first peak's frequency; with no winner _loudest stays at frequency 0.
	/// </summary>
	private void ProcessPeaks(float dt, PitchDetector.FFTPeak[] peakArr)
	{
		List<PitchDetector.FFTPeak> peaks = new List<PitchDetector.FFTPeak>(peakArr);
		
		PitchDetector.FFTPeak loudest = new PitchDetector.FFTPeak(0f, 0f);
		// Look for the loudest volume, allow adding in OTHER peaks for overtones
		for (int i = 0; i < peaks.Count; ++i) {
			PitchDetector.FFTPeak pk = peaks[i];
			PitchDetector.FFTPeak combined = pk;
			int n = 1;
			bool outOfRange = pk.freq < minFrequency || pk.freq > maxFrequency; // Ignore frequencies out of expected range, and their overtones
			for (int j = i+1; j < peaks.Count; ++j) {
				float r = ((float)(n + 1) / (float)n) * pk.freq;
				if (r - OMEGA < peaks[j].freq && peaks[j].freq < r + OMEGA) {
					if (peaks[j].volume > pk.volume*additivePeakFactorThreshold) {
						combined.volume += peaks[j].volume;
						pk = peaks[j];
						++n;
						if (outOfRange) peaks.RemoveAt(j--);
					}
				}
			}
			if (!outOfRange && combined.volume > loudest.volume) 
				loudest = combined;
		}
		_loudest = loudest;
	}
	
	public override void UpdateGame()
	{
		if (isIntroPlaying()){
			return;
		}

		if (SingletonScript<TuningUI>.i.debugSlider != null)
		{
			SingletonScript<PitchThresholdManager>.i.threshold = SingletonScript<TuningUI>.i.debugSlider.value;
		}

		if (SingletonScript<TuningUI>.i.additiveFactorSlider != null)
		{
			additivePeakFactorThreshold = SingletonScript<TuningUI>.i.additiveFactorSlider.value;
		}

		_detector.ProcessPeaks(ProcessPeaks);

		// t is the log2 position between the lowest and highest string, so equal intervals map to
		// equal distances; Mathf.Lerp clamps it, keeping the pill between the outer string
		// objects.
		float logLoudest = Mathf.Log(_loudest.freq, 2);
		float t = (logLoudest - Mathf.Log(lowestF, 2)) / (Mathf.Log(highestF, 2) - Mathf.Log(lowestF, 2));
		var pos = indicatorPill.transform.position;
		pos.x = Mathf.Lerp(strings.First().stringObject.transform.position.x, strings.Last().stringObject.transform.position.x, t);
		indicatorPill.transform.position = pos;


		float bestDist = float.MaxValue;
		int i = 0;
		// Nearest string by absolute difference in frequency; on a tie the earlier string is kept.
		foreach(float freq in frequencies)
		{
			float dist = Mathf.Abs(freq - _loudest.freq);
			if (dist < bestDist){
				bestDist = dist;
				targetFreq = freq;
				currentNote = strings[i].stringObject.name;
			}
			i++;
		}

		float c = Cents(_loudest.freq, targetFreq);
		var color = indicatorPill.GetComponent<Renderer>().material.color;
		// Within 10 cents the target is pure green, at 90 or more pure red, and at 50 it is
		// halfway, while the colour moves 20% toward the target each frame.
		var intended = Vector3.Slerp(new Vector3(0,1,0), new Vector3(1,0,0), Mathf.Clamp01((Mathf.Abs(c)-10)/80.0f));
		color = Color.Lerp(color, new Color(intended.x, intended.y, intended.z), 0.2f);
		// With no peak, c is infinite and the pill fades out at 1 alpha per second; otherwise it
		// fades in four times as fast.
		if (float.IsPositiveInfinity(c)) {
			alpha = Mathf.Clamp01(alpha - Time.deltaTime);
		} else {
			alpha = Mathf.Clamp01(alpha + Time.deltaTime * 4f);
		}
		color.a = alpha;
		indicatorPill.GetComponent<Renderer>().material.color = color;

		UpdateUI();
	}

	//routine to show the meter
	public void UpdateUI()
	{
		float c = Cents(_loudest.freq, targetFreq);
		if (!float.IsPositiveInfinity(c) && !System.Double.IsNaN(c)){
			string str = string.Format("{0:0.00} Hz\n"+ currentNote + " = {1:0.00} Hz", _loudest.freq, targetFreq);
			// Cents are shown only within 95 of the target.
			if (Mathf.Abs(c) < 95.0f) {
				str += string.Format("\nCents: {0:0.0}", c);
			}
			centerText.text = str;
		}
		else{
			centerText.text = "Play a string...";
		}

		string s=string.Empty;
		s+=string.Format("Threshold: {0:0.00}\n", SingletonScript<PitchThresholdManager>.i.threshold);
		s+=string.Format("Factor for volume threshold before adding peaks: {0:0.00}\n", additivePeakFactorThreshold);
		s+=string.Format("Volume {0:0.000}\n", _loudest.volume);
		s += "DetectionRange: " + minFrequency + " Hz to " + maxFrequency + " Hz.\n";
		s+="Target Freq: " + targetFreq + "\nFreq: " + _loudest.freq;
		debugText.text=s;
	}

	public override void DrawGUI () {

	}
}
