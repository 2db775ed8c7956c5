/*
 * Each client gets a networked connection object that links it to a server-side NetInputControl
 * and the player character behind it. On the owning client, OnStartLocalPlayer sends the stored
 * private ID, nickname and player XML to the server. If no ID is stored yet, it asks the server
 * for a GUID, saves the reply and sends again. On the server, Cmd_SetPrivateID either reattaches
 * an existing input with the same private ID or creates and spawns a new control and input at the
 * next free index. The server also drops connections whose incoming packet count stops changing,
 * and answers time-sync and radio requests.
 */
using System;
using System.Collections.Generic;
using Smooth;
using UnityEngine;
using UnityEngine.Networking;

public class NetConnect : NetworkBehaviour {
    /// <summary>
    /// Incremented in Awake and never decremented, so the editor-only name suffix keeps growing
    /// across connections.
    /// </summary>
    internal static int totalConnectCount = 0;

    /// <summary>
    /// Set to the local player's connection in OnStartLocalPlayer and cleared in OnDestroy only if
    /// it still points to this object.
    /// </summary>
    internal static NetConnect curConnect;
    /// <summary>
    /// PlayerPrefs key under which the private GUID is saved and read.
    /// </summary>
    internal const string private_id = "private_id_v1";
    [SerializeField] public string privateGUID;
    [SerializeField] public string nikName;

    public string playerXml;

    public NetInputControl netInput;
    public NetworkConnection conn;

    public int serverTimeCreated;

    internal NetworkIdentity netIdentity;
    internal bool isRadioSend;

    internal float disconnectPressTime;

    private float lastReciveMsgTime;
    float lastTimeCheckAutoDrop;

    public int LastIncomingPacketCount;
    /// <summary>
    /// A change in the transport's incoming packet count counts as activity and refreshes
    /// lastReciveMsgTime. For example, if the count stays at 17, the time is not refreshed, and
    /// once nTime.GameThisFrame moves more than 4000 past it this returns true. The error byte is
    /// not checked.
    /// </summary>
    internal bool isNeedDropByTimeout()
    {
        byte err;
        int packCount = NetworkTransport.GetIncomingPacketCount(conn.hostId, conn.connectionId, out err);
        if (LastIncomingPacketCount != packCount)
        {
            LastIncomingPacketCount = packCount;
            lastReciveMsgTime = nTime.GameThisFrame;
        }

        return (nTime.GameThisFrame - lastReciveMsgTime) > 4000;
    }

    internal void UpdateAutoDisconnect()
    {
        lastTimeCheckAutoDrop = nTime.GameThisFrame;
        // IgnoreSelfAutoDropByTime only suppresses the removal; the timeout is still evaluated and
        // the packet count updated.
        if (isNeedDropByTimeout() && !IgnoreSelfAutoDropByTime) {
            RemoveConnect("TimeOut");
        }
    }
    public bool IgnoreSelfAutoDropByTime;

    void Awake() {
        netIdentity = GetComponent<NetworkIdentity>();
        ++totalConnectCount;
        if (Application.isEditor)
        {
            name = name.Replace("(Clone)", "");
            name += "_idx: " + totalConnectCount;
        }
        // Seeding the receive time here keeps a fresh connection from counting as timed out before
        // its first packet check.
        lastReciveMsgTime = nTime.GameThisFrame;
    }

    void OnDestroy() {
        if(NetManager.isLogType(NetManager.mLogType.Info))
            Debug.Log("Destory net Connect, name: "+
                name+ " lastRecivePackets: "+(nTime.GameThisFrame-lastReciveMsgTime));

        if(curConnect == this)
            curConnect = null;
        if (netInput)
        {
            // Only the input's link to this game object is cleared; the input itself stays in
            // InputControl.inputs, so a later connection with the same private ID can reclaim it.
            netInput.SetNetConnectGO(null);
        }
        netInput = null;
    }

    public override void OnStartLocalPlayer() {
        base.OnStartLocalPlayer();
        SendAllDataAboutMe();
        curConnect = this;
    }

