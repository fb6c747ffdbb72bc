// Unity stand-in: WWW, reading local files (file:// addresses); the network can't be had here.
using System;
using System.IO;

namespace UnityEngine {
	public sealed class WWW : IDisposable {
		readonly string address;
		readonly byte[] data;
		readonly string failure;

		public WWW(string url) {
			address = url;
			string path = url.StartsWith("file://") ? url.Substring(7) : null;
			if (path != null && File.Exists(path)) data = File.ReadAllBytes(path);
			else failure = path == null ? "The network can't be reached: " + url : "File not found: " + path;
		}

		public bool isDone {
			get { return true; }
		}

		public string error {
			get { return failure; }
		}

		public int size {
			get { return data == null ? 0 : data.Length; }
		}

		public byte[] bytes {
			get { return data; }
		}

		public string text {
			get { return data == null ? "" : System.Text.Encoding.UTF8.GetString(data); }
		}

		public string url {
			get { return address; }
		}

		/// <summary>The downloaded data as a clip: a PCM WAV file (8, 16 or 32-bit integer or 32-bit float samples) is decoded; anything else gives null.</summary>
		public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType) {
			if (data == null || data.Length < 12 || System.Text.Encoding.ASCII.GetString(data, 0, 4) != "RIFF") return null;
			int format = 0, channels = 0, rate = 0, bits = 0;
			for (int at = 12; at + 8 <= data.Length; ) {
				string id = System.Text.Encoding.ASCII.GetString(data, at, 4);
				int size = Math.Min(BitConverter.ToInt32(data, at + 4), data.Length - at - 8);
				at += 8;
				if (id == "fmt ") {
					format = BitConverter.ToInt16(data, at);
					channels = BitConverter.ToInt16(data, at + 2);
					rate = BitConverter.ToInt32(data, at + 4);
					bits = BitConverter.ToInt16(data, at + 14);
				} else if (id == "data" && channels > 0 && (bits == 8 || bits == 16 || bits == 32)) {
					int bytes = bits / 8;
					var samples = new float[size / bytes / channels * channels];
					for (int i = 0; i < samples.Length; i++) samples[i] = Sample(at + i * bytes, format, bits);
					AudioClip clip = AudioClip.Create(Path.GetFileNameWithoutExtension(address), samples.Length / channels, channels, rate, stream);
					clip.SetData(samples, 0);
					return clip;
				}
				at += size + (size & 1);
			}
			return null;
		}

		float Sample(int at, int format, int bits) {
			if (format == 3 && bits == 32) return BitConverter.ToSingle(data, at);
			if (bits == 8) return (data[at] - 128) / 128f;
			if (bits == 16) return BitConverter.ToInt16(data, at) / 32768f;
			return BitConverter.ToInt32(data, at) / 2147483648f;
		}

		public void Dispose() {}
	}
}
