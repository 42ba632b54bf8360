// Stand-in for UnityEngine.Application: levels, data folders, quit and URLs.
namespace UnityEngine {
	public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, LinuxPlayer = 13 }

	public static class Application {
		public static string loadedLevelName { get; internal set; }
		public static int loadedLevel { get; internal set; }
		public static string persistentDataPath { get; internal set; }
		public static string streamingAssetsPath { get; internal set; }
		/// <summary>
		/// platform is always LinuxPlayer here, whereas Unity reports the platform that is actually
		/// running.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

		public static void LoadLevel (string name) { Engine.LoadLevel(name); }
		public static void LoadLevel (int index) { Engine.LoadLevel(index); }
		public static bool CanStreamedLevelBeLoaded (string levelName) { return Engine.HasLevel(levelName); }
		public static void Quit () { Engine.quitRequested = true; Debug.Log("Application.Quit"); }
		public static void OpenURL (string url) { Debug.Log("OpenURL " + url); }
	}
}
