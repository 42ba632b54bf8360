// Stand-in for UnityEngine.QualitySettings, RenderSettings, FogMode and Gizmos: global render settings held as values; gizmos draw nothing.
namespace UnityEngine {
	public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

	public static class QualitySettings {
		static int level;
		public static float shadowDistance;
		public static int shadowCascades;
		public static int masterTextureLimit;
		public static int vSyncCount;
		public static int antiAliasing;
		public static bool softVegetation;

		static QualitySettings () { SetQualityLevel(5); Engine.Resetting += () => SetQualityLevel(5); }

		// Levels 0..5 (Fastest..Fantastic), each bringing roughly the settings a new Unity project gives it.
		public static void SetQualityLevel (int index, bool applyExpensiveChanges = true) {
			// applyExpensiveChanges is ignored here and every setting is applied at once, whereas
			// Unity can hold back expensive changes such as anti-aliasing when it is false.
			if (index < 0 || index > 5) return;
			level = index;
			shadowDistance = new[] { 15f, 20f, 20f, 40f, 70f, 150f }[index];
			shadowCascades = new[] { 1, 1, 1, 2, 2, 4 }[index];
			masterTextureLimit = index == 0 ? 1 : 0;
			vSyncCount = index >= 3 ? 1 : 0;
			antiAliasing = new[] { 0, 0, 0, 0, 2, 8 }[index];
			softVegetation = index >= 4;
		}
	}

	public static class RenderSettings {
		public static bool fog;
		public static Color fogColor;
		public static FogMode fogMode;
		public static float fogDensity;
		public static float fogStartDistance;
		public static float fogEndDistance;
		public static Color ambientLight;
		public static Material skybox;

		static RenderSettings () { Defaults(); Engine.Resetting += Defaults; }
		static void Defaults () {
			fog = false; fogColor = new Color(0.5f, 0.5f, 0.5f, 1f); fogMode = FogMode.ExponentialSquared;
			fogDensity = 0.01f; fogStartDistance = 0f; fogEndDistance = 300f;
			ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f); skybox = null;
		}
	}

	public static class Gizmos {
		public static Color color = Color.white;
		public static void DrawSphere (Vector3 center, float radius) {}
		public static void DrawWireSphere (Vector3 center, float radius) {}
		public static void DrawWireCube (Vector3 center, Vector3 size) {}
	}
}
