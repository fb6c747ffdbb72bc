// Unity stand-in: Microphone. One device, whose looping clip fills with the host's microphone feed as
// game time passes, at the rate asked for. The host hands the feed with AddInput; it is silent elsewhere.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class Microphone {
		const string Device = "Built-in Microphone";
		static readonly List<Feed> feeds = new List<Feed>();
		static Recording recording;

		class Feed {
			public float[] samples;
			public int rate;
			public float start;
		}

		class Recording {
			public AudioClip clip;
			public float start;
			public bool loop;
			public bool active;
			public long written;
		}

		public static string[] devices {
			get { return new[] { Device }; }
		}

		/// <summary>Host hook: mono samples heard from game time startTime on. Several inputs add up.</summary>
		public static void AddInput(float[] samples, int sampleRate, float startTime) {
			feeds.Add(new Feed { samples = samples, rate = sampleRate, start = startTime });
		}

		/// <summary>Host hook: forgets every input and stops recording.</summary>
		public static void Reset() {
			feeds.Clear();
			recording = null;
		}

		/// <summary>Host hook: fills samples with what the microphone hears from game time startTime on,
		/// at sampleRate, whether or not anything records.</summary>
		public static void ReadInput(float[] samples, int sampleRate, float startTime) {
			for (int i = 0; i < samples.Length; i++) samples[i] = Heard(startTime, i, sampleRate);
		}

		static float Heard(float start, long n, int rate) {
			float sum = 0;
			foreach (Feed f in feeds) {
				long i = (long)Math.Floor(((double)start - f.start) * f.rate + (double)n * f.rate / rate + 1e-6);
				if (i >= 0 && i < f.samples.Length) sum += f.samples[i];
			}
			return sum;
		}

		static bool IsDevice(string deviceName) {
			return string.IsNullOrEmpty(deviceName) || deviceName == Device;
		}

		static void Fill(Recording r) {
			if (!r.active) return;
			int length = r.clip.samples;
			long target = (long)(((double)Time.time - r.start) * r.clip.frequency);
			if (!r.loop && target > length) target = length;
			for (long n = Math.Max(r.written, target - length); n < target; n++) r.clip.data[n % length] = Heard(r.start, n, r.clip.frequency);
			r.written = target;
		}

		public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency) {
			if (!IsDevice(deviceName)) return null;
			End(deviceName);
			AudioClip clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
			var r = new Recording { clip = clip, start = Time.time, loop = loop, active = true };
			clip.refresh = () => Fill(r);
			recording = r;
			return clip;
		}

		public static void End(string deviceName) {
			if (!IsDevice(deviceName) || recording == null) return;
			Fill(recording);
			recording.active = false;
			recording = null;
		}

		public static bool IsRecording(string deviceName) {
			if (!IsDevice(deviceName) || recording == null) return false;
			Fill(recording);
			return recording.loop || recording.written < recording.clip.samples;
		}

		/// <summary>The sample the microphone writes next in its clip.</summary>
		public static int GetPosition(string deviceName) {
			if (!IsDevice(deviceName) || recording == null) return 0;
			Fill(recording);
			return (int)(recording.written % recording.clip.samples);
		}

		/// <summary>Zero for both: the device records at any rate asked for.</summary>
		public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq) {
			minFreq = 0;
			maxFreq = 0;
		}
	}
}
