// Stand-in for Unity's UnitySynchronizationContext: an await begun on the player loop's thread resumes on that thread,
// in the frame after it was posted, after Update (as Unity runs its delayed tasks).
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
	sealed class MainThreadContext : SynchronizationContext
	{
		internal static readonly MainThreadContext me = new MainThreadContext();
		readonly Queue<(SendOrPostCallback call, object state)> queue = new Queue<(SendOrPostCallback, object)>();

		public override void Post(SendOrPostCallback d, object state)
		{
			lock (queue) queue.Enqueue((d, state));
		}

		public override SynchronizationContext CreateCopy() => this;

		// Runs what was posted before this call (the loop's thread takes this context at each frame's start).
		internal void Run()
		{
			int n;
			lock (queue) n = queue.Count;
			while (n-- > 0)
			{
				(SendOrPostCallback call, object state) item;
				lock (queue) item = queue.Dequeue();
				try { item.call(item.state); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}

		internal void Clear()
		{
			lock (queue) queue.Clear();
		}
	}
}
