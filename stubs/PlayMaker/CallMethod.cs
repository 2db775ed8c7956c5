// Stand-in for PlayMaker's built-in CallMethod action: calls a public method of a component with the given parameters
// (written as text, read as the method's parameter types), then finishes.
using System;
using System.Linq;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	public class CallMethod : FsmStateAction
	{
		public Component behaviour;
		public string methodName;
		public string[] parameters = new string[0];

		public override void OnEnter()
		{
			var method = behaviour.GetType().GetMethods().First(m => m.Name == methodName && m.GetParameters().Length == parameters.Length);
			var args = method.GetParameters().Select((p, i) => Convert.ChangeType(parameters[i], p.ParameterType, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
			method.Invoke(behaviour, args);
			Finish();
		}
	}
}
