using System;
using System.IO;
using System.Text;

/// <summary>Reads a PCM WAV file (8, 16, 24 or 32-bit integer, or 32-bit float) as mono samples in -1..1.</summary>
public static class Wav {
	public static float[] Read(string path, out int sampleRate) {
		using (var r = new BinaryReader(File.OpenRead(path))) {
			if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "RIFF") throw new ArgumentException(path + " is not a WAV file");
			r.ReadInt32();
			if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "WAVE") throw new ArgumentException(path + " is not a WAV file");
			int format = 0, channels = 0, bits = 0;
			sampleRate = 0;
			while (r.BaseStream.Position + 8 <= r.BaseStream.Length) {
				string id = Encoding.ASCII.GetString(r.ReadBytes(4));
				int size = r.ReadInt32();
				if (id == "fmt ") {
					format = r.ReadInt16();
					channels = r.ReadInt16();
					sampleRate = r.ReadInt32();
					r.ReadBytes(6);
					bits = r.ReadInt16();
					r.ReadBytes(size - 16);
				} else if (id == "data") {
					if (channels == 0) throw new ArgumentException(path + ": data before format");
					int bytes = bits / 8;
					int frames = size / (bytes * channels);
					var samples = new float[frames];
					for (int i = 0; i < frames; i++) {
						float sum = 0;
						for (int c = 0; c < channels; c++) sum += Sample(r, format, bits);
						samples[i] = sum / channels;
					}
					return samples;
				} else {
					r.ReadBytes(size + (size & 1));
				}
			}
			throw new ArgumentException(path + " has no data");
		}
	}

	static float Sample(BinaryReader r, int format, int bits) {
		if (format == 3 && bits == 32) return r.ReadSingle();
		switch (bits) {
			case 8: return (r.ReadByte() - 128) / 128f;
			case 16: return r.ReadInt16() / 32768f;
			case 24: {
				byte[] b = r.ReadBytes(3);
				return ((b[2] << 24 | b[1] << 16 | b[0] << 8) >> 8) / 8388608f;
			}
			case 32: return r.ReadInt32() / 2147483648f;
			default: throw new ArgumentException("unsupported WAV sample size " + bits);
		}
	}
}
