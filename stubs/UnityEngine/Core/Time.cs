// Stand-in for UnityEngine.Time: the clock the frame loop advances.
namespace UnityEngine {
	public static class Time {
		static float clock, delta, real;
		static int frames;
		internal static float fixed_time, level_load_time;
		internal static bool in_fixed;

		public static float time { get { return in_fixed ? fixed_time : clock; } }
		public static float deltaTime { get { return in_fixed ? fixedDeltaTime : delta; } }
		public static float fixedDeltaTime { get; set; }
		public static float timeScale { get; set; }
		public static int frameCount { get { return frames; } }
		public static float realtimeSinceStartup { get { return real; } }
		public static float timeSinceLevelLoad { get { return clock - level_load_time; } }

		static Time () { ResetClock(); }
		internal static void ResetClock () {
			clock = delta = real = fixed_time = level_load_time = 0f;
			frames = 0; in_fixed = false;
			fixedDeltaTime = 0.02f; timeScale = 1f;
		}
		internal static void Advance (float dt) {
			delta = dt * timeScale;
			clock += delta;
			// Real time moves only by each dt passed in, not by the wall clock as in Unity.
			real += dt;
			frames++;
		}
	}
}
