// Stand-in for the game's licence/activation web server (serial.php): every request is refused with a text that no check of the game accepts.
using System.Collections.Generic;

namespace UnityEngine {
	public static class LicenceServer {
		public const string refusal = "refused";
		static readonly List<string> urls = new List<string>();

		static LicenceServer () { Engine.Resetting += urls.Clear; }

		// The URLs asked so far (since the last Engine.Reset).
		public static IReadOnlyList<string> requests { get { return urls; } }

		internal static string Answer (string url) {
			urls.Add(url);
			return refusal;
		}
	}
}
