// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: the script side of a GameObject.
using System;
using System.Collections;

namespace UnityEngine {
	public class Component : Object {
		internal GameObject game_object;
		/// <summary>
		/// These flags and game_object are internal, so only code in the same assembly can set or
		/// read them; Unity's Component has no such fields.
		/// </summary>
		internal bool awoken, started, enable_sent;

		public GameObject gameObject { get { return game_object; } }
		public Transform transform { get { return game_object.transform; } }
		public override string name { get { return game_object.name; } set { game_object.name = value; } }
		public string tag { get { return game_object.tag; } set { game_object.tag = value; } }
		public bool CompareTag (string t) { return game_object.tag == t; }

		public Rigidbody rigidbody { get { return game_object.rigidbody; } }
		public Collider collider { get { return game_object.collider; } }
		public AudioSource audio { get { return game_object.audio; } }
		public Renderer renderer { get { return game_object.renderer; } }
		public NetworkView networkView { get { return game_object.networkView; } }
		public Camera camera { get { return game_object.camera; } }
		public Light light { get { return game_object.light; } }
		public Animation animation { get { return game_object.animation; } }
		public ParticleSystem particleSystem { get { return game_object.particleSystem; } }

		public Component GetComponent (Type type) { return game_object.GetComponent(type); }
		public T GetComponent<T> () { return game_object.GetComponent<T>(); }
		public Component GetComponent (string type) { return game_object.GetComponent(type); }
		public Component[] GetComponents (Type type) { return game_object.GetComponents(type); }
		public T[] GetComponents<T> () { return game_object.GetComponents<T>(); }
		public T GetComponentInChildren<T> () { return game_object.GetComponentInChildren<T>(); }
		public Component GetComponentInChildren (Type type) { return game_object.GetComponentInChildren(type); }
		public T[] GetComponentsInChildren<T> () { return game_object.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T> (bool includeInactive) { return game_object.GetComponentsInChildren<T>(includeInactive); }
		public Component[] GetComponentsInChildren (Type type, bool includeInactive = false) { return game_object.GetComponentsInChildren(type, includeInactive); }

		public void SendMessage (string methodName) { game_object.SendMessage(methodName); }
		public void SendMessage (string methodName, object value) { game_object.SendMessage(methodName, value); }
		public void SendMessage (string methodName, SendMessageOptions options) { game_object.SendMessage(methodName, options); }
		public void SendMessage (string methodName, object value, SendMessageOptions options) { game_object.SendMessage(methodName, value, options); }
		public void BroadcastMessage (string methodName) { game_object.BroadcastMessage(methodName); }
		public void BroadcastMessage (string methodName, object parameter) { game_object.BroadcastMessage(methodName, parameter); }
		public void BroadcastMessage (string methodName, SendMessageOptions options) { game_object.BroadcastMessage(methodName, options); }
		public void BroadcastMessage (string methodName, object parameter, SendMessageOptions options) { game_object.BroadcastMessage(methodName, parameter, options); }
		public void SendMessageUpwards (string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { game_object.SendMessageUpwards(methodName, value, options); }
	}

	public class Behaviour : Component {
		internal bool is_enabled = true;
		public bool enabled {
			get { return is_enabled; }
			set {
				if (value == is_enabled) return;
				is_enabled = value;
				Engine.EnabledChanged(this);
			}
		}
	}

	public class MonoBehaviour : Behaviour {
		public Coroutine StartCoroutine (IEnumerator routine) { return Engine.StartRoutine(this, routine, null); }
		public Coroutine StartCoroutine (string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine (string methodName, object value) {
			object result = Engine.CallByName(this, methodName, value, value != null);
			return result is IEnumerator ? Engine.StartRoutine(this, (IEnumerator)result, methodName) : null;
		}
		public void StopCoroutine (string methodName) { Engine.StopRoutines(this, methodName); }
		public void StopAllCoroutines () { Engine.StopRoutines(this, null); }

		public void Invoke (string methodName, float time) { Engine.AddInvoke(this, methodName, time, -1f); }
		public void InvokeRepeating (string methodName, float time, float repeatRate) { Engine.AddInvoke(this, methodName, time, repeatRate); }
		public void CancelInvoke () { Engine.CancelInvokes(this, null); }
		public void CancelInvoke (string methodName) { Engine.CancelInvokes(this, methodName); }
		public bool IsInvoking (string methodName) { return Engine.IsInvoking(this, methodName); }

		public static void print (object message) { Debug.Log(message); }
	}
}
