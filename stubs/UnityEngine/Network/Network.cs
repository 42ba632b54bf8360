// Stand-in for UnityEngine.Network (Unity 4 legacy networking): one process and no transport; this peer can be the server, or a client of the session NetworkHost serves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	/// <summary>
	/// Holds all peer state in static fields that Reset restores whenever the engine resets.
	/// InitializeServer or Connect makes this peer a server or a client, and Close makes it
	/// neither; each announces the change through Tell, which calls the named message on every
	/// MonoBehaviour not destroyed and starts a coroutine when one is returned. Sending only
	/// records an outgoing RPC in sent. RunRPC invokes an incoming one on the view's scripts,
	/// picking the first overload whose parameters Fit the arguments.
	/// </summary>
	public static class Network {
		static NetworkPeerType peer_type;
		internal static readonly List<NetworkPlayer> connected = new List<NetworkPlayer>();
		internal static readonly List<NetworkHost.SentRPC> sent = new List<NetworkHost.SentRPC>();
		internal static readonly List<Object> instantiated = new List<Object>();
		internal static int next_view_id, next_player;
		internal static int max_connections, listen_port;
		internal static bool use_nat;
		internal static string connect_address, connect_password;
		internal static int connect_port;
		internal static NetworkPlayer me;
		internal static string served_address, served_password;
		internal static int served_port;

		static Network () { Engine.Resetting += Reset; Reset(); }
		static void Reset () {
			peer_type = NetworkPeerType.Disconnected;
			connected.Clear(); sent.Clear(); instantiated.Clear();
			next_view_id = 1; next_player = 1;
			max_connections = 0; listen_port = 0; use_nat = false;
			connect_address = null; connect_password = null; connect_port = 0;
			me = new NetworkPlayer(0);
			served_address = null; served_password = null; served_port = 0;
			sendRate = 15f;
			incomingPassword = "";
		}

		public static bool isServer { get { return peer_type == NetworkPeerType.Server; } }
		public static bool isClient { get { return peer_type == NetworkPeerType.Client; } }
		public static NetworkPeerType peerType { get { return peer_type; } }
		public static NetworkPlayer player { get { return me; } }
		public static NetworkPlayer[] connections { get { return connected.ToArray(); } }
		public static float sendRate { get; set; }
		public static string incomingPassword { get; set; }
		internal static bool running { get { return peer_type == NetworkPeerType.Server || peer_type == NetworkPeerType.Client; } }

		public static NetworkConnectionError InitializeServer (int connections, int listenPort, bool useNat) {
			if (peer_type != NetworkPeerType.Disconnected) {
				Debug.LogError("Failed to initialize network interface. Is the listen port already in use?");
				return NetworkConnectionError.CreateSocketOrThreadFailure;
			}
			max_connections = connections; listen_port = listenPort; use_nat = useNat;
			peer_type = NetworkPeerType.Server;
			Tell("OnServerInitialized", null, false);
			return NetworkConnectionError.NoError;
		}

		// Only the session NetworkHost serves answers: at its address and port, with its password, this peer joins it as a client
		// (player 0 is the server); a wrong password fails with InvalidPassword, any other address with ConnectionFailed.
		public static NetworkConnectionError Connect (string IP, int remotePort, string password = "") {
			if (peer_type != NetworkPeerType.Disconnected) {
				Debug.LogError("Failed to connect: this peer is already running as a server or client.");
				return NetworkConnectionError.AlreadyConnectedToAnotherServer;
			}
			connect_address = IP; connect_port = remotePort; connect_password = password;
			// The outcome is settled and announced within this call, through OnFailedToConnect or
			// OnConnectedToServer, whereas Unity connects in the background and sends these
			// messages later.
			if (served_address == null || IP != served_address || remotePort != served_port)
				Tell("OnFailedToConnect", NetworkConnectionError.ConnectionFailed, true);
			else if (password != served_password)
				Tell("OnFailedToConnect", NetworkConnectionError.InvalidPassword, true);
			else {
				peer_type = NetworkPeerType.Client;
				me = new NetworkPlayer(next_player++);
				connected.Add(new NetworkPlayer(0));
				Tell("OnConnectedToServer", null, false);
			}
			return NetworkConnectionError.NoError;
		}

		public static void Disconnect () { Close(NetworkDisconnection.Disconnected); }
		// The scripts hear of it while the peer is still the server or client, then it is neither.
		internal static void Close (NetworkDisconnection how) {
			if (peer_type == NetworkPeerType.Disconnected) return;
			Tell("OnDisconnectedFromServer", how, true);
			peer_type = NetworkPeerType.Disconnected;
			connected.Clear();
			me = new NetworkPlayer(0);
		}

		public static NetworkViewID AllocateViewID () { return NewViewID(player); }
		internal static NetworkViewID NewViewID (NetworkPlayer owner) {
			return new NetworkViewID { id = next_view_id++, owner = owner, allocated = true };
		}

		public static Object Instantiate (Object prefab, Vector3 position, Quaternion rotation, int group) {
			if (!running) {
				Debug.LogError("Failed Network.Instantiate because we are not connected.");
				return null;
			}
			Object clone = Spawn(prefab, position, rotation, player);
			if (clone != null) instantiated.Add(clone);
			return clone;
		}
		// Clones the prefab with a fresh view ID (owned by 'owner') on each of its NetworkViews, then sends OnNetworkInstantiate.
		internal static Object Spawn (Object prefab, Vector3 position, Quaternion rotation, NetworkPlayer owner) {
			GameObject source = prefab as GameObject ?? (prefab is Component ? ((Component)prefab).gameObject : null);
			NetworkView[] views = source == null ? new NetworkView[0] : source.GetComponentsInChildren<NetworkView>(true);
			if (views.Length == 0) {
				Debug.LogError("The prefab '" + (prefab == null ? "null" : prefab.name) + "' has no NetworkView attached to it, so it can't be network instantiated.");
				return null;
			}
			NetworkViewID[] kept = new NetworkViewID[views.Length];
			for (int i = 0; i < views.Length; i++) { kept[i] = views[i].view_id; views[i].view_id = NewViewID(owner); }
			Object clone;
			try { clone = Object.Instantiate(prefab, position, rotation); }
			finally { for (int i = 0; i < views.Length; i++) views[i].view_id = kept[i]; }
			GameObject go = clone as GameObject ?? ((Component)clone).gameObject;
			NetworkView view = go.GetComponentInChildren<NetworkView>();
			Engine.Broadcast(go, "OnNetworkInstantiate", new NetworkMessageInfo(owner, Time.time, view), true, SendMessageOptions.DontRequireReceiver);
			return clone;
		}

		/// <summary>
		/// Destroys the object in this process only, whereas Unity's Network.Destroy also removes
		/// it on the other peers.
		/// </summary>
		public static void Destroy (GameObject gameObject) { Object.Destroy(gameObject); }

		public static void DestroyPlayerObjects (NetworkPlayer playerID) {
			foreach (GameObject go in Engine.SceneObjects())
				foreach (Component c in go.components)
					if (c is NetworkView && !c.destroyed && ((NetworkView)c).view_id.owner == playerID) { Object.Destroy(go); break; }
		}

		// Nothing is buffered for other peers here, so there is nothing to remove.
		public static void RemoveRPCs (NetworkPlayer playerID) {}
		public static void RemoveRPCs (NetworkPlayer playerID, int group) {}
		public static void RemoveRPCs (NetworkViewID viewID) {}

		// ---- inside the stand-in ----
		// Sends a network message to every behaviour in the scene; none need to receive it.
		internal static void Tell (string message, object arg, bool has_arg) {
			foreach (Object o in Object.FindObjectsOfType(typeof(MonoBehaviour))) {
				MonoBehaviour b = (MonoBehaviour)o;
				if (b.destroyed) continue;
				object r = Engine.CallByName(b, message, arg, has_arg);
				if (r is IEnumerator && !b.destroyed && b.game_object.live) Engine.StartRoutine(b, (IEnumerator)r, null);
			}
		}

		internal static bool Sending (NetworkView view, string name, object target, object[] args) {
			if (!running) {
				Debug.LogError("Can't send RPC function since no connection was started");
				return false;
			}
			sent.Add(new NetworkHost.SentRPC(view, name, target, args ?? new object[0]));
			return true;
		}

		// Runs the [RPC] method of that name on every MonoBehaviour of the view's GameObject, as Unity does on a receiving peer.
		internal static void RunRPC (NetworkView view, string name, NetworkPlayer sender, object[] args) {
			if (args == null) args = new object[0];
			GameObject go = view.gameObject;
			NetworkMessageInfo info = new NetworkMessageInfo(sender, Time.time, view);
			bool found = false;
			foreach (Component c in new List<Component>(go.components)) {
				MonoBehaviour b = c as MonoBehaviour;
				if (b == null || b.destroyed) continue;
				List<MethodInfo> methods = Methods(b.GetType(), name);
				if (methods.Count == 0) continue;
				found = true;
				object[] call = null;
				MethodInfo chosen = null;
				foreach (MethodInfo m in methods) {
					call = Fit(m, args, info);
					if (call != null) { chosen = m; break; }
				}
				if (chosen == null) {
					Debug.LogError("RPC call failed because the function '" + name + "' in " + b.GetType().Name + " parameters don't match the supplied arguments (" + Describe(args) + ")");
					continue;
				}
				if (!chosen.IsDefined(typeof(RPC), true)) {
					Debug.LogError("RPC call failed because the function '" + name + "' in " + b.GetType().Name + " is missing the [RPC] attribute");
					continue;
				}
				object r;
				try { r = chosen.Invoke(b, call); }
				catch (TargetInvocationException e) { Engine.LogException(e.InnerException); continue; }
				if (r is IEnumerator) b.StartCoroutine((IEnumerator)r);
			}
			if (!found) Debug.LogError("RPC call failed because the function '" + name + "' does not exist in any script attached to '" + go.name + "'");
		}

		internal static List<MethodInfo> Methods (Type type, string name) {
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && !list.Exists(o => o.GetBaseDefinition() == m.GetBaseDefinition())) list.Add(m);
			return list;
		}

		// The call's arguments when they fit the parameters (plus an optional trailing NetworkMessageInfo), otherwise null.
		static object[] Fit (MethodInfo m, object[] args, NetworkMessageInfo info) {
			ParameterInfo[] ps = m.GetParameters();
			bool with_info = ps.Length == args.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(NetworkMessageInfo);
			if (ps.Length != args.Length && !with_info) return null;
			object[] call = new object[ps.Length];
			for (int i = 0; i < args.Length; i++) {
				Type t = ps[i].ParameterType;
				object a = args[i];
				if (a == null ? t.IsValueType : !t.IsInstanceOfType(a)) return null;
				call[i] = a is byte[] ? ((byte[])a).Clone() : a;
			}
			if (with_info) call[args.Length] = info;
			return call;
		}
		static string Describe (object[] args) {
			string[] names = new string[args.Length];
			for (int i = 0; i < args.Length; i++) names[i] = args[i] == null ? "null" : args[i].GetType().Name;
			return string.Join(", ", names);
		}
	}
}
