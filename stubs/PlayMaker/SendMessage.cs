// Stand-in for PlayMaker's built-in SendMessage action: calls a method by name on an object (the FSM's own by default),
// with no parameter or one int, float or string, then finishes.
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	public class SendMessage : FsmStateAction
	{
		public GameObject gameObject;
		public string functionName;
		public string parameterType = "None";
		public int intParameter;
		public float floatParameter;
		public string stringParameter;

		public override void OnEnter()
		{
			var target = gameObject ? gameObject : Owner;
			object arg = parameterType == "int" ? intParameter : parameterType == "float" ? floatParameter : parameterType == "string" ? (object)stringParameter : null;
			target.SendMessage(functionName, arg, SendMessageOptions.RequireReceiver);
			Finish();
		}
	}
}
