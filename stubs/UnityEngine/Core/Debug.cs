// Stand-in for UnityEngine.Debug: log lines go to Engine.log; drawing calls only hold nothing.
namespace UnityEngine {
	public static class Debug {
		public static void Log (object message) { Write(message == null ? "Null" : message.ToString()); }
		public static void Log (object message, Object context) { Log(message); }
		/// <summary>
		/// Here warnings and errors get a text prefix, whereas Unity logs the message unchanged
		/// under a warning or error log type.
		/// </summary>
		public static void LogWarning (object message) { Write("Warning: " + message); }
		public static void LogWarning (object message, Object context) { LogWarning(message); }
		public static void LogError (object message) { Write("Error: " + message); }
		public static void LogError (object message, Object context) { LogError(message); }
		public static void LogException (System.Exception exception) { Engine.LogException(exception); }
		public static void DrawLine (Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f) {}
		public static void DrawRay (Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0f) {}
		static void Write (string line) { Engine.WriteLog(line); }
	}
}
