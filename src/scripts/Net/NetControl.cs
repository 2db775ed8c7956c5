/*
 * Links a networked object to a local Control, either a human or a car, taken from the
 * ControlArray pools, and returns that control to its pool when it is no longer needed. The server
 * creates the control at start, and Server_ManualUpdate destroys the network object once no player
 * is near it. Clients create or release the control by camera distance through
 * UpdateCreateOnClient_ByDistIfNeed. Parent and seat changes go from a client Command to the
 * server's SetParentControl and then to every client by ClientRpc. Synced values are cached here
 * so InitAllDataToControl_IfTheyCreated can reapply them whenever a control appears later.
 */
using UnityEngine.Networking;
using UnityEngine;
using System.Collections.Generic;

public class NetControl : NetworkBehaviour
{
	/// <summary>
	/// Registry of enabled instances; OnEnable and OnDisable keep it current, and isAdded stops an
	/// instance from being added or removed twice.
	/// </summary>
	internal static List<NetControl> netControls = new List<NetControl>();
	[SyncVar]
	public string objName;
	[SyncVar]
	public GameObject ownerNetInput;
	public Sitdown.SitID parentSitID;
	public NetControl parentNetControl;
	public Control control;
	internal TrafficItem objItem;
	public NetworkIdentity netIdentity;
	public NetSyncPlayer syncPlayer;
	internal NetInputControl onServerSelfNetInput;
	private bool isAdded;
	public Smooth.SmoothSync smoothSync;
	public string radioSelect;
	private float lastCheckDist;
	private bool isCar;
	public NetInputControl netInputControl;
	public NetControlWeapones NetWeapones;
	private float test_lastTimePring;
	/// <summary>
	/// Hysteresis counters: each counts consecutive update calls in which its create or release
	/// condition held, capped at 3, and is reset when the condition fails.
	/// </summary>
	private int move2cacheCount;
	private int createCount;

	/// <summary>
	/// Per-input sync states; the relay loops below index it from 0 to NetManager.curCount - 1 and
	/// read the connection for each slot.
	/// </summary>
	internal SyncState[] distForInputs
	{
		get
		{
			return smoothSync.syncs;
		}
	}

