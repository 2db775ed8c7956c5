// Stand-in for PlayMaker's FsmState and FsmTransition: a state's actions, and on which event the graph goes to which state.
using System;
using System.Collections.Generic;

namespace HutongGames.PlayMaker
{
	[Serializable]
	public class FsmState
	{
		public string name;
		public List<FsmStateAction> actions = new List<FsmStateAction>();
		public List<FsmTransition> transitions = new List<FsmTransition>();
	}

	[Serializable]
	public class FsmTransition
	{
		public string fsmEvent;
		public string toState;
	}
}
