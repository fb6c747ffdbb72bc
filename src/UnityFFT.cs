using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using System.Runtime.InteropServices;

using System;
using System.Text;

/// <summary>
/// Owns the microphone clip and turns each window of it into a spectrum, then into peak frequencies
/// and amplitudes. It can also keep a four-times down-sampled 16-bit copy of the input.
/// </summary>
public class UnityFFT : SingletonScript<UnityFFT> {
	public const int SAMPLE_RATE = 44100;
	public const int INPUT_SAMPLE_RATE = 44100; // Mac: 44100 PC: 48000
	public const int DOWN_SAMPLE_RECORDING_FACTOR = 4; // This is the factor we shrink our recording by. (44100/DOWN_SAMPLE_RECORDING_FACTOR)
	public const int WINDOW_SIZE = 1024 * 8; // How many samples we process each frame.
	/// <summary>
	/// Hz per spectrum bin: half of 44100 spread over WINDOW_SIZE bins, 22050 / 8192 ≈ 2.69 Hz, so
	/// bin i sits near i * 2.69 Hz.
	/// </summary>
	public const float OMEGA = 22050f / WINDOW_SIZE;

	public AudioSource audioSauce;

	public string audioInputDeviceName = "none";
	private int deviceNum;

	public bool fftOn = true;
	public bool processFFT = true;
	public bool isRunning;

	public static int TEST_RECORDING_SAMPLE_COUNT = 44100 * 2;

	// Total shift per FFT. Making this smaller gives us a faster waveform, but also
	// is more taxing as we wont read in as much in one frame.
	// If MAX_DELTATIME(Time.deltaTime) > FFT_SHIFT_DURATION
	// Then messy things happen.
	public static int FFT_SHIFT_SIZE = 1 << 10;
	public int shiftSizeExponent = 11;
	public float maxDeltaTime; // UnityEngine.Time.deltaTime, set to whatever max delta time we are comfortable with.

	public static float MICROPHONE_BUFFER_DURATION = 2f; // In seconds.
	/// <summary>
	/// 44100 * 2 = 88200 samples. Every read position below is taken modulo this value.
	/// </summary>
	public static int MICROPHONE_BUFFER_SAMPLE_COUNT = (int)(INPUT_SAMPLE_RATE * MICROPHONE_BUFFER_DURATION);

	[HideInInspector]
	public float[] spectrum = new float[WINDOW_SIZE];

	private float[] recordingScratch = new float[WINDOW_SIZE];

	public int sampleDelay = 1000;

	// The highest frequency we wish to calculate up to.
	public static float MAX_FREQ = 3000; // proper frequency, ie Hz
	public static int MAX_FFT = (int)(MAX_FREQ / OMEGA + 1); // The maximum index we wish to reach for our ffts. Will change with max_Freq.
	public static int MAX_PEAKS = MAX_FFT / 2; // Maximum number of peaks we will collect.

	// Scratch buffer for spectrum incase that operations don't work on the same array.
	[HideInInspector]
	public float[] scratchBuffer;

	[HideInInspector]
	public bool isRecording = false;
	private byte[] recordingData;
	private int currentRecordingIndex;

	// Recording is read externally via a seperate thread.
	// Check recording directory to find the wav files.
	public int lastReadPosition;
	public int lastRecordingReadPosition;
	private int fftsSkippedThisFrame;
	private int fftsProcessedThisFrame;
	private int fftsDeferredThisFrame;
	private int fftsSkippedTotal;

	List<float> lastFrameWindowed = new List<float>();
	private float lastFrameDuration;

	private int lastPeakCount;


	// Debug method for logging location of file writes. We dont use this for our release build. Only android is supported, don't call on other platforms.
	[DllImport ("javabridge")] 
	private static extern System.IntPtr getCacheDir();

	// Use this for initialization
	public void Start () {
		base.useGUILayout = false;
	}
	
