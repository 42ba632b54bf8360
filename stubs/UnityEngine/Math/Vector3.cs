// Stand-in for UnityEngine.Vector3: a 3D vector of floats (left-handed, y up, z forward) with Unity's operators and helpers.
using System;
using System.Globalization;

namespace UnityEngine {
	public struct Vector3 {
		public const float kEpsilon = 1e-5f;

		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public Vector3(float x, float y) {
			this.x = x;
			this.y = y;
			this.z = 0f;
		}

		public float this[int index] {
			get {
				switch (index) {
					case 0: return x;
					case 1: return y;
					case 2: return z;
					default: throw new IndexOutOfRangeException("Invalid Vector3 index!");
				}
			}
			set {
				switch (index) {
					case 0: x = value; break;
					case 1: y = value; break;
					case 2: z = value; break;
					default: throw new IndexOutOfRangeException("Invalid Vector3 index!");
				}
			}
		}

		public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
		public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
		public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }
		public static Vector3 back { get { return new Vector3(0f, 0f, -1f); } }
		public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
		public static Vector3 down { get { return new Vector3(0f, -1f, 0f); } }
		public static Vector3 left { get { return new Vector3(-1f, 0f, 0f); } }
		public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }

		public float magnitude { get { return MathF.Sqrt(x * x + y * y + z * z); } }
		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
		public Vector3 normalized { get { return Normalize(this); } }

		public void Set(float new_x, float new_y, float new_z) {
			x = new_x;
			y = new_y;
			z = new_z;
		}

		public void Normalize() {
			this = Normalize(this);
		}

		public void Scale(Vector3 scale) {
			x *= scale.x;
			y *= scale.y;
			z *= scale.z;
		}

		public static Vector3 Normalize(Vector3 value) {
			float mag = value.magnitude;
			if (mag > kEpsilon) return value / mag;
			return zero;
		}

		public static float SqrMagnitude(Vector3 a) {
			return a.sqrMagnitude;
		}

		public static Vector3 Scale(Vector3 a, Vector3 b) {
			return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		}

		public static float Dot(Vector3 a, Vector3 b) {
			return a.x * b.x + a.y * b.y + a.z * b.z;
		}

		public static Vector3 Cross(Vector3 a, Vector3 b) {
			return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		}

		public static float Distance(Vector3 a, Vector3 b) {
			return (a - b).magnitude;
		}

		// Unsigned angle in degrees between two directions.
		public static float Angle(Vector3 from, Vector3 to) {
			// A vector shorter than kEpsilon normalizes to zero, so the dot is 0 and this gives 90
			// degrees; Unity returns 0 for a zero vector.
			return MathF.Acos(Mathf.Clamp(Dot(from.normalized, to.normalized), -1f, 1f)) * Mathf.Rad2Deg;
		}

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) {
			t = Mathf.Clamp01(t);
			return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
		}

		// Turns the direction along the great circle and blends the length linearly.
		public static Vector3 Slerp(Vector3 a, Vector3 b, float t) {
			t = Mathf.Clamp01(t);
			float mag_a = a.magnitude;
			float mag_b = b.magnitude;
			if (mag_a < kEpsilon || mag_b < kEpsilon) return Lerp(a, b, t);
			Vector3 dir_a = a / mag_a;
			Vector3 dir_b = b / mag_b;
			float angle = MathF.Acos(Mathf.Clamp(Dot(dir_a, dir_b), -1f, 1f));
			float mag = mag_a + (mag_b - mag_a) * t;
			return TurnDirection(dir_a, dir_b, angle, angle * t) * mag;
		}

		public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta) {
			Vector3 diff = target - current;
			float mag = diff.magnitude;
			if (mag <= maxDistanceDelta || mag == 0f) return target;
			return current + diff / mag * maxDistanceDelta;
		}

		// Turns current toward target by at most maxRadiansDelta and moves its length by at most maxMagnitudeDelta.
		public static Vector3 RotateTowards(Vector3 current, Vector3 target, float maxRadiansDelta, float maxMagnitudeDelta) {
			float mag_cur = current.magnitude;
			float mag_tgt = target.magnitude;
			if (mag_cur < kEpsilon || mag_tgt < kEpsilon) return MoveTowards(current, target, maxMagnitudeDelta);
			Vector3 dir_cur = current / mag_cur;
			Vector3 dir_tgt = target / mag_tgt;
			float angle = MathF.Acos(Mathf.Clamp(Dot(dir_cur, dir_tgt), -1f, 1f));
			float turn = MathF.Min(angle, maxRadiansDelta);
			float mag = Mathf.MoveTowards(mag_cur, mag_tgt, maxMagnitudeDelta);
			return TurnDirection(dir_cur, dir_tgt, angle, turn) * mag;
		}

		// Turns unit vector from by turn radians in the plane toward unit vector to (angle apart).
		static Vector3 TurnDirection(Vector3 from, Vector3 to, float angle, float turn) {
			if (turn >= angle) return to;
			if (angle < 1e-6f) return from;
			Vector3 axis = Cross(from, to);
			if (axis.sqrMagnitude < 1e-12f) {
				axis = Cross(from, right);
				if (axis.sqrMagnitude < 1e-12f) axis = Cross(from, up);
			}
			axis = Normalize(axis);
			return Quaternion.AngleAxis(turn * Mathf.Rad2Deg, axis) * from;
		}

		public static Vector3 Reflect(Vector3 inDirection, Vector3 inNormal) {
			return inDirection - 2f * Dot(inNormal, inDirection) * inNormal;
		}

		public static Vector3 Project(Vector3 vector, Vector3 onNormal) {
			float sqr = Dot(onNormal, onNormal);
			if (sqr < Mathf.Epsilon) return zero;
			return onNormal * (Dot(vector, onNormal) / sqr);
		}

		public static Vector3 ProjectOnPlane(Vector3 vector, Vector3 planeNormal) {
			return vector - Project(vector, planeNormal);
		}

		public static Vector3 ClampMagnitude(Vector3 vector, float maxLength) {
			if (vector.sqrMagnitude > maxLength * maxLength) return vector.normalized * maxLength;
			return vector;
		}

		public static Vector3 Min(Vector3 a, Vector3 b) {
			return new Vector3(MathF.Min(a.x, b.x), MathF.Min(a.y, b.y), MathF.Min(a.z, b.z));
		}

		public static Vector3 Max(Vector3 a, Vector3 b) {
			return new Vector3(MathF.Max(a.x, b.x), MathF.Max(a.y, b.y), MathF.Max(a.z, b.z));
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator *(float d, Vector3 a) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

		// Like Unity: equal when closer than 1e-5.
		public static bool operator ==(Vector3 a, Vector3 b) {
			return (a - b).sqrMagnitude < kEpsilon * kEpsilon;
		}

		public static bool operator !=(Vector3 a, Vector3 b) {
			return !(a == b);
		}

		public override bool Equals(object other) {
			if (!(other is Vector3)) return false;
			Vector3 v = (Vector3)other;
			return x.Equals(v.x) && y.Equals(v.y) && z.Equals(v.z);
		}

		public override int GetHashCode() {
			return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);
		}

		/// <summary>
		/// Numbers follow the current culture here, in both overloads, unlike Unity, which formats
		/// with the invariant culture.
		/// </summary>
		public override string ToString() {
			return string.Format(CultureInfo.CurrentCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
		}

		public string ToString(string format) {
			return string.Format(CultureInfo.CurrentCulture, "({0}, {1}, {2})", x.ToString(format), y.ToString(format), z.ToString(format));
		}
	}
}
