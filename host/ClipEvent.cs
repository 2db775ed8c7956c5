// Unity's animation event: the clip that an object's animator plays calls a method of the object's scripts at
// a time of the clip (the stand-in animator plays no clips). The clip starts when the object is shown, or, where
// it is given its state, each time the object's animator enters that state.
using UnityEngine;

class ClipEvent : MonoBehaviour
{
	public float time;
	public string method;
	// The clip's state: entered while each parameter named has its value (an int, or a bool as 1), as "Car=10", or
	// has not ("Fight_Anim!=0"), and while the animator plays the state named (as "Jump_Low"); entered anew when a
	// value changes, left when one no longer holds, or, if the clip plays to its end once entered (toEnd), after the event.
	public string[] state = new string[0];
	public bool toEnd;
	float start;
	bool on, sent;
	string entered;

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
			string at = At();
			if (at != null && at != entered)
			{
				on = true;
				sent = false;
				start = Time.time;
			}
			else if (at == null && on && (!toEnd || sent))
				on = false;
			if (!on || at != null)
				entered = at;
		}
		if (!on || sent || Time.time - start < time)
			return;
		sent = true;
		if (state.Length == 0)
			enabled = false;
		gameObject.SendMessage(method, null, SendMessageOptions.RequireReceiver);
	}

	// The state's parameters' values, or null when the animator is not in the state.
	string At()
	{
		var animator = GetComponent<Animator>();
		string at = "";
		foreach (var s in state)
		{
			var p = s.Split('=');
			if (p.Length == 1)
			{
				if (!animator.GetCurrentAnimatorStateInfo(0).IsName(s))
					return null;
				continue;
			}
			int v = animator.GetInteger(p[0].TrimEnd('!'));
			if (p[0].EndsWith("!") == (v == int.Parse(p[1])))
				return null;
			at += v + ";";
		}
		return at;
	}
}