	// Recording is done as raw samples for now, and converted to wav externally.
	public void ToggleRecording () {
		isRecording = !isRecording;
		if (isRecording) {
			currentRecordingIndex = 0;
			// Starts from the current playback point, so older audio already in the looping buffer
			// is not written.
			lastRecordingReadPosition = audioSauce.timeSamples;
		}
	}

	public void DisableRecording () {
		Debug.Log("Recording stopped.");
		isRecording = false;
	}

	public void StartUnityFFT() {
		Debug.Log("Unity output sample rate was: " + AudioSettings.outputSampleRate);
		AudioSettings.outputSampleRate = INPUT_SAMPLE_RATE;
		Debug.Log("Unity output sample rate is now: " + AudioSettings.outputSampleRate + " After attempting to set it to: " + INPUT_SAMPLE_RATE);

		isRunning = true;
		string [] allInputs = new string[Microphone.devices.Length];
		deviceNum = 0;
		Debug.Log("Number of available microphones on this device: " + Microphone.devices.Length);

		// Four minutes of recording.
		// Will drop racording past this.
		int four_min = 60 * 4;
		// One of every four samples is kept, at two bytes each: 44100 * 240 * 2 / 4 = 5,292,000
		// bytes.
		recordingData = new byte[INPUT_SAMPLE_RATE * four_min * sizeof(short) / DOWN_SAMPLE_RECORDING_FACTOR];

		maxDeltaTime = SingletonScript<BuildMode>.i.androidDeviceMaxDeltaTime;
		shiftSizeExponent = SingletonScript<BuildMode>.i.androidDeviceShiftSizeExponent;
		// Samples between consecutive spectra. Exponent 11 gives 2048 samples, about 46 ms at
		// 44100 Hz.
		FFT_SHIFT_SIZE = 1 << shiftSizeExponent;
		// Last bin to examine: 3000 / 2.69 + 1 truncates to 1115, so MAX_PEAKS is 557 and
		// scratchBuffer holds 1115 floats.
		MAX_FFT = (int)(MAX_FREQ / OMEGA + 1); // MAx index is FFT(Threshold);

		MAX_PEAKS = MAX_FFT / 2;
		scratchBuffer = new float[MAX_FFT];

		for (int index = 0; index < Microphone.devices.Length; index++) {
			allInputs[index] = Microphone.devices[index].ToString();
			int minFreq;
			int maxFreq;
			Microphone.GetDeviceCaps(allInputs[index], out minFreq, out maxFreq);
			Debug.Log("Device: " + allInputs[index] + " reports min: " + minFreq + " and max: " + maxFreq);
		}

		// Needs at least one microphone; with none, indexing element 0 throws.
		audioInputDeviceName = Microphone.devices[deviceNum].ToString();
		StartMic();

	}

	public void StartMic() {
		audioSauce.clip = Microphone.Start(audioInputDeviceName, true, (int)MICROPHONE_BUFFER_DURATION, INPUT_SAMPLE_RATE);
		audioSauce.volume = 0f; // Set audioSauce volume to 0 AFTER clip is assigned.
		audioSauce.loop = true;
	}

	public void Stop() {
		Microphone.End(audioInputDeviceName);
		isRunning = false;
	}

	public void RestartSource() {
		int lastPosition = Microphone.GetPosition(audioInputDeviceName);
		// Adding the buffer length before the modulo keeps the result non-negative: position 500
		// with a delay of 1000 gives 87700.
		audioSauce.timeSamples = (lastPosition - sampleDelay + MICROPHONE_BUFFER_SAMPLE_COUNT) % MICROPHONE_BUFFER_SAMPLE_COUNT;
		audioSauce.Play();
	}

	public void NextInput() {
		Microphone.End(audioInputDeviceName);
		deviceNum++;
		// Wraps back to the first device after the last.
		if (deviceNum > Microphone.devices.Length - 1) {
			deviceNum = 0;}

		audioInputDeviceName = Microphone.devices[deviceNum].ToString();
		StartMic();
	}

	public void TogglePlaythrough() {
		if (audioSauce.volume == 0) {
			audioSauce.volume = 1;
		} else {
			audioSauce.volume = 0;
		}
	}

