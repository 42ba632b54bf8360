// Stand-in for UnityEngine.WWW: no network; every request goes to the licence-server stand-in, which refuses.
using System.Net;

namespace UnityEngine {
	public class WWW {
		readonly string answer;

		public WWW (string url) { answer = LicenceServer.Answer(url); }

		public bool isDone { get { return true; } }
		public string error { get { return null; } }
		public string text { get { return answer; } }

		public static string EscapeURL (string s) { return WebUtility.UrlEncode(s); }
	}
}
