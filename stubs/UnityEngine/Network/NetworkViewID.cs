// Stand-in for UnityEngine.NetworkViewID: a view's network number and the peer that owns it.
namespace UnityEngine {
	public struct NetworkViewID {
		internal int id;
		internal NetworkPlayer owner;
		internal bool allocated;

		public override bool Equals (object other) {
			if (!(other is NetworkViewID)) return false;
			NetworkViewID o = (NetworkViewID)other;
			return o.id == id && o.owner == owner && o.allocated == allocated;
		}
		public override int GetHashCode () { return id; }
		public override string ToString () { return (allocated ? "AllocatedID: " : "SceneID: ") + id; }
	}
}