	public void ProcessCSharpPeaks(PitchDetector.PeakDelegate callback, UnityFFTSpectrumTest.SpectrumDelegate spectrumCallback) {
		if (!isRunning || !fftOn) {
			return; // Either we did not init, or we decided not to.
		}
		lastFrameDuration = Time.deltaTime;
		lastFrameWindowed.Add(Time.deltaTime);
		// Keeps the last 60 frame times for the averaged FPS in DebugString.
		if (lastFrameWindowed.Count > 60) {
			lastFrameWindowed.RemoveAt(0);
		}

		int currentReadPosition = Microphone.GetPosition(audioInputDeviceName);
		if (!audioSauce.isPlaying) {
			audioSauce.Play();
		}

		int minReadPosition = lastReadPosition + FFT_SHIFT_SIZE;
		// The microphone wrapped since the last read. Unwrapping lets the loop run upward, e.g.
		// last 88000 and current 500 becomes 88700; positions are reduced modulo the buffer length
		// wherever they are used.
		if (currentReadPosition < lastReadPosition) {
			currentReadPosition += MICROPHONE_BUFFER_SAMPLE_COUNT;
		}

		// Only windows ending at least one shift before the microphone position are read.
		fftsSkippedThisFrame = 0;
		fftsProcessedThisFrame = 0;
		fftsDeferredThisFrame = 0;

		// Go through all fft increments between our last read position, and the position we know the microphone recorded up to.
		// FFT_SHIFT_SIZE determines the shift per FFT call.
		for (int readPosition = minReadPosition; readPosition < currentReadPosition - FFT_SHIFT_SIZE; readPosition += FFT_SHIFT_SIZE) {
			// If more than one FFT needs to be run this frame, we want to run the first,
			// and defer the rest till a later frame.
			if (fftsProcessedThisFrame >= 1) { // Only allow one fft process per frame.
				// Each frame processes one window and may leave one for later. Every further
				// window sets lastReadPosition to the position before it, so the next frame
				// resumes at the last window reached and earlier ones are dropped.
				if (fftsDeferredThisFrame >= 1) { // Alllow one defered frame per run though, so we discard older frames for the most part after that.
					fftsSkippedTotal++;
					fftsSkippedThisFrame++;
					lastReadPosition = (readPosition-FFT_SHIFT_SIZE + MICROPHONE_BUFFER_SAMPLE_COUNT) % MICROPHONE_BUFFER_SAMPLE_COUNT;
					// "Skip" this fft call by updating the lastReadPosition to this read position.
					continue;
				} else {
					fftsDeferredThisFrame++;
					continue;
				}
			}

			// Seconds since the previously processed window. It goes negative when readPosition
			// wrapped past the buffer end, so one buffer length (2 s) is added back.
			float duration = ((readPosition % MICROPHONE_BUFFER_SAMPLE_COUNT) - lastReadPosition)/(float)INPUT_SAMPLE_RATE;
			if (duration < 0) {
				duration += MICROPHONE_BUFFER_DURATION;
			}
			// Retrieve fft spectrum and run FFT on it.
			audioSauce.timeSamples = readPosition % MICROPHONE_BUFFER_SAMPLE_COUNT;

			//region Recording Code. This is not soexpensive as it seems.
			// If we are recording, record the clip now.
			audioSauce.GetSpectrumData(spectrum, 0, FFTWindow.Hanning);
			// timeSamples was just moved to this window, so the recording copies from the last
			// recorded position up to it.
			if (isRecording) {
				int lastPosition = lastRecordingReadPosition;
				lastRecordingReadPosition = audioSauce.timeSamples;
				// Negative when timeSamples wrapped; the check below then writes nothing for this
				// window.
				int sampleCount = lastRecordingReadPosition - lastPosition;
				if (sampleCount > WINDOW_SIZE) {
					// It's not a pretty outcome, but we would get bogu ssnds from reading unitialized memory above this point.
					Debug.LogWarning ("Too much data this frame! Tried to read sample count: " + sampleCount + ". We will drop frames above: " + WINDOW_SIZE);
					// recordingScratch holds only WINDOW_SIZE samples.
					sampleCount = WINDOW_SIZE;
				}
				// Stops once fewer than WINDOW_SIZE bytes remain. One window writes at most 8192 /
				// 4 * 2 = 4096 bytes, so a write never overruns.
				if (currentRecordingIndex + WINDOW_SIZE >= recordingData.Length) {
					DisableRecording();
				} else if (lastRecordingReadPosition - lastPosition > 0) {
					audioSauce.clip.GetData(recordingScratch, lastPosition);
					for (int lastRecordingSample = 0; lastRecordingSample < sampleCount; lastRecordingSample ++) {
						// Because our game uses mono sound, we record only one channel. We might want to think about optimizing this specific call for mono.
						int writeIndex = currentRecordingIndex;
						// Keeps every fourth sample, giving 11025 Hz. The count restarts each
						// window, so the phase of the kept samples resets per window.
						if (lastRecordingSample % DOWN_SAMPLE_RECORDING_FACTOR != 0) {
							continue;
						}
						// Scales a -1..1 sample to 16-bit PCM and stores it in platform byte
						// order.
						byte[] sampleAsBytes = System.BitConverter.GetBytes((short)(recordingScratch[lastRecordingSample] * Int16.MaxValue));
						recordingData[writeIndex] = sampleAsBytes[ 0 ];
						recordingData[writeIndex + 1] = sampleAsBytes[ 1 ];

						currentRecordingIndex += 2;
					}
				}
			}
			//endregion

			if (spectrumCallback != null) {
				// Gets the unsmoothed spectrum, because ProcessSpectrum smooths this same array in
				// place afterwards.
				spectrumCallback(duration, spectrum);
			}
			// Caps the time credited to one window at the threshold manager's limit.
			duration = Mathf.Min(duration, PitchThresholdManager.i.maxDeltaTime);
			ProcessSpectrum(callback, spectrum, duration);

			fftsProcessedThisFrame++;
			lastReadPosition = readPosition % MICROPHONE_BUFFER_SAMPLE_COUNT;
		}

		lastReadPosition = lastReadPosition % MICROPHONE_BUFFER_SAMPLE_COUNT;
	}

