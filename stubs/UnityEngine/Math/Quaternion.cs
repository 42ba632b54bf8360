// Stand-in for UnityEngine.Quaternion: rotations as unit quaternions, Unity's left-handed conventions (Euler applies Z, then X, then Y).
using System;
using System.Globalization;

namespace UnityEngine {
	public struct Quaternion {
		public const float kEpsilon = 1e-6f;

		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float x, float y, float z, float w) {
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public float this[int index] {
			get {
				switch (index) {
					case 0: return x;
					case 1: return y;
					case 2: return z;
					case 3: return w;
					default: throw new IndexOutOfRangeException("Invalid Quaternion index!");
				}
			}
			set {
				switch (index) {
					case 0: x = value; break;
					case 1: y = value; break;
					case 2: z = value; break;
					case 3: w = value; break;
					default: throw new IndexOutOfRangeException("Invalid Quaternion index!");
				}
			}
		}

		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		public void Set(float new_x, float new_y, float new_z, float new_w) {
			x = new_x;
			y = new_y;
			z = new_z;
			w = new_w;
		}

		// Degrees, each in 0..360, such that Euler(eulerAngles) gives this rotation.
		public Vector3 eulerAngles {
			get { return ToEuler(this); }
			set { this = Euler(value); }
		}

		public static Quaternion Euler(float x, float y, float z) {
			double hx = x * Math.PI / 360.0;
			double hy = y * Math.PI / 360.0;
			double hz = z * Math.PI / 360.0;
			double sx = Math.Sin(hx), cx = Math.Cos(hx);
			double sy = Math.Sin(hy), cy = Math.Cos(hy);
			double sz = Math.Sin(hz), cz = Math.Cos(hz);
			// Y * X * Z
			return new Quaternion(
				(float)(cy * sx * cz + sy * cx * sz),
				(float)(sy * cx * cz - cy * sx * sz),
				(float)(cy * cx * sz - sy * sx * cz),
				(float)(cy * cx * cz + sy * sx * sz));
		}

		public static Quaternion Euler(Vector3 euler) {
			return Euler(euler.x, euler.y, euler.z);
		}

		static Vector3 ToEuler(Quaternion q) {
			double qx = q.x, qy = q.y, qz = q.z, qw = q.w;
			double n = qx * qx + qy * qy + qz * qz + qw * qw;
			if (n < 1e-20) return Vector3.zero;
			double s = 2.0 / n;
			double m01 = s * (qx * qy - qw * qz);
			double m02 = s * (qx * qz + qw * qy);
			double m10 = s * (qx * qy + qw * qz);
			double m11 = 1.0 - s * (qx * qx + qz * qz);
			double m12 = s * (qy * qz - qw * qx);
			double m20 = s * (qx * qz - qw * qy);
			double m22 = 1.0 - s * (qx * qx + qy * qy);
			double m00 = 1.0 - s * (qy * qy + qz * qz);
			double cos_x = Math.Sqrt(m10 * m10 + m11 * m11);
			double ax, ay, az;
			ax = Math.Atan2(-m12, cos_x);
			if (cos_x > 1e-6) {
				ay = Math.Atan2(m02, m22);
				az = Math.Atan2(m10, m11);
			} else {
				// Looking straight up or down: yaw and roll share one axis, put it all in yaw.
				ay = Math.Atan2(-m20, m00);
				az = 0.0;
			}
			return new Vector3(WrapDegrees(ax), WrapDegrees(ay), WrapDegrees(az));
		}

		static float WrapDegrees(double radians) {
			double d = radians * 180.0 / Math.PI;
			d = d % 360.0;
			if (d < 0.0) d += 360.0;
			float f = (float)d;
			if (f >= 360f) f = 0f;
			return f;
		}

		public static Quaternion AngleAxis(float angle, Vector3 axis) {
			float mag = axis.magnitude;
			if (mag < Vector3.kEpsilon) return identity;
			axis = axis / mag;
			double half = angle * Math.PI / 360.0;
			float s = (float)Math.Sin(half);
			return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
		}

		public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection) {
			Vector3 from = fromDirection.normalized;
			Vector3 to = toDirection.normalized;
			if (from == Vector3.zero || to == Vector3.zero) return identity;
			float d = Vector3.Dot(from, to);
			if (d >= 1f - kEpsilon) return identity;
			if (d <= -1f + kEpsilon) {
				Vector3 axis = Vector3.Cross(Vector3.right, from);
				if (axis.sqrMagnitude < 1e-6f) axis = Vector3.Cross(Vector3.up, from);
				return AngleAxis(180f, axis);
			}
			Vector3 c = Vector3.Cross(from, to);
			return Normalized(new Quaternion(c.x, c.y, c.z, 1f + d));
		}

