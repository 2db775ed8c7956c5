/*
 * Marker trigger in front of a garage. In single-player mode it opens the car-selection menu for
 * its door when the first user's current control enters. The static items list lets
 * OnlineOfflineWasChanget and CheckCanPutCarInGarageG reach every enabled marker.
 */
using System.Collections.Generic;
using UnityEngine;


 public class GarageDoorSphere : MonoBehaviour {
	internal InputControl userEnter;
	
	public GarageDoor door;
	
	public GameObject viewObj;
	
	static List<GarageDoorSphere> items = new List<GarageDoorSphere>();
	
	internal static void OnlineOfflineWasChanget() {
		foreach (GarageDoorSphere soft in items) {
			soft.UpVisible();
		}
	}
	
	void OnEnable() {
		items.Add(this);
		// Enabling the marker locks its door.
		door.SetClosed(true);
		UpVisible();
		CheckCanPutCarInGarage();
	}
	
	void OnDisable() {
		items.Remove(this);
		userEnter = null;
	}
	
	void OnTriggerEnter(Collider col) {
		// Entries are ignored while a user is already recorded, while the door is open, or outside
		// single mode.
		if (userEnter || door.isOpendedNow || NetManager.isSingleMode == false)
			return;
		Control control = hPhysics.tryFindControl( col);
		if ( !control )
			return;
		InputControl user = InputControl.GetFirstUser();
		if ( user.current == control ) {
			userEnter = user;
			UpVisible();
			// The menu is opened showing cars, bound to this door, with its back button ignored.
			MenuEsc menuEsc = MenuEsc.OpenIt().ResetAllShowAs();
			menuEsc.needShowCarsOnStart = true;
			menuEsc.nowSelectCarForGarage = door;
			menuEsc.IgnoreBackButton = true;
		}
	}
	
	internal void UpVisible() {
		// viewObj is shown only when no user is inside, the door is shut and the game is in single
		// mode.
		viewObj.gameObject.SetActive(!userEnter && !door.isOpendedNow && NetManager.isSingleMode);
	}
	
	void OnTriggerExit(Collider col) {
		if (!userEnter)
			return;
		Control control = hPhysics.tryFindControl( col);
		if ( !control )
			return;
		if ( userEnter.current == control ) {
			userEnter = null;
			UpVisible();
			Debug.Log("User Leave------");
		}
	}
	
	internal static void CheckCanPutCarInGarageG() {
		for (int i=0; i<items.Count; i++) {
			GarageDoorSphere sphere = items[i];
			if ( sphere ) {
				sphere.CheckCanPutCarInGarage();
			}
		}
	}
	
	internal void CheckCanPutCarInGarage() {
	}
}