    private void SendAllDataAboutMe() {

        string savedPrivateID = GetPrivateID();
        // GetPrivateID returns an empty string only in non-debug builds outside the Android editor
        // when no key is saved. Target_SetGUID saves the new ID and calls this method again, so
        // the second pass reaches the send below.
        if (string.IsNullOrEmpty(savedPrivateID)) {
            Cmd_GiveMeGUID();
            return;
        }
        string playerXml = PlayerSaveLoad.GetPlayerXml(PlayerSaveLoad.GetLastSavedSelectSex());

        Cmd_SetPrivateID(savedPrivateID, NetUI_NikName.ReadNikName(), playerXml, Application.platform);
    }

    [Command] internal void Cmd_DisconnectMe()
    {
        conn.Disconnect();

        NetManagerTools.RemoveToCacheClientItems(netInput, false);
    }

    /// <summary>
    /// Runs on the server; rich text is stripped from the nickname before it is stored and passed
    /// on with the input.
    /// </summary>
    [Command] void Cmd_SetPrivateID(string setPrivateID, string setNikName, string setPlayerXml, RuntimePlatform platform)
    {
        privateGUID = setPrivateID;
        nikName = NetManagerTools.RemoveRitchText(setNikName);
        if (NetManager.isLogType(NetManager.mLogType.Info)) {
            Debug.Log("Player: " + nikName+" guid: "+ privateGUID + " PlayerXml: " + setPlayerXml);
        }
        InitInputControl(setPlayerXml,platform);
    }

    [Command] void Cmd_GiveMeGUID()
    {
        // The GUID is generated on the server and sent only to this connection.
        Target_SetGUID(this.conn, Guid.NewGuid().ToString());
    }
    [TargetRpc] void Target_SetGUID(NetworkConnection c, string setGUID)
    {
        SaveNewGUID(setGUID);
        privateGUID = setGUID;
        SendAllDataAboutMe();
    }

    internal static void SaveNewGUID(string newGUID)
    {
        // In the Android editor nothing is saved, which matches GetPrivateID returning a fixed
        // string there.
        if (Platform.isAndroidPoroject_InEditor())
        {
            return;
        }
        PlayerPrefs.SetString(private_id, newGUID);
        PlayerPrefs.Save();

        if (NetManager.me)
            NetManager.me.privateGUID = newGUID;
    }

    [TargetRpc] void Target_Ready(NetworkConnection c)
    {
        // Sent when the reconnect path performs no spawn, so the client's fade still ends.
        FadeUI.me.SetFade(false, 1, 1);
    }

    static string randomDebugID;

    internal static string GetPrivateID()
    {
        if (Platform.isAndroidPoroject_InEditor())
        {
            return "Android_Editor";
        }
        // Debug builds use a number from 0 to 9999 cached for the process, so several local
        // instances usually get different IDs, though two can still collide.
        if (Debug.isDebugBuild)
        {
            if (string.IsNullOrEmpty(randomDebugID)) {
                randomDebugID = mRandom.Range(0, 10000).ToString();
            }
            return randomDebugID;
        }

        if (PlayerPrefs.HasKey(private_id))
        {
            return PlayerPrefs.GetString(private_id);
        }
        return "";
    }

    const string ignoreBarny_WrongWeaponesInHand = "Barney";

