/*
 * Represents one player's networked input on both server and clients, built on the UNET high-level
 * API. Button presses and move-to-point orders go from the owning client to the server by Command.
 * The server applies them and relays them to other clients by TargetRpc, filtered through
 * onServerNetPlayer.distForInputs. The server also assigns which NetControl object this input
 * drives, passes network authority over it to the player's NetConnect, and mirrors the choice to
 * clients. It also checks for idle or orphaned players and queues them in
 * NetManager.me.needKikByNotMoveTime. A late-joining client gets the current state through Store
 * and Target_ReStore.
 */
using System;
using UnityEngine;

using UnityEngine.Networking;

public class NetInputControl :NetworkBehaviour
{
    internal InputControl input;
    internal NetworkIdentity netIdentity;
    internal NetControl onServerNetPlayer;

    /// <summary>
    /// The hook runs SetNetConnectGO on clients when the server changes this value, which resets
    /// the idle timers and the UI view flags there too.
    /// </summary>
    [SyncVar(hook = "SetNetConnectGO")]
    public GameObject netConnectGO;
    public NetConnect netConnect;
    public NetSpawn spawn;
    public Net_BaseLobby_Cmds baseLobby_cmds;
    public Net_BaseEvent curEvent;
    public Color color;
    public string nikName;
    public GameObject netControlGO;
    public bool watchAds;
    public short rtt;
    public byte fps;
    public int serverTimeCreated;
    public string pirvateConnectID;
    /// <summary>
    /// DateTime ticks (100 ns units) taken in SetNetConnectGO, so each (re)assignment of the
    /// connection restarts it.
    /// </summary>
    public long utc_connect;
    [SyncVar]
    public RuntimePlatform platform;
    internal float lastTimeAskThisConnectID;

    float removeNetConnectTime;
    float lastTimeRecivePresses;
    public NetControl netControl;
    public NetInputControlUI ui;
    public NetworkConnection connect2player;
    internal bool isViewUI_AllMap;
    internal bool isViewUI_PlayersLists;
    internal bool isViewUI_ServerInfo;

    /// <summary>
    /// Resolves through netControl, so it is null whenever no object is assigned, even if
    /// netControlGO is set.
    /// </summary>
    internal Control control
    {
        get
        {
            if (!netControl)
                return null;
            return netControl.control;
        }
    }

    internal bool isConnected
    {
        get
        {
            if (!netConnect)
                return false;

            var co = netConnect.conn;
            // A hostId of -1 or a connection that is not ready counts as disconnected, as does a
            // missing NetConnect.
            if (co == null || co.hostId == -1 || !co.isReady)
                return false;

            return true;
        }
    }

    float autoDisconnectChechTime;

    
    

    void Awake()
    {
        netIdentity = GetComponent<NetworkIdentity>();
        input = gameObject.AddComponent<InputControl>();
        // Seeds the check timer so the first idle check on the server runs 10000 clock units after
        // creation.
        autoDisconnectChechTime = nTime.GameThisFrame;
    }

    void OnDestroy()
    {
        NetUI_WhoKillYou.RemoveIfExists(this);
    }

    public override void OnStartClient()
    {
        base.OnStartServer();
        SetNetConnectGO(netConnectGO);
    }

    internal void SetNetConnectGO(GameObject setNetConnectGO)
    {
        netConnectGO = setNetConnectGO;
        netConnect = netConnectGO ? netConnectGO.GetComponent<NetConnect>() : null;
        lastTimeRecivePresses = nTime.GameThisFrame;
        // Zero means a connection exists; otherwise it records when the connection went missing,
        // which CheckDisconnect measures its grace period from.
        removeNetConnectTime = netConnect ? 0 : nTime.GameThisFrame;
        isViewUI_PlayersLists = isViewUI_ServerInfo = isViewUI_AllMap = false;
        utc_connect = DateTime.UtcNow.Ticks;
    }