	void OnEnable()
	{
		if (isAdded)
			return;
		isAdded = true;
		netControls.Add(this);
	}
	void OnDisable()
	{
		if (isAdded == false)
			return;
		isAdded = false;
		netControls.Remove(this);
		// Releasing the pooled control here means disabling or destroying this object also frees
		// its control.
		Move2Cache();
	}
	void OnDestroy()
	{
		// Routed through OnDisable, whose isAdded guard turns the second call (disable then
		// destroy) into a no-op.
		OnDisable();
	}
	#region Move2Cache
	/// <summary>
	/// Clears the input's current control, disables the pooled TrafficItem, drops both references
	/// and re-initialises smoothSync with a null control so syncing carries on without one.
	/// </summary>
	void Move2Cache()
	{
		if (objItem)
		{
			if (objItem.control && objItem.control.input)
				objItem.control.input.SetCurrent(null);
			objItem.enabled = false;
		}

		objItem = null;
		control = null;
		smoothSync.Init(control);
	}
	#endregion
	#region Info
	/// <summary>
	/// With no local control, the minimap falls back to the last pose received from the network.
	/// </summary>
	public Vector3 getPosForMiniMap
	{
		get
		{
			if (!control)
				return smoothSync.lastRecivePos;
			return control.body_pos;
		}
	}
	public Quaternion getRotForMiniMap
	{
		get
		{
			if (!control)
				return smoothSync.lastReciveRot;
			return control.body_rot;
		}
	}
	#endregion
	#region UpdateCreateOnClient
	/// <summary>
	/// With authority, this only makes sure the control exists, creating the parent's first; if the
	/// parent still has none, it returns without creating this one. Without authority, it refreshes
	/// the camera distance and cached pose from the parent, the own control or the camera, then
	/// applies the create and release thresholds.
	/// </summary>
	internal void UpdateCreateOnClient_ByDistIfNeed()
	{
		bool hasParent = parentNetControl;
		if (hasAuthority)
		{
			if (control == null)
			{
				if (hasParent && parentNetControl.control == null)
				{
					parentNetControl.ActualCreateControl();
				}
				if (hasParent && parentNetControl.control == null)
				{
					return;
				}
				ActualCreateControl();
			}
			return;
		}

		if (hasParent)
		{
			client_dist2cam = parentNetControl.client_dist2cam;
			smoothSync.lastRecivePos = parentNetControl.getPosForMiniMap;
			smoothSync.lastReciveRot = parentNetControl.getRotForMiniMap;
		}
		else if (control)
		{
			client_dist2cam = control.distToCam;
			smoothSync.lastRecivePos = control.body_pos;
			smoothSync.lastReciveRot = control.body_rot;
		}
		else
		{
			// With no control, the distance is measured from the last received position.
			client_dist2cam = hCamera.GetMinDist(ref smoothSync.lastRecivePos);
			if (nTime.Game - test_lastTimePring > 1500f)
			{
				test_lastTimePring = nTime.Game;
			}
		}

		// isCar is objName != "Male", so the base view distance is 90 for cars and 70 otherwise. A
		// seated object with no control, or one whose control is not a player, or a player in
		// InCar state, uses the in-car view setting instead.
		float distView = isCar ? 90f : 70f;
		if (hasParent)
		{
			bool isInCar = false;
			if (control == null)
			{
				isInCar = true;
			}
			else
			{
				PlayerControl pc = control as PlayerControl;
				if (pc == null || pc.InCar.carState == PlayerInCar.CarState.InCar)
				{
					isInCar = true;
				}
			}
			if (isInCar)
				distView = SettingsValues.Render.DistanceView.GetDistViewForPlayerInCar();
		}

		// The gap between the two thresholds gives hysteresis: with distView 70, creation starts
		// below 70 and release above 77; between them neither happens and both counters reset.
		if (client_dist2cam < distView)
		{
			if (control == null)
				TryCreateControl(hasParent, parentNetControl);
		}
		else
			createCount = 0;

		if (client_dist2cam > (distView * 1.1f))
		{
			if (control != null)
				TryMoveToCache();
		}
		else
			move2cacheCount = 0;
	}

	/// <summary>
	/// Needs the parent's control to exist and a local first user. createCount goes 0→1→2→3, so
	/// creation happens on the third consecutive call; it stays at 3, so later calls retry at once
	/// if the control is still null.
	/// </summary>
	private void TryCreateControl(bool hasParent, NetControl parentNet)
	{
		if (hasParent && parentNet.control == null)
		{
			return;
		}

		if (InputControl.firstUser == null)
		{
			return;
		}

		if (createCount < 3)
			createCount++;
		if (createCount >= 3)
			ActualCreateControl();
	}
	/// <summary>
	/// A control with child controls is never released. On the third consecutive far call, its
	/// current position is saved to lastRecivePos so the minimap and distance checks keep working
	/// after it is gone.
	/// </summary>
	private void TryMoveToCache()
	{
		if (control.child_controls.NotEmpty())
			return;

		if (move2cacheCount < 3)
			move2cacheCount++;
		if (move2cacheCount >= 3)
		{
			createCount = 0;
			smoothSync.lastRecivePos = control.body_pos;
			Move2Cache();
		}
	}
	#endregion
	#region xmlData
	/// <summary>
	/// The hook assigns the field itself, because UNET does not assign a SyncVar that has a hook.
	/// </summary>
	[SyncVar(hook = "ReciveXmlData")]
	public string xmlData;
	[Command]
	internal void Cmd_XmlData(string setXmlData)
	{
		SetXmlDataServer(setXmlData);
	}
	[Server]
	internal void SetXmlDataServer(string setXmlData)
	{
		if (xmlData == setXmlData)
			return;

		Net_BaseEvent curEvent = netInputControl ? netInputControl.curEvent : null;
		if (curEvent && !curEvent.PlayerTryChangeSkinXml(netInputControl, this, setXmlData))
		{
			return;
		}

		xmlData = setXmlData;
	}
	void ReciveXmlData(string setXmlData)
	{
		if (NetManager.isLogType(NetManager.mLogType.Info))
		{
			Debug.Log("NetControl: " + objName + " ReciveXmlData " + setXmlData, gameObject);
		}
		xmlData = setXmlData;
		LoadFromXmlIfExists();
	}
	#endregion

