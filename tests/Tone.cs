using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>Writes test input for the microphone: 16-bit mono WAVs at Rate Hz.</summary>
public static class Tone {
	public const int Rate = 44100;

	/// <summary>Sine tones sounding together.</summary>
	public static string Wav(float seconds, params float[] frequencies) {
		int n = (int)(seconds * Rate);
		return WavFile("tone", Enumerable.Range(0, n).Select(i => {
			double v = 0;
			foreach (float f in frequencies) v += Math.Sin(2 * Math.PI * f * i / Rate);
			return v / frequencies.Length * 0.5;
		}));
	}

	/// <summary>Samples in -1..1 written to a new file in the temp folder whose name begins with name; returns its path.</summary>
	public static string WavFile(string name, IEnumerable<double> samples) {
		byte[] bytes = samples.SelectMany(v => BitConverter.GetBytes((short)(v * short.MaxValue))).ToArray();
		string path = Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N") + ".wav");
		WavWriter.WriteWavFile(bytes, bytes.Length, Rate, path);
		return path;
	}
}