	public byte[] GetRecordingData() {
		return recordingData;
	}

	public int GetRecordingDataSize() {
		return currentRecordingIndex;
	}

	/// <summary>
	/// Smooths the first MAX_FFT bins with a five-wide running sum, weighting the two bins at each
	/// end separately. Both arrays need at least MAX_FFT entries and MAX_FFT must be at least 4.
	/// Output bins past MAX_FFT are left untouched.
	/// </summary>
	public static void SmoothOnce(float[] input, float[] output) {
		int N = MAX_FFT;

		float sum = 0;

		sum = input[0] + input[1] + input[2] + input[3] + input[4];
		for (int i = 2; i < N - 2; i++) {
			output[i] = sum / 5.0f;
			if (i + 3 < N) sum = sum + input[(i + 3)] - input[(i - 2)];
		}
		output[0] = (3 * input[0] + input[1] + input[2]) / 5.0f;
		output[1] = (2 * input[0] + input[1] + input[2] + input[3]) / 5.0f;
		output[(N - 1)] = (3 * input[(N - 1)] + input[(N - 2)] + input[(N - 3)]) / 5.0f;
		output[(N - 2)] = (2 * input[(N - 1)] + input[(N - 2)] + input[(N - 3)] + input[(N - 4)]) / 5.0f;
	}

	// Manual LS code.
	static float[][] A = new float[3][] {
		new float[3],
		new float[3],
		new float[3],
	};
	static float[][] AT_A = new float[3][] {
		new float[3],
		new float[3],
		new float[3],
	};
	static float[][] AT_A_inv = new float[3][] {
		new float[3],
		new float[3],
		new float[3],
	};
	static float[] AT_b = new float[]{0,0,0};


