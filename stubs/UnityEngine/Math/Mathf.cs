// Stand-in for UnityEngine.Mathf: float math helpers as Unity names and behaves them (Round is to even, Lerp clamps t).
using System;

namespace UnityEngine {
	public struct Mathf {
		public const float PI = MathF.PI;
		public const float Infinity = float.PositiveInfinity;
		public const float NegativeInfinity = float.NegativeInfinity;
		public const float Deg2Rad = MathF.PI / 180f;
		public const float Rad2Deg = 180f / MathF.PI;
		public static readonly float Epsilon = float.Epsilon;

		public static float Sin(float f) { return MathF.Sin(f); }
		public static float Cos(float f) { return MathF.Cos(f); }
		public static float Tan(float f) { return MathF.Tan(f); }
		public static float Asin(float f) { return MathF.Asin(f); }
		public static float Acos(float f) { return MathF.Acos(f); }
		public static float Atan(float f) { return MathF.Atan(f); }
		public static float Atan2(float y, float x) { return MathF.Atan2(y, x); }
		public static float Sqrt(float f) { return MathF.Sqrt(f); }
		public static float Abs(float f) { return MathF.Abs(f); }
		public static int Abs(int value) { return Math.Abs(value); }
		public static float Pow(float f, float p) { return MathF.Pow(f, p); }
		public static float Exp(float power) { return MathF.Exp(power); }
		public static float Log(float f) { return MathF.Log(f); }
		public static float Log(float f, float p) { return MathF.Log(f, p); }
		public static float Log10(float f) { return MathF.Log10(f); }
		public static float Ceil(float f) { return MathF.Ceiling(f); }
		public static float Floor(float f) { return MathF.Floor(f); }
		public static float Round(float f) { return MathF.Round(f); }
		public static int FloorToInt(float f) { return (int)MathF.Floor(f); }

		// 1 for zero and positive numbers, -1 for negative ones.
		public static float Sign(float f) { return f >= 0f ? 1f : -1f; }

		public static float Min(float a, float b) { return a < b ? a : b; }
		public static int Min(int a, int b) { return a < b ? a : b; }
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static int Max(int a, int b) { return a > b ? a : b; }

		public static float Min(params float[] values) {
			if (values.Length == 0) return 0f;
			float m = values[0];
			for (int i = 1; i < values.Length; i++) {
				if (values[i] < m) m = values[i];
			}
			return m;
		}

		public static int Min(params int[] values) {
			if (values.Length == 0) return 0;
			int m = values[0];
			for (int i = 1; i < values.Length; i++) {
				if (values[i] < m) m = values[i];
			}
			return m;
		}

		public static float Max(params float[] values) {
			if (values.Length == 0) return 0f;
			float m = values[0];
			for (int i = 1; i < values.Length; i++) {
				if (values[i] > m) m = values[i];
			}
			return m;
		}

		public static int Max(params int[] values) {
			if (values.Length == 0) return 0;
			int m = values[0];
			for (int i = 1; i < values.Length; i++) {
				if (values[i] > m) m = values[i];
			}
			return m;
		}

		public static float Clamp(float value, float min, float max) {
			if (value < min) return min;
			if (value > max) return max;
			return value;
		}

		public static int Clamp(int value, int min, int max) {
			if (value < min) return min;
			if (value > max) return max;
			return value;
		}

		public static float Clamp01(float value) {
			if (value < 0f) return 0f;
			if (value > 1f) return 1f;
			return value;
		}

		public static float Lerp(float from, float to, float t) {
			return from + (to - from) * Clamp01(t);
		}

		// Lerp that goes the short way round 360 degrees.
		public static float LerpAngle(float a, float b, float t) {
			return a + DeltaAngle(a, b) * Clamp01(t);
		}

		public static float MoveTowards(float current, float target, float maxDelta) {
			if (Abs(target - current) <= maxDelta) return target;
			return current + Sign(target - current) * maxDelta;
		}

		public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime) {
			return SmoothDamp(current, target, ref currentVelocity, smoothTime, Infinity, Time.deltaTime);
		}

		public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed) {
			return SmoothDamp(current, target, ref currentVelocity, smoothTime, maxSpeed, Time.deltaTime);
		}

		// A critically damped spring toward target, reaching it in about smoothTime, never overshooting.
		public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed, float deltaTime) {
			smoothTime = Max(0.0001f, smoothTime);
			// Returning current with the velocity untouched when deltaTime is zero or less is this
			// stub's own choice; Unity's SmoothDamp has no such check and runs the spring step
			// with whatever deltaTime it is given.
			if (deltaTime <= 0f) return current;
			float omega = 2f / smoothTime;
			float k = omega * deltaTime;
			float decay = 1f / (1f + k + 0.48f * k * k + 0.235f * k * k * k);
			float goal = target;
			float max_change = maxSpeed * smoothTime;
			float change = Clamp(current - target, -max_change, max_change);
			target = current - change;
			float temp = (currentVelocity + omega * change) * deltaTime;
			currentVelocity = (currentVelocity - omega * temp) * decay;
			float result = target + (change + temp) * decay;
			if ((goal - current > 0f) == (result > goal)) {
				result = goal;
				currentVelocity = 0f;
			}
			return result;
		}

		public static float Repeat(float t, float length) {
			return Clamp(t - Floor(t / length) * length, 0f, length);
		}

		public static float PingPong(float t, float length) {
			t = Repeat(t, length * 2f);
			return length - Abs(t - length);
		}

		// Shortest signed difference from current to target, in -180..180.
		public static float DeltaAngle(float current, float target) {
			float delta = Repeat(target - current, 360f);
			if (delta > 180f) delta -= 360f;
			return delta;
		}

		public static bool Approximately(float a, float b) {
			return Abs(b - a) < Max(1e-6f * Max(Abs(a), Abs(b)), Epsilon * 8f);
		}
	}
}