    /// <summary>
    /// The first input whose pirvateConnectID matches the private GUID is taken over: any previous
    /// connection is removed, ownership is moved, chat and event states are resent, and the
    /// existing character is respawned or resumed. Returns false when nothing matches.
    /// </summary>
    bool TryAssingToExistsUserInput(string setPlayerXml)
    {
        //try to search old connection

        for (int i = 0; i < InputControl.inputs.Count; i++)
        {

            NetInputControl temp = InputControl.inputs[i].netInput;
            if (temp && temp.pirvateConnectID == privateGUID)
            {
                temp.connectionCreateCount++;
                this.netInput = temp;
                if(netInput.netConnect)
                {
                    // The old connection object can still be alive if the client returns before
                    // the timeout drops it.
                    netInput.netConnect.RemoveConnect("ReConnect");
                }
                NetManagerStaticTools.SetOwner(temp.netIdentity, this.netIdentity, false);
                temp.SetNetConnectGO(this.gameObject);
                temp.connect2player = this.conn;
                AssingNewConnectionForObjects();
                NetChat.me.SendAllChatMessagesFor(this.conn);
                Net_BaseEvent.SendStatesForNewConnection(this.conn, temp);

                PlayerControl pc = temp.input.currentPlayer;
                //do respawn if exist
                if (pc)
                {
                    pc.net_control.SetXmlDataServer(setPlayerXml);
                    NetManagerStaticTools.SetOwner(pc.net_control.netIdentity, this.netIdentity, false);
                    //if it not in car, spawn
                    if (!pc.parent_control)
                    {
                        // A ragdolled character on foot is not respawned; the client is only told
                        // to fade in.
                        if (pc.ragdoll.isRagdolled)
                        {
                            Target_Ready(conn);
                        }
                        else
                        {
                            netInput.spawn.Spawn(pc.body_pos, pc.body_rot, false, false);
                        }
                    }
                    else
                    {
                        Control carControl = pc.parent_control;
                        // The car's ownership moves and a spawn happens at the car's pose only
                        // when the character can handle its parent; the radio state is sent in
                        // both cases.
                        if (pc.isPossibleToHandleParent())
                        {
                            carControl.net_control.SetOwner_WithChecks(netIdentity);
                            netInput.spawn.Spawn(carControl.body_pos, carControl.body_rot, false, false);
                        }
                        else
                        {
                            Target_Ready(conn);
                        }
                        SendRadioIfNeed(carControl);
                    }
                }

                return true;
            }
        }

        return false;
    }

    private void RemoveConnect(string reasone)
    {
        // Owned objects are unattached before netInput is cleared and the connection closed;
        // netInput must be non-null here.
        var conn = this.conn;
        NetManagerTools.UnattachOwnedObjects(conn, reasone);
        netInput.SetNetConnectGO(null);
        netInput = null;
        conn.Disconnect();
    }

    void AssingNewConnectionForObjects() {
        // The index selects this player's slot in each SmoothSync's syncs array; -1 means the
        // input is not registered, so nothing is reassigned.
        int number = NetManager.GetIndexInputControl(netInput);
        if (number == -1)
        {
            return;
        }

        foreach (var item in SmoothSync.instacnes)
        {
            item.syncs[number].SetNewConnection(conn);
        }
    }

