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

		public void Dispose() {}
	}
}