    internal void  UpdateManual(bool isServer)
    {
        spawn.UpdateManual(isServer);
        // Idle checks are throttled to one every 10000 clock units; CheckDisconnect resets
        // autoDisconnectChechTime itself.
        if (isServer && nTime.GameThisFrame - autoDisconnectChechTime > 1000 * 10)
            CheckDisconnect();
        if (isServer && netConnect)
            netConnect.UpdateAutoDisconnect();
    }

    /// <summary>
    /// Assumes a kick and then clears it if the player showed recent activity within 120000 units.
    /// That covers a button press, movement of the server-side player object, or movement of the
    /// parent control's object. A player with no NetConnect is still kicked once the connection has
    /// been gone 120000 units and the ID was not asked for in the last 10000, or unconditionally
    /// after 160000. Example: connection lost at 370000 and ID last asked at 495000. At 500000
    /// neither rule fires (130000 &lt; 160000). At 540000 the 170000 gap triggers the kick.
    /// </summary>
    void CheckDisconnect()
    {
        var curTime = autoDisconnectChechTime = nTime.GameThisFrame;
        bool isNeedKick = true;
        if (curTime - lastTimeRecivePresses < 1000 * 60 * 2 || curTime - onServerNetPlayer.smoothSync.LastTimeMoved < 1000 * 60 * 2)
            isNeedKick = false;
        else
        {
            var c = control;
            // Replaces c with its parent, so only the parent's movement is tested here.
            if (c)
                c = c.parent_control;
            if (c && curTime - c.net_control.smoothSync.LastTimeMoved < 1000 * 60 * 2)
                isNeedKick = false;
        }

        if(!isNeedKick && !netConnect)
        {
            if (curTime - removeNetConnectTime > 1000 * 60 * 2 && curTime - lastTimeAskThisConnectID > 1000 * 10)
                isNeedKick = true;
            else if(curTime - removeNetConnectTime > 1000 * 160)
                isNeedKick = true;
        }

        if (isNeedKick)
            NetManager.me.needKikByNotMoveTime.Add(this);
    }

    [Command]
    internal void Cmd_ChangeViewUI(bool isViewMiniMap, bool isViewPlayerList, bool isViewServerInfo)
    {
        isViewUI_AllMap = isViewMiniMap;
        isViewUI_PlayersLists = isViewPlayerList;
        isViewUI_ServerInfo = isViewServerInfo;
        if (NetManager.isLogType(NetManager.mLogType.Info))
            Debug.Log("ChangeViewUI: " + nikName + " isViewMap: " + isViewUI_AllMap + " isViewPlayersList: " + isViewUI_PlayersLists + " isViewUI_ServerInfo " + isViewUI_ServerInfo, gameObject);
    }

    [TargetRpc(channel = 1)]
    public void Target_Rtt(NetworkConnection connect2Player, short setRtt)
    {
        rtt = setRtt;
    }
    [TargetRpc(channel = 1)]
    public void Target_ServerInfoPlayer(NetworkConnection connect2Player, NetUI_ServerInfoPlayerItem.InfoData data)
    {
        NetUI_ServerInfo.SetInfoPlayerData(this, data);
    }

    [TargetRpc(channel = 1)]
    public void Target_ServerInfo(NetworkConnection connect2Player, NetUI_ServerInfo.InfoData data)
    {
        NetUI_ServerInfo.SetInfoData(data);
    }

    [Command(channel = 1)]
    public void Cmd_Fps(byte setFps)
    {
        fps = setFps;
    }

    public override void OnStartAuthority()
    {
        if (!NetManager.isServer)
            input.type = InputControl.Type.User;
    }

    /// <summary>
    /// Server entry point for switching the controlled object. It revokes authority from the
    /// previous object, applies the new one locally, grants authority to this player's NetConnect
    /// identity, then tells all clients. No authority is granted when netConnect is missing.
    /// </summary>
    internal void SetCurrentGoOnServer(GameObject go)
    {
        if (netControlGO) //Для того, что бы мы не могли подконтроллить несколько авто. Иначе будет перестрелка в слэптике
        {
            var nc = netControlGO.GetComponent<NetControl>();
            if (nc && nc.netIdentity)
                nc.SetOwner_WithChecks(null);
        }

        ApplyNetControlGO(go);
        if (netControlGO && netConnect)
        {
            var nc = netControlGO.GetComponent<NetControl>();
            if (nc && nc.netIdentity)
                nc.SetOwner_WithChecks(netConnect.netIdentity);
        }

        Rpc_SetCurrentGO(go);
    }

