// Stand-in for UnityEngine.Animator (Mecanim): moves nothing; holds the parameters and look-at settings the game sets.
using System.Collections.Generic;

namespace UnityEngine {
	public class Animator : Behaviour {
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
		public Vector3 lookAtPosition;
		public float lookAtWeight;

		/// <summary>
		/// Any name is accepted and stored here; Unity warns and ignores parameters its controller
		/// lacks.
		/// </summary>
		public void SetFloat (string name, float value) { floats[name] = value; }
		public float GetFloat (string name) { float v; return floats.TryGetValue(name, out v) ? v : 0f; }
		public void SetBool (string name, bool value) { bools[name] = value; }

		public void SetLookAtPosition (Vector3 lookAtPosition) { this.lookAtPosition = lookAtPosition; }
		public void SetLookAtWeight (float weight) { lookAtWeight = weight; }
	}
}
