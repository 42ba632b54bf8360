// Stand-in for UnityEngine's coroutine handles and yield instructions.
using System.Collections;

namespace UnityEngine {
	public class YieldInstruction {}

	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string method;
		internal bool done;
		internal int wait_kind;
		internal int resume_frame;
		internal float resume_time;
		internal Coroutine wait_for;
		internal WWW wait_www;
	}

	public sealed class WaitForSeconds : YieldInstruction {
		internal float seconds;
		public WaitForSeconds (float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction {}

	public sealed class WaitForFixedUpdate : YieldInstruction {}
}