		// A rotation whose forward (+z) is along forward and whose up (+y) leans toward upwards.
		public static Quaternion LookRotation(Vector3 forward, Vector3 upwards) {
			Vector3 f = forward.normalized;
			// A zero forward gives identity here with no message, whereas Unity also returns
			// identity but logs that the viewing vector is zero.
			if (f == Vector3.zero) return identity;
			Vector3 r = Vector3.Cross(upwards, f);
			if (r.sqrMagnitude < 1e-10f) return FromToRotation(Vector3.forward, f);
			r = r.normalized;
			Vector3 u = Vector3.Cross(f, r);
			return FromBasis(r, u, f);
		}

		public static Quaternion LookRotation(Vector3 forward) {
			return LookRotation(forward, Vector3.up);
		}

		public void SetLookRotation(Vector3 view) {
			this = LookRotation(view);
		}

		public void SetLookRotation(Vector3 view, Vector3 up) {
			this = LookRotation(view, up);
		}

		// The rotation whose matrix has columns r, u, f (orthonormal).
		internal static Quaternion FromBasis(Vector3 r, Vector3 u, Vector3 f) {
			double m00 = r.x, m10 = r.y, m20 = r.z;
			double m01 = u.x, m11 = u.y, m21 = u.z;
			double m02 = f.x, m12 = f.y, m22 = f.z;
			double trace = m00 + m11 + m22;
			double qx, qy, qz, qw;
			if (trace > 0.0) {
				double s = Math.Sqrt(trace + 1.0) * 2.0;
				qw = 0.25 * s;
				qx = (m21 - m12) / s;
				qy = (m02 - m20) / s;
				qz = (m10 - m01) / s;
			} else if (m00 > m11 && m00 > m22) {
				double s = Math.Sqrt(1.0 + m00 - m11 - m22) * 2.0;
				qw = (m21 - m12) / s;
				qx = 0.25 * s;
				qy = (m01 + m10) / s;
				qz = (m02 + m20) / s;
			} else if (m11 > m22) {
				double s = Math.Sqrt(1.0 + m11 - m00 - m22) * 2.0;
				qw = (m02 - m20) / s;
				qx = (m01 + m10) / s;
				qy = 0.25 * s;
				qz = (m12 + m21) / s;
			} else {
				double s = Math.Sqrt(1.0 + m22 - m00 - m11) * 2.0;
				qw = (m10 - m01) / s;
				qx = (m02 + m20) / s;
				qy = (m12 + m21) / s;
				qz = 0.25 * s;
			}
			return Normalized(new Quaternion((float)qx, (float)qy, (float)qz, (float)qw));
		}

		public static float Dot(Quaternion a, Quaternion b) {
			return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
		}

		// Degrees between two rotations.
		public static float Angle(Quaternion a, Quaternion b) {
			float d = MathF.Min(MathF.Abs(Dot(a, b)), 1f);
			if (d > 1f - kEpsilon) return 0f;
			return MathF.Acos(d) * 2f * Mathf.Rad2Deg;
		}

		public static Quaternion Inverse(Quaternion rotation) {
			float n = Dot(rotation, rotation);
			if (n < 1e-20f) return identity;
			return new Quaternion(-rotation.x / n, -rotation.y / n, -rotation.z / n, rotation.w / n);
		}