	static float[] spectrumSegment = new float[]{0,0,0};

	public static float Dot(float[] v0, float[] v1) {
		float total = 0;
		for (int index = 0; index < 3; index++) {
			total += v0[index] * v1[index];
		}
		return total;
	}

	// returns frequency, amplitude
	public static float[] LSParabola(float[] spect, int index, int centerIndex) {
		// Fits a parabola to the bins at x = -1, 0, 1 around centerIndex and returns its vertex.
		// It shares static scratch arrays, so calls must not overlap.
		spectrumSegment[0] = spect[index];
		spectrumSegment[1] = spect[index + 1];
		spectrumSegment[2] = spect[index + 2];

		// Parabola Coeffs
		for (int lsIndex = 0; lsIndex < 3; lsIndex ++) {
			// Rows are x², x and 1 for x = lsIndex - 1. A^T A is the same on every call, with
			// determinant 4, so div is never zero.
			A[0][lsIndex] = lsIndex * lsIndex - 2 * lsIndex + 1;
			A[1][lsIndex] = lsIndex - 1;
			A[2][lsIndex] = 1;
		}

		AT_A[0][0] = Dot(A[0], A[0]);
		AT_A[1][0] = Dot(A[1], A[0]);
		AT_A[2][0] = Dot(A[2], A[0]);

		AT_A[0][1] = AT_A[1][0];
		AT_A[1][1] = Dot(A[1], A[1]);
		AT_A[2][1] = Dot(A[2], A[1]);

		AT_A[0][2] = AT_A[2][0];
		AT_A[1][2] = AT_A[2][1];
		AT_A[2][2] = Dot(A[2], A[2]);
		
		float div = AT_A[0][0] * AT_A[1][1] * AT_A[2][2] + AT_A[1][0] * AT_A[2][1] * AT_A[0][2] + AT_A[2][0] * AT_A[0][1] * AT_A[1][2] - AT_A[2][0] * AT_A[1][1] * AT_A[0][2] - AT_A[0][0] * AT_A[2][1] * AT_A[1][2] - AT_A[1][0] * AT_A[0][1] * AT_A[2][2];

		AT_A_inv[0][0] = (AT_A[1][1] * AT_A[2][2] - AT_A[2][1] * AT_A[1][2]) / div;
		AT_A_inv[1][0] = -(AT_A[0][1] * AT_A[2][2] - AT_A[2][1] * AT_A[0][2]) / div;
		AT_A_inv[2][0] = (AT_A[0][1] * AT_A[1][2] - AT_A[1][1] * AT_A[0][2]) / div;

		AT_A_inv[0][1] = -(AT_A[1][0] * AT_A[2][2] - AT_A[2][0] * AT_A[1][2]) / div;
		AT_A_inv[1][1] = (AT_A[0][0] * AT_A[2][2] - AT_A[2][0] * AT_A[0][2]) / div;
		AT_A_inv[2][1] = -(AT_A[0][0] * AT_A[1][2] - AT_A[1][0] * AT_A[0][2]) / div;

		AT_A_inv[0][2] = (AT_A[1][0] * AT_A[2][1] - AT_A[2][0] * AT_A[1][1]) / div;
		AT_A_inv[1][2] = -(AT_A[0][0] * AT_A[2][1] - AT_A[2][0] * AT_A[0][1]) / div;
		AT_A_inv[2][2] = (AT_A[0][0] * AT_A[1][1] - AT_A[1][0] * AT_A[0][1]) / div;


		/// Do the final dance

		AT_b[0] = Dot(A[0], spectrumSegment);
		AT_b[1] = Dot(A[1], spectrumSegment);
		AT_b[2] = Dot(A[2], spectrumSegment);

		// Example: bins 1, 3, 2 give l = -1.5, k = 0.5, c = 3, so the vertex is 0.167 bins above
		// centerIndex with amplitude 3.042.
		float l = Dot(AT_A_inv[0], AT_b);			
		float k = Dot(AT_A_inv[1], AT_b);
		// For a strict local maximum l is negative and the vertex lies within half a bin of
		// centerIndex.
		float c = Dot(AT_A_inv[2], AT_b);
		
		// this is the separate index reported
		return new float[]{((centerIndex - 0.5f * k / l)) * OMEGA, ((-0.25f * (k * k / l)) + c)};
	}

