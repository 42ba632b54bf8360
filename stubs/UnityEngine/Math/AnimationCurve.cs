// Stand-in for UnityEngine.AnimationCurve: keys sorted by time, evaluated as cubic Hermite segments from their tangents, clamped past the ends.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	[Serializable]
	public class AnimationCurve {
		List<Keyframe> key_list = new List<Keyframe>();

		public AnimationCurve(params Keyframe[] keys) {
			this.keys = keys;
		}

		public AnimationCurve() {
		}

		// A copy; assign to change them.
		public Keyframe[] keys {
			get { return key_list.ToArray(); }
			set {
				key_list = new List<Keyframe>();
				if (value != null) key_list.AddRange(value);
				key_list.Sort((a, b) => a.time.CompareTo(b.time));
			}
		}

		public int length { get { return key_list.Count; } }

		public Keyframe this[int index] { get { return key_list[index]; } }

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) {
			float slope = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
		}

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) {
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
		}

		public float Evaluate(float time) {
			int count = key_list.Count;
			if (count == 0) return 0f;
			Keyframe first = key_list[0];
			Keyframe last = key_list[count - 1];
			// Outside the key range this stub always holds the first or last value, whereas
			// Unity's AnimationCurve also has preWrapMode and postWrapMode (loop, ping-pong and
			// others) that change this, with clamping only as the default.
			if (count == 1 || time <= first.time) return first.value;
			if (time >= last.time) return last.value;
			int i = 0;
			while (i < count - 2 && time >= key_list[i + 1].time) i++;
			Keyframe k0 = key_list[i];
			Keyframe k1 = key_list[i + 1];
			float dt = k1.time - k0.time;
			if (dt <= 0f) return k1.value;
			// An infinite tangent means a step: hold the left key's value.
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
			float s = (time - k0.time) / dt;
			float s2 = s * s;
			float s3 = s2 * s;
			float h00 = 2f * s3 - 3f * s2 + 1f;
			float h10 = s3 - 2f * s2 + s;
			float h01 = -2f * s3 + 3f * s2;
			float h11 = s3 - s2;
			return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
		}

		// Index of the new key, or -1 when a key already sits at that time.
		public int AddKey(Keyframe key) {
			for (int i = 0; i < key_list.Count; i++) {
				if (key_list[i].time == key.time) return -1;
			}
			int index = 0;
			while (index < key_list.Count && key_list[index].time < key.time) index++;
			key_list.Insert(index, key);
			return index;
		}

		// Adds a key with smooth tangents taken from its neighbours.
		public int AddKey(float time, float value) {
			int index = AddKey(new Keyframe(time, value));
			if (index < 0) return index;
			SmoothTangents(index);
			return index;
		}

		/// <summary>
		/// Here this is private, takes no weight and runs only from AddKey(time, value), whereas
		/// Unity exposes SmoothTangents(index, weight) as a public method.
		/// </summary>
		void SmoothTangents(int index) {
			Keyframe k = key_list[index];
			bool has_prev = index > 0;
			bool has_next = index < key_list.Count - 1;
			float slope = 0f;
			if (has_prev && has_next) {
				Keyframe p = key_list[index - 1];
				Keyframe n = key_list[index + 1];
				slope = (n.value - p.value) / (n.time - p.time);
			} else if (has_prev) {
				Keyframe p = key_list[index - 1];
				slope = (k.value - p.value) / (k.time - p.time);
			} else if (has_next) {
				Keyframe n = key_list[index + 1];
				slope = (n.value - k.value) / (n.time - k.time);
			}
			k.inTangent = slope;
			k.outTangent = slope;
			key_list[index] = k;
		}
	}
}
