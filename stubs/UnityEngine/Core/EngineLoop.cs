// Not in Unity: the player loop of the stand-in engine, the handle that the host and tests drive it by.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineLoop
	{
		public static event Action<float> FixedStepped;
		public static event Action FrameEnded;
		// Set by the host: lays the root objects of a scene by its name (false or null: an empty scene).
		public static Func<string, bool> LayScene;
		// The scenes in the build, by build index (set by the host); others cannot be loaded. Empty: any name loads.
		public static List<string> SceneNames = new List<string>();
		// Set by the host: the player is a development build (Debug.isDebugBuild).
		public static bool DevelopmentBuild;

		internal static int assetDepth;
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<MonoBehaviour> pendingStarts = new List<MonoBehaviour>();
		internal static readonly List<Object> pendingDestroys = new List<Object>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		public static void Frames(int n)
		{
			for (int i = 0; i < n; i++) Frame();
		}

		public static void Frame()
		{
			if (System.Threading.SynchronizationContext.Current != MainThreadContext.me)
				System.Threading.SynchronizationContext.SetSynchronizationContext(MainThreadContext.me);
			SceneManager.LoadPending();
			Time.Advance();
			RunStarts();
			if (Time.timeScale > 0f)
			{
				Broadcast("FixedUpdate");
				try { FixedStepped?.Invoke(Time.deltaTime); }
				catch (Exception e) { Debug.LogException(e); }
			}
			RunStarts();
			Broadcast("Update");
			MainThreadContext.me.Run();
			Resume(false);
			Broadcast("LateUpdate");
			Camera.RenderAll();
			Broadcast("OnGUI");
			Resume(true);
			while (pendingDestroys.Count > 0)	// what an OnDestroy destroys goes too, in the same frame
			{
				var destroys = pendingDestroys.ToArray();
				pendingDestroys.Clear();
				foreach (var obj in destroys) if (!(obj is GameObject)) Object.DestroyNow(obj);
				GameObject.DestroyTrees(destroys.OfType<GameObject>().ToList());
			}
			try { FrameEnded?.Invoke(); }
			catch (Exception e) { Debug.LogException(e); }
		}

		// Destroys every live object, and the assets that a scene laid, and forgets pending work; the prefabs that
		// Resources loaded stay. Time starts again.
		public static void Reset()
		{
			var loaded = Resources.Loaded();
			GameObject.DestroyTrees(GameObject.all.Where(go => go.transform.parent == null && !loaded.Contains(go)).ToList());
			pendingStarts.Clear();
			pendingDestroys.Clear();
			foreach (var c in coroutines) c.done = true;
			coroutines.Clear();
			MainThreadContext.me.Clear();
			SceneManager.Reset();
			Time.Reset();
			Input.Reset();
			assetDepth = 0;
		}

		// GameObjects made inside the scope are assets: in no scene, sent no messages, found by no Find.
		public static IDisposable AssetScope()
		{
			assetDepth++;
			return new Scope();
		}
		sealed class Scope : IDisposable
		{
			bool closed;
			public void Dispose() { if (!closed) { closed = true; assetDepth--; } }
		}

		// Calls a message (OnApplicationPause, OnApplicationFocus, OnApplicationQuit...) on every active behaviour.
		public static void SendMessageToAll(string method, object arg = null)
		{
			foreach (var mb in behaviours.ToArray())
				if (mb.running) Call(mb, method, arg);
		}

		static void RunStarts()
		{
			while (pendingStarts.Count > 0)
			{
				var mb = pendingStarts[0];
				pendingStarts.RemoveAt(0);
				mb.startQueued = false;
				if (mb.destroyed || mb.started) continue;
				if (!mb.running) continue;
				mb.started = true;
				Call(mb, "Start", null);
			}
		}

		static void Broadcast(string message)
		{
			foreach (var mb in behaviours.ToArray())
				if (mb.running && mb.started && Method(mb.GetType(), message) != null) Call(mb, message, null);
		}

		// ---- messages ----
		// A message method by name: private, protected or public, declared on the type or a base (cached).
		internal static MethodInfo Method(Type type, string name)
		{
			if (methods.TryGetValue((type, name), out var m)) return m;
			for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (mi.Name == name && mi.GetParameters().Length <= 1 && !mi.IsGenericMethodDefinition) { m = mi; break; }
			return methods[(type, name)] = m;
		}

		// Calls the message if the behaviour has it (exceptions are logged); an IEnumerator result runs as a coroutine.
		internal static bool Call(MonoBehaviour mb, string name, object arg)
		{
			var m = Method(mb.GetType(), name);
			if (m == null) return false;
			var ps = m.GetParameters();
			if (ps.Length == 1 && arg == null && ps[0].ParameterType.IsValueType) return true;
			try
			{
				var r = m.Invoke(mb, ps.Length == 0 ? null : new[] { arg });
				if (r is IEnumerator e && !mb.destroyed) StartCoroutine(mb, e);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			catch (ArgumentException e) { Debug.LogException(e); }
			return true;
		}

		internal static void Error(string message) => Debug.LogError(message);

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
		{
			if (routine == null) return null;
			if (mb.destroyed || !mb.go.live)
			{
				Error("Coroutine couldn't be started because the game object '" + mb.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = mb };
			co.stack.Push(routine);
			coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour mb, Predicate<Coroutine> which)
		{
			if (coroutines.Count == 0) return;
			foreach (var co in coroutines.ToArray())
				if (ReferenceEquals(co.owner, mb) && which(co)) End(co);
		}

		static void End(Coroutine co)
		{
			co.done = true;
			coroutines.Remove(co);
		}

		// Runs the routine until it yields something to wait for, or ends. Nested IEnumerators run inside it.
		static void Step(Coroutine co)
		{
			while (!co.done)
			{
				var top = co.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); End(co); return; }
				if (co.done) return;
				if (!more)
				{
					co.stack.Pop();
					if (co.stack.Count > 0) continue;
					End(co);
					foreach (var other in coroutines.ToArray()) if (other.waitFor == co && !other.done) Step(other);
					return;
				}
				var y = top.Current;
				if (y is IEnumerator inner) { co.stack.Push(inner); continue; }
				co.waitFor = y;
				co.frame = Time.frameCount + 1;
				if (y is WaitForSeconds w) { co.until = Time.time + w.seconds; co.frame = Time.frameCount; }
				return;
			}
		}

		// Resumes the coroutines whose wait is over: after Update, or at the end of the frame.
		static void Resume(bool endOfFrame)
		{
			foreach (var co in coroutines.ToArray())
			{
				if (co.done) continue;
				if (co.owner.destroyed || !co.owner.go.live) { End(co); continue; }
				bool ready = co.waitFor switch
				{
					WaitForEndOfFrame _ => endOfFrame,
					WaitForSeconds _ => !endOfFrame && Time.time >= co.until && Time.frameCount > co.frame,
					Coroutine c => !endOfFrame && c.done,
					AsyncOperation a => !endOfFrame && a.isDone,
					_ => !endOfFrame && Time.frameCount >= co.frame,
				};
				if (ready) Step(co);
			}
		}

		// Forgets a destroyed behaviour's pending work.
		internal static void Drop(MonoBehaviour mb)
		{
			StopCoroutines(mb, c => true);
			behaviours.Remove(mb);
			pendingStarts.Remove(mb);
		}
	}
}
