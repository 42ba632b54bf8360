// Stand-in for UnityEngine.Animation, AnimationState, AnimationClip and WrapMode: legacy animation that moves nothing; states play on the clock and stop at the clip's end.
using System.Collections.Generic;

namespace UnityEngine {
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public sealed class AnimationClip : Object {
		float clip_length;

		public AnimationClip () { name = ""; }
		// The clip lasts until its last key.
		public float length { get { return clip_length; } }
		public void SetCurve (string relativePath, System.Type type, string propertyName, AnimationCurve curve) {
			// Only the last key's time is kept. The path, type and property are ignored and
			// nothing is animated, unlike Unity.
			if (curve != null && curve.length > 0) clip_length = Mathf.Max(clip_length, curve[curve.length - 1].time);
		}
	}

	public sealed class AnimationState {
		internal Animation owner;
		bool playing;
		float base_time, base_at;
		float state_speed = 1f;

		public string name;
		public AnimationClip clip;
		WrapMode wrap = WrapMode.Default;

		internal AnimationState (Animation owner, AnimationClip clip, string name) { this.owner = owner; this.clip = clip; this.name = name; }

		public float length { get { return clip == null ? 0f : clip.length; } }
		public WrapMode wrapMode { get { return wrap; } set { wrap = value; } }
		WrapMode Effective { get { return wrap != WrapMode.Default ? wrap : owner.wrapMode; } }
		float Raw { get { return playing ? base_time + (Time.time - base_at) * state_speed : base_time; } }
		// A state that plays once stops, rewound, when it passes the end of its clip (when the clip has a length).
		void Refresh () {
			if (!playing || length <= 0f) return;
			WrapMode m = Effective;
			if (m == WrapMode.Loop || m == WrapMode.PingPong || m == WrapMode.ClampForever) return;
			float t = Raw;
			if ((state_speed > 0f && t >= length) || (state_speed < 0f && t <= 0f)) { playing = false; base_time = 0f; }
		}

		public bool enabled {
			get { Refresh(); return playing; }
			set { Refresh(); if (value == playing) return; base_time = Raw; base_at = Time.time; playing = value; }
		}
		public float speed {
			get { return state_speed; }
			set { Refresh(); base_time = Raw; base_at = Time.time; state_speed = value; }
		}
		public float time {
			get { Refresh(); return Raw; }
			set { Refresh(); base_time = value; base_at = Time.time; }
		}
	}

	public sealed class Animation : Behaviour {
		// The clips and their names are the component's data (an instantiated copy gets them); states are made from them per component.
		List<AnimationClip> clips = new List<AnimationClip>();
		List<string> clip_names = new List<string>();
		List<AnimationState> state_list;
		AnimationClip default_clip;
		public bool playAutomatically = true;
		public WrapMode wrapMode = WrapMode.Default;

		public AnimationClip clip {
			get { return default_clip; }
			set { default_clip = value; if (value != null && this[value.name] == null) AddClip(value, value.name); }
		}
		List<AnimationState> states {
			get {
				if (state_list == null || (state_list.Count > 0 && state_list[0].owner != this)) {
					state_list = new List<AnimationState>();
					for (int i = 0; i < clips.Count; i++) state_list.Add(new AnimationState(this, clips[i], clip_names[i]));
				}
				return state_list;
			}
		}
		public AnimationState this[string name] {
			get {
				foreach (AnimationState s in states) if (s.name == name) return s;
				return null;
			}
		}
		public void AddClip (AnimationClip clip, string newName) {
			RemoveClip(newName);
			clips.Add(clip); clip_names.Add(newName);
			states.Add(new AnimationState(this, clip, newName));
		}
		void RemoveClip (string clipName) {
			states.RemoveAll(s => s.name == clipName);
			for (int i = clips.Count - 1; i >= 0; i--) if (clip_names[i] == clipName) { clips.RemoveAt(i); clip_names.RemoveAt(i); }
		}

		public bool isPlaying { get { foreach (AnimationState s in states) if (s.enabled) return true; return false; } }
		public bool IsPlaying (string name) { AnimationState s = this[name]; return s != null && s.enabled; }

		// Like Unity: a state already playing goes on from where it is; the others stop.
		public bool Play () { return default_clip != null && Play(default_clip.name); }
		public bool Play (string animation) {
			AnimationState state = this[animation];
			if (state == null) {
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
				return false;
			}
			foreach (AnimationState s in states) if (s != state) { s.enabled = false; s.time = 0f; }
			state.enabled = true;
			return true;
		}
		// No blending here: a cross-fade is a Play.
		public void CrossFade (string animation) { Play(animation); }
		public void CrossFade (string animation, float fadeLength) { Play(animation); }
		public void Stop () { foreach (AnimationState s in states) { s.enabled = false; s.time = 0f; } }
		public void Stop (string name) { AnimationState s = this[name]; if (s != null) { s.enabled = false; s.time = 0f; } }

		void OnEnable () { if (playAutomatically && default_clip != null && !isPlaying) Play(); }
	}
}