	#region LockUnlock
	[SyncVar(hook = "ChangeLockUnlock")]
	public bool isLocked;
	void ChangeLockUnlock(bool set)
	{
		isLocked = set;
		if (control)
			control.SetLocked(isLocked, null);
	}
	#endregion

	/// <summary>
	/// Applies xmlData to whichever save/load component the control carries, checking the car one
	/// first; does nothing without a control.
	/// </summary>
	void LoadFromXmlIfExists()
	{
		if (!control)
			return;

		CarSaveLoad carSaveLoad = control.GetComponent<CarSaveLoad>();
		if (carSaveLoad)
		{
			carSaveLoad.LoadXml(xmlData);
			return;
		}

		PlayerSaveLoad playerSaveLoad = control.GetComponent<PlayerSaveLoad>();
		if (playerSaveLoad)
		{
			playerSaveLoad.LoadXml(xmlData, true);
		}
	}

	#region Manual Update
	/// <summary>
	/// Runs its check at most once every 2000 nTime units and returns true only when it destroys
	/// the network object. Players, controls with children and sessions with curCount 0 are
	/// skipped. The threshold is 50 for a dead control and 100 otherwise: a live car whose nearest
	/// player is 120 away is destroyed, one 80 away is kept.
	/// </summary>
	internal bool Server_ManualUpdate()
	{
		if (nTime.GameThisFrame - lastCheckDist < 2000f)
		{
			return false;
		}

		lastCheckDist = nTime.GameThisFrame;
		if (objItem == null)
			return false;

		Control control = objItem.control;
		if(control is PlayerControl)
		{
			return false;
		}
		if(control.child_controls.NotEmpty())
		{
			return false;
		}

		if (NetManager.curCount == 0)
			return false;
		Vector3 pos = objItem.control.body_pos;
		float minDist = float.MaxValue;
		// Minimum distance over every input's current player.
		for (int index = 0; index < InputControl.inputs.Count; index++)
		{
			float dReal = hVec3.FastLen(ref InputControl.inputs[index].currentPlayer.body_pos, ref pos);
			if (dReal < minDist)
				minDist = dReal;
		}
		float maxDist = objItem.control.isDead ? 50 : 100;
		if (minDist > maxDist)
		{
			if (NetManager.isLogType(NetManager.mLogType.Info))
			{
				Debug.Log("DestroyControlByDist: " + minDist + " name:  " + objName);
			}
			if (NetManager.isLogType(NetManager.mLogType.All))
			{
				Debug.Log("\tInputsCount: " + InputControl.inputs.Count);
				for (int index = 0; index < InputControl.inputs.Count; index++)
				{
					PlayerControl c = InputControl.inputs[index].currentPlayer;
					Debug.Log("\t\t" + index + " player: " + c.name + " body_pos " + c.body_pos + " dist " + hVec3.FastLen(ref c.body_pos, ref pos));
				}
			}
			NetworkServer.Destroy(gameObject);
			return true;
		}
		return false;
	}
	#endregion

	#region start
	/// <summary>
	/// CreateByName only acts on the server; clients create their control later through the
	/// distance update. Owner input and lock state are applied only if a control exists now;
	/// otherwise InitAllDataToControl_IfTheyCreated applies them later.
	/// </summary>
	public override void OnStartClient()
	{
		isCar = objName != "Male";
		CreateByName();

		if (control)
			control.inputOwner = ownerNetInput ? ownerNetInput.GetComponent<NetInputControl>().input : null;

		ChangeLockUnlock(isLocked);
		UpObjNameInEditor();
	}

