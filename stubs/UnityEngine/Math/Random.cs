// Stand-in for UnityEngine.Random: one seeded random stream for ranges, unit vectors and rotations.
using System;

namespace UnityEngine {
	public static class Random {
		static int current_seed = Environment.TickCount;
		static System.Random rng = new System.Random(current_seed);

		// Setting the seed restarts the stream, so the same seed gives the same numbers.
		public static int seed {
			get { return current_seed; }
			set {
				current_seed = value;
				rng = new System.Random(value);
			}
		}

		// 0..1, both ends included.
		public static float value {
			get { return (float)(rng.Next() / (double)(int.MaxValue - 1)); }
		}

		// min..max, both ends included.
		public static float Range(float min, float max) {
			return min + (max - min) * value;
		}

		// min..max-1 (max left out); min when they are equal; max+1..min when max < min.
		public static int Range(int min, int max) {
			if (min == max) return min;
			if (min < max) return (int)(min + (long)(rng.NextDouble() * ((long)max - min)));
			return (int)(min - (long)(rng.NextDouble() * ((long)min - max)));
		}

		public static Vector3 insideUnitSphere {
			get {
				while (true) {
					Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					if (v.sqrMagnitude <= 1f) return v;
				}
			}
		}

		// A rotation drawn evenly from all rotations.
		public static Quaternion rotation {
			get {
				double u1 = rng.NextDouble();
				double u2 = rng.NextDouble() * 2.0 * Math.PI;
				double u3 = rng.NextDouble() * 2.0 * Math.PI;
				double a = Math.Sqrt(1.0 - u1);
				double b = Math.Sqrt(u1);
				return new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)), (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3)));
			}
		}
	}
}