    private void ApplyNetControlGO(GameObject go)
    {
        // Repeated calls for the same object are ignored, which keeps the server path and the Rpc
        // echo on a host from re-running CreateByName.
        if (netControlGO && netControl && netControl.gameObject == go)
            return;//Она это уже сделала, хоть этого и не видно из-за хуков

        // Clears the back-reference only if it still points here, so another input that has since
        // taken over the old object keeps its link.
        if (netControl && netControl.netInputControl == this)
            netControl.netInputControl = null;

        netControlGO = go;
		netControl = netControlGO ? netControlGO.GetComponent<NetControl>() : null;

		if (netControl) //Для того, что-бы не нужно было лишний раз создавать объект, если нужно перерисовать тело с помощью magic key
		{
			netControl.CreateByName();
            netControl.netInputControl = this;
        }

        if (NetManager.isLogType(NetManager.mLogType.Info))
            Debug.Log("ApplyNetControlGO  " + (netControl ? netControl.objName : "null"), this);

        InitInputForControl();
    }

    /// <summary>
    /// Does nothing when no Control resolves, so the input keeps its previous target in that case.
    /// </summary>
    internal void InitInputForControl()
    {
        if (control)
        {
            input.SetCurrentGO(control ? control.gameObject : null);
            if (ui) 
                ui.ApplyOverrideColorForPlayerControl();
        }
    }

    [ClientRpc]
    void Rpc_SetCurrentGO(GameObject go)
    {
        ApplyNetControlGO(go);
    }


    private void SetNikName(string set)
    {
        if (nikName == set)
            return;
        nikName = set;
        ui.NikNameChanget();
        NetUI_PlayersList.UpdateListIfEnabled();
        NetUI_ServerInfo.UpdateListIfEnabled();
        if (Application.isEditor)
            name = "Net_Input " + nikName;
    }

    [Command]
    internal void Cmd_InitNikName(string set, string reasone)
    {
        // Rich text is stripped before comparison, so a name differing only in markup is treated
        // as unchanged and not rebroadcast.
        set = NetManagerTools.RemoveRitchText(set);
        if (nikName == set)
            return;
        nikName = set;

        // Sends the new name to every connected player's own connection, including this player, so
        // each client updates through SetNikName.
        for (int i = 0; i < NetManager.curCount; i++)
        {
            var ci = NetManager.netControlsByIndex[i];
            if(ci.isConnected)
                Target_SetNikName(ci.connect2player, nikName);
        }
    }

    [TargetRpc]
    internal void Target_SetNikName(NetworkConnection t, string set)
    {
        SetNikName(set);
    }

    [Command]
    internal void Cmd_AddMessage(string s)
    {
        NetChat.me.AddMessage(this, s);
    }

    /// <summary>
    /// The owning client routes through the server. The server sends directly only for inputs no
    /// client owns. Any other caller does nothing.
    /// </summary>
    public void SetMove2Point(InputBut.Move2Point move2Point)
    {
        if (isClient && hasAuthority) //локальный игрок
            Cmd_Move2Point(move2Point);
        else
        if (isServer && netIdentity.clientAuthorityOwner == null)
            Rpc_Move2Point(move2Point);
    }

    [Command]
    void Cmd_Move2Point(InputBut.Move2Point setMove2Point)
    {
        input.buts.move2point = setMove2Point;
        Rpc_Move2Point(setMove2Point);
    }

    [ClientRpc]
    void Rpc_Move2Point(InputBut.Move2Point setMove2Point)
    {
        // The owning client ignores the echo; only other clients apply the order.
        if (hasAuthority)
            return;
        input.buts.move2point = setMove2Point;
    }


