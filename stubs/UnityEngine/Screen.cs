// Unity stand-in: Screen, a fixed 1024x768 display.
namespace UnityEngine {
	public sealed class Screen {
		public static int width {
			get { return 1024; }
		}

		public static int height {
			get { return 768; }
		}

		public static float dpi {
			get { return 132; }
		}

		public static int sleepTimeout;
	}
}
