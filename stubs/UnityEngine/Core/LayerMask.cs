// Stand-in for UnityEngine.LayerMask: Unity's built-in layer names, others numbered 8..31 in order of first use.
using System.Collections.Generic;

namespace UnityEngine {
	public struct LayerMask {
		int mask;
		public int value { get { return mask; } set { mask = value; } }
		public static implicit operator int (LayerMask m) { return m.mask; }
		public static implicit operator LayerMask (int i) { return new LayerMask { mask = i }; }

		static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
		/// <summary>
		/// An unknown name gets the next free number here, whereas Unity returns -1.
		/// </summary>
		public static int NameToLayer (string layerName) {
			int i = names.IndexOf(layerName);
			if (i >= 0 && layerName != "") return i;
			if (names.Count >= 32 || string.IsNullOrEmpty(layerName)) return -1;
			names.Add(layerName);
			return names.Count - 1;
		}
		public static string LayerToName (int layer) { return layer >= 0 && layer < names.Count ? names[layer] : ""; }
	}
}
