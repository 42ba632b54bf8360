// Stand-in for UnityEngine.Object: names, instantiation, destruction and finding of engine objects.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class Object {
		static int next_id = 1;
		internal int instance_id = next_id++;
		internal bool destroyed;
		string object_name = "";

		public virtual string name { get { return object_name; } set { object_name = value; } }

		public int GetInstanceID () { return instance_id; }
		public override int GetHashCode () { return instance_id; }
		public override bool Equals (object other) { return ReferenceEquals(this, other) || (other == null && destroyed); }
		public override string ToString () { return name + " (" + GetType().Name + ")"; }

		static bool IsNull (Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static bool operator == (Object a, Object b) {
			if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator != (Object a, Object b) { return !(a == b); }
		public static implicit operator bool (Object o) { return !IsNull(o); }

		public static Object Instantiate (Object original) { return Engine.Clone(original, null, null); }
		public static Object Instantiate (Object original, Vector3 position, Quaternion rotation) { return Engine.Clone(original, position, rotation); }
		public static T Instantiate<T> (T original) where T : Object { return (T)Engine.Clone(original, null, null); }

		public static void Destroy (Object obj) { Destroy(obj, 0f); }
		public static void Destroy (Object obj, float t) { if (!IsNull(obj)) Engine.ScheduleDestroy(obj, t); }
		public static void DestroyImmediate (Object obj) { if (!IsNull(obj)) Engine.DestroyNow(obj); }
		public static void DontDestroyOnLoad (Object target) {
			GameObject go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
			if (go != null) go.transform.root.gameObject.dont_destroy_on_load = true;
		}

		public static Object FindObjectOfType (Type type) {
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}
		public static T FindObjectOfType<T> () where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object[] FindObjectsOfType (Type type) {
			List<Object> found = new List<Object>();
			foreach (GameObject go in Engine.SceneObjects()) {
				if (!go.activeInHierarchy) continue;
				// When type is Object itself, this stub returns only the active GameObjects and
				// skips every component, whereas Unity's FindObjectsOfType(typeof(Object)) also
				// returns components and other loaded objects.
				if (type.IsAssignableFrom(typeof(GameObject))) { found.Add(go); continue; }
				foreach (Component c in go.components)
					if (type.IsInstanceOfType(c) && !c.destroyed) found.Add(c);
			}
			return found.ToArray();
		}
		public static T[] FindObjectsOfType<T> () where T : Object {
			return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o);
		}
	}
}
