// Unity's animation event: the clip that an object's animator plays calls a method of the object's scripts at
// a time of the clip (the stand-in animator plays no clips). The clip starts when the object is shown, or, where
// it is given its state, each time the object's animator enters that state.
using UnityEngine;

class ClipEvent : MonoBehaviour
{
	public float time;
	public string method;
	// The clip's state: entered while each parameter named has its value (an int, or a bool as 1), as "Car=10";
	// left when one changes, or, if the clip plays to its end once entered (toEnd), after the event.
	public string[] state = new string[0];
	public bool toEnd;
	float start;
	bool on, sent;

	void OnEnable()
	{
		start = Time.time;
		on = state.Length == 0;
		sent = false;
	}

	void Update()
	{
		if (state.Length > 0)
		{
			bool entered = InState();
			if (entered && !on)
			{
				on = true;
				sent = false;
				start = Time.time;
			}
			else if (!entered && on && (!toEnd || sent))
				on = false;
		}
		if (!on || sent || Time.time - start < time)
			return;
		sent = true;
		if (state.Length == 0)
			enabled = false;
		gameObject.SendMessage(method, null, SendMessageOptions.RequireReceiver);
	}

	bool InState()
	{
		var animator = GetComponent<Animator>();
		foreach (var s in state)
		{
			var p = s.Split('=');
			if (animator.GetInteger(p[0]) != int.Parse(p[1]))
				return false;
		}
		return true;
	}
}
