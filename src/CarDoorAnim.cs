/*
 * Drives a pooled door animation. `Init` binds a car and a door transform and sets the animator's
 * enter or exit flag. `Update` keeps the prefab on the car and passes the animated door rotation
 * to the pivot helper. `CanDisable` clears the flags, returns the object to its cache and restores
 * the door's original rotation.
 */
using UnityEngine;

/// <summary>
/// Префаб анимации открытия и закрытия двери.
/// </summary>
public class CarDoorAnim : MonoBehaviour
{

	public	Transform		door;
	public	AudioSource		openSound, closeSound;

	RotateOverPivot rot = new RotateOverPivot();

	Transform initCar, initDoor;
	Animator animator;
	internal CachObj.Item cachItem;

	void Awake()
	{
		animator = GetComponent<Animator>();
	}

	public void Init(Vector3 pos, Transform setDoor, Transform car, bool isEnter)
	{
		initCar = car;
		initDoor = setDoor;
		rot.Init(initDoor, car, pos);
		animator.SetBool("isEnter", isEnter);
		animator.SetBool("isExit", !isEnter);
	}

	public void CanDisable()
	{
		animator.SetBool("isEnter", false);
		animator.SetBool("isExit", false);
		if(cachItem != null)
			cachItem.ReturnToCach();
		if (initDoor)
			initDoor.localRotation = rot.initRot;
		initDoor = initCar = null;
		rot.Reset();
	}

	void Update()
	{
		if (initCar)
		{
			transform.position = initCar.position;
			// The animated `door` transform drives the pivot rotation of the real door each frame.
			rot.localRotation = door.localRotation;
		}
	}

	public void OpenDoor()
	{
		openSound.Play();
	}

	public void CloseDoor()
	{
		closeSound.Play();
	}
}
