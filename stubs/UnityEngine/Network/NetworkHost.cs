// Host-facing side of the networking stand-in: tests play the other peers here (connect, instantiate, send RPCs and states) and read what this peer sent.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public static class NetworkHost {
		// One RPC call this peer made: 'target' is the RPCMode or the NetworkPlayer it was sent to.
		public sealed class SentRPC {
			public readonly NetworkView view;
			public readonly string name;
			public readonly object target;
			public readonly object[] args;
			internal SentRPC (NetworkView view, string name, object target, object[] args) {
				this.view = view; this.name = name; this.target = target; this.args = args;
			}
			public override string ToString () { return name + " -> " + target + " (" + args.Length + " args)"; }
		}
		public static IReadOnlyList<SentRPC> sent { get { return Network.sent; } }
		// What this peer Network.Instantiated, as the other peers receive it.
		public static IReadOnlyList<Object> instantiated { get { return Network.instantiated; } }

		// What the last Network.InitializeServer and Network.Connect were called with.
		public static int maxConnections { get { return Network.max_connections; } }
		public static int listenPort { get { return Network.listen_port; } }
		public static bool useNat { get { return Network.use_nat; } }
		public static string connectAddress { get { return Network.connect_address; } }
		public static int connectPort { get { return Network.connect_port; } }
		public static string connectPassword { get { return Network.connect_password; } }

		// The other game serves a session at this address and port with this password (as after its InitializeServer):
		// Network.Connect to it makes this peer a client, with the server as player 0.
		public static void Serve (string address, int port, string password) {
			Network.served_address = address; Network.served_port = port; Network.served_password = password;
		}
		// The other game ends the session it serves: a client of it loses the connection.
		public static void EndSession () {
			Network.served_address = null;
			if (Network.isClient) Network.Close(NetworkDisconnection.LostConnection);
		}

		// Another player joins this server: OnPlayerConnected reaches every behaviour.
		public static NetworkPlayer ConnectPlayer () {
			if (!Network.isServer) throw new InvalidOperationException("NetworkHost.ConnectPlayer: this peer is not a server (call Network.InitializeServer first).");
			NetworkPlayer p = new NetworkPlayer(Network.next_player++);
			Network.connected.Add(p);
			Network.Tell("OnPlayerConnected", p, true);
			return p;
		}
		public static void DisconnectPlayer (NetworkPlayer player) {
			if (!Network.connected.Remove(player)) throw new InvalidOperationException("NetworkHost.DisconnectPlayer: player " + player + " is not connected.");
			Network.Tell("OnPlayerDisconnected", player, true);
		}

		// A view ID allocated by another player (its views are not mine here).
		public static NetworkViewID AllocateViewID (NetworkPlayer owner) { return Network.NewViewID(owner); }

		// Another player's Network.Instantiate arriving here.
		public static Object Instantiate (Object prefab, Vector3 position, Quaternion rotation, NetworkPlayer owner) {
			return Network.Spawn(prefab, position, rotation, owner);
		}

		// An RPC from another player arriving at this view.
		public static void SendRPC (NetworkView view, NetworkPlayer sender, string name, params object[] args) {
			Network.RunRPC(view, name, sender, args);
		}

		// The state this peer would send for the view: its observed component writes into a fresh stream.
		public static BitStream Serialize (NetworkView view) {
			BitStream stream = new BitStream();
			Observe(view, stream, new NetworkMessageInfo(Network.player, Time.time, view));
			return stream;
		}
		// A state from another player arriving at the view: its observed component reads the stream from the start.
		public static void DeliverState (NetworkView view, BitStream stream, NetworkPlayer sender, double timestamp) {
			stream.StartReading();
			Observe(view, stream, new NetworkMessageInfo(sender, timestamp, view));
		}

		static void Observe (NetworkView view, BitStream stream, NetworkMessageInfo info) {
			Component observed = view.observed;
			if (observed == null) return;
			if (observed is Transform) {
				Transform t = (Transform)observed;
				Vector3 p = t.position; Quaternion r = t.rotation;
				stream.Serialize(ref p); stream.Serialize(ref r);
				if (stream.isReading) { t.position = p; t.rotation = r; }
				return;
			}
			if (observed is Rigidbody) {
				Rigidbody body = (Rigidbody)observed;
				Vector3 p = body.position, v = body.velocity, w = body.angularVelocity; Quaternion r = body.rotation;
				stream.Serialize(ref p); stream.Serialize(ref r); stream.Serialize(ref v); stream.Serialize(ref w);
				if (stream.isReading) { body.position = p; body.rotation = r; body.velocity = v; body.angularVelocity = w; }
				return;
			}
			if (!(observed is MonoBehaviour)) return;
			foreach (MethodInfo m in Network.Methods(observed.GetType(), "OnSerializeNetworkView")) {
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0 || ps.Length > 2 || ps[0].ParameterType != typeof(BitStream)) continue;
				if (ps.Length == 2 && ps[1].ParameterType != typeof(NetworkMessageInfo)) continue;
				try { m.Invoke(observed, ps.Length == 1 ? new object[] { stream } : new object[] { stream, info }); }
				catch (TargetInvocationException e) { Engine.LogException(e.InnerException); }
				return;
			}
			Debug.LogError("The observed " + observed.GetType().Name + " of '" + view.name + "' has no OnSerializeNetworkView(BitStream) function");
		}
	}
}