	/// <summary>
	/// Passes the peaks above the min threshold to callback. It overwrites the spectrum passed in.
	/// </summary>
	public void ProcessSpectrum(PitchDetector.PeakDelegate callback, float[] spectrum, float dt) {
		if (!processFFT) {
			return;
		}
		PitchDetector.FFTPeak[] peaks = FindPeaks(spectrum, scratchBuffer, PitchThresholdManager.i.adjustedMinThreshold);
		lastPeakCount = peaks.Length;
		// Called even with no peaks, so listeners still receive dt for every window.
		callback(dt, peaks);
	}

	/// <summary>
	/// Refines each local maximum below MAX_FFT and returns those above minTheshold, lowest first.
	/// It overwrites the spectrum passed in; scratchBuffer needs MAX_FFT entries.
	/// </summary>
	public static PitchDetector.FFTPeak[] FindPeaks(float[] spectrum, float[] scratchBuffer, float minTheshold) {
		List<PitchDetector.FFTPeak> peakVector = new List<PitchDetector.FFTPeak>();

		SmoothOnce(spectrum, scratchBuffer);
		// After three passes, spectrum holds the two-pass result and scratchBuffer the three-pass
		// one. The search below reads spectrum.
		SmoothOnce(scratchBuffer, spectrum);
		SmoothOnce(spectrum, scratchBuffer);

		// Bounds keep both neighbours in range, and index = i - 1 is the first of the three bins
		// fitted.
		for (int i = 1; i < (MAX_FFT - 1); i++) {
			if ((spectrum[i] > spectrum[i - 1]) && (spectrum[i] > spectrum[i + 1])) {
				int index = i - 1;
				float[] outVal = LSParabola(spectrum, index, i);
				float freq = outVal[0];
				float amp = outVal[1];
				// Bins are scanned upward, so once MAX_PEAKS is reached the higher-frequency peaks
				// are dropped.
				if (amp > minTheshold && peakVector.Count < MAX_PEAKS) {
					peakVector.Add(new PitchDetector.FFTPeak(freq, amp));
				}
			}
		}
		return peakVector.ToArray();
	}

	public string DebugString() {
		string updateString = string.Empty;
		updateString += "Max Freq: " + MAX_FREQ;
		updateString += "\nBuffer Len: " + MICROPHONE_BUFFER_DURATION;
		updateString += "\nFFT ON: " + fftOn + "Process FFT: " + processFFT;
		updateString += "\nFFT Deferred this frame: " + fftsDeferredThisFrame;
		updateString += "\nFFT processed this frame: " + fftsProcessedThisFrame;
		updateString += "\nFFT Skipped this frame: " + fftsSkippedThisFrame;
		// e.g. 88200 / 2048 = 43 windows per buffer.
		updateString += "\nMax FFT in current buffer: " + MICROPHONE_BUFFER_SAMPLE_COUNT / FFT_SHIFT_SIZE;
		updateString += "\nTotal skipped samples: " + fftsSkippedTotal;
		updateString += "\nFFT Shift Size: " + FFT_SHIFT_SIZE;
		updateString += "\nMax delta Time: " + maxDeltaTime;
		updateString += string.Format("\nlastFrameDuration: {0:0.000}", lastFrameDuration);
		float durationMean = 0;
		foreach (var value in lastFrameWindowed) {
			durationMean += value;
		}
		// Before any frame is timed the count is 0, so the mean and the FPS line come out as NaN
		// instead of throwing.
		durationMean /= lastFrameWindowed.Count;
		updateString += string.Format("\nFPS Over time: {0:0.000}\n", (1 / durationMean));
		return updateString;
	}

}
