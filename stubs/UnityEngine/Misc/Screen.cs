// Stand-in for UnityEngine.Screen and Resolution: the window size (1280x720 until SetResolution changes it) and cursor settings, held as values.
namespace UnityEngine {
	public struct Resolution {
		public int width;
		public int height;
		public int refreshRate;
	}

	public static class Screen {
		static int screen_width, screen_height;
		public static bool fullScreen;
		public static bool lockCursor;
		public static bool showCursor;

		static Screen () { Defaults(); Engine.Resetting += Defaults; }
		static void Defaults () {
			screen_width = 1280; screen_height = 720;
			fullScreen = false; lockCursor = false; showCursor = true;
		}

		public static int width { get { return screen_width; } }
		public static int height { get { return screen_height; } }
		// The host sets the window size through SetResolution, as a player would.
		public static void SetResolution (int width, int height, bool fullscreen, int preferredRefreshRate = 0) {
			if (width <= 0 || height <= 0) return;
			screen_width = width; screen_height = height; fullScreen = fullscreen;
		}
		public static Resolution currentResolution {
			get { return new Resolution { width = screen_width, height = screen_height, refreshRate = 60 }; }
		}
		// The modes a common desktop display offers, smallest first.
		public static Resolution[] resolutions {
			get {
				int[,] modes = { { 800, 600 }, { 1024, 768 }, { 1280, 720 }, { 1280, 800 }, { 1280, 1024 }, { 1366, 768 }, { 1440, 900 }, { 1600, 900 }, { 1680, 1050 }, { 1920, 1080 } };
				Resolution[] list = new Resolution[modes.GetLength(0)];
				for (int i = 0; i < list.Length; i++) list[i] = new Resolution { width = modes[i, 0], height = modes[i, 1], refreshRate = 60 };
				return list;
			}
		}
	}
}
