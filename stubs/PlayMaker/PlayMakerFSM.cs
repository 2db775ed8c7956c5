// Stand-in for PlayMaker's PlayMakerFSM component: holds one Fsm and runs its entered actions each frame. Its graph, as a
// prefab holds it: the states (each a list of actions and the events that lead on to other states) and the start state.
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
	Fsm fsm;

	public string startState;
	public List<FsmState> states = new List<FsmState>();

	public Fsm Fsm => fsm ??= new Fsm(this);

	public void SendEvent(string eventName) => Fsm.Event(eventName);

	void Start()
	{
		if (!string.IsNullOrEmpty(startState))
			Fsm.Go(startState);
	}

	void Update() => Fsm.Update();
}