	void UpObjNameInEditor()
	{
	}
	public override void OnStartServer()
	{
		// The server reuses the client start path so its control is created the same way.
		OnStartClient();

		isCar = objName != "Male";
		UpObjNameInEditor();
	}
	#endregion
	#region CreateControlByName
	internal void CreateByName()
	{
		if (NetManager.isServer)
		{
			ActualCreateControl();
			return;
		}
	}
	/// <summary>
	/// Does nothing if objItem already exists. It asks the Human pool first and enables syncPlayer
	/// only for humans; otherwise it asks the Car pool. It then marks the item held, restarts the
	/// server distance-check timer, binds smoothSync, gives server-side cars a random radio and
	/// pushes cached state to the new control.
	/// </summary>
	internal void ActualCreateControl()
	{
		move2cacheCount = 0;
		if (objItem)
		{
			if (NetManager.isLogType(NetManager.mLogType.Info))
			{
				Debug.Log("Create By name: " + objName + " but alredy created");
			}
			return;
		}

		if (NetManager.isLogType(NetManager.mLogType.Info))
		{
			NetControl parentNet = parentNetControl ? parentNetControl.GetComponent<NetControl>() : null;
			Debug.Log("NetControl.CreateByName, objName: " + objName + (parentNet ? "   parent: " + parentNet.objName : null), this);
		}

		objItem = ControlArray.byType(ControlArray.Type.Human).GetOrCreateByName(objName, this);
		if (objItem)
		{
			syncPlayer.enabled = true;
		}
		else
		{
			objItem = ControlArray.byType(ControlArray.Type.Car).GetOrCreateByName(objName, this);
		}
		control = objItem.control;
		objItem.holdNotBackToCach = true;
		lastCheckDist = nTime.GameThisFrame;
		smoothSync.Init(control);
		if (NetManager.isServer && control is CarControl)
			radioSelect = Radio.GetRandomRadio();

		InitAllDataToControl_IfTheyCreated();
		UpObjNameInEditor();

	}
	#endregion

	#region Net_SetControlParent
	/// <summary>
	/// On the server the change is applied directly. A client sends the data fields as separate
	/// Command parameters.
	/// </summary>
	internal void Send2Server_TrySetParent(Control.SetParentData data)
	{
		if (NetManager.isServer)
		{
			SetParentControl(data);
			return;
		};
		Cmd_TrySetParent(data.netControlGo, data.sitID, data.resetPosRot, data.pos, data.rot, data.needAnimEnter);
	}
	/// <summary>
	/// For player controls, the server applies the request only if enterTo accepts it; other
	/// controls skip that check.
	/// </summary>
	[Command]
	void Cmd_TrySetParent(GameObject netControlGo, Sitdown.SitID sitData, bool resetPosRot, Vector3 pos, uint rot, int animEnter)
	{
		Control.SetParentData data = Control.SetParentData.FromNetControl(netControlGo, sitData, resetPosRot, pos, rot, animEnter);
		PlayerControl player = control as PlayerControl;
		if (player != null && !player.enterTo.TrySetParentByThisData(ref data))
			return;
		SetParentControl(data);
	}
	#endregion
	#region SetParent
	internal void SetParentControl(Control setControl)
	{
		SetParentControl(new Control.SetParentData() { control = setControl });
	}
	/// <summary>
	/// Server only. Order: send radio if needed, store parent reference and seat, stop if the
	/// parent is unchanged, remove ownership from the old parent, apply the new parent, give
	/// ownership of the new parent to this control's connection, teleport if asked, then broadcast.
	/// </summary>
	internal void SetParentControl(Control.SetParentData data)
	{
		if (NetManager.isServer)
		{
			if (control && control.input && data.control && control.input.netInput.netConnect)
				control.input.netInput.netConnect.SendRadioIfNeed(data.control);
			parentNetControl = data.netControlGo ? data.netControlGo.GetComponent<NetControl>() : null;
			parentSitID = data.sitID;

			Control setControl = data.control;
			if (NetManager.isLogType(NetManager.mLogType.Info))
			{
				Debug.Log("NetControl.SetParentControl " + (setControl ? setControl.name : "null"));
			}

			// This early return comes after parentNetControl and parentSitID are stored but before
			// the RPC, so an unchanged parent sends nothing to clients.
			if (setControl == control.parent_control)
				return;

			if (control.parent_control && control.input && control.isPossibleToHandleParent())
			{
				control.parent_control.net_control.SetOwner_WithChecks(null);
			}
			control.SetParentControlV(data);
			if (control.parent_control && control.input && control.input.netInput.netConnect && control.isPossibleToHandleParent())
			{
				control.parent_control.net_control.SetOwner_WithChecks(control.input.netInput.netConnect.netIdentity);
			}
			if (data.resetPosRot)
			{
				smoothSync.teleport(nTime.NetworkTimeCached, data.pos, NetCompress.Rotation.Decompress(data.rot), false);
			}
			Rpc_SetParentControl(data.netControlGo, data.sitID, data.resetPosRot, data.pos, NetCompress.Rotation.Identity, data.needAnimEnter);
			return;
		}
		Debug.LogError("NetControl.SetParentControl can be called only on server side!!!");
	}
	/// <summary>
	/// Gives network authority over this object to the given identity, or removes it when null, and
	/// applies the same owner through NetCarForkLift.
	/// </summary>
	internal void SetOwner_WithChecks(NetworkIdentity ownderIdentity)
	{
		NetManagerStaticTools.SetOwner(netIdentity, ownderIdentity, true);
		NetCarForkLift.SetOwner(this, ownderIdentity);
	}
	#endregion

