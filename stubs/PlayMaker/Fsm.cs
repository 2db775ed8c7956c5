// Stand-in for PlayMaker's Fsm: keeps the events sent to it and follows its owner's graph (the state's transition on
// that event); a test may also enter states made of the project's actions.
using System.Collections.Generic;

namespace HutongGames.PlayMaker
{
	public class Fsm
	{
		public readonly PlayMakerFSM Owner;
		// Every event sent to this FSM, in order (the graphs that would react are scene data and are not written).
		public readonly List<string> Events = new List<string>();
		readonly List<FsmStateAction> active = new List<FsmStateAction>();
		bool entering;

		public Fsm(PlayMakerFSM owner) { Owner = owner; }

		// The graph's current state (null when it has none).
		public FsmState ActiveState { get; private set; }

		public void Event(string eventName)
		{
			Events.Add(eventName);
			var to = ActiveState?.transitions.Find(t => t.fsmEvent == eventName);
			if (to != null)
				Go(to.toState);
		}

		// Goes to the graph's state of that name: leaves the current one and enters it.
		public void Go(string stateName)
		{
			var state = Owner.states.Find(s => s.name == stateName);
			ActiveState = state;
			Enter(state.actions.ToArray());
		}

		// Leaves the current state, then enters one made of these actions (OnEnter each); "FINISHED" is sent when all finish.
		public void Enter(params FsmStateAction[] actions)
		{
			Exit();
			entering = true;
			foreach (var a in actions)
			{
				active.Add(a);
				a.fsm = this;
				a.Finished = false;
				a.OnEnter();
			}
			entering = false;
			CheckFinished();
		}

		// Leaves the current state: OnExit on each of its actions.
		public void Exit()
		{
			var was = active.ToArray();
			active.Clear();
			foreach (var a in was) a.OnExit();
		}

		internal void Update()
		{
			foreach (var a in active.ToArray())
				if (!a.Finished && active.Contains(a)) a.OnUpdate();
		}

		internal void CheckFinished()
		{
			if (entering || active.Count == 0) return;
			foreach (var a in active) if (!a.Finished) return;
			Event("FINISHED");
		}
	}
}
