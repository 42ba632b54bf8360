// Stand-in for UnityEngine.AudioListener, AudioSettings and AudioSpeakerMode: the listener and the global audio settings, held as values.
namespace UnityEngine {
	public enum AudioSpeakerMode { Raw = 0, Mono = 1, Stereo = 2, Quad = 3, Surround = 4, Mode5point1 = 5, Mode7point1 = 6, Prologic = 7 }

	public class AudioListener : Behaviour {
		public static float volume = 1f;
		static AudioListener () { Engine.Resetting += () => volume = 1f; }
	}

	public static class AudioSettings {
		public static AudioSpeakerMode speakerMode = AudioSpeakerMode.Stereo;
		static AudioSettings () { Engine.Resetting += () => speakerMode = AudioSpeakerMode.Stereo; }
	}
}
