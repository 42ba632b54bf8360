// Stand-in for UnityEngine.Input: key, mouse, axis and typed-text state that the host and tests set.
using System.Collections.Generic;

namespace UnityEngine {
	public static class Input {
		static HashSet<string> now = new HashSet<string>(), prev = new HashSet<string>();
		internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		internal static Vector3 mouse_position;
		internal static string typed = "";
		static string frame_text = "";

		internal static void ResetState () {
			now.Clear(); prev.Clear(); axes.Clear();
			mouse_position = Vector3.zero; typed = ""; frame_text = "";
		}
		internal static void SetKey (string key, bool down) { if (down) now.Add(key); else now.Remove(key); }
		internal static void BeginFrame () { frame_text = typed; typed = ""; }
		internal static void EndFrame () { prev = new HashSet<string>(now); }

		public static string KeyName (KeyCode key) {
			string n = key.ToString();
			if (n.Length == 1) return n.ToLowerInvariant();
			if (n.StartsWith("Alpha")) return n.Substring(5);
			if (n.StartsWith("Mouse")) return "mouse " + n.Substring(5);
			if (n == "KeypadEnter") return "enter";
			if (n.StartsWith("Keypad") && n.Length == 7) return "[" + n.Substring(6) + "]";
			if (n.EndsWith("Arrow")) return n.Substring(0, n.Length - 5).ToLowerInvariant();
			if (n[0] == 'F' && char.IsDigit(n[1])) return n.ToLowerInvariant();
			switch (key) {
				case KeyCode.LeftShift: return "left shift";
				case KeyCode.RightShift: return "right shift";
				case KeyCode.LeftControl: return "left ctrl";
				case KeyCode.RightControl: return "right ctrl";
				case KeyCode.LeftAlt: return "left alt";
				case KeyCode.RightAlt: return "right alt";
				case KeyCode.PageUp: return "page up";
				case KeyCode.PageDown: return "page down";
			}
			return n.ToLowerInvariant();
		}

		/// <summary>
		/// An unknown key name gives false here, whereas Unity throws an ArgumentException.
		/// </summary>
		public static bool GetKey (string name) { return now.Contains(name); }
		public static bool GetKeyDown (string name) { return now.Contains(name) && !prev.Contains(name); }
		public static bool GetKeyUp (string name) { return !now.Contains(name) && prev.Contains(name); }
		public static bool GetKey (KeyCode key) { return GetKey(KeyName(key)); }
		public static bool GetKeyDown (KeyCode key) { return GetKeyDown(KeyName(key)); }
		public static bool GetKeyUp (KeyCode key) { return GetKeyUp(KeyName(key)); }
		public static bool GetMouseButtonDown (int button) { return GetKeyDown("mouse " + button); }
		public static bool GetMouseButtonUp (int button) { return GetKeyUp("mouse " + button); }
		/// <summary>
		/// Any button name works here, falling back to a key of that name, whereas Unity throws for
		/// a button that is not set up.
		/// </summary>
		public static bool GetButton (string buttonName) { return GetKey(buttonName) || GetKey(buttonName.ToLowerInvariant()); }
		public static bool GetButtonDown (string buttonName) { return GetKeyDown(buttonName) || GetKeyDown(buttonName.ToLowerInvariant()); }
		public static bool GetButtonUp (string buttonName) { return GetKeyUp(buttonName) || GetKeyUp(buttonName.ToLowerInvariant()); }
		/// <summary>
		/// An unknown axis gives 0 here, whereas Unity throws.
		/// </summary>
		public static float GetAxis (string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0f; }
		public static Vector3 mousePosition { get { return mouse_position; } }
		public static string inputString { get { return frame_text; } }
	}
}
