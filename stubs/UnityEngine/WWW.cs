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

		/// <summary>The downloaded data as a clip: a PCM WAV file is decoded (see Wav); anything else gives null.</summary>
		public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType) {
			if (data == null) return null;
			float[] samples;
			int channels, rate;
			try {
				samples = Wav.Decode(data, address, out channels, out rate);
			} catch (ArgumentException) {
				return null;
			}
			AudioClip clip = AudioClip.Create(Path.GetFileNameWithoutExtension(address), samples.Length / channels, channels, rate, stream);
			clip.SetData(samples, 0);
			return clip;
		}

		public void Dispose() {}
	}
}
