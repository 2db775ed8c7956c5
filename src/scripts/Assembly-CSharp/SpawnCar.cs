/*
 * Marks a map point where a traffic car may appear near the camera, filtered by day or night,
 * price and body class. Each enabled marker sits in the static list arr, which the SpawnHumanUp
 * driver in SpawnHuman.cs walks every frame, calling UpdateIt. UpdateIt runs a small state machine
 * per marker, re-checked after a frame countdown, so a marker decides once per approach whether to
 * spawn and then fills that choice inside a distance window. SaveIt and both LoadIt overloads
 * share one byte layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class SpawnCar : MonoBehaviour, MapProData
{
	/// <summary>
	/// Writes eight bytes in field order; both LoadIt overloads read that same order, so any new
	/// field must be added to all three at the same position. minK and maxK fit a byte because
	/// their range is 0 to 150.
	/// </summary>
	public byte[] SaveIt()
	{
		MemoryStream memoryStream = new MemoryStream();
		BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
		hBinaryWriter.Byte(binaryWriter, (byte)this.time);
		hBinaryWriter.Byte(binaryWriter, (byte)this.minK);
		hBinaryWriter.Byte(binaryWriter, (byte)this.maxK);
		hBinaryWriter.Byte(binaryWriter, (byte)this.sport);
		hBinaryWriter.Byte(binaryWriter, (byte)this.selo);
		hBinaryWriter.Byte(binaryWriter, (byte)this.russian);
		hBinaryWriter.Byte(binaryWriter, (byte)this.jip);
		hBinaryWriter.Byte(binaryWriter, (byte)this.kamaz);
		return memoryStream.ToArray();
	}

	public void LoadIt(byte[] data)
	{
		BinaryReader binaryReader = new BinaryReader(new MemoryStream(data));
		this.time = (global::SpawnCar.UseTime)binaryReader.ReadByte();
		this.minK = (int)binaryReader.ReadByte();
		this.maxK = (int)binaryReader.ReadByte();
		this.sport = (global::SpawnCar.SelectType)binaryReader.ReadByte();
		this.selo = (global::SpawnCar.SelectType)binaryReader.ReadByte();
		this.russian = (global::SpawnCar.SelectType)binaryReader.ReadByte();
		this.jip = (global::SpawnCar.SelectType)binaryReader.ReadByte();
		this.kamaz = (global::SpawnCar.SelectType)binaryReader.ReadByte();
		mEditorUtility.SetDirty(this);
	}

	/// <summary>
	/// Network copy of LoadIt(byte[]), reading the same eight bytes from a NetDataReader.
	/// </summary>
	public void LoadIt(LiteNetLib.Utils.NetDataReader reader)
	{
		this.time = (global::SpawnCar.UseTime)NetLibExtend.ReadByte(reader);
		this.minK = (int)NetLibExtend.ReadByte(reader);
		this.maxK = (int)NetLibExtend.ReadByte(reader);
		this.sport = (global::SpawnCar.SelectType)NetLibExtend.ReadByte(reader);
		this.selo = (global::SpawnCar.SelectType)NetLibExtend.ReadByte(reader);
		this.russian = (global::SpawnCar.SelectType)NetLibExtend.ReadByte(reader);
		this.jip = (global::SpawnCar.SelectType)NetLibExtend.ReadByte(reader);
		this.kamaz = (global::SpawnCar.SelectType)NetLibExtend.ReadByte(reader);
		mEditorUtility.SetDirty(this);
	}

	private void OnEnable()
	{
		// Resetting to Unknow makes a re-enabled marker decide afresh instead of keeping an old
		// Created or WillSkip result.
		this.state = global::SpawnCar.State.Unknow;
		global::SpawnCar.arr.Add(this);
		this.tr = base.transform;
	}

	private void OnDisable()
	{
		global::nHelp.RemoveFast<global::SpawnCar>(global::SpawnCar.arr, this);
	}

	private void Awake()
	{
		// Only the marker's transform is needed at runtime, so its mesh is removed.
		global::UnityEngine.Object.Destroy(base.GetComponent<MeshRenderer>());
	}

	internal void UpdateIt()
	{
		// skipCount is a frame countdown; the body only runs once it drops below zero.
		int num = this.skipCount - 1;
		this.skipCount = num;
		if (num < 0)
		{
			if (!NetManager.isSingleMode)
			{
				// Outside single mode the marker parks for 1000 ticks and never spawns.
				this.skipCount = 1000;
				return;
			}
			Vector3 position = this.tr.position;
			float minDist = hCamera.GetMinDist(ref position);
			// The next check is delayed by 30 frames plus the camera distance, e.g. 85.7 m gives
			// 115 frames; a Created marker rechecks after 5.
			this.skipCount = ((this.state == global::SpawnCar.State.Created) ? 5 : (30 + (int)minDist));
			// Within 120 m an undecided marker commits once: WillSkip if the time of day rules it
			// out, otherwise WillCreate when a random value in 0..3 exceeds 1.5.
			if (this.state == global::SpawnCar.State.Unknow && minDist < 120f)
			{
				this.state = (this.ignoreByTime() ? global::SpawnCar.State.WillSkip : ((global::mRandom.Range(0f, 3f) > 1.5f) ? global::SpawnCar.State.WillCreate : global::SpawnCar.State.WillSkip));
				this.skipCount = ((this.state == global::SpawnCar.State.Created) ? 5 : this.skipCount);
				return;
			}
			else
			{
				// Past 140 m the decision is cleared so the next approach rolls again; between 120
				// and 140 m the state is kept.
				if (minDist > 140f)
				{
					this.state = global::SpawnCar.State.Unknow;
					return;
				}
				// Spawning happens only while the camera is 50 to 70 m away, and the car is placed
				// 1 m above the marker with its rotation.
				if (this.state == global::SpawnCar.State.WillCreate && minDist > 50f && minDist < 70f)
				{
					TrafficItem orCreate = global::ControlArray.byType(ControlArray.Type.Car).GetOrCreate(new Func<Control, bool>(this.CheckFilter), false);
					if (orCreate)
					{
						this.state = global::SpawnCar.State.Created;
						global::CarControl carControl = orCreate.control as global::CarControl;
						carControl.Align(base.transform.position + Vector3.up, base.transform.rotation, 8f, false);
						carControl.signalizationEnabled = this.EnabeSingnalIfNeedRamndom(carControl);
					}
				}
				return;
			}
		}
	}

	private bool EnabeSingnalIfNeedRamndom(CarControl car)
	{
		// Signalization is switched on when Range01 returns more than 0.6.
		return mRandom.Range01() > 0.6;
	}

	/// <summary>
	/// Returns true when the marker must not spawn now: by day unless time is Any or Day_Only, by
	/// night unless Any or Night_Only.
	/// </summary>
	private bool ignoreByTime()
	{
		if (DayNight.isNowDay && this.time != global::SpawnCar.UseTime.Any && this.time != global::SpawnCar.UseTime.Day_Only)
		{
			return true;
		}
		if (!DayNight.isNowDay)
		{
			if (this.time == global::SpawnCar.UseTime.Any)
			{
				return false;
			}
			if (this.time != global::SpawnCar.UseTime.Night_Only)
			{
				return true;
			}
		}
		return false;
	}

	private bool CheckFilter(global::Control control)
	{
		global::CarControl carControl = control as global::CarControl;
		if (!carControl)
		{
			return false;
		}
		global::CarControl.View view = carControl.view;
		// Price in thousands when the car uses coins: a useSafeCost of 45000 with useCoins gives
		// 45, which passes the default 0 to 150 range.
		int num = ((int)view.useSafeCost / (view.useCoins ? 1000 : 1));
		return num >= this.minK && num <= this.maxK && !this.CheckSelectType(view.sport, this.sport) && !this.CheckSelectType(view.selo, this.selo) && !this.CheckSelectType(view.russian, this.russian) && !this.CheckSelectType(view.jip, this.jip) && !this.CheckSelectType(view.kamaz, this.kamaz);
	}

	/// <summary>
	/// True means the car breaks the rule: a flagged car against Ignore, or an unflagged car
	/// against Only. Any never rejects.
	/// </summary>
	private bool CheckSelectType(bool isChecked, global::SpawnCar.SelectType selectType)
	{
		return (isChecked && selectType != global::SpawnCar.SelectType.Any && selectType != global::SpawnCar.SelectType.Only) || (!isChecked && selectType != global::SpawnCar.SelectType.Any && selectType != global::SpawnCar.SelectType.Ignore);
	}

	[Header("День, ночь играт ли занчение")]
	public global::SpawnCar.UseTime time;

	[Range(0f, 150f)]
	[Header("Цена от - до")]
	public int minK;

	[Range(0f, 150f)]
	public int maxK = 150;

	[Header("Спортивные")]
	public global::SpawnCar.SelectType sport;

	[Header("Сельские")]
	public global::SpawnCar.SelectType selo;

	[Header("Русские")]
	public global::SpawnCar.SelectType russian;

	[Header("Джип")]
	public global::SpawnCar.SelectType jip;

	[Header("Kamaz")]
	public global::SpawnCar.SelectType kamaz;

	private int skipCount;

	private global::SpawnCar.State state;

	private global::UnityEngine.Transform tr;

	internal static List<global::SpawnCar> arr = new List<global::SpawnCar>();

	/// <summary>
	/// Any accepts both, Only requires the flag, Ignore forbids it.
	/// </summary>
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
