// Unity's persistent listener: a call that scene data binds to a UnityEvent (a target object and its
// method by name). It is part of the object, so each instance of a prefab calls its own copy of the target.
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;

class EventBinding : MonoBehaviour
{
	public Component source;
	public string eventName;
	public Object target;
	public string method;
	public Object objectArg;	// the argument, where the method takes one: an object, or a bool
	public bool boolArg;

	void Awake()
	{
		var ev = (UnityEvent)source.GetType().GetField(eventName).GetValue(source);
		ev.AddListener(Call);
	}

	void Call()
	{
		var m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		var p = m.GetParameters();
		m.Invoke(target, p.Length == 0 ? null : new[] { p[0].ParameterType == typeof(bool) ? boolArg : (object)objectArg });
	}
}
