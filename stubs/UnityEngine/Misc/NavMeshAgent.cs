// Stand-in for UnityEngine.NavMeshAgent: no navigation mesh; an agent walks straight toward its destination at its speed, once a frame.
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class NavMeshAgent : Behaviour {
		static readonly List<NavMeshAgent> agents = new List<NavMeshAgent>();
		static NavMeshAgent () { Engine.Resetting += () => agents.Clear(); }

		public float speed = 3.5f;
		Vector3 target, moving;
		bool has_path, stopped;

		public Vector3 destination { get { return has_path ? target : transform.position; } set { SetDestination(value); } }
		// As in Unity 4, a new destination sets a stopped agent walking again.
		public bool SetDestination (Vector3 target) {
			this.target = target;
			has_path = true; stopped = false;
			return true;
		}
		public Vector3 velocity { get { return moving; } }
		public void Stop () { stopped = true; moving = Vector3.zero; }

		void Awake () { agents.Add(this); }

		// Called by the frame loop after Update: each live, enabled, unstopped agent steps toward its destination, facing its way.
		internal static void StepAll (float dt) {
			agents.RemoveAll(a => a.destroyed);
			foreach (NavMeshAgent a in agents.ToArray())
				if (a.enabled && a.gameObject.live) a.Step(dt);
		}
		void Step (float dt) {
			moving = Vector3.zero;
			if (!has_path || stopped) return;
			Vector3 to = target - transform.position;
			float left = to.magnitude;
			if (left <= 0.0001f) return;
			float step = Mathf.Min(speed * dt, left);
			Vector3 dir = to / left;
			if (dt > 0f) moving = dir * (step / dt);
			transform.position += dir * step;
			Vector3 flat = new Vector3(dir.x, 0f, dir.z);
			if (flat.sqrMagnitude > 1e-6f) transform.rotation = Quaternion.LookRotation(flat);
		}
	}
}
