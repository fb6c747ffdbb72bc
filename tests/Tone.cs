using System;
using System.IO;

/// <summary>Writes test input for the microphone: a 16-bit mono WAV of sine tones sounding together.</summary>
public static class Tone {
	public static string Wav(float seconds, params float[] frequencies) {
		const int rate = 44100;
		int n = (int)(seconds * rate);
		var bytes = new byte[n * 2];
		for (int i = 0; i < n; i++) {
			double v = 0;
			foreach (float f in frequencies) v += Math.Sin(2 * Math.PI * f * i / rate);
			BitConverter.GetBytes((short)(v / frequencies.Length * 0.5 * short.MaxValue)).CopyTo(bytes, i * 2);
		}
		string path = Path.Combine(Path.GetTempPath(), "tone-" + Guid.NewGuid().ToString("N") + ".wav");
		WavWriter.WriteWavFile(bytes, bytes.Length, rate, path);
		return path;
	}
}