    void InitInputControl(string setPlayerXml, RuntimePlatform platform)
    {
        // Reconnection is tried first, so a returning player does not take a new slot or count
        // against the player limit.
        if (TryAssingToExistsUserInput(setPlayerXml))
        {
            return;
        }

        if (NetManager.curCount >= NetManager.maxPlayersAllowed)
        {
            // A full server closes the new connection without creating a control or an input.
            conn.Disconnect();
            return;
        }
        NetChat.me.SendAllChatMessagesFor(this.conn);

        int number = NetManager.curCount; //сохраняем номер созданного контрола

        Vector3 spawnPos = SpawnPos.GetSpawnPos();

        // The new character is always created as "Male" from the client's XML and spawned for all
        // clients before the input exists.
        NetControl control = Instantiate(NetManager.me.netControl);
        control.objName = "Male"; control.xmlData = setPlayerXml;
        control.CreateByName();
        NetworkServer.Spawn(control.gameObject);

        this.netInput = InputControl.Create("Player_" + playerControllerId, InputControl.Type.NetUser, null)
            .netInput;
        netInput.name += " " + playerControllerId+"_privateID: "+privateGUID;
        (this.netInput).connect2player = this.conn;
        this.netInput.nikName = this.nikName;
        this.netInput.color = NetManagerTools.FindColorForUser(netInput);

        this.netInput.serverTimeCreated = nTime.NetworkTimeCached;
        this.netInput.onServerNetPlayer = control;
        this.netInput.pirvateConnectID = privateGUID;
        this.netInput.platform = platform;
        this.netInput.SetNetConnectGO(this.gameObject);

        // Client authority lets the owning client drive this input object.
        NetworkServer.SpawnWithClientAuthority(netInput.gameObject, conn);

        // number was read before curCount++, so the input goes into the slot that matches the
        // index used for the sync arrays below.
        NetManager.netControlsByIndex[number] = netInput;
        NetManager.curCount++;

        netInput.GetComponent<NetInputControl>().SetCurrentGoOnServer(control.gameObject);

        //инициализируем ссылки на позиции для всех
        control.smoothSync.InitDistForAll(netInput, spawnPos);

        //спавним персонажа НЕ по сети
        netInput.spawn.Spawn(spawnPos, Quaternion.identity, true, false);

        foreach (var item in SmoothSync.instacnes)
        {
            // Every other synced object initialises its slot for the new player at that object's
            // current position.
            if (item.control != control) //исключаем этот же объект
            {
                item.syncs[number].Init(item, netInput, item.getPosition(), item.control ? item.control.net_control.onServerSelfNetInput : null);
            }
        }
        // The new input's state is sent only to inputs connected through ULocalConnectionToClient,
        // that is, the host's own local client.
        NetInputControl.StoreData storeData = new NetInputControl.StoreData();
        netInput.Store(ref storeData);
        for (int i = 0; i < InputControl.inputs.Count; i++)
        {
            InputControl input = InputControl.inputs[i];
            if (input.netInput && input.netInput.isConnected && input.netInput.connect2player is ULocalConnectionToClient)
            {
                netInput.Target_ReStore(input.netInput.connect2player, storeData);
            }
        }
        Net_BaseEvent.SendStatesForNewConnection(conn, netInput);

        // When Control.controls holds exactly one entry, a "Lexi" car is delivered and the fly
        // camera is moved to the character.
        if (Control.controls.Count == 1) {
            netInput.DeliveryCar("Lexi", "", true);
            FlyCamera.EnableAndSetPosTo(control.control.body_pos);
        }
    }

    string GeneratePlyaerSkinId()
    {
        // The first player is always "Carl". Otherwise a random human is picked and clamped into
        // 0..Count-1, so with 5 entries r stays in 0..4 even if Range returns 5.
        if (NetManager.me.numPlayers == 0)
        {
            return "Carl";
        }
        List<ControlArray.ControlItem> list = ControlArray.byType(ControlArray.Type.Human).controls;
        int r = Mathf.Clamp(mRandom.Range(0, list.Count), 0, list.Count - 1);
        string name = list[r].name;
        if (name == ignoreBarny_WrongWeaponesInHand) {
            return "Carl"; //this guy invalid weapones in hand and problem with osAnimation
        }
        return name;
    }

    [Command(channel = 1)] internal void Cmd_SynkTime(float clientMs)
    {
        // Runs on channel 1; echoes the client's timestamp back together with the server's
        // nTime.Ms, and the client passes both to NetworkTime.SetSynkTime.
        Target_SynkTime(this.conn, nTime.Ms, clientMs);
    }

    [TargetRpc(channel = 1)] void Target_SynkTime(NetworkConnection t, float serverMs, float clientMs)
    {
        NetworkTime.SetSynkTime(serverMs, clientMs);
    }

    internal void SendRadioIfNeed(Control carControl)
    {
        // Nothing is sent before the connection is ready. The radio XML goes out once per
        // connection object, while the car's station is sent on every call.
        if (!conn.isReady)
        {
            return;
        }
        if (!isRadioSend)
        {
            isRadioSend = true;
            Target_SetRadioXml(conn, Radio.GetRadioXml());
        }
        if (carControl)
        {
            carControl.net_control.Target_Radio(conn, carControl.net_control.radioSelect);
        }
    }

    [TargetRpc] public void Target_SetRadioXml(NetworkConnection to, string xmlRadio)
    {
        if (NetManager.isLogType(NetManager.mLogType.Info))
        {
            Debug.Log("Recive Xml Radio: "+ xmlRadio);
        }
        // Runs on the receiving client and loads the server's radio XML into Radio.me.
        Radio.me.Load(xmlRadio);
    }

}