	#region radio
	[TargetRpc]
	internal void Target_Radio(NetworkConnection to, string setSelectRadioStation)
	{
		if (NetManager.isLogType(NetManager.mLogType.Info))
		{
			Debug.Log("SelectRadioStation: " + setSelectRadioStation + " car " + objName);
		}

		// The station is always stored, but it plays only when the local first user is in or on
		// this car.
		radioSelect = setSelectRadioStation;
		InputControl first = InputControl.GetFirstUser();
		if (first && first.currentOrParent == control && Radio.me && control is CarControl)
			Radio.me.Play(control as CarControl);
	}
	#endregion

 #region Rpc_SetParent
	[ClientRpc]
	internal void Rpc_SetParentControl(GameObject setNetControl, Sitdown.SitID sitData, bool resetPosRot, Vector3 pos, uint rot, int animEnter)
	{
		parentNetControl = setNetControl ? setNetControl.GetComponent<NetControl>() : null;
		parentSitID = sitData;
		// The parent's control is created before it is used so SetParentControlV has a target.
		if (parentNetControl != null && parentNetControl.control == null && control != null)
			parentNetControl.ActualCreateControl();
		if (control != null)
		{
			Control.SetParentData data = Control.SetParentData.FromNetControl(setNetControl, sitData, resetPosRot, pos, rot, animEnter);
			control.SetParentControlV(data);
		}
		if (resetPosRot)
		{
			smoothSync.teleport(nTime.NetworkTimeCached, pos, NetCompress.Rotation.Decompress(rot), false);
		}
	}
#endregion
	#region live
	internal float curLive = 100;
	[ClientRpc]
	public void Rpc_SetLive(float value, bool isInit, WhoKill.NetWersion who)
    {    
        // CreateByName acts only on the server. curLive still holds the old value here, so
        // LiveChanget sees both old and new values.
        CreateByName();
        LiveChanget(curLive, value, isInit, ref who);
		curLive = value;
		if (control)
			control._ActualSetLive(value, isInit, WhoKill.Init(who));
	}
	#region Event System
	/// <summary>
	/// mayKill is true only when live goes from non-zero to zero: 30→0 is a kill, 0→0 is not. The
	/// server tells every event, and online clients then update hit and kill UI for the local user.
	/// </summary>
	internal void LiveChanget(float was, float set, bool isInit, ref WhoKill.NetWersion who)
	{
		bool mayKill = Control.isLiveZero(was) == false && Control.isLiveZero(set);
		if(mayKill && NetManager.isServer)
		{
			foreach (var ev in Net_BaseEvent.instances)
				ev.BecomeDead(this, ref who);
		}

		if (!NetManager.isOnlineClient)
			return;
		if (mayKill && Net_BaseEvent.curUserInRaceInst)
		{
			Net_BaseEvent.curUserInRaceInst.BecomeDead(this, ref who);
		}

		// Branch for when the local user's object was damaged by someone else: show the hit
		// direction with the damage amount, mark the attacker as an enemy and, on death, show who
		// killed the user.
		if (was > set && netInputControl && netInputControl.input == InputControl.firstUser && who.netInputControl != netInputControl)
		{
			Vector3 src;
			
			if (who.TryGetPos(out src))
			{
				UI_PlayerHitDirection.AddHit(src, was - set);
			}
			NetControl net = who.netControlGO ? who.netControlGO.GetComponent<NetControl>() : null;
			if (net)
				net.isMarkAsAnamyForCurUser = nTime.GameThisFrame;
			if (mayKill)
				NetUI_WhoKillYou.Show(who.netInputControl, true, null);
		}


		// Branch for when the local user caused the change: mark this object as an enemy, then
		// show the kill UI on death or a damage icon above it on a hit.
		if (who.netInputControl && who.netInputControl != netInputControl && who.netInputControl.input == InputControl.firstUser)
		{
			isMarkAsAnamyForCurUser = nTime.GameThisFrame;
			if (mayKill)
			{
				NetUI_WhoKillYou.Show(netInputControl, false, this);
			}

            if (!mayKill && was > set)
			{
				UI_EventIcon_LiveChanget.Create(getPosForMiniMap + new Vector3(0, 1, 0), was - set);
			}

			if (netInputControl)
			{
				netInputControl.ui.ForceShowNikName();
			}
		}
		// A kill clears the enemy mark that was set earlier in this call.
		if (mayKill)
			isMarkAsAnamyForCurUser = 0f;
	}
	#endregion
	#endregion
	#region restore
	/// <summary>
	/// Snapshot of one object's state, filled by Store and applied by Target_ReStore on a single
	/// connection.
	/// </summary>
	public struct StoreData
	{
		public float initLive;
		public Weapone.Type selectWeapone;
		public GameObject parentNetGo;
		public Sitdown.SitID parentSitID;
		public Vector3 trSync_Pos;
		public Quaternion trSync_Rot;
        public uint camDir;
    }
	/// <summary>
	/// Applies parent, live and weapons first, so that either a new control (via CreateByName) or
	/// the existing one (via InitAllDataToControl_IfTheyCreated) picks them up. Then it sets camera
	/// direction and teleports to the stored pose.
	/// </summary>
	[TargetRpc]
	public void Target_ReStore(NetworkConnection target, StoreData data)
	{
		parentNetControl = data.parentNetGo ? data.parentNetGo.GetComponent<NetControl>() : null;
		parentSitID = data.parentSitID;
		curLive = data.initLive;
		NetWeapones.ReStore(ref data);

		if (control == null)
		{
			CreateByName();
		}
		else
		{
			InitAllDataToControl_IfTheyCreated();
		}
		
		net_camDir = NetCompress.Rotation.Decompress(data.camDir);

		smoothSync.teleport(nTime.NetworkTimeCached, data.trSync_Pos, data.trSync_Rot, false);
		UpObjNameInEditor();
		return;

	}
	/// <summary>
	/// Reapplies every cached synced value to a control that was just created. A seated control
	/// gets its parent's control created and is attached to it; otherwise it is placed at the last
	/// received pose.
	/// </summary>
	private void InitAllDataToControl_IfTheyCreated()
	{
		if (control == null)
			return;

		NetControl parentNet = parentNetControl ? parentNetControl.GetComponent<NetControl>() : null;
		if (parentNet != null)
		{
			parentNet.ActualCreateControl();
			Control.SetParentData data = Control.SetParentData.FromNetControl(parentNetControl ? parentNetControl.gameObject : null, parentSitID, false, Vector3.zero, NetCompress.Rotation.Identity, 0);
			control.SetParentControlV(data);
		}
		else
			control.SetPosAndRot(smoothSync.lastRecivePos, smoothSync.lastReciveRot);
		control._ActualSetLive(curLive, true, default(WhoKill));
		control.inputOwner = ownerNetInput ? ownerNetInput.GetComponent<NetInputControl>().input : null;
		control.isLocked = isLocked;
		LoadFromXmlIfExists();
		if (netInputControl)
			netInputControl.InitInputForControl();

		control.SetCamDir(net_camDir);
		NetWeapones.ControlCreated();

	}

