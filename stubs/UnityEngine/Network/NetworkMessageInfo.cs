// Stand-in for UnityEngine.NetworkMessageInfo: who sent an RPC, state or instantiation, when, and through which view.
namespace UnityEngine {
	public struct NetworkMessageInfo {
		readonly NetworkPlayer from;
		readonly double time;
		readonly NetworkView view;
		internal NetworkMessageInfo (NetworkPlayer sender, double timestamp, NetworkView networkView) {
			from = sender; time = timestamp; view = networkView;
		}
		public NetworkPlayer sender { get { return from; } }
		public double timestamp { get { return time; } }
		public NetworkView networkView { get { return view; } }
	}
}
