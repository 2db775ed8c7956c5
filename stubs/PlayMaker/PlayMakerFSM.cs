// Stand-in for PlayMaker's PlayMakerFSM component: holds one Fsm and runs its entered actions each frame.
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
	Fsm fsm;

	public Fsm Fsm => fsm ??= new Fsm(this);

	public void SendEvent(string eventName) => Fsm.Event(eventName);

	void Update() => Fsm.Update();
}
