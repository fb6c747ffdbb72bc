// Unity stand-in helper: reads PCM WAV data, for WWW.GetAudioClip and the host's microphone input. Not
// part of Unity's API.
using System;
using System.IO;
using System.Text;

namespace UnityEngine {
	/// <summary>Reads PCM WAV data (8, 16, 24 or 32-bit integer, or 32-bit float) as samples in -1..1.</summary>
	public static class Wav {
		/// <summary>A WAV file as mono samples, its channels averaged.</summary>
		public static float[] Read(string path, out int sampleRate) {
			float[] interleaved = Decode(File.ReadAllBytes(path), path, out int channels, out sampleRate);
			var samples = new float[interleaved.Length / channels];
			for (int i = 0; i < samples.Length; i++) {
				float sum = 0;
				for (int c = 0; c < channels; c++) sum += interleaved[i * channels + c];
				samples[i] = sum / channels;
			}
			return samples;
		}

		/// <summary>WAV data as interleaved samples; anything else throws an ArgumentException that names it. A data
		/// chunk cut short gives the samples it holds.</summary>
		public static float[] Decode(byte[] data, string name, out int channels, out int sampleRate) {
			if (data.Length < 12 || Encoding.ASCII.GetString(data, 0, 4) != "RIFF" || Encoding.ASCII.GetString(data, 8, 4) != "WAVE")
				throw new ArgumentException(name + " is not a WAV file");
			int format = 0, bits = 0;
			channels = sampleRate = 0;
			for (int at = 12; at + 8 <= data.Length; ) {
				string id = Encoding.ASCII.GetString(data, at, 4);
				int size = Math.Min(BitConverter.ToInt32(data, at + 4), data.Length - at - 8);
				at += 8;
				if (id == "fmt ") {
					format = BitConverter.ToInt16(data, at);
					channels = BitConverter.ToInt16(data, at + 2);
					sampleRate = BitConverter.ToInt32(data, at + 4);
					bits = BitConverter.ToInt16(data, at + 14);
				} else if (id == "data") {
					if (channels == 0) throw new ArgumentException(name + ": data before format");
					if (bits != 8 && bits != 16 && bits != 24 && bits != 32) throw new ArgumentException(name + ": unsupported WAV sample size " + bits);
					int bytes = bits / 8;
					var samples = new float[size / (bytes * channels) * channels];
					for (int i = 0; i < samples.Length; i++) samples[i] = Sample(data, at + i * bytes, format, bits);
					return samples;
				}
				at += size + (size & 1);
			}
			throw new ArgumentException(name + " has no data");
		}

		static float Sample(byte[] data, int at, int format, int bits) {
			if (format == 3 && bits == 32) return BitConverter.ToSingle(data, at);
			switch (bits) {
				case 8: return (data[at] - 128) / 128f;
				case 16: return BitConverter.ToInt16(data, at) / 32768f;
				case 24: return ((data[at + 2] << 24 | data[at + 1] << 16 | data[at] << 8) >> 8) / 8388608f;
				default: return BitConverter.ToInt32(data, at) / 2147483648f;
			}
		}
	}
}
