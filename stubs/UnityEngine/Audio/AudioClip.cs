// Stand-in for UnityEngine.AudioClip: a named sound with a length and no samples.
namespace UnityEngine {
	public sealed class AudioClip : Object {
		int sample_count, sample_rate = 44100;

		public float length { get { return sample_rate <= 0 ? 0f : (float)sample_count / sample_rate; } }

		public static AudioClip Create (string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream) {
			AudioClip c = new AudioClip();
			c.name = name;
			c.sample_count = lengthSamples; c.sample_rate = frequency;
			return c;
		}
	}
}
