/*
 * Runs a networked multiplayer event through a lobby, spawn, countdown, race and completion cycle,
 * and keeps its player list the same on server and clients. On the server, Update moves the state
 * along by network time and adds or removes players. It also destroys the event object once every
 * player can be discarded, or twenty minutes after the start time. Each server transition in
 * SetState goes to clients through Rpc_SetState, and clients apply it in SetStateClient, which
 * also switches the object on or off for the local user. The server gives out player ids and
 * broadcasts adds and removals, and a new connection gets the whole list and the current state.
 * Subclasses supply the player type through CreateBasePlayer and react through hooks such as
 * StateChanget and PlayerWasAdded.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class Net_BaseEvent : NetworkBehaviour {
	/// <summary>
	/// Cache for isLockMode: -1 means not read yet, 0 means off, 1 means on.
	/// </summary>
	static int isLockModeValue = -1;
	public List<BasePlayer> players = new List<BasePlayer>();
	List<BasePlayer> sortTmp = new List<BasePlayer>();
	/// <summary>
	/// The event that holds the local user, set on the client and cleared in OnDisable or when the
	/// local user is nulled by Target_SetRacerNull.
	/// </summary>
	static internal Net_BaseEvent curUserInRaceInst;
	/// <summary>
	/// Milliseconds of network time: a lobby stays open for 30 s after createdTime before the
	/// server starts spawning.
	/// </summary>
	internal const int canOpenLobbiTime = 30000;

	/// <summary>
	/// Every live event registers here in Awake and leaves in OnDestroy, so the static lookups
	/// below search all of them.
	/// </summary>
	static internal List<Net_BaseEvent> instances = new List<Net_BaseEvent>();

	/// <summary>
	/// Shared by every event on the server; it is pre-incremented, so the first event gets index 1.
	/// </summary>
	static int useIndexForRace = 0;
	/// <summary>
	/// Per-event id counter, pre-incremented on add, so the first player gets id 1.
	/// </summary>
	ushort ids;

	[System.Serializable]
	public class BasePlayer {
		internal Net_BaseEvent baseEvent;

		public NetInputControl input;
		public NetInputControl wasInput;
		public bool wasNotNull = true;
		public bool isSpawnedAndReadyToGo;
		public ushort id;
		public bool notRemoveEventIfInputNull;

		/// <summary>
		/// True only while the player has never been nulled and its input exists and is connected.
		/// </summary>
		internal bool isCanSend{ get{ return wasNotNull && input && input.isConnected;} }

		/// <summary>
		/// By default a player counts as finished, for destruction of the whole event, exactly when
		/// it could be disqualified.
		/// </summary>
		internal virtual bool isCanDestroyRaceComplitly() {
			return isCanDiscvalificate();
		}

		internal virtual bool isCanDiscvalificate() {
			if(!isCanSend)
				return true;

			return false;
		}

		/// <summary>
		/// Cuts the link in both directions; only the server clears the control's current event,
		/// and only if it still points at this event.
		/// </summary>
		internal virtual void SetInputNull() {
			NetInputControl was = input;
			input = null;
			wasNotNull = false;

			if(was) {
				if(was.curEvent == baseEvent && NetManager.isServer)
					was.SetCurEvent(null);

				was.ui.DisableIconByEventIfNeed();
			}
		}

		/// <summary>
		/// Empty data is logged as an error but is still passed to _SetInitData.
		/// </summary>
		public void SetInitData(string initData) {
			if(string.IsNullOrEmpty(initData))
				Debug.LogError("error: BasePlayer, SetInitData, BUT initData == 'null or empty;!, input.nikName: "+ (input ? input.nikName : "null"), input ? input.gameObject : null);

			_SetInitData(initData);
			if(input)
				input.ui.DisableIconByEventIfNeed();
		}

		protected virtual void _SetInitData(string initData) {
		}

		public virtual string GetInitData() {
			return null;
		}
	}
	public enum CurState : int {
		Lobbi,
		Spawn_AfterLobby,
		BeginRace,
		Race,
		Complite,
	}

	[SyncVar] public int createdTime;
	[SyncVar] public int startSpawnTime;

	[SyncVar] public string	tipName;
	[SyncVar] public int	index;
	[SyncVar] public int	maxPlayersCount;
	[SyncVar] public string	mapName;
	[SyncVar] public int	beginRaceTime;

	[SyncVar] public string	eventDataXml;

	public Net_BaseEventLobbiUI ui;

	[SerializeField] CurState _state;

	/// <summary>
	/// The setter only stores the value; transitions with side effects go through SetState on the
	/// server or SetStateClient on clients.
	/// </summary>
	internal CurState state {
		get{ return _state; }
		set {
			if(_state == value)
				return;
			_state = value;
		}
	}

	internal virtual bool canModifyRacersList() {
		return state == CurState.Lobbi;
	}

	/// <summary>
	/// Reads the command-line flag once; in the editor, the editor window's setting overrides it,
	/// and the result is cached for the life of the process.
	/// </summary>
	static internal bool isLockMode() {
		if(isLockModeValue == -1) {
			bool isLock = nHelp.toBoolSafe( ArgParcer.GetArgValue("-ServerEventLock").strValue );
			if(Application.isEditor && EditorHelpWindow.me)
				isLock = EditorHelpWindow.me.serverEventLock;

			isLockModeValue = isLock ? 1 : 0;
		}

		return isLockModeValue == 1;
	}

	static internal Net_BaseEvent isCurUserAddedToPlayersListG() {
		for(int i=0; i<instances.Count; i++) {
			Net_BaseEvent inst = instances[i];
			if(inst.isCurUserAddedToPlayersList())
				return inst;
		}
		return null;
	}

	/// <summary>
	/// Compares by the local first user's network input, so it is false when there is no local user
	/// or no network input.
	/// </summary>
	internal bool isCurUserAddedToPlayersList() {
		if(!InputControl.firstUser)
			return false;

		NetInputControl netInput = InputControl.firstUser.netInput;
		if(!netInput)
			return false;

		for(int i=0; i<players.Count; i++)
			if(players[i].input == netInput)
				return true;

		return false;
	}


	/// <summary>
	/// Only the server stamps createdTime and the index; as SyncVars they reach clients from there.
	/// </summary>
	protected virtual void Awake() {
		instances.Add(this);

		if(NetManager.isServer) {
			createdTime = nTime.NetworkTimeCached;

			useIndexForRace++;
			index = useIndexForRace;
		}
	}


	/// <summary>
	/// Sets Complite directly without an RPC, nulls every player's input, then calls OnDisable so a
	/// held curUserInRaceInst is still reset.
	/// </summary>
	protected void OnDestroy() {
		instances.Remove(this);

		state = CurState.Complite;

		for(int i=0; i<players.Count; i++)
			players[i].SetInputNull();
		
		players.Clear();
		sortTmp.Clear();
		players.TrimExcess();
		sortTmp.TrimExcess();

		OnDisable();
	}

	protected virtual void OnDisable() {
		if(curUserInRaceInst == this) {
			curUserInRaceInst = null;
			NetInputControlUI.CheckInputControlsForDisableMiniMapIcon();
			CurInstanceWasReset();
		}
	}

	protected virtual void CurInstanceWasReset() {
	}

	public override void OnStartServer() {
		// For example, index 3 on map "Town" gives a name such as "Event_3  Town" without the
		// clone suffix.
		name = name.Replace("(Clone)","") + "_" + index + "  " + mapName;
	}

	public override void OnStartClient() {
		name = name.Replace("(Clone)","") + "_" + index + "  " + mapName;
		
		DisableIfNotLobbyWasSpanw();
	}

	void DisableIfNotLobbyWasSpanw() {
	}

	/// <summary>
	/// Returns -1 for a null input as well as for an input that is not in the list.
	/// </summary>
	internal int GetRacerIndexByInputControl(NetInputControl input) {
		if(!input)
			return -1;

		for(int i=0; i<players.Count; i++)
			if(players[i].input == input)
				return i;

		return -1;
	}

	internal BasePlayer GetPlayerByID(ushort ID) {
		for(int i=0; i<players.Count; i++) {
			BasePlayer player = players[i];

			if(player.id == ID)
				return player;
		}

		return null;
	}

	internal BasePlayer GetPlayerByInput(NetInputControl input) {
		for(int i=0; i<players.Count; i++) {
			BasePlayer player = players[i];

			if(player.input == input)
				return player;
		}

		return null;
	}

	[Server]
	internal void ForceStartRace() {
		if(state == CurState.Lobbi) {
			Net_EventStartManager.lastTimeStartEvent = nTime.NetworkTimeCached - canOpenLobbiTime;
			SetState(CurState.Spawn_AfterLobby);
		}
	}

	[Server]
	internal void ForceFinishEvent() {
		if(state == CurState.Race)
			SetState(CurState.Complite);
	}


	///////////////////////////////////////////////////////////
	/////////////   UPDATES      //////////////////////////////
	///////////////////////////////////////////////////////////

	void Update() {
		if(NetManager.lastWasServer)
			UpdateServer();
		else
			UpdateClient();
	}

	/// <summary>
	/// During spawning and countdown, it pins the local user's control to holdPosRot every frame.
	/// When beginRaceTime passes, the client switches itself to Race without waiting for the
	/// server. The later Rpc_SetState then finds the same state and returns early.
	/// </summary>
	internal virtual void UpdateClient() {
		InputControl input = InputControl.firstUser;
		if(state == CurState.Spawn_AfterLobby || state == CurState.BeginRace) {
			curUserInRaceInst = this;

			Control control = input ? input.currentOrParent : null;
			if(control)
				control.SetPosAndRot(holdPosRot.pos, holdPosRot.rot);

			if(state == CurState.BeginRace && nTime.NetworkTimeCached > beginRaceTime) {
				state = CurState.Race;
				StateChanget(CurState.BeginRace);
			}
		}

		if(state == CurState.Lobbi)
			DisableIfNotLobbyWasSpanw();
	}

	/// <summary>
	/// Order matters: lock-mode adds and removals run before the transitions, and the destruction
	/// check runs last on the updated list.
	/// </summary>
	internal virtual void UpdateServer() {
		AutoAddPlayersIfLockMode();
		RemoveNullOrDisconnectedPlayers();
		
		if(state == CurState.Lobbi) {
			// For example, with createdTime 1000 the lobby closes at network time 31000 or later.
			if(nTime.NetworkTimeCached - createdTime >= canOpenLobbiTime)
				SetState(CurState.Spawn_AfterLobby);
		} else if(state == CurState.Spawn_AfterLobby) {
			if(isAllSpawned() )
				SetState(CurState.BeginRace);
		}else if(state == CurState.BeginRace) {
			if(nTime.NetworkTimeCached > beginRaceTime)
				SetState(CurState.Race);
		}

		UpDestroyRace();
	}

	[Server]
	void AutoAddPlayersIfLockMode() {
		if(isLockMode()) {
			if(state != CurState.Lobbi && state != CurState.Race)
				return;

			foreach(InputControl inp in InputControl.inputs) {
				if(!inp.netInput.curEvent && inp.netInput.netConnect && GetPlayerByInput(inp.netInput) == null)
					AddPlayer(inp.netInput, null, 0);
			}
		}
	}

	/// <summary>
	/// Under 1.5 s after startSpawnTime this is always false; over 10 s it is always true. In
	/// between, any player that is not ready and is missing, disconnected or not respawning is
	/// marked ready and announced to every player that can receive it. This call still returns
	/// false, so the check passes on a later frame.
	/// </summary>
	bool isAllSpawned() {
		int spawnTime = nTime.NetworkTimeCached - startSpawnTime;
		if(spawnTime < 1500 )
			return false;

		if(spawnTime > 10000)
			return true;

		bool isAll = true;
		
		for(int i=0; i<players.Count; i++) {
			BasePlayer player = players[i];
			if(!player.isSpawnedAndReadyToGo) {
				isAll = false;
				if(!player.input || !player.input.netConnect || !player.input.spawn.nowRespawn ) {
					player.isSpawnedAndReadyToGo = true;
					foreach(BasePlayer pl in players) {
						if(pl.isCanSend)
							Target_RacerReadyToRace(pl.input.connect2player, player.id);
					}
				}
			}
		}
		
		return isAll;
	}

	/// <summary>
	/// Never runs in Lobbi. An empty player list counts as complete, so the event is destroyed.
	/// Otherwise 1200000 ms, which is 20 minutes after beginRaceTime, forces destruction. Returns
	/// true when the object was destroyed.
	/// </summary>
	bool UpDestroyRace() {
		if(state == CurState.Lobbi)
			return false;
		
		bool complite = true;
		for(int i=0; i<players.Count; i++)
			if(!players[i].isCanDestroyRaceComplitly())
				complite = false;

		if(complite || (beginRaceTime > 0 && nTime.NetworkTimeCached - beginRaceTime > 1200000)) {
			if(NetManager.isLogType(NetManager.mLogType.Info))
				Debug.Log("Desroy Event: "+ name +" index# "+ index + (complite ? " because players complite or null " : " because over 20 min"));
			
			NetworkServer.Destroy(gameObject);

			return true;
		}

		return false;
	}

	[Server]
	protected void SetState(CurState setState) {
		if(state == setState)
			return;

		if(!NetManager.isServer) {
			Debug.LogError("call SetState can be only on server!", gameObject);
			return;
		}

		CurState was = state;
		state = setState;

		if(state == CurState.Spawn_AfterLobby) {
			// The destruction check can end the event right here when there are no players left;
			// otherwise every player's input is bound to this event.
			if(UpDestroyRace())
				return;
			
			startSpawnTime = nTime.NetworkTimeCached;

			foreach(BasePlayer pl in players) {
				pl.input.SetCurEvent( this );
			}
		}

		// For example, with the default 4000, a server time of 50000 gives a countdown that ends
		// at 54000.
		if(state == CurState.BeginRace)
			beginRaceTime = NetworkTime.ServerTime + GetAdditionalTimeWhenBeginChangeToEvent();

		StateChanget(was);

		Rpc_SetState(state);

		// Inputs are nulled only after clients have been told the event is complete.
		if(state == CurState.Complite) {
			for(int i=0; i<players.Count; i++)
				players[i].SetInputNull();
		}
	}

	[ClientRpc]
	internal void Rpc_ChangeJSon(ushort id, string newJson) {
		ClientChangeJson(id, newJson);
	}

	protected virtual void ClientChangeJson(ushort id, string newJson) {
		BasePlayer it = GetPlayerByID(id);
		if(it != null)
			it.SetInitData(newJson);

		ui.UpListPlayers();
	}



	[ClientRpc]	void Rpc_SetState(CurState setState) {
		SetStateClient(setState);
	}

	[TargetRpc] protected void Target_SetState(NetworkConnection conn, CurState setState) {
		SetStateClient(setState);
	}

	/// <summary>
	/// If CheckEnableAndCurUserAdded switched the object off because the local user is not in this
	/// event, the UI work and the hook are skipped.
	/// </summary>
	void SetStateClient(CurState setState) {
		CurState was = state;

		if(state == setState)
			return;

		state = setState;

		CheckEnableAndCurUserAdded();
		if(!gameObject.activeSelf)
			return;

		if(state == CurState.BeginRace) {
			Debug.Log("BeginEvent: "+ name +", xml: "+ eventDataXml);
			ui.DisableAllUI();
			
			NetInputControlUI.CheckInputControlsForDisableMiniMapIcon();
		}

		if(state == CurState.Spawn_AfterLobby) {
			ui.BeginSpawn();
			
			MusicPlayer.CheckNeedMusic();
			WeatherManager.RandomIfNeed();

			if( InputControl.firstUser )
				if(InputControl.firstUser.currentOrParent)
					Cam.me.ResetRotation( InputControl.firstUser.currentOrParent.body_rot );
		}

		StateChanget(was);
	}

	[Client]
	void CheckEnableAndCurUserAdded() {
		// Outside the lobby, the event becomes curUserInRaceInst as soon as the local user is
		// found in its list.
		if(state != CurState.Lobbi)
			if(curUserInRaceInst != this)
				if( GetCurClientPlayer() != null) {
					curUserInRaceInst = this;
					NetInputControlUI.CheckInputControlsForDisableMiniMapIcon();
				}

		// The object stays active for everyone in the lobby, and afterwards only for clients whose
		// local user is in the list.
		bool isNeedSetAct = state == CurState.Lobbi || isCurUserAddedToPlayersList();
	
		gameObject.SetActive( isNeedSetAct );
	}
	
	/// <summary>
	/// Shared by server and clients. An input already in the list is ignored. The server checks
	/// capacity and whether the list may change, and gives a new id; clients use the id the server
	/// sent. In the base class CreateBasePlayer returns null, so nothing is added.
	/// </summary>
	internal void AddPlayer(NetInputControl netInput, string jsonData, ushort setID) {
		if(GetRacerIndexByInputControl(netInput) == -1) {
			if(NetManager.isServer) {
				if(!canModifyRacersList() || players.Count >= maxPlayersCount)
					return;
			}
			
			BasePlayer basePlayer = CreateBasePlayer(netInput, jsonData);
			
			if(basePlayer != null) {
				basePlayer.baseEvent = this;
				basePlayer.id = NetManager.isServer ? ++ids : setID;
				players.Add( basePlayer );

				if(NetManager.isServer) {
					Rpc_AddPlayer(netInput.gameObject, basePlayer.GetInitData(), basePlayer.id);

					// A player who joins after the lobby is bound to the event at once, because
					// the spawn-time binding has already happened.
					if(state != CurState.Lobbi)
						basePlayer.input.SetCurEvent(this);
				}else {
					CheckEnableAndCurUserAdded();
					netInput.ui.DisableIconByEventIfNeed();
				}

				PlayerWasAdded(basePlayer);
			}
		}

		ui.UpListPlayers();
	}

	[Server]
	internal void PlayerAsk_RemovedMeFromEvent(NetInputControl inputGo) {
		if(isLockMode())
			return;

		int inIndex = GetRacerIndexByInputControl(inputGo);
		if(inIndex != -1 && canModifyRacersList()) {
			ushort id = players[inIndex].id;
			players.RemoveAt(inIndex);
			if(NetManager.isServer)
				Rpc_RemovePlayerByID(id);
		}

		ui.UpListPlayers();
	}

	[ClientRpc]
	void Rpc_AddPlayer(GameObject input, string jsonData, ushort setID) {
		NetInputControl netInput = input ? input.GetComponent<NetInputControl>() : null;
		if(netInput)
			AddPlayer(netInput, jsonData, setID);
	}
	
	[TargetRpc]
	void Target_AddPlayer(NetworkConnection c, GameObject input, string jsonData, ushort id) {
		NetInputControl netInput = input ? input.GetComponent<NetInputControl>() : null;
		if(netInput) 
			AddPlayer(netInput, jsonData, id);
	}

    [ClientRpc]
	void Rpc_RemovePlayerByID(ushort id) {
		BasePlayer it = GetPlayerByID(id);
		if(it == null)
			return;
		
		it.SetInputNull();
		players.Remove(it);

		ui.UpListPlayers();
	}

	/// <summary>
	/// Tells every connected player that the given id was nulled, unless isNeedSend is false, then
	/// nulls it locally.
	/// </summary>
	protected virtual void SetPlayerNull(BasePlayer player, bool isNeedSend = true) {
		if(isNeedSend)
			for(int i=0; i<players.Count; i++) {
				BasePlayer it = players[i];
				if(it.isCanSend)
					Target_SetRacerNull(it.input.connect2player, player.id);
			}

		player.SetInputNull();
	}

	[TargetRpc]
	void Target_SetRacerNull(NetworkConnection c, ushort id) {
		BasePlayer it = GetPlayerByID(id);
		if(it == null)
			return;

		// For the local user, the entry is kept and only the activation and curUserInRaceInst are
		// updated; any other player's input is nulled.
		if(it.input && it.input.input == InputControl.firstUser) {
			if(curUserInRaceInst == this)
				curUserInRaceInst = null;
			CheckEnableAndCurUserAdded();
		}else {
			it.SetInputNull();
		}
	}

    [TargetRpc]
	void Target_RacerReadyToRace(NetworkConnection c, ushort id) {
		BasePlayer player = GetPlayerByID(id);
		if(player != null)
			player.isSpawnedAndReadyToGo = true;

		ui.UpListPlayers();
	}

	[System.Serializable] public struct PosRot {
		public Vector3 pos;
		public Quaternion rot;
	}
	/// <summary>
	/// Starts with the identity rotation so that pinning before the server sends a hold point does
	/// not use a zero quaternion.
	/// </summary>
	internal PosRot holdPosRot = new PosRot(){ rot = Quaternion.identity };

	
	[TargetRpc]
	internal void Target_FirstSpawnHold(NetworkConnection c, PosRot hold) {
		holdPosRot = hold;
		FirstSpawnHold();
	}

	protected virtual void FirstSpawnHold() {
	}

	internal static void SendStatesForNewConnection(NetworkConnection c, NetInputControl netInput) {
		for(int i=0; i<instances.Count; i++) {
			instances[i].SendStatesForNewConnectionImp(c, netInput);
		}
	}

	/// <summary>
	/// Sends the new connection every player that still has an input, with its data and id, then
	/// the current state.
	/// </summary>
	protected virtual void SendStatesForNewConnectionImp(NetworkConnection c, NetInputControl netInput) {
		for(int i=0; i<players.Count; i++) {
			BasePlayer pl = players[i];

			if(pl.input)
				Target_AddPlayer(c, pl.input.gameObject, pl.GetInitData(), pl.id);
		}
		Target_SetState(c, state);
	}

	public BasePlayer GetCurClientPlayer() {
		int i = GetRacerIndexByInputControl( InputControl.firstUser ? InputControl.firstUser.netInput : null );
		if(i != -1)
			return players[i];

		return null;
	}

	[Server]
	internal virtual void RemoveNullOrDisconnectedPlayers() {
		if(state == CurState.Complite)
			return;

		for(int i=0; i<players.Count; i++) {
			BasePlayer it = players[i];

			if(!it.notRemoveEventIfInputNull) {
				bool needRemove = !it.input;

				if(!needRemove)
					if(state == CurState.Race)
						if(it.isCanDiscvalificate())
							needRemove = true;

		        if(needRemove) {
					RemovePlayer_Server(it);
					// Removal shifts the list, so the index is reset rather than continued.
					i = 0;
				}
			}
		}
	}

	/// <summary>
	/// Clients hear of the removal through the broadcast, so SetPlayerNull is told not to send its
	/// own per-player messages.
	/// </summary>
	protected virtual void RemovePlayer_Server(BasePlayer it) {
		Rpc_RemovePlayerByID(it.id);
		players.Remove(it);
		SetPlayerNull(it, false);
	}

	protected virtual BasePlayer CreateBasePlayer(NetInputControl netInput, string jsonData) {
		return null;
	}

	internal protected virtual bool GetCanSeeLobbiUI() {
		// The lobby UI is hidden until network time is usable and while a loading screen exists.
		if (!NetworkTime.isReadyToUse || Loading.me)
		{
			return false;
		}

		return true;
	}

	protected virtual void StateChanget(CurState was) {
	}

	/// <summary>
	/// Extra countdown in milliseconds added to server time when entering BeginRace.
	/// </summary>
	protected virtual int GetAdditionalTimeWhenBeginChangeToEvent() {
		return 4000;
	}

	internal virtual void BecomeDead(NetControl netControl, ref WhoKill.NetWersion who) {
	}

	/// <summary>
	/// Only the first event in an active state that lists this input decides; Lobbi and Complite
	/// events are ignored.
	/// </summary>
	static internal bool isNeedAutoRespaumWhenDeadStatic(NetInputControl netInput, ref Vector3 pos, ref Quaternion rot) {
		foreach(Net_BaseEvent ev in instances)
			if(ev.state == CurState.BeginRace || ev.state == CurState.Spawn_AfterLobby || ev.state == CurState.Race)
				foreach(BasePlayer pl in ev.players)
					if(pl != null && pl.input == netInput)
						return ev.isNeedAutoRespaumWhenDead(netInput, pl, ref pos, ref rot);
		
		return false;
	}

	protected virtual bool isNeedAutoRespaumWhenDead(NetInputControl netInput, BasePlayer player, ref Vector3 pos, ref Quaternion rot) {
		return false;
	}

	internal virtual void isCanShowIconAndNikName(NetInputControl input, ref bool isHideIconAndNikName, ref bool isUseColor, ref Color useColor) {
	}

	internal virtual bool isNotUseBaseWeaponeSystem() {
		return false;
	}

	public virtual bool isAnamyForUser(NetControl netControl) {
		return false;
	}

	public virtual bool canShowRespaumBut() {
		return false;
	}

	public virtual bool isFriendlyFire(NetInputControl netInputControl, NetInputControl who) {
		return false;
	}

	public virtual bool PlayerTryChangeSkinXml(NetInputControl netInputControl, NetControl netControl, string setXmlData) {
		return true;
	}

	protected virtual void PlayerWasAdded(BasePlayer basePlayer) {
	}
}
