/*
 * Holds pedestrian spawn markers and the hidden driver that ticks both pedestrian and car markers
 * each frame. The first enabled marker creates a single SpawnHumanUp object; its Update calls
 * UpdateIt on every SpawnHuman in arr and then every SpawnCar in SpawnCar.arr, only on a server or
 * in single mode. Each marker follows the same countdown and Unknow, WillCreate, WillSkip, Created
 * states as SpawnCar, but spawns through AI_TrafficCreator and then attaches an AI input that
 * keeps the pedestrian standing. Settings travel as six bytes through SaveIt and LoadIt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class SpawnHuman : MonoBehaviour, MapProData
{
	private void OnEnable()
	{
		// Only one driver is made for all markers; HideAndDontSave keeps it out of the hierarchy
		// and alive across scene loads.
		if (!global::SpawnHuman.up)
		{
			GameObject gameObject = new GameObject("SpawnHumanUp");
			global::SpawnHuman.up = gameObject.AddComponent<global::SpawnHuman.SpawnHumanUp>();
			gameObject.hideFlags = HideFlags.HideAndDontSave;
		}
		this.state = global::SpawnHuman.State.Unknow;
		global::SpawnHuman.arr.Add(this);
		this.tr = base.transform;
	}

	private void OnDisable()
	{
		global::nHelp.RemoveFast<global::SpawnHuman>(global::SpawnHuman.arr, this);
	}

	/// <summary>
	/// Six bytes in field order; both LoadIt overloads must read them in the same order.
	/// </summary>
	public byte[] SaveIt()
	{
		MemoryStream memoryStream = new MemoryStream();
		BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
		hBinaryWriter.Byte(binaryWriter, (byte)this.time);
		hBinaryWriter.Byte(binaryWriter, (byte)this.falamy);
		hBinaryWriter.Byte(binaryWriter, (byte)this.Naked);
		hBinaryWriter.Byte(binaryWriter, (byte)this.Suit);
		hBinaryWriter.Byte(binaryWriter, (byte)this.Worker);
		hBinaryWriter.Byte(binaryWriter, (byte)this.Prostitutka);
		return memoryStream.ToArray();
	}

	public void LoadIt(byte[] data)
	{
		BinaryReader binaryReader = new BinaryReader(new MemoryStream(data));
		this.time = (global::SpawnHuman.UseTime)binaryReader.ReadByte();
		this.falamy = (global::SpawnHuman.Famaly)binaryReader.ReadByte();
		this.Naked = (global::SpawnHuman.SelectType)binaryReader.ReadByte();
		this.Suit = (global::SpawnHuman.SelectType)binaryReader.ReadByte();
		this.Worker = (global::SpawnHuman.SelectType)binaryReader.ReadByte();
		this.Prostitutka = (global::SpawnHuman.SelectType)binaryReader.ReadByte();
		mEditorUtility.SetDirty(this);
	}

	/// <summary>
	/// Network copy of LoadIt(byte[]) with the same byte order.
	/// </summary>
	public void LoadIt(LiteNetLib.Utils.NetDataReader reader)
	{
		this.time = (global::SpawnHuman.UseTime)NetLibExtend.ReadByte(reader);
		this.falamy = (global::SpawnHuman.Famaly)NetLibExtend.ReadByte(reader);
		this.Naked = (global::SpawnHuman.SelectType)NetLibExtend.ReadByte(reader);
		this.Suit = (global::SpawnHuman.SelectType)NetLibExtend.ReadByte(reader);
		this.Worker = (global::SpawnHuman.SelectType)NetLibExtend.ReadByte(reader);
		this.Prostitutka = (global::SpawnHuman.SelectType)NetLibExtend.ReadByte(reader);
		mEditorUtility.SetDirty(this);
	}

	private void UpdateIt()
	{
		int num = this.skipCount - 1;
		this.skipCount = num;
		if (num < 0)
		{
			if (!NetManager.isSingleMode)
			{
				this.skipCount = 1000;
				return;
			}
			Vector3 position = this.tr.position;
			float minDist = hCamera.GetMinDist(ref position);
			// Same schedule as SpawnCar: 30 frames plus the camera distance in metres, or 5 once
			// Created.
			this.skipCount = ((this.state == global::SpawnHuman.State.Created) ? 5 : (30 + (int)minDist));
			if (this.state == global::SpawnHuman.State.Unknow && minDist < 120f)
			{
				this.state = (this.ignoreByTime() ? global::SpawnHuman.State.WillSkip : ((global::mRandom.Range(0f, 3f) > 1.5f) ? global::SpawnHuman.State.WillCreate : global::SpawnHuman.State.WillSkip));
				this.skipCount = ((this.state == global::SpawnHuman.State.Created) ? 5 : this.skipCount);
				return;
			}
			else
			{
				// Past 140 m the state returns to Unknow so the next approach decides again.
				if (minDist > 140f)
				{
					this.state = global::SpawnHuman.State.Unknow;
					return;
				}
				// Pedestrians spawn closer than cars, while the camera is 40 to 60 m away.
				if (this.state == global::SpawnHuman.State.WillCreate && minDist > 40f && minDist < 60f)
				{
					TrafficSpawner byType = global::TrafficSpawner.GetByType(ControlArray.Type.Human);
					// Without a human spawner the marker stays WillCreate and retries after the
					// countdown set above.
					if (!byType)
					{
						return;
					}
					global::AI_TrafficCreator.Item item = new global::AI_TrafficCreator.Item();
					item.spawner = byType;
					item.TypeToSpawn = ControlArray.Type.Human;
					TrafficItem trafficItem = global::AI_TrafficCreator.me.CreateOne(item, new Func<Control, bool>(this.CheckFilter), null);
					if (trafficItem)
					{
						this.state = global::SpawnHuman.State.Created;
						// position was read before the distance check, so the pedestrian lands
						// exactly on the marker.
						trafficItem.control.SetPosAndRot(position, base.transform.rotation);
						// The AI input name joins the current milliseconds and the item name, so
						// controls created in different ticks get different names.
						InputControl inputControl = InputControl.Create(string.Concat(new object[]
						{
							"Ai traffic Human t ",
							(int)global::nTime.Ms,
							" ",
							trafficItem.name
						}), InputControl.Type.Ai, trafficItem.control);
						inputControl.ai.InitAiHumanTraffic();
						// The new pedestrian is told to stay in place rather than walk a traffic
						// route.
						inputControl.ai.GetAiHumanTraffic().SetJustStay(true);
						byType.UpUpdateTime();
						return;
					}
				}
				return;
			}
		}
	}

	private bool ignoreByTime()
	{
		if (DayNight.isNowDay && this.time != global::SpawnHuman.UseTime.Any && this.time != global::SpawnHuman.UseTime.Day_Only)
		{
			return true;
		}
		if (!DayNight.isNowDay)
		{
			if (this.time == global::SpawnHuman.UseTime.Any)
			{
				return false;
			}
			if (this.time != global::SpawnHuman.UseTime.Night_Only)
			{
				return true;
			}
		}
		return false;
	}

	private bool CheckFilter(global::Control control)
	{
		// Accepts any PlayerControl; no other field of the marker narrows the choice here.
		global::PlayerControl playerControl = control as global::PlayerControl;
		if (!playerControl)
		{
			return false;
		}
		_ = playerControl.view;
		return true;
	}

	private bool CheckSelectType(bool isChecked, global::SpawnHuman.SelectType selectType)
	{
		return (isChecked && selectType != global::SpawnHuman.SelectType.Any && selectType != global::SpawnHuman.SelectType.Only) || (!isChecked && selectType != global::SpawnHuman.SelectType.Any && selectType != global::SpawnHuman.SelectType.Ignore);
	}

	/// <summary>
	/// Shared driver, created by the first OnEnable and checked with Unity's object test so a
	/// destroyed one is replaced.
	/// </summary>
	private static global::SpawnHuman.SpawnHumanUp up;

	[Header("Шлюхи ночью, на остановках днем")]
	public global::SpawnHuman.UseTime time;

	[Header("Женщины ... мужчины")]
	public global::SpawnHuman.Famaly falamy;

	[Header("Голые - пляж")]
	public global::SpawnHuman.SelectType Naked = global::SpawnHuman.SelectType.Ignore;

	[Header("Костюм")]
	public global::SpawnHuman.SelectType Suit;

	[Header("Рабочий")]
	public global::SpawnHuman.SelectType Worker;

	[Header("Проститука")]
	public global::SpawnHuman.SelectType Prostitutka;

	private int skipCount;

	private global::SpawnHuman.State state;

	private global::UnityEngine.Transform tr;

	private static List<global::SpawnHuman> arr = new List<global::SpawnHuman>();

	/// <summary>
	/// Per-frame driver for both marker kinds; list counts are read once before each loop.
	/// </summary>
	private class SpawnHumanUp : MonoBehaviour
	{
		private void Update()
		{
			if (!NetManager.isServerOrSingleMode)
			{
				return;
			}
			nTime.Watch cur = global::nTime.Cur;
			int count = global::SpawnHuman.arr.Count;
			for (int i = 0; i < count; i++)
			{
				global::SpawnHuman.arr[i].UpdateIt();
			}
			count = global::SpawnCar.arr.Count;
			for (int j = 0; j < count; j++)
			{
				global::SpawnCar.arr[j].UpdateIt();
			}
			// Adds the time spent ticking all markers this frame to Statistics.up_spawn.
			global::Statistics.up_spawn += cur.Ms;
		}
	}

	public enum Famaly
	{
		Any,
		Woman,
		Man
	}

	public enum SelectType
	{
		Any,
		Only,
		Ignore
	}

	public enum State
	{
		Unknow,
		WillCreate,
		WillSkip,
		Created
	}

	public enum UseTime
	{
		Any,
		Day_Only,
		Night_Only
	}
}
