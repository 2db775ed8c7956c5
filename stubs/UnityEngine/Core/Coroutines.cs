// Stand-in for UnityEngine's coroutine objects and yield instructions (run by EngineLoop).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitFor;      // what the routine last yielded
		internal float until;         // WaitForSeconds: Time.time to resume at
		internal int frame;           // resumes no earlier than this frame
		internal bool done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	// A load in progress (scene loads; web requests derive from it). Done when isDone turns true.
	public class AsyncOperation : YieldInstruction
	{
		internal bool finished;
		internal float prog;

		public bool isDone => finished;
		public float progress => prog;
		internal void Finish()
		{
			finished = true;
			prog = 1f;
		}
	}
}
