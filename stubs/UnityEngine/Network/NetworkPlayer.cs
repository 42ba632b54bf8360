// Stand-in for UnityEngine.NetworkPlayer: a peer of the session, by number (0 is the server; a client gets the next free number).
namespace UnityEngine {
	public struct NetworkPlayer {
		internal int index;
		internal NetworkPlayer (int index) { this.index = index; }

		public static bool operator == (NetworkPlayer a, NetworkPlayer b) { return a.index == b.index; }
		public static bool operator != (NetworkPlayer a, NetworkPlayer b) { return a.index != b.index; }
		public override bool Equals (object other) { return other is NetworkPlayer && ((NetworkPlayer)other).index == index; }
		public override int GetHashCode () { return index; }
		public override string ToString () { return index.ToString(); }
	}
}