	/// <summary>
	/// Reads live and pose from the control, so a control must exist when this is called.
	/// </summary>
	public void Store(NetworkConnection conn, ref StoreData data)
    {
		data.initLive = control.live;
		
		data.parentNetGo = parentNetControl ? parentNetControl.gameObject : null;
		data.parentSitID = parentSitID;
		data.camDir = NetCompress.Rotation.Compress(net_camDir);
		data.trSync_Pos = control.body_pos;
		data.trSync_Rot = control.body_rot;
		NetWeapones.Store(conn, ref data);
	}
	#endregion
	#region fixit
	/// <summary>
	/// The server repairs its own copy, then relays the repair to each used slot that is real-time
	/// or near, except the owning connection.
	/// </summary>
	[Command]
	internal void Cmd_FixIt()
	{
		control.FixIt(false);
		for (int index = 0; index < NetManager.curCount; index++)
		{
			SyncState state = distForInputs[index];
			if (state.isUsed_AndRealTimeOrNear && state.connect2player != netIdentity.clientAuthorityOwner)
			{
				Target_FixIt(state.connect2player);
			}
		}
	}
	[TargetRpc]
	void Target_FixIt(NetworkConnection target)
	{
		control.FixIt(false);
	}
	#endregion
	#region azot
	[Command(channel = 1)]
	internal void Cmd_FireAzot()
	{
		for (int index = 0; index < NetManager.curCount; index++)
		{
			SyncState state = distForInputs[index];
			if (state.isUsed_AndRealTimeOrNear && state.connect2player != netIdentity.clientAuthorityOwner)
			{
				Target_FireAzot(state.connect2player);
			}
		}
	}
	[TargetRpc(channel = 1)]
	void Target_FireAzot(NetworkConnection target)
	{
		// The authority holder already fired, so it ignores the echo.
		if(hasAuthority)
		{
			Debug.Log("Selft back azot");
			return;
		}
		Weapone w = !control ? null : WeaponeAzot1.FillNitro(control as CarControl, true);
		if (w)
			w.Fire();
	}
	#endregion
	#region ghostSmooth
	[Command]
	public void Cmd_RequaredGhost()
	{
		NetControlGhost.RequaredGhost(this);
	}
	#endregion
	#region camDir
	internal Quaternion net_camDir = Quaternion.identity;
	[TargetRpc(channel = 1)]
	public void Target_CamDir(NetworkConnection target, uint camDir)
	{
		net_camDir = NetCompress.Rotation.Decompress(camDir);
		if (control)
			control.SetCamDir(net_camDir);
	}
	/// <summary>
	/// Relays only to slots that are used and real-time, a stricter filter than the repair and
	/// nitro relays.
	/// </summary>
	[Command(channel = 1)]
	public void Cmd_CamDir(uint camDir)
	{
		net_camDir = NetCompress.Rotation.Decompress(camDir);
		if (control)
			control.SetCamDir(net_camDir);

		for (int index = 0; index < NetManager.curCount; index++)
		{
			SyncState state = distForInputs[index];
			if (state.isUsed_AndRealTime && state.connect2player != netIdentity.clientAuthorityOwner)
			{
				Target_CamDir(state.connect2player, camDir);
			}
		}
	}
    #endregion

    [SerializeField]
	internal float client_dist2cam = 9999;
	/// <summary>
	/// Game time at which this object was marked as an enemy; 0 means not marked.
	/// </summary>
	internal float isMarkAsAnamyForCurUser;
	public bool isAnamyForCurUser()
	{
		if (Net_BaseEvent.curUserInRaceInst && Net_BaseEvent.curUserInRaceInst.isAnamyForUser(this))
			return true;
		// A mark lasts 30000 units of game time; the > 1f check treats 0 as unset.
		if (isMarkAsAnamyForCurUser > 1f && nTime.GameThisFrame - isMarkAsAnamyForCurUser < 30000)
			return true;
		return false;
	}
	/// <summary>
	/// Friendly fire requires two distinct inputs in the same event, and that event decides.
	/// </summary>
	public bool isFriendlyFire(NetInputControl who)
	{
		if (who == null || netInputControl == null || who == netInputControl || netInputControl.curEvent == null || who.curEvent == null || netInputControl.curEvent!=who.curEvent)
			return false;
		return who.curEvent.isFriendlyFire(netInputControl, who);
	}
}
