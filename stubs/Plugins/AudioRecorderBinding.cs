// Stand-in for the native iOS audio recorder plugin: it meters and records the Unity stand-in's microphone feed.
using System;
using System.IO;
using System.Text;
using UnityEngine;

public static class AudioRecorderBinding {
	const int SAMPLE_RATE = 44100;
	// Seconds of input that getAveragePower averages.
	const float METER_WINDOW = 0.1f;
	static string filePath;
	static bool metering;
	static bool recording;
	static float recordStart;

	/// <summary>Returns the file's path in Application.persistentDataPath, where stop(true) writes it.</summary>
	public static string prepareToRecordFile(string filename) {
		filePath = Path.Combine(Application.persistentDataPath, filename);
		return filePath;
	}

	public static bool record() {
		recording = true;
		recordStart = Time.time;
		return true;
	}

	public static void enableMetering(bool shouldEnable) {
		metering = shouldEnable;
	}

	/// <summary>The level of the last METER_WINDOW seconds in dB of full scale, -120 to 0; -120 unless
	/// a recording is metered.</summary>
	public static float getAveragePower() {
		if (!metering || !recording) return -120;
		var samples = new float[(int)(METER_WINDOW * SAMPLE_RATE)];
		Microphone.ReadInput(samples, SAMPLE_RATE, Time.time - METER_WINDOW);
		double sum = 0;
		foreach (float s in samples) sum += s * s;
		return Mathf.Clamp((float)(10 * Math.Log10(sum / samples.Length)), -120, 0);
	}

	/// <summary>Ends the recording; when finishing, writes what was heard since record() to the prepared
	/// file as a 16-bit WAV and raises AudioRecorderManager.audioRecorderDidFinish.</summary>
	public static void stop(bool finish) {
		if (!recording) return;
		recording = false;
		if (!finish) return;
		var samples = new float[(int)((Time.time - recordStart) * SAMPLE_RATE)];
		Microphone.ReadInput(samples, SAMPLE_RATE, recordStart);
		try {
			WriteWav(filePath, samples);
		} catch (IOException e) {
			AudioRecorderManager.RaiseFailed(e.Message);
			return;
		}
		Debug.Log("AudioRecorder: wrote " + samples.Length + " samples to " + filePath);
		AudioRecorderManager.RaiseDidFinish(filePath);
	}

	static void WriteWav(string path, float[] samples) {
		using (var writer = new BinaryWriter(File.Create(path))) {
			int bytes = samples.Length * 2;
			writer.Write(Encoding.ASCII.GetBytes("RIFF"));
			writer.Write(36 + bytes);
			writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
			writer.Write(16);
			writer.Write((short)1);
			writer.Write((short)1);
			writer.Write(SAMPLE_RATE);
			writer.Write(SAMPLE_RATE * 2);
			writer.Write((short)2);
			writer.Write((short)16);
			writer.Write(Encoding.ASCII.GetBytes("data"));
			writer.Write(bytes);
			foreach (float s in samples) writer.Write((short)(Mathf.Clamp(s, -1, 1) * short.MaxValue));
		}
	}
}
