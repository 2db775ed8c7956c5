/*
 * Keeps the list of story events, their completion state and the flow that starts one. EventsData
 * builds EventDataItem entries from UI info, links them into a chain in list order and reads
 * completion from PlayerPrefs, moving older per-category data into a single key. NeedStartEvent
 * only records a start request. Update later validates it and fades the screen, and the
 * StartThisEvent coroutine waits for the fade before EventDataItem.StartEvent loads the event
 * prefab and hands itself to its MissionBase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using System.Xml.Serialization;
using System.Xml;

[Serializable]
public class EventDataItem
{
	public string fon_img_name;
	public Color backGround;
	public string txt;
	public int WinCoins;
	public string LevelName;
	public bool isComplite;
	GameObject Mission;
	string ResFolderName;

	internal RectTransform rect;
	internal int groupIndex;
	internal float sortRandomVal;
	internal int globalIndex;
	/// <summary>
	/// prevEvent and nextEvent are set by EventsData.Awake from list order; the first item has no
	/// prevEvent.
	/// </summary>
	internal EventDataItem prevEvent;
	internal EventDataItem nextEvent;
	internal int funnel_idx;

	/// <summary>
	/// Walks back along the chain: an event is closed when any earlier event is incomplete. With A
	/// done, B not done, and C and D after it, C is closed because B is incomplete, and D because C
	/// is closed.
	/// </summary>
	internal bool isEventClosed()
	{
		if (prevEvent != null)
			if (prevEvent.isEventClosed() || !prevEvent.isComplite)
				return true;
		
		return false;
	}
	/// <summary>
	/// Lets code write if (item) as a null check.
	/// </summary>
	public static implicit operator  bool(EventDataItem item)
	{
		return item != null;
	}
	internal bool Validate()
	{
		if (!InputControl.GetFirstUser ()) {
			GameUI.me.ShowPopup ("Popup.PressStartFirst", 2);
			return false;
		}
		return true;
	}
	internal void StartEvent()
	{
		MenuEsc.needSelectWhere = false;
		Loading.DestoryIfExists ();

		InputControl inputControl = InputControl.GetFirstUser ();

		MakePlayerNotDead (inputControl);

		GameObject ResLoad;
		
		try
		{
            // The folder is resolved once and cached in ResFolderName; the prefab path becomes
            // Missions_<folder>/Events/<LevelName>.
            if (string.IsNullOrEmpty(ResFolderName))
                SetResFolderName();
            string path = "Missions_" + ResFolderName + "/Events/" + LevelName;
            ResLoad = Resources.Load<GameObject>(path);
		}
		catch
		{
			Debug.LogError("Cannot load resource");
			return;
		}

		if (!ResLoad) {
			return;
		}

		// A prefab carrying an AI_Trassa also gets a Race component before the mission starts.
		AI_Trassa trassa = ResLoad.GetComponent<AI_Trassa>();
		if (trassa)
			trassa.gameObject.GetOrAddComponent<Race>();

		MissionBase missionComponent = ResLoad.GetComponent<MissionBase>();
		if (!missionComponent) {
			return;
		}
		missionComponent.StartMission (this);
	}

    private void SetResFolderName()
    {
        if (GameType.curType == GameType.Type.MadOut2_BCO)
        {
            ResFolderName = "BCO";
        }
        else
        {
            ResFolderName = "CarParking";
        }
    }

    private void MakePlayerNotDead(InputControl input)
	{
		PlayerControl player = input.currentPlayer;
		if (!player)
			return;

		// A dead player is detached from any parent control and brought back to life before the
		// event begins.
		if (player.isDead) {
			if (player.parent_control) {
				player.SetParentControl (null);
			}
			player.SetLive(85);
		}

	}
	public bool isNowActive ()
	{
		return MissionBase.me && MissionBase.me.eventDataItem == this;
	}
	public int GetReward()
	{
		return WinCoins;
	}
	public string GetPathToFonImage()
	{
        // Also overwrites the cached folder, so a later StartEvent reuses this value; here the
        // folder follows EventsData.me.gameType rather than GameType.curType.
        ResFolderName = (EventsData.me.gameType == GameType.Type.MadOut_CarParking) ? "CarParking" : "BCO";
        return "Missions_" + ResFolderName + "/Textures/" + fon_img_name;
    }
}

public class EventsData : MonoBehaviour
{
    public static EventsData me;


    public List<EventDataItem> eventsInfo = new List<EventDataItem>();

    /// <summary>
    /// Replaces the list; every new entry starts incomplete and unlinked.
    /// </summary>
    public void Init(IEnumerable<UI_Event_Item_Info> eventsList)
	{
		eventsInfo = new List<EventDataItem> ();
		eventsInfo.Clear();
		foreach(var obj in eventsList)
		{
			EventDataItem one = new EventDataItem()
			{
				backGround = obj.backGround,
				fon_img_name = obj.texture.name,
				LevelName = obj.name,
				txt = obj.txt,
				WinCoins = obj.WinCoins,
				isComplite = false
			};
			eventsInfo.Add(one);
		}
	}

    string[] MissionsPostfix = new string[] { "CarParking", "Races", "RaceTime", "RaceFire", "Parkurs", "missions" };

    int MissionCount;

    internal bool wasShowAds;
    internal EventDataItem needStartEvent;
    internal EventDataItem tryStartEvent;
    internal int skipFrames;

    public GameType.Type gameType;
    void Awake()
    {
        MissionCount = MissionsPostfix.Length;

        // Start is called here so that me is set and saved completion is loaded during Awake; the
        // loop then links the items and numbers funnel_idx from 1.
        Start();

        EventDataItem prevItem = null;
        int i = 1;
        foreach (var item in eventsInfo)
        {
            item.funnel_idx = i++;
            item.prevEvent = prevItem;
            if (prevItem)
                prevItem.nextEvent = item;

            prevItem = item;
        }

    }
    
	void Start()
	{
        // Only the instance configured for the running game type becomes me and loads data.
        if (GameType.curType == gameType)
        {
            me = this;
            Load();
        }
	}
	
	/// <summary>
	/// Writes a Complited element holding one Event element with a Name attribute per completed
	/// event, stored under the Events_new key.
	/// </summary>
	internal void Save()
	{
		XmlDocument import = new XmlDocument();
		
		XmlElement Complited = import.Add("Complited");
		
		for (int s = 0; s < eventsInfo.Count; s++) 
		{
			if(eventsInfo[s].isComplite)
			{
				Complited.Add("Event").SetString("Name", eventsInfo[s].LevelName);
			}
			
		}
		
		SetDataString (import.OuterXml);
	}
	void Load()
	{
		try
		{
			XmlDocument[] eventDoc = new XmlDocument[MissionsPostfix.Length];
			for (int i = 0; i < eventDoc.Length; i++) {
				eventDoc [i] = new XmlDocument ();
			}
			// Migration: each old key Events<postfix> that holds data is parsed and its
			// completions applied. The merged state is then saved to Events_new and the old key
			// deleted, so later runs read only the new key.
			string[] dataString = GetOldDataString(MissionsPostfix);
			for (int i = 0; i < dataString.Length; i++) {
				if (dataString[i].Length > 0) {
					try
					{
						eventDoc [i].LoadXml (dataString[i]);
					}
					catch {
						Debug.LogWarning ("Failt to load EventList from xml");
						continue;
					}
					
					if (eventDoc [i].FirstChild == null)
						return;
					
					XmlElement Complited = (XmlElement)eventDoc [i].FirstChild;
					
					for (int s = 0; s < Complited.ChildNodes.Count; s++)
					{
						string needName = ((XmlElement)Complited.ChildNodes[s]).GetAttribute("Name");
						
						EventDataItem complite = GetEventByName(needName);
						if(complite)complite.isComplite = true;
					}
					Save ();
					PlayerPrefs.DeleteKey("Events"+MissionsPostfix[i]);
				}
			}

			// The new key is read last; if it fails to parse, loading stops with a warning.
			XmlDocument eventDocNew = new XmlDocument ();
			string dataStringNew = GetNewDataString();
			if (dataStringNew.Length > 0) {
				try
				{
					eventDocNew.LoadXml (dataStringNew);
				}
				catch {
					Debug.LogWarning ("Failt to load EventList from xml");
					return;
				}
				
				if (eventDocNew.FirstChild == null)
					return;
				
				XmlElement Complited = (XmlElement)eventDocNew.FirstChild;
				
				for (int s = 0; s < Complited.ChildNodes.Count; s++)
				{
					string needName = ((XmlElement)Complited.ChildNodes[s]).GetAttribute("Name");
					
					EventDataItem complite = GetEventByName(needName);
					if(complite)complite.isComplite = true;
				}
			}
		}
		
		catch (System.Exception exception)
		{
			System.Console.WriteLine("Fail to Load xml " + exception);
		}
	}

	internal void CompliteEvent (EventDataItem eventFrom)
	{
		eventFrom.isComplite = true;
		Save ();
	}
	EventDataItem GetEventByName(string byName)
	{
		foreach(EventDataItem item in eventsInfo)
		{
			if(item.LevelName == byName)
				return item;
		}
		return null;
	}
    string[] GetOldDataString(string[] postfixs)
    {
        // Indexed like postfixs; a missing key yields an empty string, which Load skips.
        string[] saveDataString = new string[MissionCount];
        for(int i = 0; i < postfixs.Length; i++)
        {
            saveDataString[i] = PlayerPrefs.HasKey("Events" + postfixs[i]) ? PlayerPrefs.GetString("Events" + postfixs[i]) : "";
        }
        return saveDataString;
    }

    string GetNewDataString()
    {
        return PlayerPrefs.HasKey("Events_new") ?
            PlayerPrefs.GetString("Events_new") : "";
    }
	void SetDataString(string str)
	{
		PlayerPrefs.SetString("Events_new", str);
		PlayerPrefs.Save();
	}

	internal static bool doNotRespawnDeadPlayer
	{
		get
		{
            // True while a start request is pending or its coroutine has not yet started the
            // event.
            return me && (me.tryStartEvent || me.needStartEvent);
		}
	}

	internal EventDataItem GetNextAfter(EventDataItem info)
	{
		if (!info)
			return null;

		return info.nextEvent;
	}

	/// <summary>
	/// Only records the request and shows an ad; in network play it also stops the host and skips
	/// one frame before Update acts.
	/// </summary>
	internal void NeedStartEvent(EventDataItem setInfo, bool isRestart = false)
	{
		if (!setInfo)
			return;
		tryStartEvent = setInfo;
		AdsByEvent.Show (isRestart ? AdsByEvent.From.Mis_Restart : AdsByEvent.From.Mis_Begin);

		if (!NetManager.isSingleMode) {
			NetManager.me.StopHost();
			skipFrames = 1;
		}
	}
	void Update()
	{
		// Each frame after a request, in order: wait out skipFrames, start single mode if there is
		// no player, wait while ads hide touches, and drop the request if Validate fails; only
		// then fade and clear the current mission.
		if (!tryStartEvent) {
			return;
		}
		if (skipFrames > 0) {
			skipFrames--;
			return;
		}
		if (!PlayerControl.curPlyaer) {
			NetManager.me.StartSingleMode();
		}
		if (Ads.isNeedHideTouches)
			return;
		if (!tryStartEvent.Validate()) {
			tryStartEvent = null;
			return;
		}

		FadeUI.me.SetFade(true, 1, 1);

		Debug.Log ("SetNeedStartEvent: "+tryStartEvent.txt);

		EventsList.RemoveCurrentMission();

		CachParticles.me.PlayAll(Vector3.zero, Quaternion.identity, Mis_Data.me.mis_sound.StartFirstMissionSound);

		// If the coroutine is already running, only its target is replaced, so it starts the
		// newest request.
		if (needStartEvent == null) {
			needStartEvent = tryStartEvent;
			StartCoroutine (StartThisEvent ());
		} else {
			needStartEvent = tryStartEvent;
		}
		tryStartEvent = null;
	}
	/// <summary>
	/// Waits until the fade reports Faded, plus one end of frame, so the event loads after the fade
	/// has finished.
	/// </summary>
	IEnumerator StartThisEvent()
	{
		if (FadeUI.fadeState != FadeUI.FadeState.MoveToFade) {
			FadeUI.me.SetFade(true, 1, 1);
			yield return null;
		}
		
		while (true) {

			if (FadeUI.fadeState == FadeUI.FadeState.Faded)
				break;
			
			yield return null;
		}

		yield return new WaitForEndOfFrame ();

		if (MenuEsc.me)
			MenuEsc.me.BackToGame();

		if (needStartEvent)
		{
			needStartEvent.StartEvent ();
		}
		needStartEvent = null;
	}
}
