// Stand-in for UnityEngine.Events' UnityEvent and UnityAction: listeners added in code, invoked for real.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	[Serializable]
	public class UnityEvent
	{
		readonly List<UnityAction> calls = new List<UnityAction>();

		public void AddListener(UnityAction call) => calls.Add(call);
		public void RemoveListener(UnityAction call) => calls.Remove(call);
		public void RemoveAllListeners() => calls.Clear();
		// Calls every listener in order; a listener added or removed during the call waits for the next one.
		public void Invoke()
		{
			foreach (var call in calls.ToArray()) call();
		}
	}
}
