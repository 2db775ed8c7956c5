// Unity's animation event: the clip that an object's animator plays calls a method of the object's scripts at
// a time of the clip (the stand-in animator plays no clips). The clip starts when the object is shown.
using UnityEngine;

class ClipEvent : MonoBehaviour
{
	public float time;
	public string method;
	float start;

	void OnEnable()
	{
		start = Time.time;
	}

	void Update()
	{
		if (Time.time - start < time)
			return;
		enabled = false;
		gameObject.SendMessage(method, null, SendMessageOptions.RequireReceiver);
	}
}
