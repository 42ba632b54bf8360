// Stand-in for UnityEngine.NetworkView: a view's ID, observed component and sync mode; RPCs run here when this peer is among the receivers.
namespace UnityEngine {
	public sealed class NetworkView : Behaviour {
		internal NetworkViewID view_id;
		Component observed_component;
		NetworkStateSynchronization synchronization = NetworkStateSynchronization.ReliableDeltaCompressed;

		public NetworkViewID viewID { get { return view_id; } set { view_id = value; } }
		public Component observed { get { return observed_component; } set { observed_component = value; } }
		public NetworkStateSynchronization stateSynchronization { get { return synchronization; } set { synchronization = value; } }
		public bool isMine { get { return view_id.owner == Network.player; } }

		public void RPC (string name, RPCMode mode, params object[] args) {
			if (!Network.Sending(this, name, mode, args)) return;
			if (mode == RPCMode.All || mode == RPCMode.AllBuffered || (mode == RPCMode.Server && Network.isServer))
				Network.RunRPC(this, name, Network.player, args);
		}
		public void RPC (string name, NetworkPlayer target, params object[] args) {
			if (!Network.Sending(this, name, target, args)) return;
			if (target == Network.player) Network.RunRPC(this, name, Network.player, args);
		}
	}
}