    /// <summary>
    /// Same routing as SetMove2Point; b is a button index understood by input.buts.ButChange.
    /// </summary>
    public void ButChanget(int b, float set)
    {
        if (isClient && hasAuthority) //локальный игрок
            Cmd_ButChange(b, set);
        else
        if (isServer && netIdentity.clientAuthorityOwner == null)
        {
            Send2Clients_ButChange_IfNeed(b, set);
        }
    }

    [Command]
    void Cmd_ButChange(int but_index, float set_val)
    {
        // Every received press refreshes the idle timer that CheckDisconnect tests.
        lastTimeRecivePresses = nTime.GameThisFrame;
        input.buts.ButChange(but_index, set_val);
        Send2Clients_ButChange_IfNeed(but_index, set_val);
    }

    void Send2Clients_ButChange_IfNeed(int but, float val)
    {
        // Relays to the first NetManager.curCount entries of this player's distance table, only
        // those flagged as in use and real-time or near.
        for (int i = 0; i < NetManager.curCount; i++)
        {
            var it = onServerNetPlayer.distForInputs[i];
            if (it.isUsed_AndRealTimeOrNear)
            {
                // The flag is cleared before the send and checked after it, so the extra log line
                // appears only when the send itself produced a log.
                NetManagerTools.wasLog = false;
                Target_ButChange(it.connect2player, but, val);
                if (NetManagerTools.wasLog)
                {
                    Debug.Log("aabb Catch log, when send Target_ButChange, nikName " + nikName + " it.connect2player:  " + it.connect2player + " it.input.netConnect.conn: " + it.input.netConnect.conn + " conn_time " + (nTime.NetworkTimeCached - netConnect.serverTimeCreated));
                }
            }
        }
    }

    [TargetRpc]
    void Target_ButChange(NetworkConnection t, int but_index, float set_val)
    {
        if (hasAuthority)
            return;
        input.buts.ButChange(but_index, set_val);
    }

    /// <summary>
    /// Server-only, since it spawns through NetworkServer. A test drive gets no ownerNetInput, so
    /// Cmd_Lock cannot be used on it by this player. The car is built and aligned beside
    /// input.currentOrParent before spawning, then its smooth sync is initialised and teleported to
    /// the body pose.
    /// </summary>
    public void DeliveryCar(string fileName, string xmlData, bool isTestDrive)
    {
        var nc = Instantiate(NetManager.me.netControl);
        nc.objName = fileName;
        nc.xmlData = xmlData;
        nc.ownerNetInput = isTestDrive ? null : gameObject;
        nc.CreateByName();
        var c = nc.objItem.control;
        CarShop_Item.DeliveryCarAlign(c as CarControl, input.currentOrParent, null);
        NetworkServer.Spawn(nc.gameObject);
        var p = c.body_pos;
        nc.smoothSync.InitDistForAll(null, p);
        nc.smoothSync.teleport(nTime.NetworkTimeCached, p, c.body_rot, true);
    }

    [Command]
    internal void Cmd_DeliveryCar(string fileName, string xmlData, bool isTestDrive)
    {
        DeliveryCar(fileName, xmlData, isTestDrive);
    }

    [Command]
    internal void Cmd_WatchAds(bool setWatchAds)
    {
        watchAds = setWatchAds;
        // Same relay filter as button changes, so distant or unused slots do not learn the ad
        // state.
        for (int i = 0; i < NetManager.curCount; i++)
        {
            var it = onServerNetPlayer.distForInputs[i];
            if (it.isUsed_AndRealTimeOrNear)
                Target_WatchAds(it.connect2player, watchAds);
        }
    }

    [TargetRpc]
    internal void Target_WatchAds(NetworkConnection t, bool setWatchAds)
    {
        watchAds = setWatchAds;
    }

    [Command]
    public void Cmd_DropBomb(Vector3 position, Quaternion rotation, Vector3 velocity)
    {
        var b = Instantiate(NetManager.me.bomb);
        b.pos = position;
        b.rot = rotation;
        b.vel = velocity;

        // Records which player's input placed the bomb; Cmd_BombActivate later passes this
        // player's input to Bomb.RealActivate.
        b.netInputControlInstallIt = gameObject;
        
        NetworkServer.Spawn(b.gameObject);
        b.CreateBomb();
    }

