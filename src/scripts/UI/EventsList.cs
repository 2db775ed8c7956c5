/*
 * Every EventsList registers itself in a static list on Awake and records its direct children as
 * event transforms. Static helpers can then find an event by name across all lists, or pick the
 * next online race. GetRandomRace rotates through eligible races with a separate index for each
 * kind. Clearing the current mission also re-enables the home minimap icons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EventsList : MonoBehaviour
{
	public const string pathToSaveLinkPrefabs = "Assets/Resources/RaceObjects/";
	public const string pathToLoadRaceLinks = "RaceObjects/";
	public string savePostfix; // Race
	public bool IgnoreValidation;
	
	internal static List<EventsList> instances = new List<EventsList>();
	static List<string> lastUsedRaces = new List<string>();
	/// <summary>
	/// Start offsets are chosen randomly at load, so the rotation begins at a different race.
	/// </summary>
	static int useIndexRace = mRandom.Range(0, 10);
	static int useIndexParurRace = mRandom.Range(0, 10);
	
	internal List<Transform> evenTransforms = new List<Transform>();
	
	public class EventComplite : MonoBehaviour
	{
		
	}
	
	internal static bool OpenNextMission_OnlyIfPrevComplite
	{
		get
		{
			// Falls back to true when the remote key is absent.
			return RemoteSettings.GetBool("missions_open_next_only_if_complite_prev", true);
		}
	}
	
	void Awake()
	{
		instances.Add(this);
		
		// Only direct children are recorded, not deeper descendants.
		for (var i = 0; i < transform.childCount; i++)
			evenTransforms.Add(transform.GetChild(i));
	}
	
	void OnDestroy()
	{
		instances.Remove(this);
	}
	
	internal static void RemoveCurrentMission()
	{
		if (MissionBase.me)
			Destroy(MissionBase.me.gameObject);
		
		MissionBase.me = null;
		UpdateNowInSomeEventOrMission();
	}
	
	internal static void UpdateNowInSomeEventOrMission()
	{
		bool isMission = MissionBase.me != null;
		
		// Home icons are hidden while a mission exists and shown otherwise.
		for (var i = 0; i < MiniMap_Icon.GlobalHomesImages.Count; i++)
			MiniMap_Icon.GlobalHomesImages[i].enabled = !isMission;
	}
	
	/// <summary>
	/// Returns the first match in registration order. If none matches, it logs an error and returns
	/// null.
	/// </summary>
	public static Transform FindByName(string eventName)
	{
		foreach (EventsList instance in instances)
		{
			foreach (Transform tr in instance.evenTransforms)
				if (tr.name == eventName)
					return tr.transform;
		}
		
		Debug.LogError ("EventsList.FindByName not found, name: " + eventName);
		
		return null;
	}
	
	/// <summary>
	/// Collects child names from lists whose postfix matches the kind. Names already in
	/// lastUsedRaces are skipped, as are children without RaceDirectionPoints and those flagged
	/// dontUseOnline. The stored index then advances by one and wraps to 0, e.g. with 3 candidates
	/// index 2 becomes 0.
	/// </summary>
	public static string GetRandomRace(bool isParkurRace)
	{
		List<string> _races = new List<string>(); // list event Trasses names
		string needPostfix = isParkurRace ? "Parkurs" : "NetRace";
		
		for (var i = 0; i < instances.Count; i++)
		{
			EventsList instance = instances[i];
			if (instance.savePostfix != needPostfix)
				continue;
			
			foreach (Transform tr in instance.evenTransforms)
			{
				if (nHelp.isExists (lastUsedRaces, tr.name))
					continue;
				
				RaceDirectionPoints director = tr.GetComponent<RaceDirectionPoints>();
				if (director && !director.dontUseOnline)
					_races.Add(tr.name);
			}
		}
		
		int useIndex = isParkurRace ? useIndexParurRace : useIndexRace;
		
		useIndex++;
		
		if (useIndex >= _races.Count)
			useIndex = 0;
		
		string raceName = _races[useIndex];
		
		if (isParkurRace)
		{
			useIndexParurRace = useIndex;
			
			return raceName;
		}
		
		useIndexRace = useIndex;
		
		return raceName;
	}
}
