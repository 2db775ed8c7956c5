// Stand-in for UnityEngine's Component, Behaviour and MonoBehaviour (life cycle, coroutines, SendMessage).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject go;

		public GameObject gameObject => go;
		public Transform transform => go?.tr;
		public string tag { get => go.tag; set => go.tag = value; }
		internal override string GetName() => go != null ? go.name : base.GetName();
		internal override void SetName(string value) { if (go != null) go.name = value; else base.SetName(value); }

		public T GetComponent<T>() => go.GetComponent<T>();
		public T[] GetComponents<T>() => go.GetComponents<T>();
		public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => go.GetComponentInParent<T>();

		// Destroy of this one component (not a Transform): OnDisable, OnDestroy, then gone.
		internal void DestroyComponent()
		{
			if (this is Behaviour b && b.running) { b.running = false; if (this is MonoBehaviour m0) EngineLoop.Call(m0, "OnDisable", null); }
			if (this is MonoBehaviour mb && mb.awoken) EngineLoop.Call(mb, "OnDestroy", null);
			go?.components.Remove(this);
			Forget();
		}

		// Marks the component destroyed and drops the engine's pending work for it.
		internal void Forget()
		{
			if (this is MonoBehaviour mb) EngineLoop.Drop(mb);
			destroyed = true;
		}
	}

	public class Behaviour : Component
	{
		bool enabledFlag = true;
		internal bool running;

		public bool enabled
		{
			get => enabledFlag;
			set { if (enabledFlag == value) return; enabledFlag = value; if (!destroyed && go != null) Refresh(); }
		}
		public bool isActiveAndEnabled => running;
		internal bool enabledQuiet { set => enabledFlag = value; }

		// Calls Awake/OnEnable/OnDisable as the object's state now asks.
		internal virtual void Refresh()
		{
			bool want = enabledFlag && go != null && go.live;
			if (want == running) return;
			running = want;
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started, startQueued;

		public static void print(object message) => Debug.Log(message);

		internal override void Refresh()
		{
			if (destroyed || go == null) return;
			if (!awoken && go.live)
			{
				awoken = true;
				EngineLoop.Call(this, "Awake", null);
				if (destroyed) return;
			}
			bool want = enabled && go.live;
			if (want && !running)
			{
				running = true;
				EngineLoop.Call(this, "OnEnable", null);
				if (!started && !startQueued) { startQueued = true; EngineLoop.pendingStarts.Add(this); }
			}
			else if (!want && running)
			{
				running = false;
				EngineLoop.Call(this, "OnDisable", null);
			}
			if (!destroyed && !go.live) StopAllCoroutines();
		}

		public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine);
		public void StopAllCoroutines() => EngineLoop.StopCoroutines(this, c => true);
	}
}
