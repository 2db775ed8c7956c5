// Stand-in for PlayMaker's FsmStateAction: the base of the project's own actions, run by Fsm.Enter.
using System.Collections;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public abstract class FsmStateAction
	{
		internal Fsm fsm;

		public bool Finished { get; internal set; }
		public GameObject Owner => fsm?.Owner.gameObject;

		public virtual void Reset() { }
		public virtual void OnEnter() { }
		public virtual void OnUpdate() { }
		public virtual void OnExit() { }

		public void Finish()
		{
			if (Finished) return;
			Finished = true;
			fsm?.CheckFinished();
		}

		public Coroutine StartCoroutine(IEnumerator routine) => fsm.Owner.StartCoroutine(routine);
	}
}
