/*
 * Debug panel for testing memory. Its buttons can activate the map and traffic roots, unload
 * unused assets and run the garbage collector, and spawn or remove test cars and people near the
 * first user. Objects it spawns are flagged holdNotBackToCach and kept in lists. Each pair of
 * Create and Remove buttons shares one rectangle, and only one of the two is drawn, depending on
 * whether its list is empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Test_Memory : MonoBehaviour
{
	public GameObject map;

	public GameObject traffic;

	public GameObject events;

	private List<TrafficItem> createdPlayers = new List<TrafficItem>();

	private List<TrafficItem> createdCars = new List<TrafficItem>();

	private void OnGUI()
	{
		Rect position = new Rect(500f, 100f, 300f, 50f);
		// The button appears only while the object is inactive, so it disappears after one click.
		if (map && !map.gameObject.activeSelf && GUI.Button(position, "Ebable Map"))
		{
			map.gameObject.SetActive(value: true);
		}
		position = new Rect(500f, 150f, 300f, 50f);
		if (traffic && !traffic.gameObject.activeSelf && GUI.Button(position, "Ebable Traffic"))
		{
			traffic.gameObject.SetActive(value: true);
		}
		position = new Rect(500f, 200f, 300f, 50f);
		if (GUI.Button(position, "Remove Caches"))
		{
			Settings.UnloadAllUnused(true, true);
			GC.Collect();
		}
		position = new Rect(500f, 280f, 300f, 50f);
		if (nHelp.isEmpty(createdPlayers) && GUI.Button(position, "Create Users"))
		{
			CreateUsers();
		}
		position = new Rect(500f, 280f, 300f, 50f);
		if (nHelp.NotEmpty(createdPlayers) && GUI.Button(position, "Remove Users " + createdPlayers.Count))
		{
			RemoveUsers();
		}
		position = new Rect(200f, 280f, 280f, 50f);
		if (nHelp.isEmpty(createdCars) && GUI.Button(position, "Create Cars"))
		{
			CreateCars();
		}
		position = new Rect(200f, 280f, 280f, 50f);
		if (nHelp.NotEmpty(createdCars) && GUI.Button(position, "Remove Cars " + createdCars.Count))
		{
			RemoveCars();
		}
		position = new Rect(500f, Screen.height - 80, 300f, 50f);
		if (!Ads.adsWasDisabled && GUI.Button(position, "RemoveAds"))
		{
			Ads.SetRemoved(setRemoved: true);
		}
	}

	private void CreateCars()
	{
		// Spawns one of each car in the Car array, in a row in front of the user and turned 90°
		// sideways. The first gap is 4 when the user is in a car and 2 otherwise, and each car
		// adds 2.5. For example, car 2 seen from a car stands 9 units ahead.
		Control currentOrParent = InputControl.firstUser.currentOrParent;
		ControlArray controlArray = ControlArray.byType(ControlArray.Type.Car);
		for (int i = 0; i < controlArray.controls.Count; i++)
		{
			TrafficItem orCreateByName = controlArray.GetOrCreateByName(controlArray.controls[i].name);
			// Raises each car by its own buttomY offset.
			float buttomY = (orCreateByName.control as CarControl).buttomY;
			orCreateByName.control.SetPosAndRot(currentOrParent.body_pos + currentOrParent.body_rot * new Vector3(0f, buttomY, ((!(currentOrParent is CarControl)) ? 2 : 4) + i * 2.5f), currentOrParent.body_rot * Quaternion.Euler(0f, 90f, 0f));
			orCreateByName.holdNotBackToCach = true;
			createdCars.Add(orCreateByName);
		}
	}

	private void RemoveCars()
	{
		foreach (TrafficItem createdCar in createdCars)
		{
			// Cars that still have child controls are left enabled. The list is cleared in any
			// case.
			if (nHelp.isEmpty(createdCar.control.child_controls))
			{
				createdCar.enabled = false;
			}
		}
		createdCars.Clear();
	}

	private void CreateUsers()
	{
		Control currentOrParent = InputControl.firstUser.currentOrParent;
		// Places 50 "Male" characters in a line from 1 to 50 units in front of the user, each with
		// a random look.
		for (int i = 0; i < 50; i++)
		{
			TrafficItem orCreateByName = ControlArray.byType(ControlArray.Type.Human).GetOrCreateByName("Male");
			orCreateByName.control.GetComponent<PlayerSaveLoad>().RandomView(PlayerSkins.Sex.Count);
			orCreateByName.control.SetPosAndRot(currentOrParent.body_pos + currentOrParent.body_rot * new Vector3(0f, 0f, 1 + i), Quaternion.identity);
			orCreateByName.holdNotBackToCach = true;
			createdPlayers.Add(orCreateByName);
		}
	}

	private void RemoveUsers()
	{
		foreach (TrafficItem createdPlayer in createdPlayers)
		{
			createdPlayer.enabled = false;
		}
		createdPlayers.Clear();
	}
}
