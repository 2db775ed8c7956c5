/*
 * Runs a team shooter event on the network, either two teams (command ids 1 and 2) or a survival
 * mode where every player gets an id of their own. The server picks a map, builds the spawn lists,
 * derives a circular play zone from them and publishes weapon prices in a synced list. Each
 * joining player gets a CsBasePlayer holding team, kills, deaths, money and the weapons they owned
 * before the event. Those weapons are taken away at the first spawn and given back when the event
 * completes. During Race the server enforces the time limit and the zone, and ends the event on a
 * kill target or when a side is empty. Money and stats reach clients through targeted RPCs.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.Networking;


/// <summary>
/// Server and client share this object; SyncVars carry mode, kill totals, zone and time limit,
/// while per-player state is pushed with RPCs.
/// </summary>
public class Net_CS : Net_BaseEvent
{
    /// <summary>
    /// Team kill total that ends the event in BecomeDead: 100 when Platform.isLinux() is true,
    /// otherwise 5.
    /// </summary>
    private int needKillForFinishEvent = Platform.isLinux() ? 100 : 5;

    /// <summary>
    /// One purchasable weapon and its price in this event, kept in synkWeapones.
    /// </summary>
    [Serializable]
    public struct UseWeapones
    {
        public Weapone.Type type;
        public int price;
    }

    [Serializable]
    public class SyncListWeapones : SyncListStruct<UseWeapones>
    {
        /// <summary>
        /// Writes the type as a 32-bit int and the price as a packed uint; DeserializeItem must
        /// read them back in this same order.
        /// </summary>
        public override void SerializeItem(NetworkWriter writer, UseWeapones item)
        {
            writer.Write((int)item.type);
            writer.WritePackedUInt32((uint)item.price);
        }

        public override UseWeapones DeserializeItem(NetworkReader reader)
        {
            return new UseWeapones
            {
                type = (Weapone.Type)reader.ReadInt32(),
                price = (int)reader.ReadPackedUInt32()
            };
        }
    }
    /// <summary>
    /// Spawn points for the counter team, and for every player in survival mode, where
    /// startPoses_Terror stays empty.
    /// </summary>
    public List<PosRot> startPoses = new List<PosRot>();
    public List<PosRot> startPoses_Terror = new List<PosRot>();
    /// <summary>
    /// Filled once on the server by InitUsedWeapones and read by GetWeaponePrice.
    /// </summary>
    public SyncListWeapones synkWeapones = new SyncListWeapones();

    /// <summary>
    /// Order matters: the mode flag is read by GetRandomMap and InitPoses, InitKillDistance needs
    /// the filled spawn lists, and the player cap and map name use their counts.
    /// </summary>
    public override void OnStartServer()
    {
        // isSurvivalMode is a SyncVar, so clients get this value and OnStartClient can repeat the
        // rename.
        isSurvivalMode = Net_EventStartManager.curMode == UNet_Settings.Mode.CS_Sur;
        if (isSurvivalMode)
            name = name.Replace("Net_CS","Net_CS_Sur");
        Transform map = GetRandomMap();
       
        // Survival reads the StartPoses component on the map root; team mode reads the children
        // named CS_Conter and CS_Terror.
        if (isSurvivalMode) InitPoses(startPoses, "Survival Mode", map);
        else
        {
            InitPoses(startPoses, "CS_Conter", map);
            InitPoses(startPoses_Terror, "CS_Terror", map);
        }
        InitKillDistance();


        tipName = "Fire";
        // Outside lock mode the cap is one player per spawn point, for example 4 counter and 4
        // terror points give 8.
        maxPlayersCount = isLockMode() ? NetManager.maxPlayersAllowed : startPoses.Count + startPoses_Terror.Count;
        // Examples of the label: map text plus "  Survival 8", or in team mode "  4x4" as terror
        // count x counter count, or the cap in lock mode.
        if (isSurvivalMode)
            mapName = map.GetComponent<UI_Event_Item_Info>().txt +"  Survival "+ startPoses.Count;
        else
            mapName = map.GetComponent<UI_Event_Item_Info>().txt + (isLockMode()? " "+ maxPlayersCount: "  "+startPoses_Terror.Count + "x"+ startPoses.Count);
        
        InitUsedWeapones();
        // The base call comes last, after poses, zone, cap, label and weapon list are ready.
        base.OnStartServer();
    }
    public override void OnStartClient()
    {
        // Uses the synced mode flag so the client object gets the same renamed name as the server.
        if(isSurvivalMode)
            name = name.Replace("Net_CS", "Net_CS_Sur");
        base.OnStartClient();
    }
    /// <summary>
    /// Per-player event record; only data is synced as JSON through GetInitData and _SetInitData,
    /// the other fields are set by server logic and the Target_ RPCs.
    /// </summary>
    [Serializable]
    public class CsBasePlayer : BasePlayer
    {
        public SyncData data = new SyncData();
        [Serializable]
        public class SyncData
        {
            /// <summary>
            /// 1 is cops, 2 is terror, 0 after Reset, and 5 or above in survival mode.
            /// </summary>
            public short commandID;

            public void Reset()
            {
                commandID = 0;
            }
        }
        public int killCount;
        public int deadCount;
        internal Net_BaseEvent.PosRot usePosRot;
        internal Net_CS cs;
        /// <summary>
        /// Time the player was first seen outside the zone; any value below 1 means not outside.
        /// </summary>
        public float outOfZone_NeedKillTime;
        public int money;
        public string skinBeforeXml;
        internal float lastTimeRespaum;
        internal float lastTimeChangeCommand;
        [Serializable]
        public struct OwnWeapones
        {
            public Weapone.Type type;
            public int bullets;
        }
        /// <summary>
        /// Snapshot of the weapons held before the event, filled by RemoveWeapone(true) and emptied
        /// by AddBackWeapones.
        /// </summary>
        public List<OwnWeapones> ownWeapones = new List<OwnWeapones>();
        /// <summary>
        /// An empty string leaves the player with commandID 0 instead of keeping an old team.
        /// </summary>
        protected override void _SetInitData(string initData)
        {
            if (!string.IsNullOrEmpty(initData))
            {
                data = JsonUtility.FromJson<SyncData>(initData);
            }
            else
            {
                data.Reset();
            }
        }
        internal override bool isCanDiscvalificate()
        {
            return false;
        }
        public override string GetInitData()
        {
            return JsonUtility.ToJson(data);
        }
        /// <summary>
        /// During Race, the event weapons are dropped and the saved ones restored before the base
        /// clears the input, so the player leaves with their own weapons.
        /// </summary>
        internal override void SetInputNull()
        {
            if (cs.state == CurState.Race)
            {
                RemoveWeapone();
                AddBackWeapones();
            }

            ApplySkin_ByCommand_Or_Def(true);
            base.SetInputNull();
        }
        /// <summary>
        /// Server only; restores each saved weapon with its bullet count, then clears the list so a
        /// second call adds nothing.
        /// </summary>
        public void AddBackWeapones()
        {
            if (!NetManager.isServer || !input || !input.netControl) return;
            NetControlWeapones weapones = input.netControl.NetWeapones;
            foreach (var item in ownWeapones)
            {
                weapones.AddWeapone(item.type, item.bullets);
            }
            ownWeapones.Clear();
        }
        /// <summary>
        /// Server only; with the flag set, the current weapons and their bullet totals replace any
        /// earlier snapshot before RemoveNotInThisArray runs.
        /// </summary>
        internal void RemoveWeapone(bool isSaveCurrentWeapone=false)
        {
            if (!NetManager.isServer || !input || !input.netControl) return;
            NetControlWeapones weapones = input.netControl.NetWeapones;
            if (isSaveCurrentWeapone)
            {
                ownWeapones.Clear();
                foreach (var item in weapones.items)
                {
                    ownWeapones.Add(new OwnWeapones { type = item.type, bullets = (int)item.totalBulletsCount });
                }
            }
            weapones.RemoveNotInThisArray(null);
        }
        /// <summary>
        /// Measures the distance from the minimap position to the zone center each server update
        /// and kills the player after staying outside too long.
        /// </summary>
        public void UpRemoveByDist(Vector3 center, float killDist)
        {

            if (isCanSend && input && input.netControl)
            {
                bool isOut = (input.netControl.getPosForMiniMap - center).magnitude > killDist;
                // The first frame outside stores a timestamp; returning inside resets it to 0, so
                // the timer restarts on every exit.
                if (isOut && outOfZone_NeedKillTime < 1)
                    outOfZone_NeedKillTime = nTime.GameThisFrame;
                if (!isOut)
                    outOfZone_NeedKillTime = 0;

                // The kill happens only when more than 5000 nTime.GameThisFrame units have passed
                // since leaving, and only in Race.
                if (outOfZone_NeedKillTime > 1 && nTime.GameThisFrame - outOfZone_NeedKillTime > 5000)
                {
                    if (baseEvent.state == CurState.Race) 
                        input.input.currentPlayer.SetLive(0, false, WhoKill.Init(input.input.currentPlayer));
                }
            }
        }
        public void ApplySkin_ByCommand_Or_Def(bool forceDefSkin = false)
        {

        }
    }
    /// <summary>
    /// Money rules: +300 per kill, -500 for killing a teammate, +800 to the victim when another
    /// player kills them, 800 given at the first spawn.
    /// </summary>
    const int addMoneyWhenKill = 300;
    const int minusMoneyFriendlyFire = 500;
    const int addMoneyAfterDead = 800;
    const int startMoney = 800;

    /// <summary>
    /// In lock mode players can be added or removed until Complite; otherwise only in the lobby.
    /// </summary>
    internal override bool canModifyRacersList()
    {
        if (isLockMode()) return state != CurState.Complite;
        return state == CurState.Lobbi;
    }

    /// <summary>
    /// Survival ids start above these two, at 5, so they never equal cops or terror.
    /// </summary>
    public const short commandID_cops = 1;
    public const short commandID_terror = 2;

    /// <summary>
    /// Kills made by the terror team; kill_count holds kills by cops in team mode and every kill in
    /// survival mode.
    /// </summary>
    [SyncVar]
    public int kill_count_terrors;
    [SyncVar]
    public int kill_count;


    /// <summary>
    /// Set to 300000 in SpawnEvent and compared with the time since beginRaceTime in UpdateServer.
    /// </summary>
    [SyncVar]
    public float stopEventAfterTime;

    // survivor
    [SyncVar]
    public bool isSurvivalMode;

    public Net_CS_BuyWeapone rootBuyWeapone;
    public Net_CS_Stat stat;


    /// <summary>
    /// Reloads the local player's own weapon set onto their net control.
    /// </summary>
    protected override void CurInstanceWasReset()
    {
        PlayerControl curP = PlayerControl.curPlyaer;
        if (curP)
            PlayerWeaponesOwn.me.LoadWeaponesForOnline(curP.net_control);
    }

    protected override int GetAdditionalTimeWhenBeginChangeToEvent()
    {
        return 2000;
    }

    /// <summary>
    /// The buy menu, stats panel and zone marker start hidden; later calls show them.
    /// </summary>
    protected override void Awake()
    {
        rootBuyWeapone.gameObject.SetActive(false);
        stat.gameObject.SetActive(false);
        miniMap_Zone.gameObject.SetActive(false);

        base.Awake();
    }

    /// <summary>
    /// The server decides the team; a client takes the team from the JSON the server sent.
    /// </summary>
    protected override BasePlayer CreateBasePlayer(NetInputControl netInput, string jsonData)
    {
        CsBasePlayer p = new CsBasePlayer { input = netInput, wasInput = netInput, cs = this };
        if (NetManager.isServer)
        {
            if (isSurvivalMode)
            {
                // Survival gives each new player the highest current id plus one, never less than
                // 5: first player 5, second 6.
                short maxCommandID = 4;
                foreach (BasePlayer item in players)
                {
                    maxCommandID = Math.Max(maxCommandID, (item as CsBasePlayer).data.commandID);
                }
                p.data.commandID = ++maxCommandID;
            }
            else
            {
                // The new player joins terror only when terror is strictly smaller: 0 vs 0 gives
                // cops, 0 terror vs 1 cop gives terror.
                p.data.commandID = GetTerrorCount() < GetConterCount() ? commandID_terror : commandID_cops;
            }
        }
        else
        {
            // Client side: the team comes from the server's JSON.
            p.SetInitData(jsonData);
        }
        return p;
    }

    /// <summary>
    /// Counts players with the given team id; with onlyConnected set, only those whose input exists
    /// and has netConnect.
    /// </summary>
    private int GetCommandCount(short commandID, bool onlyConnected=false)
    {
        int ret = 0;
        foreach (CsBasePlayer item in players)
        {
            if (item != null && item.data.commandID == commandID)
            {
                if (!onlyConnected || (item.input && item.input.netConnect)) ret++;
            }
        }
        return ret;
    }
    private int GetTerrorCount()
    {
        return GetCommandCount(commandID_terror);
    }
    private int GetConterCount()
    {
        return GetCommandCount(commandID_cops);
    }

    /// <summary>
    /// Ignored in survival mode, for the current team, and in the Complite, Spawn_AfterLobby and
    /// BeginRace states.
    /// </summary>
    [Server]
    internal void TryChangeCommand(NetInputControl input, short commandID)
    {
        if(isSurvivalMode) return;
        CsBasePlayer p = GetPlayerByInput(input) as CsBasePlayer;
        if (p != null && p.data.commandID != commandID 
            && state != CurState.Complite && state != CurState.Spawn_AfterLobby && state != CurState.BeginRace)
        {
            // One team change per player every 1500 nTime.GameThisFrame units; faster requests are
            // dropped silently.
            if (nTime.GameThisFrame - p.lastTimeChangeCommand < 1500)
                return;
            bool isOneMoveToTerror = commandID == commandID_terror;
            // The size cap is the number of terror spawn points, or none in lock mode; on failure
            // only the requesting client gets a popup.
            if (!isHaveCountBalanse(GetTerrorCount(), GetConterCount(), isOneMoveToTerror, !isOneMoveToTerror, isLockMode() ? 0 : startPoses_Terror.Count))
            {
                Target_WrongBalanse(input.connect2player);
                return;
            }

            p.lastTimeChangeCommand = nTime.GameThisFrame;
            p.data.commandID = commandID;

            // Sends the new team id to clients, who apply it through the player's init data.
            Rpc_ChangeJSon(p.id, p.GetInitData());
            // In Race the player is killed, so the next respawn, which isNeedAutoRespaumWhenDead
            // picks by commandID, uses the new team's points.
            if (state == CurState.Race) 
                p.input.input.currentPlayer.SetLive(0, false, WhoKill.Init(p.input.input.currentPlayer));
            p.ApplySkin_ByCommand_Or_Def();
        }
    }
    /// <summary>
    /// take state after move 1 people to other command
    /// </summary>
    /// <param name="isOneMoveToTerror">if true move one people to terror</param>
    /// <param name="isOneMoveToConter">if true move one people to conter</param>
    /// <param name="maxCountInOneCommand">maximum 1 command size, ignored if maxCount==0</param>
    /// <returns></returns>
    internal static bool isHaveCountBalanse(int terrC, int conterC, bool isOneMoveToTerror, bool isOneMoveToConter, int maxCountInOneCommand=0)
    {
        if (isOneMoveToTerror)
        {
            terrC++;
            conterC--;
        }
        if (isOneMoveToConter)
        {
            terrC--;
            conterC++;
        }
        if (maxCountInOneCommand > 0)
        {
            // With a cap of 4, a team of 5 after the move passes and a team of 6 fails.
            if ((terrC - 2 >= maxCountInOneCommand) || (conterC - 2 >= maxCountInOneCommand))
                return false;
        }
        // Small totals have fixed rules: 1 player always passes, 2 need a 1-1 split, 3 need one
        // team with exactly 1.
        int c = terrC + conterC;
        if (c == 1)
            return true;
        if (c == 2)
            return terrC == 1;

        if (c == 3)
            return terrC == 1 || conterC == 1;

        // не балансированые значения.
        int gp = (int)(c * 0.4f);
        // From 4 players each team needs at least floor(40% of the total): 5 players give 2, so
        // 3-2 passes and 4-1 fails; 10 give 4, so 6-4 passes and 7-3 fails.
        if (terrC < gp || conterC < gp)
            return false;
        return true;
    }
    /// <summary>
    /// Client check for the local player's switch button; it applies no size cap, while the server
    /// check in TryChangeCommand does.
    /// </summary>
    internal bool isCurPlayerCanChangeCommand()
    {
        if (state == CurState.Complite || isSurvivalMode)
            return false;
        CsBasePlayer p = GetCurClientPlayer() as CsBasePlayer;
        if (p == null)
            return true;
        // Tests a move to the other team: a cop moves to terror, anyone else moves to cops.
        bool isOneMoveToTerror = p.data.commandID == commandID_cops;
        return isHaveCountBalanse(GetTerrorCount(), GetConterCount(), isOneMoveToTerror, !isOneMoveToTerror, 0);
    }
    [TargetRpc]
    void Target_WrongBalanse(NetworkConnection conn)
    {
        GameUI.me.ShowPopup("Can't change command, wrong balans!",2);
    }

    /// <summary>
    /// The server spawns everyone when leaving the lobby and pays rewards on Complite; clients only
    /// open the stats panel and reset kill counters.
    /// </summary>
    protected override void StateChanget(CurState was)
    {
        if (NetManager.isServer)
        {
            if (state == CurState.Spawn_AfterLobby)
            {
                SpawnEvent();
            }
            if (state == CurState.Complite)
            {
                Complite_CalculateWinPoses();
            }
        }
        else
        {
            if (state == CurState.Complite)
            {
                stat.SetEnabled();
                NetUI_WhoKillYou.ResetCounters();
            }
        }
    }
    /// <summary>
    /// Orders by team id ascending (skipped in survival), then kills descending, then deaths
    /// ascending, then id; survival rewards rely on this order.
    /// </summary>
    internal void SortPlayers()
    {
        players.Sort((BasePlayer p1, BasePlayer p2) =>
        {
            CsBasePlayer np1 = p1 as CsBasePlayer;
            CsBasePlayer np2 = p2 as CsBasePlayer;
            int a = isSurvivalMode? 0 : np1.data.commandID.CompareTo(np2.data.commandID);
            if (a == 0) a = np2.killCount.CompareTo(np1.killCount);
            if (a == 0) a = np1.deadCount.CompareTo(np2.deadCount);
            if(a == 0) a = np1.id.CompareTo(np2.id);
            return a;
        });
    }

    /// <summary>
    /// Server only; pays rewards and returns every connected player's saved weapons.
    /// </summary>
    [Server]
    void Complite_CalculateWinPoses()
    {
        if (isSurvivalMode)
        {

            #region set Weapones back
            // Rank is the index in the sorted list, which also counts players skipped by
            // isCanSend.
            SortPlayers();
            string gt = "\n";
            for (int i = 0; i < players.Count; i++)
            {
                CsBasePlayer p = players[i] as CsBasePlayer;
                if (p.isCanSend)
                {
                    gt += "\t\tidx: " + i + " nikName: " + p.input.nikName + " kill: " + p.killCount + " dead: " + p.deadCount + "\n";
                    // The first three places need at least one kill: index 0 gets 5000, index 1
                    // gets 3000, index 2 gets 1000, with places 1 to 3.
                    if (i < 3 && p.killCount > 0)
                    {
                        int takeMoney = i == 1 ? 3000 : i == 0 ? 5000 : 1000;
                        Target_Win(p.input.connect2player, takeMoney, (short)(i + 1));
                    }
                    p.AddBackWeapones();
                }
            }
            Debug.Log("!!!! Finish Survive Event, playersCount: " + players.Count + gt);
            #endregion
        }
        else
        {
            // The team with more kills wins; a tie gives 0, for which CalculateWinMoney pays
            // nothing.
            int winCommand = kill_count_terrors > kill_count ? commandID_terror : kill_count_terrors < kill_count ? commandID_cops : 0;// 1 cop 2 terr
            foreach (BasePlayer item in players)
            {
                CsBasePlayer p = item as CsBasePlayer;
                if (item.isCanSend)
                {
                    // Every winner is sent place 1; only the amount depends on rank inside the
                    // team.
                    if (p.data.commandID == winCommand) Target_Win(item.input.connect2player, CalculateWinMoney(p, winCommand),1);
                    p.AddBackWeapones();
                }
            }
        }

    }
    /// <summary>
    /// Rank inside the winning team pays 6000, 4000, 2000, then 1000 for everyone below; losers and
    /// ties get 0.
    /// </summary>
    int CalculateWinMoney(CsBasePlayer p, int commandID_win)
    {

        if (commandID_win == 0 || p.data.commandID != commandID_win) return 0;
        int idx = GetCompliteIndex(p);
        if (idx == 0) return 6000;
        if (idx == 1) return 4000;
        if (idx == 2) return 2000;
        return 1000;
    }
    /// <summary>
    /// Runs on the given client only; it stores place and money for the stats panel and hides the
    /// buy menu.
    /// </summary>
    [TargetRpc]
    void Target_Win(NetworkConnection c, int takeMoney, short winIndex)
    {
        stat.winIndex = winIndex;
        stat.addMoney = takeMoney;
        rootBuyWeapone.gameObject.SetActive(false);
    }

    /// <summary>
    /// Appends each StartPoses item, with its Euler angles converted to a Quaternion; commandType
    /// is not used in survival.
    /// </summary>
    [Server]
    void InitPoses(List<PosRot> syncList, string commandType, Transform fromMap)
    {
        StartPoses childs = null;
        if (isSurvivalMode)
        {
            childs = fromMap.GetComponent<StartPoses>();
        }else
            childs = nHelp.GetChildByName<StartPoses>(fromMap, commandType);

        foreach (StartPoses.Item item in childs.items)
        {
            syncList.Add(new PosRot
            {
                pos = item.pos,
                rot = Quaternion.Euler(item.rot)
            });
        }
    }

    /// <summary>
    /// Every human weapon except Player_Hand is offered, at its cost_CsMode price.
    /// </summary>
    [Server]
    void InitUsedWeapones()
    {
        foreach (var item in Nuligine.me.weapones.humanWeapones)
        {
            if (item.type != Weapone.Type.Player_Hand)
                synkWeapones.Add(new UseWeapones { type = item.type, price = item.cost_CsMode});
        }
    }
    /// <summary>
    /// The zone center is the mean of all spawn points; the radius is the farthest spawn from it,
    /// times 1.2 in survival or 1.3 in team mode.
    /// </summary>
    [Server]
    void InitKillDistance()
    {
        center = Vector3.zero;
        foreach (var item in startPoses)
        {
            center += item.pos;
        }
        foreach (var item in startPoses_Terror)
        {
            center += item.pos;
        }
        // Example: spawns at (0,0,0) and (10,0,0) give center (5,0,0), farthest distance 5 and a
        // team-mode radius of 6.5.
        center /= (startPoses.Count + startPoses_Terror.Count);

        killDistance = 0;
        foreach (var item in startPoses)
        {
            if ((item.pos - center).magnitude > killDistance)
                killDistance = (item.pos - center).magnitude;
        }
        foreach (var item in startPoses_Terror)
        {
            if ((item.pos - center).magnitude > killDistance)
                killDistance = (item.pos - center).magnitude;
        }
        killDistance = killDistance * (isSurvivalMode? 1.2f: 1.3f);
    }

    private int spawnIndex_Terror;
    private int spawnIndex;
    /// <summary>
    /// Hands out spawn points round-robin per list, with a separate counter for each team; survival
    /// always uses startPoses.
    /// </summary>
    private PosRot GetSpanwPos(short commandID)
    {
        bool isTerror = commandID == commandID_terror;
        if (isSurvivalMode)
        {
            isTerror = false;
        }
        List<PosRot> posRots = isTerror ? startPoses_Terror : startPoses;
        int i = isTerror? spawnIndex_Terror : spawnIndex;
        // The index wraps when it reaches the count: with 3 points, calls return 0, 1, 2, 0.
        if (i >= posRots.Count) i = 0;
        PosRot use = posRots[i];
        if (isTerror)
        {
            spawnIndex_Terror = i + 1;
            return use;
        }
        else
        {
            spawnIndex = i + 1;
            
            return use;
        }
    }

    /// <summary>
    /// Server only; runs on entering Spawn_AfterLobby.
    /// </summary>
    [Server]
    void SpawnEvent()
    {
        float m = 5f;
        // 5 * 60 * 1000 = 300000 time units before UpdateServer forces Complite.
        stopEventAfterTime = m * 60*1000;

        RemoveNullOrDisconnectedPlayers();
        for (int i = 0; i < players.Count; i++)
        {
            CsBasePlayer it = players[i] as CsBasePlayer;
            if (it.input) FirstTimeSpawnPlyaer(it);
        }
    }
    /// <summary>
    /// Places the player at the next team spawn point, tells their client, grants money, remembers
    /// the skin and takes the pre-event weapons.
    /// </summary>
    void FirstTimeSpawnPlyaer(CsBasePlayer it)
    {
        PosRot newPos = GetSpanwPos(it.data.commandID);
        InputControl iCont = it.input.input;
        PlayerControl pCont = iCont.currentPlayer;
        iCont.netInput.spawn.Spawn(newPos.pos, newPos.rot, true);
        Target_FirstSpawnHold(iCont.netInput.connect2player, newPos);


        // ChangeMoney adds to the current balance, so 800 is added and not set.
        ChangeMoney(it.id, startMoney);
        it.skinBeforeXml = pCont.net_control.xmlData;


        // Snapshots the player's weapons so AddBackWeapones can restore them on leave or at
        // Complite.
        it.RemoveWeapone(true);
        it.ApplySkin_ByCommand_Or_Def(); 
    }
    /// <summary>
    /// Client side on the first spawn: arms the buy menu for the next life and sizes the zone
    /// marker to the synced radius.
    /// </summary>
    protected override void FirstSpawnHold()
    {
        isNeedEnableByWeaponeWhenPlayerBecomeAlive = true;
        WeatherManager.me.MakeCurrentByName("Main");
        NetUI_WhoKillYou.ResetCounters();
        // The marker's X and Z scale is the diameter, killDistance * 2.
        miniMap_Zone.position = center.xYz();
        miniMap_Zone.localScale = new Vector3(killDistance * 2, 1, killDistance * 2);
        miniMap_Zone.gameObject.SetActive(true);
    }
    /// <summary>
    /// A server player joining after the lobby is spawned at once instead of waiting for
    /// SpawnEvent.
    /// </summary>
    protected override void PlayerWasAdded(BasePlayer basePlayer)
    {
        if (state != CurState.Lobbi)
            if (NetManager.isServer)
                FirstTimeSpawnPlyaer(basePlayer as CsBasePlayer);
    }

    /// <summary>
    /// Collects map transforms from every EventsList whose savePostfix is CS_Sur in survival or CS
    /// otherwise.
    /// </summary>
    public Transform GetRandomMap()
    {
        List<Transform> list = new List<Transform>();
        List<EventsList> all = EventsList.instances;
        string targetSaveIndex = isSurvivalMode ? "CS_Sur" : "CS";
        for (int i = 0; i < all.Count; i++)
        {
            EventsList item = all[i];
            if (item.savePostfix != targetSaveIndex) continue;
            foreach (var item2 in item.evenTransforms)
            {
                list.Add(item2.transform);
            }
        }

        int r = -1;
        // On the first pick, the -EventMapIdx argument wins, then the editor window's value, then
        // a random index; later picks take the next index from the static useIndex, wrapping to 0
        // when past the end (3 maps: 2 goes to 0).
        if (useIndex == -1)
        {
            ArgParcer.ArgValue s = ArgParcer.GetArgValue("-EventMapIdx");
            if (s.isExists)
                r = s.ToIntFafe();
            else
            {
                if (Application.isEditor && EditorHelpWindow.me)
                    r = EditorHelpWindow.me.EventMapIdx;
                if (r == -1)
                    r = mRandom.Range(0, list.Count);
            }
        }
        else r = ++useIndex;
        // Any out-of-range index, including a bad argument, falls back to map 0.
        if (r < 0 || r >= list.Count) r = 0;
        useIndex = r;
        return list[useIndex];
    }
    /// <summary>
    /// useIndex is static, so the map rotation carries over between event instances.
    /// </summary>
    static int useIndex_CS = 999, useIndex = -1;
    /// <summary>
    /// Time limit, zone kills and empty-team checks happen only in Race; in Complite the network
    /// object is destroyed.
    /// </summary>
    internal override void UpdateServer()
    {
        base.UpdateServer();
        if (state == CurState.Race)
        {

            if (nTime.NetworkTimeCached - beginRaceTime >= stopEventAfterTime)
            {
                SetState(CurState.Complite);
            }
            else
            {
                foreach (BasePlayer item in players)
                {
                    CsBasePlayer p = item as CsBasePlayer;
                    p.UpRemoveByDist(center, killDistance);
                }
            }

            // Team mode checks at most once every 1000 time units whether a side has no connected
            // players.
            if (!isSurvivalMode && nTime.GameThisFrame - lastCheckAllDisconected > 1000)
            {
                lastCheckAllDisconected = nTime.GameThisFrame;
                // True when either team has no player with a live connection.
                bool isAllDisconencted = GetCommandCount(commandID_cops,true) == 0 || GetCommandCount(commandID_terror,true) == 0;
                if (!isAllDisconencted)
                    allDisconectedTime = 0;
                else if(allDisconectedTime < 1)
                    allDisconectedTime = nTime.GameThisFrame;

                // The event is forced to finish only after a side has stayed empty for more than
                // 30000 units; one reconnect resets allDisconectedTime to 0.
                if (isAllDisconencted && nTime.GameThisFrame - allDisconectedTime > 30 * 1000)
                {
                    ForceFinishEvent();
                }
            }
        }
        // SetState(Complite) above falls through to here in the same update.
        if (state == CurState.Complite)
        {
            NetworkServer.Destroy(gameObject);
        }
    }
    private float allDisconectedTime;
    private float lastCheckAllDisconected;
    /// <summary>
    /// Opens the buy menu once per life and refreshes minimap icons when the local team changes.
    /// </summary>
    internal override void UpdateClient()
    {
        base.UpdateClient();
        // The flag is cleared in EnableBuyWeapone, so the menu opens once after each arming.
        if (state == CurState.Race && isNeedEnableByWeaponeWhenPlayerBecomeAlive)
        {
            PlayerControl player = PlayerControl.curPlyaer;
            if (player && player.isAlive)
            {
                EnableBuyWeapone();
            }
        }

        // curPlayer_CommandID feeds the enemy and name-tag checks below.
        CsBasePlayer p = GetCurClientPlayer() as CsBasePlayer;
        if (p != null && p.data.commandID != curPlayer_CommandID)
        {
            curPlayer_CommandID = p.data.commandID;
            NetInputControlUI.CheckInputControlsForDisableMiniMapIcon();
        }
    }
    /// <summary>
    /// Runs only in Race for known players; the server owns money and team totals, while death and
    /// kill counts change on both sides.
    /// </summary>
    internal override void BecomeDead(NetControl netControl, ref WhoKill.NetWersion who)
    {
        if (!netControl || !netControl.netInputControl || state != CurState.Race) return;
        CsBasePlayer item = GetPlayerByInput(netControl.netInputControl) as CsBasePlayer;
        if (item == null) return;
        CsBasePlayer killer = GetPlayerByInput(who.netInputControl) as CsBasePlayer;

        if (item != null)
        {
            // Only a kill by another known player counts; self kills and unknown killers add no
            // team score and no victim money.
            if (NetManager.isServer && item != killer && killer != null)
            {
                // Cops and every survival kill go to kill_count; terror kills, including friendly
                // fire, go to kill_count_terrors.
                if (killer.data.commandID == commandID_cops || isSurvivalMode)
                    kill_count++;
                else
                    kill_count_terrors++;

                ChangeMoney(item.id, addMoneyAfterDead);
            }

            // Arms the buy menu again when the local first user dies, so UpdateClient opens it
            // after respawn.
            item.deadCount++;
            if (item.input && item.input.input == InputControl.firstUser)
            {
                isNeedEnableByWeaponeWhenPlayerBecomeAlive = true;

            }
        }
        // A teammate kill costs 500 on the server instead of paying 300.
        if (killer !=null && killer != item )
        {
            killer.killCount++;

            bool isFriendlyFire = killer.data.commandID == item.data.commandID;
            if (NetManager.isServer)
                ChangeMoney(killer.id, isFriendlyFire ? -minusMoneyFriendlyFire : addMoneyWhenKill);
        }


        // Either team reaching needKillForFinishEvent ends the event; the cops total is checked
        // only on the server, the terror total only in Race.
        if ((NetManager.isServer && kill_count >= needKillForFinishEvent) ||
        (kill_count_terrors >= needKillForFinishEvent && state == CurState.Race))
        {
            SetState(CurState.Complite);
        }

    }

    /// <summary>
    /// Counts teammates strictly ahead: more kills, or equal kills and fewer deaths; equal players
    /// share a rank, so two with the same stats both get 0.
    /// </summary>
    int GetCompliteIndex(CsBasePlayer byPlayer)
    {
        int idx = 0;
        foreach (BasePlayer item in players)
        {
            CsBasePlayer p = item as CsBasePlayer;
            if (p.data.commandID == byPlayer.data.commandID && p != byPlayer)
            {
                if (p.killCount > byPlayer.killCount || (p.killCount == byPlayer.killCount && p.deadCount < byPlayer.deadCount))
                {
                    idx++;
                }
            }
        }
        return idx;
    }
    /// <summary>
    /// Only players still connected, with wasNotNull set, are respawned, at the next point of their
    /// team.
    /// </summary>
    protected override bool isNeedAutoRespaumWhenDead(NetInputControl netInput, BasePlayer basePlyaer, ref Vector3 pos, ref Quaternion rot)
    {
        CsBasePlayer p = basePlyaer as CsBasePlayer;
        if (p != null && p.wasNotNull && p.input && p.input.netConnect)
        {
            PosRot newPoses = GetSpanwPos(p.data.commandID);
            pos = newPoses.pos;
            rot = newPoses.rot;
            // Starts the 1500-unit window in which isFriendlyFire reports true for this player.
            p.lastTimeRespaum = nTime.GameThisFrame;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Clearing the flag keeps UpdateClient from reopening the menu every frame.
    /// </summary>
    void EnableBuyWeapone()
    {
        isNeedEnableByWeaponeWhenPlayerBecomeAlive = false;
        rootBuyWeapone.SetVisible();
    }
    /// <summary>
    /// Linear search of the synced list; -1 means the weapon is not for sale.
    /// </summary>
    int GetWeaponePrice(Weapone.Type w)
    {
        foreach (UseWeapones item in synkWeapones)
        {
            if (item.type == w)
                return item.price;
        }
        return -1;
    }
    /// <summary>
    /// Server only; buys greedily in request order while the running total fits the balance, then
    /// charges once.
    /// </summary>
    [Server]
    public void PlayerBuyWeapones(NetInputControl netInput, Weapone.Type[] weapones)
    {
        CsBasePlayer p = GetPlayerByInput(netInput) as CsBasePlayer;
        if (p == null || !(netInput.control as PlayerControl)) return;
        NetControlWeapones w = (netInput.control as PlayerControl).net_control.NetWeapones;
        int takeMoney = 0;
        foreach (Weapone.Type item in weapones)
        {
            int price = GetWeaponePrice(item);
            if (price == -1)
                continue;
            // Example: money 800 and requests priced 500, 400, 200: the first is bought, the
            // second is skipped (900 > 800), the third is bought, 700 total.
            if (price + takeMoney <= p.money)
            {
                takeMoney += price;
                w.AddWeapone(item);
            }
        }
        // Weapons the player holds that are not in the requested array are then dropped.
        w.RemoveNotInThisArray(weapones);
        ChangeMoney(p.id, -takeMoney);
    }
    /// <summary>
    /// Unknown, disconnected players and zero amounts are ignored; the new total goes to every
    /// connected player.
    /// </summary>
    [Server]
    internal void ChangeMoney(ushort playerID, int addMoney)
    {
        CsBasePlayer p = GetPlayerByID(playerID) as CsBasePlayer;
        if (p == null || !p.isCanSend || addMoney == 0) return;
        p.money += addMoney;
        

        // Each client receives the new balance for this player id through Target_ChangeState.
        foreach (BasePlayer item in players)
        {
            CsBasePlayer p2 = item as CsBasePlayer;
            if (p2 != null && p2.isCanSend)
            {
                Target_ChangeState(p2.input.connect2player, p.id, (short)p.money);
            }
        }
    }
    [TargetRpc]
    void Target_ChangeState(NetworkConnection conn, ushort playerID, short setMoney)
    {
        CsBasePlayer p = GetPlayerByID(playerID) as CsBasePlayer;
        if (p != null)
        {
            p.money = setMoney;
        }
    }
    /// <summary>
    /// Full stats for one player, sent to a newly connected client.
    /// </summary>
    [TargetRpc]
    void Target_State(NetworkConnection conn, ushort playerID, short setMoney, short killCount, short deadCount)
    {
        CsBasePlayer p = GetPlayerByID(playerID) as CsBasePlayer;
        if (p != null)
        {
            p.money = setMoney;
            p.killCount = killCount;
            p.deadCount = deadCount;
        }
    }
    /// <summary>
    /// A connection that is not a player while the roster is closed only gets the state; otherwise
    /// it gets base state, every player's stats, and is spawned if it is a participant.
    /// </summary>
    protected override void SendStatesForNewConnectionImp(NetworkConnection c, NetInputControl netInput)
    {
        CsBasePlayer newP = GetPlayerByInput(netInput) as CsBasePlayer;
        // Such a client only gets the current state.
        if (!canModifyRacersList() && newP == null)
        {
            Target_SetState(c, state);
            return;
        }
        base.SendStatesForNewConnectionImp(c, netInput);

        // money, kills and deaths are sent as short.
        for (int i = 0; i < players.Count; i++)
        {
            CsBasePlayer p = players[i] as CsBasePlayer;
            Target_State(c, p.id, (short)p.money, (short)p.killCount, (short)p.deadCount);
        }
        if (newP != null)
        {
            FirstTimeSpawnPlyaer(newP);
        }
    }


    /// <summary>
    /// After the base removes a player, an active event ends when only one survivor is left, or in
    /// team mode when a team is empty.
    /// </summary>
    protected override void SetPlayerNull(BasePlayer player, bool isNeedSend)
    {
        base.SetPlayerNull(player, isNeedSend);

        if (state != CurState.Lobbi && state != CurState.Complite)
        {
            if (isSurvivalMode)
            {
                // Checked on the players count that remains after the base call.
                if (players.Count == 1)
                    ForceFinishEvent();
            }
            else
            {
                if (GetTerrorCount() == 0 || GetConterCount() == 0)
                {
                    ForceFinishEvent();
                }
            }
        }
    }

    /// <summary>
    /// Without a local team everything is shown uncolored; otherwise teammates show in blue,
    /// enemies are hidden and colored red.
    /// </summary>
    internal override void isCanShowIconAndNikName(NetInputControl input, ref bool isHideIconAndNikName, ref bool isUseColor, ref Color useColor)
    {
        isHideIconAndNikName = false;
        isUseColor = false;
        if (!input || curPlayer_CommandID == 0) return;

        // Inputs not found among players stay hidden with no color.
        isHideIconAndNikName = true;
        foreach (var item in players)
        {
            if (item.input == input)
            {
                if ((item as CsBasePlayer).data.commandID == curPlayer_CommandID)
                {
                    isHideIconAndNikName = false;
                }
                isUseColor = true;
                useColor = isHideIconAndNikName ? Color.red : new Color(0, 0.57f, 1);
                return;
            }
        }
    }


    /// <summary>
    /// The event's own weapon logic replaces the base system until Complite.
    /// </summary>
    internal override bool isNotUseBaseWeaponeSystem()
    {
        if (state == CurState.Complite) return false;
        return true;
    }

    /// <summary>
    /// Local player's team, updated in UpdateClient; 0 disables enemy marking and name-tag
    /// coloring.
    /// </summary>
    public short curPlayer_CommandID;
    /// <summary>
    /// Zone center and radius come from InitKillDistance on the server and are synced for
    /// FirstSpawnHold.
    /// </summary>
    [SyncVar]
    public Vector3 center;
    [SyncVar]
    public float killDistance;
    public Transform miniMap_Zone;
    private bool isNeedEnableByWeaponeWhenPlayerBecomeAlive;
    /// <summary>
    /// An enemy is a player whose team differs from the local team; inputs not in the event and any
    /// state without a local team are not enemies.
    /// </summary>
    public override bool isAnamyForUser(NetControl netControl)
    {
        if (curPlayer_CommandID == 0) return false;
        NetInputControl input = netControl.netInputControl;

        foreach (var item in players)
        {
            if (item.input == input)
            {
                netControl.isMarkAsAnamyForCurUser = 0;
                return !((item as CsBasePlayer).data.commandID == curPlayer_CommandID);
            }


        }

        return false;
    }
    /// <summary>
    /// Returns true during the first player's 1500-unit respawn window, and otherwise when both
    /// players are on the same team.
    /// </summary>
    public override bool isFriendlyFire(NetInputControl netInputControl, NetInputControl who)
    {
        CsBasePlayer p1 = GetPlayerByInput(netInputControl) as CsBasePlayer;
        if (p1 == null) return false;

        if (nTime.GameThisFrame - p1.lastTimeRespaum < 1500) return true; // исключает фрэнд фаер

        CsBasePlayer p2 = GetPlayerByInput(who) as CsBasePlayer;
        return p1 != null && p2 != null && p1.data.commandID == p2.data.commandID;
    }
    /// <summary>
    /// Skin changes go through freely in the lobby and Complite; during the match a participant's
    /// request is stored in skinBeforeXml and false is returned.
    /// </summary>
    public override bool PlayerTryChangeSkinXml(NetInputControl netInputControl, NetControl netControl, string setXmlData)
    {
        if (state == CurState.Lobbi || state == CurState.Complite) return true;
        CsBasePlayer p1 = GetPlayerByInput(netInputControl) as CsBasePlayer;
        if (p1 != null)
        {
            p1.skinBeforeXml = setXmlData;
            return false;
        }
        return true;
    }
}
