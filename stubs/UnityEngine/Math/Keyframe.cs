// Stand-in for UnityEngine.Keyframe: one key of an AnimationCurve (time, value and the slopes in and out of it).
namespace UnityEngine {
	public struct Keyframe {
		float m_time;
		float m_value;
		float m_in_tangent;
		float m_out_tangent;
		int m_tangent_mode;

		public Keyframe(float time, float value) {
			m_time = time;
			m_value = value;
			m_in_tangent = 0f;
			m_out_tangent = 0f;
			m_tangent_mode = 0;
		}

		public Keyframe(float time, float value, float inTangent, float outTangent) {
			m_time = time;
			m_value = value;
			m_in_tangent = inTangent;
			m_out_tangent = outTangent;
			m_tangent_mode = 0;
		}

		public float time { get { return m_time; } set { m_time = value; } }
		public float value { get { return m_value; } set { m_value = value; } }
		public float inTangent { get { return m_in_tangent; } set { m_in_tangent = value; } }
		public float outTangent { get { return m_out_tangent; } set { m_out_tangent = value; } }
	}
}
