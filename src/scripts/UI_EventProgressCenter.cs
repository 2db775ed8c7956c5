/*
 * Shows timed progress indicators, one per event Type, on a panel that is visible only while one
 * of them is running. Begin finds or creates the Item, which lazily clones the hidden baseItem,
 * then starts its timer and shows the panel. Update then advances each Item every frame and hides
 * the panel once none is still running. A finished Respaum item calls Resp on the first user's
 * car, and it cancels itself once that user has no car; the static helpers start or cancel it from
 * lock and input events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using OrbCreationExtensions;

public class UI_EventProgressCenter : MonoBehaviour
{
	public static UI_EventProgressCenter me;
	public GameObject baseItem;

	public List<Item> items = new List<Item>();

	[Serializable]
	public class Item
	{
		public string name;
		public Type type;
		public Texture texture;
		public float time;
		public bool runtime_data____0;

		public RawImage img;
		public float beginTime;
		public GameObject imgGO;
		public Material mat;

		public bool isBegin { get { return beginTime > 1; } }

		/// <summary>
		/// Returns true only while the item is still counting; finishing or auto-cancelling hides
		/// it and returns false. The fill is elapsed over time, e.g. 250 elapsed of 1000 sets
		/// _Percent to 0.25.
		/// </summary>
		public bool Update()
		{
			if (beginTime < 1) return false;

			if (isAutoCancel()) { Cancel(); return false; }

			float tm = nTime.GameThisFrame - beginTime;
			if (tm > time)
			{
				Complite();
				return false;
			}
			else
			{
				float per = tm / time;
				mat.SetFloat(TouchItem._Percent, per);
				return true;
			}
		}
		void Complite()
		{
			beginTime = 0;
			imgGO.SetActive(false);

			if (type == Type.Respaum)
			{
				var car = InputControl.firstUser?.currentOrParent as CarControl;
				if (car) car.Resp();
			}
		}

		private bool isAutoCancel()
		{
			if (type == Type.Respaum)
			{
				if (!(InputControl.firstUser?.currentOrParent as CarControl)) return true;
			}
			return false;
		}

		internal void Begin(float setTime)
		{
			time = setTime;
			beginTime = nTime.GameThisFrame;
			imgGO.SetActive(true);
		}

		/// <summary>
		/// Only the first call builds the clone, so GetByType can safely call this on every lookup.
		/// </summary>
		internal void Init(GameObject copyFrom)
		{
			if (imgGO) return;
			imgGO = GameObject.Instantiate(copyFrom, copyFrom.transform.parent);
			img = imgGO.FindFirstChildWithName("img").GetComponent<RawImage>();
			img.texture = texture;

			// Each item gets its own material copy so that setting its _Percent leaves the other
			// clones unchanged.
			mat = img.material = new Material(img.material);

			imgGO.FindFirstChildWithName("txt").GetComponent<Localize>().text = name;

			if (Application.isEditor)
			{
				name = type.ToString();
				imgGO.name = "item_" + type;
			}
		}

		public void Cancel()
		{
			beginTime = 0;
			imgGO.SetActive(false);
		}
	}

	[Serializable]
	public enum Type
	{
		Respaum,
		ReloadWeapone,
		CarLocked,
		CarUnLocked,

		Count
	}

	void Awake()
	{
		me = this; 
		baseItem.gameObject.SetActive(false);
		gameObject.SetActive(false);
	}

	void Update()
    {
		bool noBegin = true;
		foreach (var item in items)
		{
			if (item.Update()) noBegin = false;
		}
		if(noBegin) gameObject.SetActive(false);
	}

	public void Begin(Type type, float time)
	{
		var item = GetByType(type);
		if (item.isBegin) return; // Not interrup process
		item.Begin(time);
		// Activating the panel makes Unity call Update every frame; the direct call sets the
		// starting percent at once.
		gameObject.SetActive(true);
		Update();
	}

	public void Begin(Type type)
	{
		Begin(type, GetByType(type).time);
	}

	private Item GetByType(Type type)
	{
		foreach (var item in items)
		{
			if (item.type == type)
			{
				item.Init(baseItem);
				return item;
			}
		}
		// An unknown type is logged, then added with default fields so that later lookups find it.
		Debug.LogError("UI_EventProgressCenter - Not Found Item by type: "+type);
		var newItem = new Item() { type = type };
		newItem.Init(baseItem);
		items.Add(newItem);
		return newItem;
	}

	public void Cancel(Type type)
	{
		var item = GetByType(type);
		item.Cancel();
		Update();
	}

	#region Static Part
	public static void CarLockUnloc(bool isLock)
	{
		if (isLock) me.Begin(Type.Respaum, MissionBase.me is RaceTime ? 900 : 1000);
		else me.Cancel(Type.Respaum);
	}

	public static void RespaumPressed(Control control, bool isStart)
	{
		if (PlayerControl.curPlyaer != control) return;
		if (isStart)
		{
			var car = control.parent_control as CarControl;
			if (Race_CarRespaum.CanUseRespaum() && car)
				me.Begin(Type.Respaum, MissionBase.me is RaceTime ? 900 : 1000);
		}
		else me.Cancel(Type.Respaum);
	}
	#endregion
}
