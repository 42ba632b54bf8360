// Stand-in for UnityEngine.AudioSource: plays nothing; holds its settings and knows, from the clip length, whether it is still playing.
namespace UnityEngine {
	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool playOnAwake = true;

		bool playing;
		AudioClip playing_clip;
		float started, one_shots_end = -1f;

		float Length (AudioClip c) { return c.length / Mathf.Max(Mathf.Abs(pitch), 0.0001f); }

		// Playing until the clip (or the last one-shot) has run its length at this pitch; a looping or zero-length clip plays until stopped.
		public bool isPlaying {
			get {
				if (one_shots_end > Time.time) return true;
				if (!playing) return false;
				if (loop || playing_clip.length <= 0f) return true;
				return Time.time - started < Length(playing_clip);
			}
		}

		public void Play () {
			if (clip == null) return;
			playing = true;
			playing_clip = clip;
			started = Time.time;
		}
		public void PlayOneShot (AudioClip clip) { PlayOneShot(clip, 1f); }
		public void PlayOneShot (AudioClip clip, float volumeScale) {
			if (clip == null) return;
			one_shots_end = Mathf.Max(one_shots_end, Time.time + Length(clip));
		}
		public void Stop () { playing = false; one_shots_end = -1f; }

		void OnEnable () { if (playOnAwake && clip != null) Play(); }
		void OnDisable () { Stop(); }
	}
}
