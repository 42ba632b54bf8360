// Stand-in for UnityEngine.GameObject: components, tag, layer, activation and scene lookups.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class GameObject : Object {
		internal List<Component> components = new List<Component>();
		internal bool active_self = true;
		internal bool dont_destroy_on_load;
		internal bool is_prefab;
		/// <summary>
		/// Any string can be assigned here, whereas Unity throws when the tag being set is not
		/// defined in the project's tag list.
		/// </summary>
		public string tag = "Untagged";
		int object_layer;

		public GameObject () : this("New Game Object") {}
		public GameObject (string name) : this(name, false) {}
		public GameObject (string name, params Type[] components) : this(name, false) {
			foreach (Type t in components) AddComponent(t);
		}
		internal GameObject (string name, bool prefab) {
			this.name = name;
			is_prefab = prefab;
			components.Add(new Transform { game_object = this });
			Engine.Register(this);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any int is stored here, whereas Unity logs an error and rejects layers outside 0..31.
		/// </summary>
		public int layer { get { return object_layer; } set { object_layer = value; } }
		public bool activeSelf { get { return active_self; } }
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
		public bool activeInHierarchy {
			get { return active_self && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}
		internal bool in_scene { get { return !destroyed && !transform.root.gameObject.is_prefab; } }
		internal bool live { get { return in_scene && activeInHierarchy; } }

		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public NetworkView networkView { get { return GetComponent<NetworkView>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

		public void SetActive (bool value) {
			if (value == active_self) return;
			bool was_live = live;
			active_self = value;
			Engine.LiveChanged(this, was_live);
		}
		public void SetActiveRecursively (bool value) {
			foreach (Transform t in transform.GetComponentsInChildren<Transform>(true)) t.gameObject.SetActive(value);
		}
		public bool CompareTag (string t) { return tag == t; }

		public T AddComponent<T> () where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent (string className) {
			Type t = Engine.FindType(className);
			if (t == null) { Debug.LogError("AddComponent: no script named " + className); return null; }
			return AddComponent(t);
		}
		public Component AddComponent (Type type) {
			Component c = (Component)Activator.CreateInstance(type, true);
			c.game_object = this;
			components.Add(c);
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (r != null && GetComponent(r) == null) AddComponent(r);
			if (live) Engine.MakeLive(c);
			return c;
		}

		public Component GetComponent (Type type) {
			foreach (Component c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
			return null;
		}
		public T GetComponent<T> () { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent (string type) {
			Type t = Engine.FindType(type);
			return t == null ? null : GetComponent(t);
		}
		public Component[] GetComponents (Type type) {
			return components.FindAll(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray();
		}
		public T[] GetComponents<T> () { return Array.ConvertAll(GetComponents(typeof(T)), c => (T)(object)c); }
		public T GetComponentInChildren<T> () { return (T)(object)GetComponentInChildren(typeof(T)); }
		public Component GetComponentInChildren (Type type) {
			if (!activeInHierarchy) return null;
			Component c = GetComponent(type);
			if (c != null) return c;
			foreach (Transform child in transform.children) {
				c = child.gameObject.GetComponentInChildren(type);
				if (c != null) return c;
			}
			return null;
		}
		public T[] GetComponentsInChildren<T> () { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T> (bool includeInactive) {
			List<T> found = new List<T>();
			Collect(typeof(T), includeInactive, found);
			return found.ToArray();
		}
		public Component[] GetComponentsInChildren (Type type, bool includeInactive = false) {
			List<Component> found = new List<Component>();
			Collect(type, includeInactive, found);
			return found.ToArray();
		}
		void Collect<T> (Type type, bool includeInactive, List<T> found) {
			if (!includeInactive && !activeInHierarchy) return;
			foreach (Component c in components) if (type.IsInstanceOfType(c) && !c.destroyed) found.Add((T)(object)c);
			foreach (Transform child in transform.children) child.gameObject.Collect(type, includeInactive, found);
		}

		public void SendMessage (string methodName) { Engine.Send(this, methodName, null, false, SendMessageOptions.RequireReceiver); }
		public void SendMessage (string methodName, object value) { Engine.Send(this, methodName, value, true, SendMessageOptions.RequireReceiver); }
		public void SendMessage (string methodName, SendMessageOptions options) { Engine.Send(this, methodName, null, false, options); }
		public void SendMessage (string methodName, object value, SendMessageOptions options) { Engine.Send(this, methodName, value, true, options); }
		public void BroadcastMessage (string methodName) { Engine.Broadcast(this, methodName, null, false, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage (string methodName, object parameter) { Engine.Broadcast(this, methodName, parameter, true, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage (string methodName, SendMessageOptions options) { Engine.Broadcast(this, methodName, null, false, options); }
		public void BroadcastMessage (string methodName, object parameter, SendMessageOptions options) { Engine.Broadcast(this, methodName, parameter, true, options); }
		public void SendMessageUpwards (string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
			Engine.Upwards(this, methodName, value, value != null, options);
		}

		public static GameObject Find (string name) {
			if (name.Contains("/")) {
				string path = name.TrimStart('/');
				int slash = path.IndexOf('/');
				string root_name = slash < 0 ? path : path.Substring(0, slash);
				foreach (GameObject go in Engine.SceneObjects()) {
					if (go.transform.parent != null || go.name != root_name || !go.activeInHierarchy) continue;
					Transform t = slash < 0 ? go.transform : go.transform.Find(path.Substring(slash + 1));
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			foreach (GameObject go in Engine.SceneObjects()) if (go.name == name && go.activeInHierarchy) return go;
			return null;
		}
		public static GameObject FindWithTag (string tag) { return FindGameObjectWithTag(tag); }
		public static GameObject FindGameObjectWithTag (string tag) {
			// An undefined tag just finds nothing here and gives null, whereas Unity throws a
			// UnityException for a tag that is not defined.
			foreach (GameObject go in Engine.SceneObjects()) if (go.tag == tag && go.activeInHierarchy) return go;
			return null;
		}
		/// <summary>
		/// An undefined tag gives an empty array here, whereas Unity throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag (string tag) {
			List<GameObject> found = new List<GameObject>();
			foreach (GameObject go in Engine.SceneObjects()) if (go.tag == tag && go.activeInHierarchy) found.Add(go);
			return found.ToArray();
		}
	}

	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
}
