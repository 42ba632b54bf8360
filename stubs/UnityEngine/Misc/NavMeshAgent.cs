// Stand-in for UnityEngine.NavMeshAgent: no navigation mesh; an agent walks straight toward its destination at its speed, once a frame.
using System.Collections.Generic;

namespace UnityEngine {
	public enum ObstacleAvoidanceType { NoObstacleAvoidance = 0, LowQualityObstacleAvoidance = 1, MedQualityObstacleAvoidance = 2, GoodQualityObstacleAvoidance = 3, HighQualityObstacleAvoidance = 4 }

	public sealed class NavMeshAgent : Behaviour {
		static readonly List<NavMeshAgent> agents = new List<NavMeshAgent>();
		static NavMeshAgent () { Engine.Resetting += () => agents.Clear(); }

		public float speed = 3.5f;
		public float angularSpeed = 120f;
		public float acceleration = 8f;
		public float stoppingDistance;
		public float radius = 0.5f;
		public float height = 2f;
		public float baseOffset;
		public bool autoBraking = true;
		public bool updatePosition = true;
		public bool updateRotation = true;
		public ObstacleAvoidanceType obstacleAvoidanceType = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
		public int walkableMask = -1;

		Vector3 target;
		bool has_path, stopped;
		Vector3 moving;

		public Vector3 destination { get { return has_path ? target : transform.position; } set { SetDestination(value); } }
		// As in Unity 4, a new destination sets a stopped agent walking again.
		public bool SetDestination (Vector3 target) {
			this.target = target;
			has_path = true; stopped = false;
			return true;
		}
		public bool hasPath { get { return has_path; } }
		public bool pathPending { get { return false; } }
		public float remainingDistance { get { return has_path ? Vector3.Distance(transform.position, target) : 0f; } }
		public Vector3 velocity { get { return moving; } set { moving = value; } }
		public Vector3 desiredVelocity { get { return moving; } }
		public Vector3 steeringTarget { get { return destination; } }
		public Vector3 nextPosition { get { return transform.position; } set { transform.position = value; } }
		public bool isOnNavMesh { get { return true; } }

		public void Stop () { Stop(false); }
		public void Stop (bool stopUpdates) { stopped = true; moving = Vector3.zero; }
		public void Resume () { stopped = false; }
		public void ResetPath () { has_path = false; moving = Vector3.zero; }
		public bool Warp (Vector3 newPosition) { transform.position = newPosition; return true; }
		public void Move (Vector3 offset) { transform.position += offset; }

		void Awake () { agents.Add(this); }
		void OnDestroy () { agents.Remove(this); }

		// Called by the frame loop after Update: each live, enabled, unstopped agent steps toward its destination.
		internal static void StepAll (float dt) {
			agents.RemoveAll(a => a.destroyed);
			foreach (NavMeshAgent a in agents.ToArray()) {
				if (!a.enabled || !a.gameObject.live) continue;
				a.Step(dt);
			}
		}
		void Step (float dt) {
			moving = Vector3.zero;
			if (!has_path || stopped) return;
			Vector3 to = target - transform.position;
			float left = to.magnitude - stoppingDistance;
			if (left <= 0.0001f) return;
			float step = Mathf.Min(speed * dt, left);
			Vector3 dir = to / to.magnitude;
			if (dt > 0f) moving = dir * (step / dt);
			if (updatePosition) transform.position += dir * step;
			Vector3 flat = new Vector3(dir.x, 0f, dir.z);
			if (updateRotation && flat.sqrMagnitude > 1e-6f) transform.rotation = Quaternion.LookRotation(flat);
		}
	}
}
