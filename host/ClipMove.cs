// Unity's animated bones, for the one clip whose motion the game reads back: the human's getting out of a car
// (PlayerInCar's state "Car" StartCarExit) carries the hips out through the door, to the seat's side (the bool
// car_sit_right), over the clip's time; PlayerControl puts the body where the hips are, so the player stands
// beside the car when the clip ends. Out of that state the hips are back in their place.
using UnityEngine;

class ClipMove : MonoBehaviour
{
	public Transform hips;
	public float time = 2.5f;
	public float side = 1.2f;
	Vector3 rest;
	float start;
	bool on;

	void Awake()
	{
		rest = hips.localPosition;
	}

	void Update()
	{
		var animator = GetComponent<Animator>();
		bool exit = animator.GetInteger("Car") == (int)PlayerInCar.CarState.StartCarExit;
		if (exit && !on)
			start = Time.time;
		on = exit;
		float x = on ? Mathf.Clamp01((Time.time - start) / time) * side * (animator.GetBool("car_sit_right") ? 1 : -1) : 0;
		hips.localPosition = rest + new Vector3(x, 0, 0);
	}
}
