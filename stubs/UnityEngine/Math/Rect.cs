// Stand-in for UnityEngine.Rect: a 2D rectangle given by x, y, width and height.
using System;
using System.Globalization;

namespace UnityEngine {
	public struct Rect {
		float m_x;
		float m_y;
		float m_width;
		float m_height;

		public Rect(float left, float top, float width, float height) {
			m_x = left;
			m_y = top;
			m_width = width;
			m_height = height;
		}

		public Rect(Rect source) : this(source.m_x, source.m_y, source.m_width, source.m_height) {
		}

		public void Set(float left, float top, float width, float height) {
			m_x = left;
			m_y = top;
			m_width = width;
			m_height = height;
		}

		public float x { get { return m_x; } set { m_x = value; } }
		public float y { get { return m_y; } set { m_y = value; } }
		public float width { get { return m_width; } set { m_width = value; } }
		public float height { get { return m_height; } set { m_height = value; } }

		public Vector2 position {
			get { return new Vector2(m_x, m_y); }
			set { m_x = value.x; m_y = value.y; }
		}

		public Vector2 size {
			get { return new Vector2(m_width, m_height); }
			set { m_width = value.x; m_height = value.y; }
		}

		public Vector2 center {
			get { return new Vector2(m_x + m_width / 2f, m_y + m_height / 2f); }
			set { m_x = value.x - m_width / 2f; m_y = value.y - m_height / 2f; }
		}

		// Setting a side moves that side only; the opposite side stays.
		public float xMin {
			get { return m_x; }
			set { float old_max = xMax; m_x = value; m_width = old_max - m_x; }
		}

		public float yMin {
			get { return m_y; }
			set { float old_max = yMax; m_y = value; m_height = old_max - m_y; }
		}

		public float xMax {
			get { return m_x + m_width; }
			set { m_width = value - m_x; }
		}

		public float yMax {
			get { return m_y + m_height; }
			set { m_height = value - m_y; }
		}

		public bool Contains(Vector2 point) {
			return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
		}

		public bool Contains(Vector3 point) {
			return Contains(new Vector2(point.x, point.y));
		}

		public static bool operator ==(Rect a, Rect b) {
			return a.m_x == b.m_x && a.m_y == b.m_y && a.m_width == b.m_width && a.m_height == b.m_height;
		}

		public static bool operator !=(Rect a, Rect b) {
			return !(a == b);
		}

		public override bool Equals(object other) {
			if (!(other is Rect)) return false;
			Rect r = (Rect)other;
			return m_x.Equals(r.m_x) && m_y.Equals(r.m_y) && m_width.Equals(r.m_width) && m_height.Equals(r.m_height);
		}

		public override int GetHashCode() {
			return m_x.GetHashCode() ^ (m_width.GetHashCode() << 2) ^ (m_y.GetHashCode() >> 2) ^ (m_height.GetHashCode() >> 1);
		}

		/// <summary>
		/// Numbers follow the current culture here (a comma separator in some locales), unlike
		/// Unity, which formats with the invariant culture.
		/// </summary>
		public override string ToString() {
			return string.Format(CultureInfo.CurrentCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", m_x, m_y, m_width, m_height);
		}
	}
}