		public static Quaternion Slerp(Quaternion a, Quaternion b, float t) {
			return SlerpUnclamped(a, b, Mathf.Clamp01(t));
		}

		/// <summary>
		/// This is private here, whereas Unity offers SlerpUnclamped as a public method.
		/// </summary>
		static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t) {
			double d = Dot(a, b);
			double sign = 1.0;
			if (d < 0.0) {
				d = -d;
				sign = -1.0;
			}
			double wa, wb;
			if (d > 0.9995) {
				wa = 1.0 - t;
				wb = t;
			} else {
				double theta = Math.Acos(d);
				double sin_theta = Math.Sin(theta);
				wa = Math.Sin((1.0 - t) * theta) / sin_theta;
				wb = Math.Sin(t * theta) / sin_theta;
			}
			wb *= sign;
			return Normalized(new Quaternion(
				(float)(wa * a.x + wb * b.x),
				(float)(wa * a.y + wb * b.y),
				(float)(wa * a.z + wb * b.z),
				(float)(wa * a.w + wb * b.w)));
		}

		public static Quaternion Lerp(Quaternion a, Quaternion b, float t) {
			t = Mathf.Clamp01(t);
			float sign = Dot(a, b) < 0f ? -1f : 1f;
			float wa = 1f - t;
			float wb = t * sign;
			return Normalized(new Quaternion(wa * a.x + wb * b.x, wa * a.y + wb * b.y, wa * a.z + wb * b.z, wa * a.w + wb * b.w));
		}

		public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta) {
			float angle = Angle(from, to);
			if (angle == 0f) return to;
			float t = MathF.Min(1f, maxDegreesDelta / angle);
			return SlerpUnclamped(from, to, t);
		}

		/// <summary>
		/// This is private here, whereas Unity exposes normalizing publicly as Normalize and
		/// normalized.
		/// </summary>
		static Quaternion Normalized(Quaternion q) {
			float mag = MathF.Sqrt(Dot(q, q));
			if (mag < 1e-20f) return identity;
			return new Quaternion(q.x / mag, q.y / mag, q.z / mag, q.w / mag);
		}

		// Applies rhs first, then lhs.
		public static Quaternion operator *(Quaternion lhs, Quaternion rhs) {
			return new Quaternion(
				lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
				lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
				lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
				lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
		}

		public static Vector3 operator *(Quaternion rotation, Vector3 point) {
			float x2 = rotation.x * 2f, y2 = rotation.y * 2f, z2 = rotation.z * 2f;
			float xx = rotation.x * x2, yy = rotation.y * y2, zz = rotation.z * z2;
			float xy = rotation.x * y2, xz = rotation.x * z2, yz = rotation.y * z2;
			float wx = rotation.w * x2, wy = rotation.w * y2, wz = rotation.w * z2;
			return new Vector3(
				(1f - (yy + zz)) * point.x + (xy - wz) * point.y + (xz + wy) * point.z,
				(xy + wz) * point.x + (1f - (xx + zz)) * point.y + (yz - wx) * point.z,
				(xz - wy) * point.x + (yz + wx) * point.y + (1f - (xx + yy)) * point.z);
		}

		// Like Unity: the same rotation when their dot product is within 1e-6 of 1.
		public static bool operator ==(Quaternion a, Quaternion b) {
			return Dot(a, b) > 1f - kEpsilon;
		}

		public static bool operator !=(Quaternion a, Quaternion b) {
			return !(a == b);
		}

		public override bool Equals(object other) {
			if (!(other is Quaternion)) return false;
			Quaternion q = (Quaternion)other;
			return x.Equals(q.x) && y.Equals(q.y) && z.Equals(q.z) && w.Equals(q.w);
		}

		public override int GetHashCode() {
			return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
		}

		public override string ToString() {
			return string.Format(CultureInfo.CurrentCulture, "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w);
		}

		public string ToString(string format) {
			return string.Format(CultureInfo.CurrentCulture, "({0}, {1}, {2}, {3})", x.ToString(format), y.ToString(format), z.ToString(format), w.ToString(format));
		}
	}
}
