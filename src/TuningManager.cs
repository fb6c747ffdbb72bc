/*
 * Guitar tuner game. A PitchDetector supplies FFT peaks each frame; ProcessPeaks folds harmonic
 * peaks into the fundamental they belong to and keeps the loudest in-range candidate in _loudest.
 * UpdateGame turns the cents error between that pitch and the selected string's target into a
 * tuned light, a tighten or loosen hint and a smoothed, rate-limited needle. SelectString picks
 * one of six strings tuned from 82.41 Hz up to 329.63 Hz, sets the target frequency and the shared
 * pitch threshold, and can play the open string. BeginFromStart must run before UpdateGame or
 * OnDisable, since both use the detector it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class TuningManager : BaseGame
{
	PitchDetector _detector = null;
	
	/// <summary>
	/// Half-width in Hz of the window around each expected harmonic in ProcessPeaks.
	/// </summary>
	private const float OMEGA = 5.383301f;
	/// <summary>
	/// This holds frequency 0 until the first ProcessPeaks call; a frequency of 0 makes Cents
	/// return positive infinity.
	/// </summary>
	private PitchDetector.FFTPeak _loudest;
    public Transform arrow;
	public Renderer arrowRenderer;
	private float lastError = 0;

	public GUISkin skin;
	public GameObject string1; 
	public float thresholdString1;
	public GameObject string2; 
	public float thresholdString2;
	public GameObject string3; 
	public float thresholdString3;
	public GameObject string4; 
	public float thresholdString4;
	public GameObject string5; 
	public float thresholdString5;
	public GameObject string6; 
	public float thresholdString6;
	public Material normalStringMat;
	public Material selectedStringMat;
	GameObject selectedString = null;
	public float ignoreNotesOffBy = 5.0f;
	
	public Rect button1 = new Rect(580, -16, 70, 790);
	public Rect button2 = new Rect(580, -16, 70, 790);
	public Rect button3 = new Rect(580, -16, 70, 790);
	public Rect button4 = new Rect(580, -16, 70, 790);
	public Rect button5 = new Rect(580, -16, 70, 790);
	public Rect button6 = new Rect(580, -16, 70, 790);
	public Rect nextRect = new Rect();
	public Rect backButtonRect = new Rect();
	
	/// <summary>
	/// The default target matches the first string, the one BeginFromStart selects.
	/// </summary>
	private float targetFreq = 82.41f;
	
	public float needleRate = 50;
	/// <summary>
	/// Used as Pow(needleDamping, dt), the weight kept on the previous error; at 60 fps, 0.01 keeps
	/// about 92.6% each frame, independent of frame rate.
	/// </summary>
	public float needleDamping = 0.01f;
	
	/// <summary>
	/// The in-tune window in cents, on either side of the target.
	/// </summary>
	public float tuneError = 5.0f;
	public Material lightOffMat;
	public Material lightOnMat;
	public GameObject tuneLight;
	public GameObject tuneTextSprite;
	
	public Material tuneTextLoosen;
	public Material tuneTextTighten;
	
	public override void BeginFromStart(){
		targetFreq = 82.41f;
		_detector = new PitchDetector();
		
		// The detector is shared through PitchThresholdManager, whose threshold SelectString and
		// the debug slider then set.
		SingletonScript<PitchThresholdManager>.i.detector = _detector;
		
		// No sound is played on entry, and the string is selected before the detector starts, so
		// the threshold is already in place.
		SelectString(0, false);
		_detector.Start();
	}
	
#region dialog info
	public override void ShowHelpDialog(){
		string infoText = "-------- Do we want a dialog here? --------";
		SingletonDialog<MsgBox>.i.ShowOKMessage(infoText);
	}
#endregion
		
	void OnDisable () {
		_detector.Stop();
	}
	
	// Returns cents between two frequencies: 100 cents is one semitone.
	static float Cents (float a, float b)
	{
		// The result is positive when b is above a; for example, Cents(80, 82.41) ≈ 1200 ×
		// log2(1.0301) ≈ 51 cents.
		return 1200 * Mathf.Log(b / a) / Mathf.Log(2);
	}
	
	static float Semitones (float freq, float steps)
	{
		// Raises freq by steps semitones; for example, Semitones(82.41, -1) ≈ 77.78 Hz.
		return freq * Mathf.Pow(2, steps / 12f);
	}

	// We get passed an array of peaks. We iterate over the peaks and add harmonics to their intensity.
	// We dump the harmonics to the peak from which they originated, because we don't want to allow for `Making a Sound` in the range we're trying to match.
	void ProcessPeaks (float dt, PitchDetector.FFTPeak[] peakArr)
	{
		// Peaks are copied into a list because out-of-range harmonics are removed while looping;
		// the caller's array is untouched.
		List<PitchDetector.FFTPeak> peaks = new List<PitchDetector.FFTPeak>(peakArr);

		// If no peak is in range, est stays at frequency 0, which UpdateGame sees as an infinite
		// error.
		PitchDetector.FFTPeak est = new PitchDetector.FFTPeak(0, 0);

		for(int i = 0; i < peaks.Count;i++){
			PitchDetector.FFTPeak fund = peaks[i];
			PitchDetector.FFTPeak current = fund;
			
			int harmonic = 1;
			
			// if my frequency is too low or too high, then I'm not a candidate...
			// dump my harmonics (they emerge from outside my frequency range
			bool outOfRange = fund.freq < Semitones(82.41f, -1) || 400 < fund.freq;
			
			for (int j = i + 1; j < peaks.Count; j++){
				// for each subsequent peak F, check to see if it is within range of
				// n * fundamental for our first few harmonics, and sum them into the estimate if they are.
				float freq = (float)(harmonic + 1) / (float)harmonic * fund.freq;
				if (freq - OMEGA < peaks[j].freq && peaks[j].freq < freq + OMEGA) {
					// The 20% test compares against the most recently matched peak, because fund
					// moves forward with each match.
					if (peaks[j].volume > fund.volume * 0.2) { // 20% of the original volume...
						current.volume += peaks[j].volume; // collect all power from this frequency, and sum into the estimate
						
						fund = peaks[j]; // now look for harmonics of _this_ frequency
						++harmonic;
						// Decrementing j after RemoveAt keeps the peak that shifted into slot j
						// from being skipped.
						if (outOfRange) peaks.RemoveAt(j--); // dumped: no candidate of its own
					}
				}
			}
			
			// is our collected estimate louder than our previous estimate?
			if (!outOfRange && est.volume < current.volume) {
				est = current;
			}
		}
		
		_loudest = est;
	}

	//
	// Compute the "cents" of error between an actual frequency and a targeted one
	//
	public override void UpdateGame(){
		// While the intro plays, no peaks are read and the needle and lights stay as they were.
		if(isIntroPlaying()){
			return;
		}
		// The detector calls back into ProcessPeaks, which refreshes _loudest before the error is
		// computed.
		_detector.ProcessPeaks(ProcessPeaks);
		
		float deltaTime = Time.deltaTime;
		// A positive error means the target is above the heard pitch, which selects the tighten
		// hint below.
		float error = Cents(_loudest.freq, targetFreq);
		
		// For example, with tuneError 5, a string 3 cents off lights the lamp and hides the hint;
		// the needle is not moved in this branch, so it keeps its last angle.
		if (Mathf.Abs(error) < tuneError){
			tuneLight.GetComponent<Renderer>().sharedMaterial = lightOnMat;
			tuneTextSprite.GetComponent<Renderer>().enabled = false;
		}else{
			tuneLight.GetComponent<Renderer>().sharedMaterial = lightOffMat;
			
			arrowRenderer.material.color = new Color(0f, 0f, 0f, 1f);
			if(error != float.PositiveInfinity){
				tuneTextSprite.GetComponent<Renderer>().enabled = true;
				if(error > 0.0f){
					tuneTextSprite.GetComponent<Renderer>().sharedMaterial = tuneTextTighten;
				}else{
					tuneTextSprite.GetComponent<Renderer>().sharedMaterial = tuneTextLoosen;
				}
			}else{
				tuneTextSprite.GetComponent<Renderer>().enabled = false;
			}
			
			// With no pitch heard, the needle is steered back toward 0 instead of pinning at a
			// limit.
			error = (error == float.PositiveInfinity) ? 0 : error;
			// The error is smoothed, clamped to ±50, and then limited to needleRate degrees per
			// second. For example, from lastError 0 with error 40 at 1/60 s, Lerp gives about 2.96
			// and the step limit of 0.83 lets the needle move only 0.83 degrees.
			float newError = Mathf.Lerp(error, lastError, Mathf.Pow(needleDamping, deltaTime));
			float clamped = Mathf.Clamp(newError, -50, 50);
			float dif = needleRate * deltaTime;
			error = lastError + Mathf.Clamp(clamped - lastError, -dif, dif);
			lastError = error;
			// The needle angle in degrees equals the error in cents, so its range is ±50 degrees.
			arrow.rotation = Quaternion.Euler(0, 0, error);
		}
	}
	
    private static SongParser.Note GetNoteAt (string stringName, int fingerPosition) {
        // The note name is "4" prepended to stringName, and the fret is shifted by the negated
        // sounding-versus-written transposition of the build.
        int transpose = - SingletonScript<BuildMode>.i.InstrumentSoundsVsWrittenTranspose();
        return SongParser.Note.CreateNote("4"+stringName, fingerPosition + transpose, false, SongParser.ForceAccidentalMode.Normal);
    }

    protected void SelectString (int index, bool playSound=true) {
		// Wraps indexes, so "Next String" moves from the sixth string back to the first; negative
		// indexes are not wrapped and must not be passed.
		index = index % 6;
		
		// These three arrays are parallel and share the string1..string6 order.
		GameObject[] strings = { string1, string2, string3, string4, string5, string6 };
		float[] targetStringFreqs = {82.41f, 110, 146.83f, 196, 246.94f, 329.63f};
		float[] thresholds = {thresholdString1, thresholdString2, thresholdString3, thresholdString4, thresholdString5, thresholdString6};
		
		if(selectedString != null){
			selectedString.GetComponent<Renderer>().sharedMaterial = normalStringMat;
		}
		GameObject newSelected = strings[index];
		SingletonScript<PitchThresholdManager>.i.threshold = thresholds[index];
		newSelected.GetComponent<Renderer>().sharedMaterial = selectedStringMat;
		selectedString = newSelected;
		
		// When playSound is true, the selected string object must have a Strummable component.
		Strummable strummable = selectedString.GetComponent<Strummable>();
		if(playSound){
			SongParser.Note note = ChordGameManager.GetNoteAt(selectedString.name, 0);
			SingletonScript<NotePlayer>.i.PlayNotation(note);
			strummable.Strum();
		}
			
		targetFreq = targetStringFreqs[index];
		
	}
	
	// draw my current frequency lovingly
	public override void DrawGUI(){
		GUI.skin = skin;
		ScalableUI.ScaleGUIToCenter();
		
		if(SingletonScript<NativeCodeManager>.i.showCheatModeButton){
			GUI.color = new Color(1,1,1,0.5f);
			if(GUI.Button(new Rect(5, ScalableUI.baseHeight - 40, 80, 40), "Debug")){
				NativeCodeManager.DEBUG_MODE = !NativeCodeManager.DEBUG_MODE;
			}
			GUI.color = Color.white;
		}
		
		GUI.Label(new Rect(270, 20, 600, 200), string.Format("Your Frequency: {0:0.00} Hz", _loudest.freq));
		GUI.Label(new Rect(30, 20, 600, 200), string.Format("Target: {0:0.00} Hz", targetFreq));
		
		if(NativeCodeManager.DEBUG_MODE){
			// The debug slider edits the shared detector threshold live, within the range 0 to 2.
			SingletonScript<PitchThresholdManager>.i.threshold = GUI.HorizontalSlider(new Rect(30, 250, 600, 50), SingletonScript<PitchThresholdManager>.i.threshold, 0, 2f);
			GUI.Label(new Rect(30, 300, 600, 200), string.Format("Threshold: {0:0.00}", SingletonScript<PitchThresholdManager>.i.threshold));
			
			GUI.Label(new Rect(30, 450, 600, 200), string.Format("Volume {0:0.000}", _loudest.volume));
			GUI.Label(new Rect(30, 500, 600, 200), "String: "+selectedString.name+" Target Freq: "+targetFreq);
			GUI.Label(new Rect(30, 550, 600, 200), "Cents off: "+(Cents(_loudest.freq, targetFreq)));
			
			// The value is cast to int, so the slider only yields whole numbers from 0 to 10.
			ignoreNotesOffBy = (int)GUI.HorizontalSlider(new Rect(30, 600, 600, 50), ignoreNotesOffBy, 0f, 10);
			GUI.Label(new Rect(30, 610, 600, 200), "Ignore notes off by: "+ignoreNotesOffBy);
		}
		
		
		// Because of short-circuit evaluation, the Done button is drawn and handled only in the
		// GuitarLesson build.
		if(SingletonScript<BuildMode>.i.buildMode == BuildMode.BuildTypeMode.GuitarLesson && 
		   GUI.Button(backButtonRect, "Done")){
			if(LessonManager.InLessonMode()){
				LessonManager.RunNextLessonScene();
			}else{
				SingletonScript<LoadingManager>.i.PopScene();
			}
		}
		
		if(GUI.Button(nextRect, "Next String")){
			GameObject[] strings = { string1, string2, string3, string4, string5, string6 };
			// If no string is selected, IndexOf returns -1, so this selects the first string.
			int cur = Array.IndexOf(strings, selectedString);
			SelectString(cur+1);
		}
		
		float betweenY = 30;
		float yv = 260;
		// Invisible buttons sit over the drawn strings, and their rectangles come from the
		// button1..button6 fields.
		if(GUI.Button(button1, "", "InvisibleButton")){
			SelectString(0);
		}
		yv += betweenY;
		if(GUI.Button(button2, "", "InvisibleButton")){
			SelectString(1);
		}
		yv += betweenY;
		if(GUI.Button(button3, "", "InvisibleButton")){
			SelectString(2);
		}
		yv += betweenY;
		if(GUI.Button(button4, "", "InvisibleButton")){
			SelectString(3);
		}
		yv += betweenY;
		if(GUI.Button(button5, "", "InvisibleButton")){
			SelectString(4);
		}
		yv += betweenY;
		if(GUI.Button(button6, "", "InvisibleButton")){
			SelectString(5);
		}
		yv += betweenY;
	}
	
}
