// Stand-in for the Unity player loop: the one place the host and the tests drive the engine from.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public static class Engine {
		// ---- host-facing members ----
		public static readonly List<string> log = new List<string>();
		public static event Action<string> Logged;
		public static bool quitRequested { get; internal set; }
		internal static void WriteLog (string line) {
			log.Add(line);
			if (Logged != null) Logged(line);
		}

		public static void Reset () {
			foreach (GameObject go in new List<GameObject>(objects)) go.destroyed = true;
			objects.Clear(); scene = null; routines.Clear(); invokes.Clear(); destroys.Clear(); pending_start.Clear();
			levels.Clear(); level_names.Clear(); resources.Clear(); log.Clear();
			pending_level = null; quitRequested = false; Logged = null;
			Time.ResetClock();
			Input.ResetState();
			Application.loadedLevelName = ""; Application.loadedLevel = -1;
			if (Resetting != null) Resetting();
		}
		internal static event Action Resetting;

		public static void SetDataPaths (string persistentDataPath, string streamingAssetsPath) {
			Application.persistentDataPath = persistentDataPath;
			Application.streamingAssetsPath = streamingAssetsPath;
		}
		public static void RegisterLevel (string name, Action build) {
			if (!levels.ContainsKey(name)) level_names.Add(name);
			levels[name] = build;
		}
		public static void RegisterResource (string path, Object asset) { resources[path] = asset; }
		// A prefab: an object outside the scene that runs nothing until it is instantiated.
		public static GameObject Prefab (string name) { return new GameObject(name, true); }

		public static void SetKey (string key, bool down) { Input.SetKey(key, down); }
		public static void SetAxis (string axis, float value) { Input.axes[axis] = value; }
		public static void SetMousePosition (Vector3 position) { Input.mouse_position = position; }
		public static void TypeText (string text) { Input.typed += text; }

		public static void Step () { Step(1f / 60f); }
		public static void Step (float dt) {
			Time.Advance(dt);
			Input.BeginFrame();
			RunStarts();
			// This loop sets no limit on how many fixed steps one frame runs, whereas Unity caps
			// that catch-up through Time.maximumDeltaTime.
			while (Time.fixed_time + Time.fixedDeltaTime <= Time.time + 1e-5f) {
				Time.fixed_time += Time.fixedDeltaTime;
				Time.in_fixed = true;
				RunStarts();
				foreach (MonoBehaviour b in Behaviours()) if (Runs(b)) Call(b, "FixedUpdate");
				Physics.Step(Time.fixedDeltaTime);
				RunRoutines(2);
				Time.in_fixed = false;
			}
			foreach (MonoBehaviour b in Behaviours()) if (Runs(b)) Call(b, "Update");
			NavMeshAgent.StepAll(Time.deltaTime);
			RunRoutines(0);
			RunInvokes();
			foreach (MonoBehaviour b in Behaviours()) if (Runs(b)) Call(b, "LateUpdate");
			RunRoutines(3);
			RunDestroys();
			if (pending_level != null) { string l = pending_level; pending_level = null; DoLoadLevel(l); }
			Input.EndFrame();
		}
		public static void Run (float seconds, float dt = 1f / 60f) {
			for (float t = 0f; t < seconds - 1e-6f; t += dt) Step(dt);
		}
		public static void RunFrames (int frames, float dt = 1f / 60f) { for (int i = 0; i < frames; i++) Step(dt); }

		// ---- objects ----
		static readonly List<GameObject> objects = new List<GameObject>();
		internal static void Register (GameObject go) { objects.Add(go); scene = null; }
		// The scene objects, kept until an object is made, destroyed or moves in the hierarchy (callers only read the list).
		static List<GameObject> scene;
		internal static List<GameObject> SceneObjects () {
			if (scene != null) return scene;
			objects.RemoveAll(o => o.destroyed);
			return scene = objects.FindAll(o => o.in_scene);
		}
		static readonly Dictionary<string, Type> type_cache = new Dictionary<string, Type>();
		internal static Type FindType (string name) {
			Type found;
			if (type_cache.TryGetValue(name, out found)) return found;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
				Type[] types;
				try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
				foreach (Type t in types)
					if (t != null && t.Name == name && typeof(Component).IsAssignableFrom(t)) found = t;
			}
			if (found != null) type_cache[name] = found;
			return found;
		}

		static IEnumerable<MonoBehaviour> Behaviours () {
			List<MonoBehaviour> all = new List<MonoBehaviour>();
			foreach (GameObject go in SceneObjects())
				if (go.activeInHierarchy)
					foreach (Component c in go.components) if (c is MonoBehaviour) all.Add((MonoBehaviour)c);
			return all;
		}
		static bool Runs (MonoBehaviour b) {
			return !b.destroyed && b.is_enabled && b.started && b.game_object.live;
		}

		// ---- life cycle ----
		static readonly List<MonoBehaviour> pending_start = new List<MonoBehaviour>();
		internal static void MakeLive (Component c) {
			if (c.destroyed) return;
			if (!c.awoken) { c.awoken = true; FillSerialized(c); Call(c, "Awake"); }
			Behaviour b = c as Behaviour;
			if (b != null && b.is_enabled && !b.enable_sent && !c.destroyed && c.game_object.live) {
				b.enable_sent = true;
				Call(c, "OnEnable");
				if (c is MonoBehaviour && !c.started && !pending_start.Contains((MonoBehaviour)c)) pending_start.Add((MonoBehaviour)c);
			}
		}
		static void MakeDead (Component c) {
			Behaviour b = c as Behaviour;
			if (b != null && b.enable_sent) { b.enable_sent = false; Call(c, "OnDisable"); }
		}
		static void RunStarts () {
			while (pending_start.Count > 0) {
				MonoBehaviour b = pending_start[0];
				pending_start.RemoveAt(0);
				if (b.started || b.destroyed || !b.is_enabled || !b.game_object.live) continue;
				b.started = true;
				object r = Call(b, "Start");
				if (r is IEnumerator) StartRoutine(b, (IEnumerator)r, "Start");
			}
		}
		internal static void LiveChanged (GameObject go, bool was_live) {
			scene = null;
			bool now = go.live;
			if (now == was_live) return;
			Walk(go, true, now);
		}
		static void Walk (GameObject go, bool top, bool now) {
			if (!top && !go.active_self) return;
			foreach (Component c in new List<Component>(go.components)) {
				if (now) MakeLive(c);
				else {
					MakeDead(c);
					if (c is MonoBehaviour) StopRoutines((MonoBehaviour)c, null);
				}
			}
			foreach (Transform child in new List<Transform>(go.transform.children)) Walk(child.gameObject, false, now);
		}
		internal static void EnabledChanged (Behaviour b) {
			if (b.game_object == null || !b.game_object.live) return;
			if (b.is_enabled) MakeLive(b); else MakeDead(b);
		}

		// ---- calling game code ----
		static readonly Dictionary<string, MethodInfo[]> method_cache = new Dictionary<string, MethodInfo[]>();
		static MethodInfo[] Methods (Type type, string name) {
			string key = type.FullName + ":" + name;
			MethodInfo[] found;
			if (method_cache.TryGetValue(key, out found)) return found;
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length <= 1 && !list.Exists(o => o.GetBaseDefinition() == m.GetBaseDefinition())) list.Add(m);
			found = list.ToArray();
			method_cache[key] = found;
			return found;
		}
		static MethodInfo Pick (MethodInfo[] methods, object arg, bool has_arg) {
			foreach (MethodInfo m in methods) {
				ParameterInfo[] ps = m.GetParameters();
				if (has_arg && ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg))) return m;
			}
			foreach (MethodInfo m in methods) if (m.GetParameters().Length == 0) return m;
			return null;
		}
		static object Call (Component c, string name) { return Invoke(c, name, null, false, false); }
		internal static object CallByName (Component c, string name, object arg, bool has_arg) { return Invoke(c, name, arg, has_arg, true); }
		// Returns the method's result; 'missing' when the component has no fitting receiver.
		static readonly object missing = new object();
		static object Invoke (Component c, string name, object arg, bool has_arg, bool complain) {
			MethodInfo[] methods = Methods(c.GetType(), name);
			// A name with no such method returns 'missing' before anything is logged. So Invoke,
			// InvokeRepeating and StartCoroutine by name with an unknown method do nothing without
			// a message here, whereas Unity logs an error for each of them.
			if (methods.Length == 0) return missing;
			MethodInfo m = Pick(methods, arg, has_arg);
			if (m == null) {
				if (complain) Debug.LogError("Failed to call function " + name + " of class " + c.GetType().Name + ": the argument does not fit");
				return missing;
			}
			try {
				return m.Invoke(c, m.GetParameters().Length == 1 ? new[] { arg } : null);
			} catch (TargetInvocationException e) {
				LogException(e.InnerException);
				return null;
			}
		}
		internal static void LogException (Exception e) {
			Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
		}

		static int Deliver (GameObject go, string name, object arg, bool has_arg) {
			if (go == null || !go.activeInHierarchy) return 0;
			int received = 0;
			foreach (Component c in new List<Component>(go.components)) {
				if (!(c is MonoBehaviour) || c.destroyed) continue;
				object r = Invoke(c, name, arg, has_arg, true);
				if (r == missing) continue;
				received++;
				if (r is IEnumerator) StartRoutine((MonoBehaviour)c, (IEnumerator)r, null);
			}
			return received;
		}
		static void NoReceiver (GameObject go, string name, SendMessageOptions options, int received) {
			if (received == 0 && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver! (" + go.name + ")");
		}
		internal static void Send (GameObject go, string name, object arg, bool has_arg, SendMessageOptions options) {
			NoReceiver(go, name, options, Deliver(go, name, arg, has_arg));
		}
		internal static void Broadcast (GameObject go, string name, object arg, bool has_arg, SendMessageOptions options) {
			int received = 0;
			if (go.activeInHierarchy)
				foreach (Transform t in go.GetComponentsInChildren<Transform>()) received += Deliver(t.gameObject, name, arg, has_arg);
			NoReceiver(go, name, options, received);
		}
		internal static void Upwards (GameObject go, string name, object arg, bool has_arg, SendMessageOptions options) {
			int received = 0;
			for (Transform t = go.transform; t != null; t = t.parent) received += Deliver(t.gameObject, name, arg, has_arg);
			NoReceiver(go, name, options, received);
		}

		// ---- coroutines ----
		static readonly List<Coroutine> routines = new List<Coroutine>();
		const int NEXT_FRAME = 0, SECONDS = 1, FIXED = 2, END_OF_FRAME = 3, OTHER = 4;
		internal static Coroutine StartRoutine (MonoBehaviour owner, IEnumerator routine, string method) {
			Coroutine co = new Coroutine { owner = owner, routine = routine, method = method };
			if (owner.destroyed || !owner.game_object.live) {
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				co.done = true;
				return co;
			}
			routines.Add(co);
			Advance(co);
			return co;
		}
		static void Advance (Coroutine co) {
			bool more;
			try { more = co.routine.MoveNext(); } catch (Exception e) { LogException(e); more = false; }
			if (!more || co.done) { co.done = true; routines.Remove(co); return; }
			object y = co.routine.Current;
			co.wait_for = null; co.wait_www = null;
			co.resume_frame = Time.frameCount + 1;
			if (y is WaitForSeconds) { co.wait_kind = SECONDS; co.resume_time = Time.time + ((WaitForSeconds)y).seconds; }
			else if (y is WaitForFixedUpdate) co.wait_kind = FIXED;
			else if (y is WaitForEndOfFrame) { co.wait_kind = END_OF_FRAME; co.resume_frame = Time.frameCount; }
			else if (y is Coroutine) { co.wait_kind = OTHER; co.wait_for = (Coroutine)y; }
			else if (y is IEnumerator) { co.wait_kind = OTHER; co.wait_for = StartRoutine(co.owner, (IEnumerator)y, null); }
			else if (y is WWW) { co.wait_kind = OTHER; co.wait_www = (WWW)y; }
			else co.wait_kind = NEXT_FRAME;
		}
		static void RunRoutines (int phase) {
			foreach (Coroutine co in new List<Coroutine>(routines)) {
				if (co.done) continue;
				if (co.owner.destroyed || !co.owner.game_object.live) { co.done = true; routines.Remove(co); continue; }
				bool ready;
				switch (co.wait_kind) {
					case NEXT_FRAME: ready = phase == 0 && Time.frameCount >= co.resume_frame; break;
					case SECONDS: ready = phase == 0 && Time.frameCount >= co.resume_frame && Time.time >= co.resume_time - 1e-5f; break;
					case FIXED: ready = phase == 2; break;
					case END_OF_FRAME: ready = phase == 3 && Time.frameCount >= co.resume_frame; break;
					default: ready = phase == 0 && (co.wait_for != null ? co.wait_for.done : co.wait_www == null || co.wait_www.isDone && Time.frameCount >= co.resume_frame); break;
				}
				if (ready) Advance(co);
			}
		}
		internal static void StopRoutines (MonoBehaviour owner, string method) {
			foreach (Coroutine co in new List<Coroutine>(routines))
				if (co.owner == (object)owner && (method == null || co.method == method)) { co.done = true; routines.Remove(co); }
		}

		// ---- Invoke ----
		class Pending { public MonoBehaviour owner; public string method; public float time; public float repeat; }
		static readonly List<Pending> invokes = new List<Pending>();
		internal static void AddInvoke (MonoBehaviour owner, string method, float delay, float repeat) {
			invokes.Add(new Pending { owner = owner, method = method, time = Time.time + delay, repeat = repeat });
		}
		internal static void CancelInvokes (MonoBehaviour owner, string method) {
			invokes.RemoveAll(p => p.owner == (object)owner && (method == null || p.method == method));
		}
		internal static bool IsInvoking (MonoBehaviour owner, string method) {
			return invokes.Exists(p => p.owner == (object)owner && p.method == method);
		}
		static void RunInvokes () {
			foreach (Pending p in new List<Pending>(invokes)) {
				if (p.owner.destroyed) { invokes.Remove(p); continue; }
				if (Time.time < p.time - 1e-5f || !p.owner.game_object.live) continue;
				if (p.repeat > 0f) p.time += p.repeat; else invokes.Remove(p);
				object r = Invoke(p.owner, p.method, null, false, true);
				if (r is IEnumerator) StartRoutine(p.owner, (IEnumerator)r, p.method);
			}
		}

		// ---- destruction ----
		class Doomed { public Object target; public float time; }
		static readonly List<Doomed> destroys = new List<Doomed>();
		internal static void ScheduleDestroy (Object obj, float delay) {
			destroys.Add(new Doomed { target = obj, time = Time.time + delay });
		}
		static void RunDestroys () {
			foreach (Doomed d in new List<Doomed>(destroys)) {
				if (Time.time < d.time - 1e-5f) continue;
				destroys.Remove(d);
				if (!d.target.destroyed) DestroyNow(d.target);
			}
		}
		internal static void DestroyNow (Object obj) {
			GameObject go = obj as GameObject;
			if (go != null) {
				foreach (Transform child in new List<Transform>(go.transform.children)) DestroyNow(child.gameObject);
				foreach (Component c in new List<Component>(go.components)) DestroyComponent(c);
				if (go.transform.parent_transform != null) go.transform.parent_transform.children.Remove(go.transform);
				go.destroyed = true;
				scene = null;
				return;
			}
			Component comp = obj as Component;
			if (comp is Transform) { DestroyNow(comp.game_object); return; }
			if (comp != null) { DestroyComponent(comp); comp.game_object.components.Remove(comp); return; }
			obj.destroyed = true;
		}
		static void DestroyComponent (Component c) {
			if (c.destroyed) return;
			if (c.game_object.live) MakeDead(c);
			if (c is MonoBehaviour) { StopRoutines((MonoBehaviour)c, null); CancelInvokes((MonoBehaviour)c, null); }
			if (c.awoken) Call(c, "OnDestroy");
			c.destroyed = true;
		}

		// ---- levels and resources ----
		static readonly Dictionary<string, Action> levels = new Dictionary<string, Action>();
		static readonly List<string> level_names = new List<string>();
		static string pending_level;
		internal static bool HasLevel (string name) { return levels.ContainsKey(name); }
		internal static void LoadLevel (string name) {
			if (!levels.ContainsKey(name)) {
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			pending_level = name;
		}
		internal static void LoadLevel (int index) {
			if (index >= 0 && index < level_names.Count) LoadLevel(level_names[index]);
			else Debug.LogError("Level " + index + " couldn't be loaded because it has not been added to the build settings.");
		}
		static void DoLoadLevel (string name) {
			foreach (GameObject go in SceneObjects())
				if (go.transform.parent == null && !go.dont_destroy_on_load) DestroyNow(go);
			Application.loadedLevelName = name;
			Application.loadedLevel = level_names.IndexOf(name);
			Time.level_load_time = Time.time;
			Debug.Log("Loaded level " + name);
			levels[name]();
			foreach (MonoBehaviour b in Behaviours()) if (!b.destroyed) Invoke(b, "OnLevelWasLoaded", Application.loadedLevel, true, false);
		}
		static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
		internal static Object LoadResource (string path, Type type) {
			Object asset;
			if (!resources.TryGetValue(path, out asset)) return null;
			return AsType(asset, type);
		}
		static Object AsType (Object asset, Type type) {
			if (type == null || type.IsInstanceOfType(asset)) return asset;
			if (asset is GameObject && typeof(Component).IsAssignableFrom(type)) return ((GameObject)asset).GetComponent(type);
			return null;
		}
		internal static Object[] LoadAllResources (string folder, Type type) {
			List<Object> found = new List<Object>();
			string prefix = folder.TrimEnd('/') + "/";
			foreach (KeyValuePair<string, Object> kv in resources) {
				if (folder != "" && !kv.Key.StartsWith(prefix)) continue;
				Object o = AsType(kv.Value, type);
				if (o != null) found.Add(o);
			}
			return found.ToArray();
		}

		// ---- Instantiate ----
		internal static Object Clone (Object original, Vector3? position, Quaternion? rotation) {
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original is Component ? ((Component)original).game_object : null);
			if (source == null) {
				// Assets other than GameObjects and components are copied field by field with
				// MemberwiseClone, so their arrays, lists and class objects stay shared with the
				// original. Unity's Instantiate gives such a copy its own serialized data.
				Object copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
				copy.instance_id = new Object().instance_id;
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject clone = CloneTree(source, map);
			foreach (KeyValuePair<Object, Object> kv in new List<KeyValuePair<Object, Object>>(map))
				if (kv.Key is Component) { CopyFields((Component)kv.Key, (Component)kv.Value, map); FillSerialized((Component)kv.Value); }
			clone.name = source.name + "(Clone)";
			clone.transform.local_position = position ?? source.transform.position;
			clone.transform.local_rotation = rotation ?? source.transform.rotation;
			clone.transform.local_scale = source.transform.local_scale;
			if (clone.live) Walk(clone, true, true);
			return map[original];
		}
		static GameObject CloneTree (GameObject source, Dictionary<Object, Object> map) {
			GameObject go = new GameObject(source.name, false);
			map[source] = go;
			go.tag = source.tag; go.layer = source.layer; go.active_self = source.active_self;
			map[source.transform] = go.transform;
			go.transform.local_position = source.transform.local_position;
			go.transform.local_rotation = source.transform.local_rotation;
			go.transform.local_scale = source.transform.local_scale;
			foreach (Component c in source.components) {
				if (c is Transform || c.destroyed) continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.game_object = go;
				go.components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in source.transform.children) {
				if (child.destroyed) continue;
				GameObject cc = CloneTree(child.gameObject, map);
				cc.transform.parent_transform = go.transform;
				go.transform.children.Add(cc.transform);
			}
			return go;
		}
		static void CopyFields (Component from, Component to, Dictionary<Object, Object> map) {
			if (from is Behaviour) ((Behaviour)to).is_enabled = ((Behaviour)from).is_enabled;
			for (Type t = from.GetType(); t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Transform); t = t.BaseType) {
				bool engine_type = t.Assembly == typeof(Engine).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsNotSerialized || f.IsInitOnly) continue;
					if (!engine_type && !((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType))) continue;
					f.SetValue(to, CopyValue(f.GetValue(from), map, engine_type, 0));
				}
			}
		}
		// A scene's script and a clone come out of Unity's serializer: their serialized strings, arrays,
		// lists and [Serializable] class fields are never null.
		static void FillSerialized (Component c) {
			for (Type t = c.GetType(); t != null && t.Assembly != typeof(Engine).Assembly; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsNotSerialized || f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
					Type ft = f.FieldType;
					if (f.GetValue(c) != null || !Serializable(ft) || typeof(Object).IsAssignableFrom(ft)) continue;
					if (ft == typeof(string)) f.SetValue(c, "");
					else if (ft.IsArray) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
					else if (!ft.IsAbstract && !ft.IsValueType) {
						try { f.SetValue(c, Activator.CreateInstance(ft, true)); } catch (MissingMethodException) {}
					}
				}
		}
		static bool Serializable (Type t) {
			if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.Assembly == typeof(Engine).Assembly) return !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t);
			return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType;
		}
		static object CopyValue (object value, Dictionary<Object, Object> map, bool engine_type, int depth) {
			if (value == null) return null;
			Object o = value as Object;
			if (o != null) { Object mapped; return map.TryGetValue(o, out mapped) ? mapped : o; }
			Type t = value.GetType();
			// Deeper than 7 levels, a value is returned as it is, so a deeper array, list or class
			// object is shared with the original. Unity's serializer stops at a depth limit of 7
			// and does not carry deeper levels into the copy.
			if (t.IsValueType || t == typeof(string) || depth > 7) return value;
			if (t.IsArray) {
				Array src = (Array)value;
				Array dst = Array.CreateInstance(t.GetElementType(), src.Length);
				for (int i = 0; i < src.Length; i++) dst.SetValue(CopyValue(src.GetValue(i), map, engine_type, depth + 1), i);
				return dst;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				IList dst = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)value) dst.Add(CopyValue(e, map, engine_type, depth + 1));
				return dst;
			}
			if (engine_type || !t.IsDefined(typeof(SerializableAttribute), false)) return value;
			object copy = Activator.CreateInstance(t, true);
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				if (!f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false) || t.Assembly == typeof(Engine).Assembly))
					f.SetValue(copy, CopyValue(f.GetValue(value), map, false, depth + 1));
			return copy;
		}
	}
}
