/*
 * Runs a garage door that opens while user-driven players stand in its trigger and shuts when they
 * leave. OnEnable restores the door's first-seen pose, resets counters and registers the door in
 * the static arr. Trigger events track entered PlayerControls, and UpEnterCount turns the user
 * count and the closed flag into the animator's open/close bools. Animation events call
 * DoorStartOpen and DoorStartClose for sounds, and DoorFullClosed for clearing the box. Both
 * DoorFullClosed and SetClosed(false) use RemoveInsideCars to disable traffic cars found in the
 * removeWhoInsideBox volume.
 */
using System.Collections.Generic;
using UnityEngine;


 public class GarageDoor : MonoBehaviour {
	public Animator doorAnimator;
	
	public AudioSource openSound, closeSound;
	
	/// <summary>
	/// Registry of enabled doors: OnEnable adds without duplicates, and OnDisable and OnDestroy
	/// remove.
	/// </summary>
	public static List<GarageDoor> arr = new List<GarageDoor>();
	
	public bool closedByDef = true;
	
	internal List<PlayerControl> enteredControls = new List<PlayerControl>();
	
	int enterCount;
	
	public Transform spawnCarPos;
	
	public Transform door;
	
	public GarageDoorSphere sphere;
	
	bool closed;
	
	internal bool isOpendedNow;
	
	void Awake () {
	}
	
	nNode.mTr trWhenCreated;
	
	bool wasInit;
	
	/// <summary>
	/// The first enable captures the door's local pose, and every later enable restores it. A door
	/// disabled mid-animation thus returns to its starting pose, with the animator off until the
	/// next state change.
	/// </summary>
	void OnEnable() {
		if ( wasInit == false ) {
			wasInit = true;
			trWhenCreated.pos = door.localPosition;
			trWhenCreated.rot = door.localRotation;
		}
		door.localPosition = trWhenCreated.pos;
		door.localRotation = trWhenCreated.rot;
		doorAnimator.enabled = false;
		enteredControls.Clear();
		enterCount = 0;
		closed = true;
		isOpendedNow = false;
		sphere.UpVisible();
		nHelp.AddIfNotExits(arr, this);
	}
	
	void OnDisable() {
		arr.Remove(this);
	}
	
	void OnDestroy() {
		OnDisable();
	}
	
	void OnTriggerEnter(Collider col) {
		PlayerControl playerControl = hPhysics.tryFindControl( col) as PlayerControl;
		// The count changes only when AddIfNotExits reports the control as newly added, and on
		// exit only when Remove succeeded. This keeps enter and exit paired per control, and only
		// user-driven players (directly or through a parent) count.
		if ( playerControl && nHelp.AddIfNotExits(enteredControls, playerControl) )
			if ( playerControl ) {
				if ( playerControl.isInputFromUser() || playerControl.isParentInputFromUser() ) {
					UpEnterCount(1);
				}
			}
	}
	
	void OnTriggerExit(Collider col) {
		PlayerControl playerControl = hPhysics.tryFindControl( col) as PlayerControl;
		if ( playerControl && enteredControls.Remove(playerControl) )
			if ( playerControl ) {
				if ( playerControl.isInputFromUser() || playerControl.isParentInputFromUser() ) {
					UpEnterCount(-1);
				}
			}
	}
	
	/// <summary>
	/// Unlocking always clears cars from the box first, even if the state does not change.
	/// UpEnterCount(0) then re-applies the count under the new flag: unlocking with one user inside
	/// opens the door at once.
	/// </summary>
	internal void SetClosed(bool setClosed)  {
		if (!setClosed) {
			RemoveInsideCars();
		}
		if (closed == setClosed)
			return;
		closed = setClosed;
		
		UpEnterCount(0);
	}
	
	/// <summary>
	/// closed only blocks opening. When the count drops to 0 the door shuts and calls
	/// SetClosed(true), which locks it again. That nested call sees no open-state change, so it
	/// stops there.
	/// </summary>
	void UpEnterCount(int addCount) {
		bool wasOpen = isOpendedNow;
		enterCount += addCount;
		if (isOpendedNow && enterCount <= 0 ) {
			isOpendedNow = false;
		}
		if (!isOpendedNow && enterCount>0 && !closed ) {
			isOpendedNow = true;
		}
		Debug.Log("GarageDoor, interCount "+enterCount+" isOpendedNow "+isOpendedNow+" wasOpen "+wasOpen);
		if (isOpendedNow != wasOpen) {
			doorAnimator.enabled = true;
			doorAnimator.SetBool("open", isOpendedNow);
			doorAnimator.SetBool("close", !isOpendedNow);
			if ( !isOpendedNow ) {
				SetClosed(true);
			}
			sphere.UpVisible();
		}
	}
	
	public void DoorStartOpen() {
		openSound.Play();
	}
	
	public void DoorFullOppened() {
	}
	
	public void DoorStartClose() {
		closeSound.Play();
	}
	
	public void DoorFullClosed() {
		RemoveInsideCars();
	}
	public Transform removeWhoInsideBox;
	
	internal void RemoveInsideCars() {
		// A box cast with distance 0 returns the colliders overlapping the box. Half-extents come
		// from the marker's localScale.
		RaycastHit[] hits = Physics.BoxCastAll(removeWhoInsideBox.position, removeWhoInsideBox.localScale*0.5f, Vector3.up, removeWhoInsideBox.rotation, 0);
		// A car may have several colliders, and this list keeps each car from being handled twice.
		List<Control> alreadyRemoved = new List<Control>();
		foreach (RaycastHit hit in hits) {
			Collider col = hit.collider;
			if (col.attachedRigidbody && !col.isTrigger) {
				ControlLink link = col.GetComponent<ControlLink>();
				if ( link && link.control && link.control is CarControl ) {
					if ( !nHelp.isExists(alreadyRemoved, link.control) ) {
						TrafficItem traffic = link.control.GetComponent<TrafficItem>();
						// Cars with holdNotBackToCach set are left alone. For the others, every
						// child control is detached over a copy of the list, then the TrafficItem
						// is disabled.
						if ( traffic.holdNotBackToCach == false ) {
							foreach ( Control child_control in traffic.control.child_controls.ToArray() ) {
								child_control.SetParentControl(null);
							}
							traffic.enabled = false;
							alreadyRemoved.Add(link.control);
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Puts the first user-driven player without a parent found in the box into car, then stops.
	/// </summary>
	internal void PutPlayerInCarIfPlayerInGarage(Control car) {
		RaycastHit[] hits = Physics.BoxCastAll(removeWhoInsideBox.position, removeWhoInsideBox.localScale*0.5f, Vector3.up, removeWhoInsideBox.rotation, 0);
		foreach (RaycastHit hit in hits) {
			Collider col = hit.collider;
			if (col.attachedRigidbody) {
				ControlLink link = col.GetComponent<ControlLink>();
				if ( link && link.control) {
					PlayerControl playerControl = link.control as PlayerControl;
					if ( playerControl && playerControl.isInputFromUser() && !playerControl.parent_control ) {
						playerControl.SetParentControl(car);
						return;
					}
				}
			}
		}
	}
}
