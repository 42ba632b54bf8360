// Stand-in for UnityEngine.ParticleSystem: no particles to draw; holds its settings, plays and stops on the clock and counts the particles Emit made.
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class ParticleSystem : Component {
		public bool enableEmission = true;
		public float emissionRate = 10f;
		public float startLifetime = 5f;
		public float duration = 5f;
		public bool loop = true;
		public bool playOnAwake = true;

		bool playing;
		float started;
		readonly List<float> born = new List<float>();	// Time.time of each particle Emit made

		// A looping system plays until stopped; another one until its duration and the last particles' lifetime have passed.
		public bool isPlaying { get { return playing && (loop || Time.time - started < duration + startLifetime); } }

		public void Play () { Play(true); }
		public void Play (bool withChildren) {
			foreach (ParticleSystem p in Systems(withChildren)) {
				if (!p.isPlaying) p.started = Time.time;
				p.playing = true;
			}
		}
		public void Stop () { Stop(true); }
		public void Stop (bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) p.playing = false; }
		public void Emit (int count) { for (int i = 0; i < count; i++) born.Add(Time.time); }

		IEnumerable<ParticleSystem> Systems (bool withChildren) {
			return withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
		}
		void Awake () { if (playOnAwake) Play(false); }
	}
}
