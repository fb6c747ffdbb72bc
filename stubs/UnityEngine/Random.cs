// Unity stand-in: Random, the engine's seeded random numbers (xorshift128, as Unity), so runs repeat.
namespace UnityEngine {
	public static class Random {
		static uint s0;
		static uint s1;
		static uint s2;
		static uint s3;

		static Random() {
			InitState(0);
		}

		public static void InitState(int seed) {
			s0 = (uint)seed;
			s1 = s0 * 1812433253u + 1u;
			s2 = s1 * 1812433253u + 1u;
			s3 = s2 * 1812433253u + 1u;
		}

		static uint NextUInt() {
			uint t = s0 ^ (s0 << 11);
			s0 = s1;
			s1 = s2;
			s2 = s3;
			s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
			return s3;
		}

		/// <summary>A number in [0, 1], both ends included.</summary>
		public static float value {
			get { return (NextUInt() & 0x7FFFFFu) / 8388607f; }
		}

		/// <summary>A number in [min, max], both ends included.</summary>
		public static float Range(float min, float max) {
			return min + (max - min) * value;
		}

		/// <summary>A number in [min, max), or in (max, min] when max is less than min; min when they are equal.</summary>
		public static int Range(int min, int max) {
			if (min < max)
				return (int)((long)min + NextUInt() % (uint)((long)max - min));
			if (min > max)
				return (int)((long)min - NextUInt() % (uint)((long)min - max));
			return min;
		}
	}
}