    [Command]
    public void Cmd_BombActivate()
    {
        Bomb.RealActivate(input);
    }


    /// <summary>
    /// Snapshot the server builds with Store and sends with Target_ReStore to bring a client's copy
    /// of this player up to date.
    /// </summary>
    public struct StoreData
    {
        public Color32 color;
        public GameObject selectGO;
        public string nikName;
        public InputControl.Type type;
        public int serverTimeCreated;
        public GameObject curEvent;
    }

    [TargetRpc]
    public void Target_ReStore(NetworkConnection t, StoreData data)
    {
        color = data.color;
        serverTimeCreated = data.serverTimeCreated;
        // The owning client always becomes a User input and uses its locally saved nickname,
        // whatever the server snapshot says; other clients take the server's values.
        input.type = hasAuthority ? InputControl.Type.User : data.type;
        SetNikName(hasAuthority ? NetUI_NikName.ReadNikName() : data.nikName);

        if (NetManager.isLogType(NetManager.mLogType.Info))
        {
            var goName = data.selectGO ? data.selectGO.GetComponent<NetControl>().objName : "null";
            Debug.Log("ReStore.InputContrl nikName: " + nikName + " controlName " + goName + " hasAuthority " + hasAuthority, this);
        }

        ApplyNetControlGO(data.selectGO);
        if(hasAuthority && netControl)
        {
            PlayerWeaponesOwn.me.LoadWeaponesForOnline(netControl);
        }
        ui.DisableIconByEventIfNeed();
        SetCurEvent(data.curEvent ? data.curEvent.GetComponent<Net_BaseEvent>() : null);
    }

    /// <summary>
    /// Starts at 1; nothing in this class changes it.
    /// </summary>
    internal int connectionCreateCount = 1;

    public void Store(ref StoreData data)
    {
        data.color = color;
        data.nikName = nikName;
        data.selectGO = netControlGO;
        data.type = input.type;
        data.serverTimeCreated = serverTimeCreated;
        data.curEvent = curEvent ? curEvent.gameObject : null;
    }


    public void SetCurEvent(Net_BaseEvent setEvent)
    {
        // The equality guard ends the chain where the server's Rpc reaches a host client, which
        // calls back into this method with the same event.
        if (curEvent == setEvent)
            return;
        curEvent = setEvent;
        NetUI_PlayersList.UpdateListIfEnabled();
        if(NetManager.isServer)
            Rpc_SetCurEventGO(curEvent ? curEvent.gameObject : null);
    }


    [ClientRpc]
    void Rpc_SetCurEventGO(GameObject set)
    {
        SetCurEvent(set ? set.GetComponent<Net_BaseEvent>() : null);
    }

    [Command]
    internal void Cmd_InGarageDontKillMe()
    {
        if (NetManager.isLogType(NetManager.mLogType.Info))
            Debug.Log("Cmd_InGarageDontKillMe, elapse: " + (nTime.Ms - lastTimeRecivePresses));

        // Refreshes only the press timer, so a player idling in the garage is not queued for a
        // kick by the press rule.
        lastTimeRecivePresses = nTime.GameThisFrame;
    }

    [Command]
    internal void Cmd_ChangeRadio(GameObject car, string setRadiStation)
    {
        if(NetManager.me.isLogInfo_orLover())
            Debug.Log("Cmd Xml Radio: " + setRadiStation + " car: " + car.name, car);
        Radio.ChangeRadio(this, car, setRadiStation);
    }

    [Command]
    internal void Cmd_Lock(GameObject carNetControl, bool setLock)
    {
        var nc = carNetControl.GetComponent<NetControl>();
        // Only the player recorded as the car's owner may change its lock; other requests are
        // logged as errors and ignored.
        if(nc.ownerNetInput == gameObject)
            nc.isLocked = setLock;
        else
            Debug.LogError("Cmd_Lock try lock not own obj", carNetControl);
    }
}
