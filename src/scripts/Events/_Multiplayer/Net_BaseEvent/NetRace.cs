/*
 * Runs a networked car race on top of Net_BaseEvent. The server picks a random normal or parkour
 * track in Awake, serializes its checkpoints into eventDataXml and reads its start slots in
 * OnStartServer, and fills carNames with every car of one random engine. On Spawn_AfterLobby the
 * server puts each racer into a car at a start slot. On BeginRace each online client rebuilds the
 * track from the XML and creates the race HUD. During the race, clients report their distance to
 * finish and their finish time through lobby commands. The server sorts racers by those values,
 * pushes place changes by target RPC, and after a short delay sends each finisher their place and
 * reward.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class NetRace : Net_BaseEvent
{
#pragma warning disable 0109
    /// <summary>
    /// Set on the server in CloneTrassaOnServer, 1 for sprint tracks. Clients use it in
    /// BeginRaceOnClient for the checkpoint setup and the lap counter.
    /// </summary>
    [SyncVar]
    public int lapsCount;

    /// <summary>
    /// Set on the server in Awake from the current mode. It chooses which pool of races is drawn
    /// from and the tip name.
    /// </summary>
    [SyncVar]
    public bool isParkur;

    //server
    internal Transform eventCopyFrom;
    internal Transform usedEvent;
    /// <summary>
    /// Start slots of the chosen track. Their count becomes maxPlayersCount, and SpawnCarsOnServer
    /// gives player i the slot items[i].
    /// </summary>
    private StartPoses startPoses;
    private bool timeServerWasInited;
    internal Vector3 holdPos;
    internal Quaternion holdRot;
#pragma warning restore 0109
    /// <summary>
    /// Client-side track built from eventDataXml in BeginRaceOnClient. It and raceUI are destroyed
    /// in OnDisable.
    /// </summary>
    private RaceDirectionPoints racePoints;
    /// <summary>
    /// Index of the last 1500-unit time bucket for which a distance report was sent, so each bucket
    /// sends at most once.
    /// </summary>
    private int lastTimeSent2ServerComplite;
    /// <summary>
    /// Raised by every distance report. UpdateServer keeps calling SortPlayersOnServer until a sort
    /// actually runs.
    /// </summary>
    private bool needSortRacers;
    private RaceUI raceUI;
    /// <summary>
    /// Raised by Finish. It stays raised while any finisher is still inside the 800-unit wait in
    /// UpdateSendFinishPos.
    /// </summary>
    private bool isNeedUpdateFinishPos;
    private float allFinishTime;

    /// <summary>
    /// True only when the client-side track exists and uses respawn. SpawnCarsOnServer also uses it
    /// to choose the align argument.
    /// </summary>
    internal bool isNeedRespaumBut
    {
        get
        {
            return racePoints != null && racePoints.useRespaum;
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (racePoints)
            GameObject.Destroy(racePoints.gameObject);
        racePoints = null;
        if (raceUI)
            GameObject.Destroy(raceUI.gameObject);
        raceUI = null;
    }


    #region INIT

    private void Awake()
    {
        base.Awake();

        // Only the server chooses the track. Clients get it later through eventDataXml and the
        // SyncVars.
        if (NetManager.isServer)
        {
            isParkur = Net_EventStartManager.curMode == UNet_Settings.Mode.RaceParcur;
            var eventName = EventsList.GetRandomRace(isParkur);
            eventCopyFrom = EventsList.FindByName(eventName);
            tipName = isParkur ? "Challenge Race" : "Race";
        }
    }

    /// <summary>
    /// CloneTrassaOnServer must run first, because it sets startPoses, which the next line reads.
    /// It relies on eventCopyFrom chosen in Awake.
    /// </summary>
    public override void OnStartServer()
    {
        base.OnStartServer();
        CloneTrassaOnServer();
        maxPlayersCount = startPoses.items.Length;

        //create car list for race
        var engine = nHelp.GetRandom(CarEngine.GetEnginesForRade());
        var carsList = CarData.GetCarsByEngine(engine);
        if (NetManager.isLogType(NetManager.mLogType.Info))
            Debug.Log("use engine for race: " + engine.name);
        for (int i = 0; i < carsList.Count; i++)
        {
            carNames.Add(carsList[i].name);
            if (NetManager.isLogType(NetManager.mLogType.Info))
                Debug.Log("car " + i + " " + carsList[i].name);
        }
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        (ui as NetRaceLobbiUI).CreateCars();
    }

    internal override void UpdateClient()
    {
        base.UpdateClient();

        if (state == CurState.Race)
        {
            UpdatePositionInRace();

            //slic to send server for get dist to finish
            int forComplite = (int)((nTime.NetworkTimeCached - beginRaceTime) / 1500f);
            var curInput = InputControl.firstUser;
            // Needs a local user with a current control and a built track, otherwise nothing is
            // sent.
            if (lastTimeSent2ServerComplite != forComplite && curInput && curInput.current && racePoints)
            {
                lastTimeSent2ServerComplite = forComplite;
                float dist = racePoints.GetDistToFinish(curInput.current.body_pos);
                curInput.netInput.baseLobby_cmds.Cmd_SetPlayerDist2Finish(gameObject, dist);
            }

            //respum
            if (racePoints)
            {
                CarControl respumNotFinishControl = null;
                // After the local player finishes, null is passed, so the car is no longer checked
                // for respawn. A non-car control also yields null.
                respumNotFinishControl = (curInput && !racePoints.isFinish ? curInput.currentOrParent as CarControl : null);

                Race2.CheckForRespaum(respumNotFinishControl, racePoints);
            }
        }

        if (raceUI)
        {
            raceUI.UpShowGui();
        }
    }


    internal override void UpdateServer()
    {
        base.UpdateServer();
        if (state == CurState.Race)
        {
            UpdateSendFinishPos();
        }
        if (needSortRacers)
        {
            SortPlayersOnServer();
        }
    }

    [Server]
    void SortPlayersOnServer()
    {
        if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.Void NetRace::SortPlayersOnServer()' called on client"); return; }

        // While the racers list may still change, sorting is skipped. needSortRacers stays set, so
        // the sort is retried on the next server update.
        if (canModifyRacersList()) return;

        needSortRacers = false;
        // Finished racers come before unfinished ones, and the earlier finish ranks first. On
        // equal finish times, including both 0, the smaller distance wins. Example: A finished at
        // 5000 and B has 0, so com is 1 but A is returned first. C and D both have 0, with
        // distances 120 and 300, so C is ahead.
        players.Sort((BasePlayer aa, BasePlayer bb) =>
        {
            Racer a = aa as Racer;
            Racer b = bb as Racer;
            int com = a.finishTime.CompareTo(b.finishTime);
            if (com == 0)
                return a.distToFinish.CompareTo(b.distToFinish);
            else
            {
                //for not finish :)
                if (a.finishTime > 0 && b.finishTime == 0) return -1;
                if (a.finishTime == 0 && b.finishTime > 0) return 1;
                return com;
            }
        });


        // Only racers whose index changed are broadcast, each to every player that can receive. A
        // new index from this loop is therefore sent once per changed racer per receiver.
        for (int i = 0; i < players.Count; i++)
        {
            Racer p = players[i] as Racer;
            if (p.positionIndex != i)
            {
                p.positionIndex = i;
                for (int k = 0; k < players.Count; k++)
                {
                    if (players[k].isCanSend)
                    {
                        Target_ChangeRacerPos(players[k].input.connect2player, p.id, (sbyte)p.positionIndex);
                    }
                }
            }
        }
    }

    [TargetRpc]
    void Target_ChangeRacerPos(NetworkConnection c, ushort racerID, sbyte setPosIndex)
    {
        // Unknown racer ids and a missing HUD (the track is not built yet) are ignored.
        var racer = GetPlayerByID(racerID) as Racer;
        if (racer == null) return;
        if (raceUI == null) return;

        racer.SetPosInRace(setPosIndex);
        // Only the local user's own racer updates the HUD, showing a 1-based place such as 2 of 5.
        // SetPosInRace marks remote racers on their player UI.
        if (racer.input && racer.input.input == InputControl.firstUser)
        {
            raceUI.SetPos(racer.positionIndex + 1, players.Count);
        }
    }



    void UpdatePositionInRace()
    {
        var racer = GetCurClientPlayer() as Racer;
        if (racer != null && raceUI != null)
            raceUI.SetPos(racer.positionIndex + 1, players.Count);
    }

    /// <summary>
    /// Server handler for Cmd_SetPlayerDist2Finish. It keeps the smallest distance each racer has
    /// reached.
    /// </summary>
    internal void SetPlayerDist2Finish(NetInputControl netInput, float distToFinish)
    {
        var racer = GetPlayerByInput(netInput) as Racer;
        if (racer == null) return;
        racer.distToFinish = distToFinish;
        racer.wasMinDist2Finish = Mathf.Min(distToFinish, racer.wasMinDist2Finish);
        needSortRacers = true;

        //way to start, discvalificate?
        if ((racer.distToFinish - racer.wasMinDist2Finish) > 100)
            SetPlayerNull(racer, true);
    }
    #endregion INIT


    /// <summary>
    /// Copies the chosen scene track into XML for clients instead of sending the scene object
    /// itself.
    /// </summary>
    [Server]
    void CloneTrassaOnServer()
    {
        if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.Void NetRace::CloneTrassaOnServer()' called on client"); return; }

        if (!NetManager.isServer) return;
        var points = eventCopyFrom.GetComponent<RaceDirectionPoints>();
        if (!points)
        {
            Debug.LogError("Not found RaceDirectionPoints in event, name " + eventCopyFrom.name, eventCopyFrom);
            return;
        }

        lapsCount = points.isSprint ? 1 : GetRndLapsCount();
        eventDataXml = points.SaveRace();
        startPoses = points.GetComponent<StartPoses>();
    }

    int GetRndLapsCount()
    {
        return mRandom.Range(1, 3);
    }

    /// <summary>
    /// Builds a local track object from the synced XML, hooks lap and finish callbacks, and creates
    /// the HUD. The state becomes Race, and the first checkpoint activates, only when the start
    /// sequence's second callback fires.
    /// </summary>
    [Client]
    void BeginRaceOnClient()
    {
        if (!NetworkClient.active) { Debug.LogWarning("[Client] function 'System.Void NetRace::BeginRaceOnClient()' called on server"); return; }

        GameObject go = new GameObject();
        racePoints = go.AddComponent<RaceDirectionPoints>();
        racePoints.LoadXml(eventDataXml);
        go.name = " Used RacePoints, for NetRace# " + index;
        racePoints.Init(lapsCount);
        racePoints.LapsCompliteCallBack = delegate
        {
            if (raceUI && racePoints)
                raceUI.SetLaps(racePoints.lapsComplite + 1, lapsCount);
        };
        racePoints.FinishCallBack = PlayerFinished_CallBack;

        raceUI = Instantiate(RaceSettings.me.raceUi, GameUI.me.rectUI);
        raceUI.Init(InputControl.firstUser);
        raceUI.SetLaps(1, lapsCount);
        // Starts at last place until the server sends a real position.
        raceUI.SetPos(players.Count, players.Count);

        RaceSettings.me.PlayStart(delegate
        {
        }, delegate (InputControl input)
        {
            state = CurState.Race;
            if (racePoints)
                racePoints.ActivateFirstPoint();
        });
    }

    /// <summary>
    /// Hides the HUD and sends the server time of the finish through Cmd_Finish. The server ranks
    /// finishers by this value.
    /// </summary>
    void PlayerFinished_CallBack()
    {
        //send to server time, for get win pos
        var finishTime = NetworkTime.ServerTime;
        Debug.Log("We finsh, send to server finish time: " + finishTime);
        if (raceUI)
            raceUI.gameObject.SetActive(false);

        if (InputControl.firstUser)
            InputControl.firstUser.netInput.baseLobby_cmds.Cmd_Finish(gameObject, finishTime);
    }

    /// <summary>
    /// The server spawns cars when the lobby ends. Online clients build the track and HUD at race
    /// begin.
    /// </summary>
    protected override void StateChanget(CurState was)
    {
        if (state == CurState.Spawn_AfterLobby
         && NetManager.isServer)
        {
            SpawnCarsOnServer();
        }
        else if (state == CurState.BeginRace)
        {
            if (NetManager.isOnlineClient)
                BeginRaceOnClient();
        }
    }

    #region SPAWN

    [Server]
    void SpawnCarsOnServer()
    {
        if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.Void NetRace::SpawnCarsOnServer()' called on client"); return; }

        // Stale players are removed first, so list index i lines up with start slot i.
        RemoveNullOrDisconnectedPlayers();
        for (int i = 0; i < players.Count; i++)
        {
            Racer r = players[i] as Racer;
            if (r.input)
            {
                StartPoses.Item si = startPoses.items[i];
                Control c = null;
                var input = r.input.input;
                var pc = input.currentPlayer;
                c = AddCarToUser(input, si.pos, r);
                // The on-foot player is restored to 100 life, has ragdoll turned off and is seated
                // in the new car before the spawn.
                pc.SetLive(100, false, new WhoKill());
                pc.ragdoll.Try_ChangeState(PlayerRagDoll.State.no_used);
                pc.SetParentControl(c);
                PosRot setTo = new PosRot();
                setTo.pos = si.pos;
                setTo.rot = Quaternion.Euler(si.rot);
                var car = c as CarControl;
                if (car)
                {
                    car.Align(setTo.pos, setTo.rot, isNeedRespaumBut ? 0 : 3, true);
                    // After aligning, the car's actual body pose replaces the slot pose, so the
                    // spawn and the hold sent to the owner use where the car ended up.
                    setTo.pos = car.body_pos;
                    setTo.rot = car.body_rot;
                }
                input.netInput.spawn.Spawn(setTo.pos, setTo.rot, false, false);
                r.takeCar = c.net_control;
                Target_FirstSpawnHold(input.netInput.connect2player, setTo);
            }
        }
    }

    /// <summary>
    /// Instantiates the network control prefab, builds it from the racer's synced car name and XML,
    /// and spawns it for all clients. pos only seeds the sync smoothing.
    /// </summary>
    Control AddCarToUser(InputControl input, Vector3 pos, Racer racer)
    {
        NetControl net = Instantiate(NetManager.me.netControl);
        net.objName = racer.data.carName;
        net.xmlData = racer.data.carXml;
        net.CreateByName();
        NetworkServer.Spawn(net.gameObject);
        net.smoothSync.InitDistForAll(null, pos);
        return net.control;
    }

    /// <summary>
    /// Server handler for Cmd_Finish. The pending flag is raised even when the input matches no
    /// racer.
    /// </summary>
    internal void Finish(NetInputControl netInput, int finishTime)
    {
        Racer racer = GetPlayerByInput(netInput) as Racer;
        if (racer != null)
            racer.finishTime = finishTime;

        if (NetManager.isLogType(NetManager.mLogType.Info))
            Debug.Log("recive finish time, dif time : " + finishTime + " " + netInput.nikName);

        isNeedUpdateFinishPos = true;
    }

    /// <summary>
    /// Each finisher waits until 800 units have passed since their finish time. This leaves time
    /// for other finish reports to arrive before that racer's place is fixed and sent with the
    /// reward. After that the racer is marked sent and detached.
    /// </summary>
    internal void UpdateSendFinishPos()
    {
        if (!isNeedUpdateFinishPos)//use for optimizations
            return;

        isNeedUpdateFinishPos = false;
        for (int i = 0; i < players.Count; i++)
        {
            Racer r = players[i] as Racer;
            if (r.finishTime != 0 && !r.isSendResultFinishTime && r.input)
            {
                if (nTime.NetworkTimeCached - r.finishTime > 800)
                {
                    SortPlayersOnServer();
                    if (r.isCanSend) //for online
                    {
                        Target_YouFinishPos(r.input.connect2player, r.positionIndex, GetGainByWinPos(r.positionIndex));
                    }
                    r.isSendResultFinishTime = true;
                    r.notRemoveEventIfInputNull = true;
                    SetPlayerNull(r, true);//for not refresh total finish time(finish pos)
                }
                else
                {
                    isNeedUpdateFinishPos = true;
                }
            }
        }
    }

    /// <summary>
    /// Reward by zero-based place and the player count at call time, where more players pay more
    /// places. Example: 6 players, place 2 gives 1000. 5 players, place 1 gives 2000. 1 player,
    /// place 0 gives 500.
    /// </summary>
    internal int GetGainByWinPos(int pos)
    {
        int pCount = players.Count;
        if (pCount >= 6)
        {
            switch (pos)
            {
                case 0:
                    return 5000;
                case 1:
                    return 3000;
                case 2:
                    return 1000;
                default:
                    return 0;
            }
        }

        if (pCount == 5)
        {
            switch (pos)
            {
                case 0:
                    return 4000;
                case 1:
                    return 2000;
                default:
                    return 0;
            }
        }

        if (pCount == 4)
        {
            switch (pos)
            {
                case 0:
                    return 3000;
                default:
                    return 0;
            }
        }

        if (pCount == 3)
        {
            switch (pos)
            {
                case 0:
                    return 2000;
                default:
                    return 0;
            }
        }

        if (pCount == 2)
        {
            switch (pos)
            {
                case 0:
                    return 1000;
                default:
                    return 0;
            }
        }

        switch (pos)
        {
            case 0:
                return 500;
            default:
                return 0;
        }
    }


    #endregion SPAWN
    #region PLAYERS


    /// <summary>
    /// The server checks the stored car choice against carNames. Clients take the server's JSON as
    /// is.
    /// </summary>
    protected override BasePlayer CreateBasePlayer(NetInputControl netInput, string jsonData)
    {
        var p = new Racer()
        {
            input = netInput,
            wasInput = netInput,
        };
        if (NetManager.isServer)
        {
            p.CheckData(this); //chesk old data
        }
        else
        {
            //from server JSON, after sync
            p.SetInitData(jsonData);
        }
        return p;
    }

    [Serializable] //need serialzible for copy
    public class Racer : BasePlayer
    {
        /// <summary>
        /// Large starting value, so racers who never reported sort behind those who have.
        /// </summary>
        public float distToFinish = 99999;
        public float wasMinDist2Finish = 99999;
        /// <summary>
        /// Starts at -1 so the first sort changes, and broadcasts, every racer's index.
        /// </summary>
        public int positionIndex = -1;
        public SyncData data = new SyncData();
        public NetControl takeCar;
        /// <summary>
        /// 0 means not finished. The sort comparator and UpdateSendFinishPos both depend on this.
        /// </summary>
        public int finishTime;
        public bool isSendResultFinishTime;

        /// <summary>
        /// A racer who was present blocks full removal until they have finished and 10000 units
        /// have passed since their finish time.
        /// </summary>
        internal override bool isCanDestroyRaceComplitly()
        {
            if (wasNotNull)
            {
                if (finishTime == 0 || nTime.NetworkTimeCached - finishTime < 10000)
                    return false;
            }
            return true;
        }

        protected override void _SetInitData(string initData)
        {
            // Empty init data resets the car choice to empty strings instead of parsing.
            if (!string.IsNullOrEmpty(initData))
            {
                data = JsonUtility.FromJson<SyncData>(initData);
            }
            else
            {
                data.Reset();
            }
        }

        public override string GetInitData()
        {
            return JsonUtility.ToJson(data);
        }

        internal override bool isCanDiscvalificate()
        {
            if (base.isCanDiscvalificate())
                return true;

            // Beyond the base rules, a racer is also disqualified with no player, a dead player,
            // or a player outside any control.
            var pc = input.input.currentPlayer;
            return (pc == null || pc.isDead || pc.parent_control == null);
        }

        internal override void SetInputNull()
        {
            // On online clients, a remote racer's place marker is cleared.
            if (NetManager.isOnlineClient && input != null && !input.input.isUser())
            {
                input.ui.GetOrCreatePlayerUI().SetPosInRace(-1);
            }

            // An unfinished racer's car gets 0 life. The car reference is dropped in every case.
            if (takeCar != null && finishTime == 0 && takeCar.control != null)
            {
                takeCar.control.SetLive(0, false);
            }
            takeCar = null;

            base.SetInputNull();
        }


        [Serializable]
        public class SyncData
        {
            public string carName;
            public string carXml;

            public void Reset()
            {
                carName = carXml = String.Empty;
            }
        }


        public void CheckData(NetRace race)
        {
            // A car name not in carNames is replaced by a random allowed one, and its custom XML
            // is cleared so it cannot pair with another car.
            if (race.carNames.IndexOf(data.carName) == -1)
            {
                data.carName = race.carNames[mRandom.Range(0, race.carNames.Count - 1)];
                data.carXml = string.Empty;
            }
        }

        internal void SetPosInRace(int set)
        {
            positionIndex = set;
            if (NetManager.isOnlineClient && input != null && !input.input.isUser()) //only for remote clients
            {
                input.ui.GetOrCreatePlayerUI().SetPosInRace(set);
            }
        }
    }

    #endregion PLAYERS

    #region NETWORK

    [TargetRpc]
    void Target_YouFinishPos(NetworkConnection c, int setFinishPos, int setMoney)
    {
        Debug.Log("You finish pos: " + setFinishPos);
        // Shows the finish animation with a 1-based place, marked as a win when the reward is
        // positive. Money is added only in the animation's callback.
        RaceSettings.me.FinishAnim(setMoney > 0, setFinishPos + 1, null, delegate (InputControl inputC)
        {
            Money.Add(setMoney, "NetRace");
        });
    }

    [Server]
    public void PlayerTryChangeCar(NetInputControl playerInput, string selectCarName, string xmlCar)
    {
        if (!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.Void NetRace::PlayerTryChangeCar(NetInputControl,System.String,System.String)' called on client"); return; }

        var racer = GetPlayerByInput(playerInput) as Racer;
        // Changes are accepted only during the lobby and from racers that can send. An identical
        // choice causes no broadcast.
        if (racer == null || !racer.isCanSend || state != CurState.Lobbi) return;
        if (racer.data.carName == selectCarName && racer.data.carXml == xmlCar) return;
        racer.data.carName = selectCarName;
        racer.data.carXml = xmlCar;
        // The request is validated again before the new JSON is broadcast to all clients.
        racer.CheckData(this);
        Rpc_ChangeJSon(racer.id, racer.GetInitData());
    }


    #endregion
    public override bool canShowRespaumBut()
    {
        // The respawn button appears only after 1000 units of race time.
        return state == CurState.Race && nTime.NetworkTimeCached - beginRaceTime > 1000;
    }


    #region SyncLists

    /// <summary>
    /// Filled on the server in OnStartServer and synced to clients for the lobby car list and
    /// CheckData.
    /// </summary>
    public SyncListString carNames = new SyncListString();

    #endregion SyncLists

    internal override void isCanShowIconAndNikName(NetInputControl input, ref bool isHideIconAndNikName, ref bool isUseColor, ref Color useColor)
    {
        // Icon and nickname stay hidden for anyone who is not in this race's player list.
        isHideIconAndNikName = true;
        foreach (var p in players)
        {
            if (p.input == input)
            {
                isHideIconAndNikName = false;
                break;
            }
        }
    }

    protected override void SendStatesForNewConnectionImp(NetworkConnection c, NetInputControl netInput)
    {
        // Once the racers list can no longer change, a late connection gets only the current
        // state, not the usual lobby data.
        if (!canModifyRacersList())
        {
            Target_SetState(c, state);
            return;
        }
        base.SendStatesForNewConnectionImp(c, netInput);
    }
}
