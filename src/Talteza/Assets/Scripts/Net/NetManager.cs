/*
 * Extends UNet's NetworkManager as a singleton (me) that keeps whether the game runs as a server,
 * online client or single mode in a static state. RunServer, ConnectTo and StartSingleMode stop
 * any running host and clear local data before starting. The NetworkManager callbacks then set the
 * state, and NowStoped resets it to Unknown. Start configures the transport and registers the
 * networked prefabs before any session starts. Update does the per-frame work by state: on the
 * server it opens the UDP lobby, ticks NetControls, sends ping and server info to watching players
 * and kicks queued players, while on clients it creates NetControls by distance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class NetManager : NetworkManager, OnGuiGlobal.IOnGuiNeed
{
    /// <summary>
    /// Ordered from most to least verbose; isLogType passes a level at or above curLogType, so None
    /// silences all levels below it.
    /// </summary>
    public enum mLogType
    {
        All, Info, Warning, Error, None
    }

    enum CurState
    {
        Unknown, Server, OnlineClient, SingleMode
    }
    static CurState _curState;
    /// <summary>
    /// The setter logs each real transition and ignores assignment of the current value.
    /// </summary>
    static CurState curState    { get {return _curState;}
                                  set 
            {
                if( _curState == value )
                    return;
                Debug.Log( "SetOnlineState: " + value + "   was " + _curState );
                _curState = value;
            } }

    public static bool isServer { get { return curState == CurState.Server; } }
    public static bool isOnlineClient { get { return curState == CurState.OnlineClient; } }
    public static bool isSingleMode { get { return curState == CurState.SingleMode; } }
    public static bool isServerOrSingleMode { get { return curState == CurState.Server || curState == CurState.SingleMode; } }

    public const int netRelableStateUpdate = 3;
    public const int netStateUpdate = 2;
    public const int netUnrelable = 1;
    public const int netRelableOrdered = 0;

    /// <summary>
    /// Capacity of netControlsByIndex.
    /// </summary>
    internal const int maxPlayersCountPossible = 100;
    /// <summary>
    /// Used as the transport's DisconnectTimeout, which UNet reads in milliseconds.
    /// </summary>
    internal const int DisconnectTimeOutBase = 5000;

    internal static string useLang = null;
    bool dontOpenMenuEscWhenStopClient;




    public static NetManager me;

    /// <summary>
    /// Drained by UpKiks on every Update; each listed input is disconnected once.
    /// </summary>
    public List<NetInputControl> needKikByNotMoveTime = new List<NetInputControl>();
    public bool useDebugViewForControls;
    bool previosDebugUsedForControls;

    public NetConnect baseNetConnect;
    public GameObject player_prefab;
    public NetChat chat;
    public NetControl netControl;
    public NetWeapone netWeapone;
    public NetRace netRace;
    public Net_CS netCS;
    public NetBomb bomb;
    public NetRagDollSync netRagDollSync;
    public GameObject PreviewForNetControls;
    public NetPreviewStatePoint PreviewStatePoints;
    public NetClientAudoDropConnection autoDrop;
    public NetCarForkLift netCarForkLift;
    public NetControlGhost netControlGhost;
    public Sprite onlineUserIcon;
    public Net_Loot loot;
    public UNet_Settings unet_settings;

    /// <summary>
    /// RunServer allows five connections above this, e.g. 16 players gives maxConnections 21.
    /// </summary>
    internal static int maxPlayersAllowed = 16;

    internal static int curCount = 0;

    internal static int usePort = 7800;

    /// <summary>
    /// Lobby socket on the game port + 1; exists only while running as a server.
    /// </summary>
    SimpleUDP server_lobby_upd;

    public static mLogType curLogType = mLogType.Info;

    public mLogType mLogLevel = mLogType.Info;

    public bool auto_start_single_mode;

    float lastUpPingTime;

    public bool editorRunAs_bend_GameServer;
    public bool editorBatchmode;

    internal static bool isServerWithGraphics = true;

    List<Vector3> spawnPoses;

    bool stateWasChanget;

    float lastTimeUpDists;

    /// <summary>
    /// Snapshot of the state taken at the start of each Update.
    /// </summary>
    public static bool lastWasOnlineClient, lastWasServer;

    public bool enableMapInEditor;

    public String privateGUID;
    public bool replaceGUID;
    public GameObject loadEventsMap;

    private void RunServer()
    {
        StopHostIfNeed();


        SpawnPos.InitSpawnZoneName();

        NetManagerTools.UpdateCommandLines();

        networkPort = usePort;
        // Example: the default 16 players gives maxConnections 21.
        maxConnections = maxPlayersAllowed + 5;
        
        // Clears local inputs and sets state Unknown; OnStartServer then sets Server.
        RemoveSingleData();
        StartServer();


        // Builds always show the map; in the editor only when enableMapInEditor is set.
        if( !Application.isEditor || me.enableMapInEditor )
            Nuligine.me.map.gameObject.SetActive( true );

        if( NetManagerTools.isCommandLineArgBatchmode() )
        {
            Cam.me.unityCam.enabled = false;
        }

        nHelp.GetOrAddComponent<NetManagerTools>( me.gameObject );


        loadEventsMap.SetActive( true );
    }

    public void StartSingleMode()
    {
        Debug.Log( "StartOfflineMode" );

        StopHostIfNeed();

        // NowStoped resets to Unknown and notifies listeners, then SingleMode is set and they are
        // notified again.
        NowStoped();

        curState = CurState.SingleMode;

        PlayerWeaponesOwn.me.StartSinglMode();
        HomeSave.LoadAll();

        OnlineOfflineWasChanget();

        if( !InputControl.GetFirstUser() ) // если еще нету пользователей
        {
            CreateUserInput.NeedCreate();
        }
    }

    public void ConnectTo( String ipAddress, int port )
    {
        MenuEsc.needSelectWhere = false;
        if( Debug.isDebugBuild )
            Debug.Log( "ConnectToGameServer: " + ipAddress + ": " + port + " (DebugOnly)" );

        StopHostIfNeed();

        EventsList.RemoveCurrentMission();

        // Address and port must be set before StartClient reads them.
        networkAddress = ipAddress;
        networkPort = port;

        RemoveSingleData();
        StartClient();

        // Timing and auto-drop tracking restart with the new connection.
        NetworkTime.Reset();
        autoDrop.Reset();
    }

    internal void StopHostIfNeed()
    {
        // Suppresses the menu that OnStopClient would open while StopHost runs; cleared
        // afterwards.
        dontOpenMenuEscWhenStopClient = true;

        // Stops when a client is connected or the state is Server or OnlineClient.
        if( client != null && client.isConnected || curState != CurState.Unknown && curState != CurState.SingleMode )
        {
            StopHost();

            // Blocks the calling thread for 50 ms before continuing.
            System.Threading.Thread.Sleep( 50 );         // whait 
        }

        dontOpenMenuEscWhenStopClient = false;
    }

    private void Start()
    {
        me = this;

        privateGUID = NetConnect.GetPrivateID();


        curLogType = mLogLevel;


        // Transport settings are applied here, before RunServer or StartSingleMode can start a
        // session.
        connectionConfig.AcksType = ConnectionAcksType.Acks64;
        connectionConfig.MaxSentMessageQueueSize = 512;
        connectionConfig.SendDelay = 4;
        connectionConfig.PacketSize = 1200;
        connectionConfig.DisconnectTimeout = (uint) DisconnectTimeOutBase;
        globalConfig.ThreadAwakeTimeout = 1;
        globalConfig.ReactorMaximumSentMessages = 10000;
        globalConfig.ReactorMaximumReceivedMessages = 10000;

        // Registered so clients can spawn these prefabs when the server spawns them.
        ClientScene.RegisterPrefab( chat.gameObject );

        ClientScene.RegisterPrefab( player_prefab );
        ClientScene.RegisterPrefab( netControl.gameObject );
        ClientScene.RegisterPrefab( netWeapone.gameObject );
        ClientScene.RegisterPrefab( bomb.gameObject );
        ClientScene.RegisterPrefab( baseNetConnect.gameObject );
        ClientScene.RegisterPrefab( netRagDollSync.gameObject );
        ClientScene.RegisterPrefab( netRace.gameObject );
        ClientScene.RegisterPrefab( netCarForkLift.gameObject );
        ClientScene.RegisterPrefab( netControlGhost.gameObject );
        ClientScene.RegisterPrefab( netCS.gameObject );
        ClientScene.RegisterPrefab( loot.gameObject );
        ClientScene.RegisterPrefab( unet_settings.gameObject );

        // Single mode starts automatically only outside a real game; otherwise a server
        // command-line argument launches RunServer.
        if( auto_start_single_mode && !Nuligine.RealGame )
            StartSingleMode();
        
        else if( NetManagerTools.isCommandLineArgHaveServerStr() )
            RunServer();

    }

    private void OnEnable()
    {
        // Also set in Start; OnEnable runs first, so me is available early.
        me = this;

        OnGuiGlobal.items.Add( this );
    }

    private void OnDisable()
    {
        OnGuiGlobal.items.Remove( this );
    }

    private void OnDestroy()
    {
        OnDisable();
        NowStoped();
    }

    private void NowStoped()
    {

        Debug.Log( "Now stopped", gameObject );

        curState = CurState.Unknown;

        // The lobby socket is closed on every stop, whatever the previous state.
        if( server_lobby_upd != null )
            server_lobby_upd.Destroy( false );
        server_lobby_upd = null;

        // Re-enables the camera that batchmode RunServer disabled.
        Cam.me.unityCam.enabled = true;

        EventsList.RemoveCurrentMission();

        // Makes the next Update recheck target FPS and cursor state.
        stateWasChanget = true;

        // Undoes the fade that OnStartClient begins.
        if( FadeUI.fadeState == FadeUI.FadeState.Faded || FadeUI.fadeState == FadeUI.FadeState.MoveToFade )
            FadeUI.me.SetFade( false, 1, 1 );

        OnlineOfflineWasChanget();
    }

    private void OnlineOfflineWasChanget()
    {
        GarageDoorSphere.OnlineOfflineWasChanget();
        CarSellArea.OnlineOfflineWasChanget();
    }

    public override void OnStartClient( NetworkClient client )
    {
        base.OnStartClient( client );
        Debug.Log( "OnStartClient " + client );
        curState = CurState.OnlineClient;

        if( MenuEsc.me )
            MenuEsc.me.BackToGame();

        FadeUI.me.SetFade( true, 0.1f, 1 );

        OnlineOfflineWasChanget();

        // The ContainsKey guard registers the handler only once on a reused client.
        if( !client.handlers.ContainsKey( Smooth.MsgType.SmoothSyncFromServerToNonOwners ) )
        {
            client.RegisterHandler( Smooth.MsgType.SmoothSyncFromServerToNonOwners, Smooth.SmoothSync.HandleSyncFromServerToNonOwners );
        }
    }

    public override void OnStartHost()
    {
        base.OnStartHost();
        Debug.Log( "OnStartHost" );
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        curState = CurState.Server;
        stateWasChanget = true;

        Debug.Log( "OnStartServer " );

        if( !NetworkServer.handlers.ContainsKey( Smooth.MsgType.SmoothSyncFromOwnerToServer ) )
        {
            NetworkServer.RegisterHandler( Smooth.MsgType.SmoothSyncFromOwnerToServer, Smooth.SmoothSync.HandleSyncFromOwnerToServer );
        }

        // In host mode the local client also needs the handler for non-owner sync.
        if( client != null && !client.handlers.ContainsKey( Smooth.MsgType.SmoothSyncFromServerToNonOwners ) )
        {
            client.RegisterHandler( Smooth.MsgType.SmoothSyncFromServerToNonOwners, Smooth.SmoothSync.HandleSyncFromServerToNonOwners );
        }


        if( CreateUserInput.me )
            CreateUserInput.me.enabled = false; // запрет на создание инпута локального игрока на сервере
    }

    public override void OnStopServer()
    {
        Debug.Log( "OnStopServer" );
        NowStoped();
    }

    public override void OnStopHost()
    {
        Debug.Log( "OnStopHost" );
        NowStoped();
    }

    public override void OnStopClient()
    {
        base.OnStopClient();
        Debug.Log( "OnStopClient" );

        NowStoped();

        // Opens the menu in its online view unless StopHostIfNeed caused this stop.
        if( !dontOpenMenuEscWhenStopClient )
            MenuEsc.OpenIt().ResetAllShowAs().needShowOnline = true;
    }

    private void FixedUpdate()
    {
        NetManagerTools.UpLobbyServer( server_lobby_upd, this );

    }

    private void Update()
    {
        lastWasOnlineClient = isOnlineClient;
        lastWasServer = isServer;

        curLogType = mLogLevel;

        // Runs once after each state change, set by NowStoped or OnStartServer.
        if( stateWasChanget )
        {
            stateWasChanget = false;

            SettingsValues.User.TargetFPS.CheckState();

            if( isServer && server_lobby_upd == null )
            {
                if( isLogType( mLogType.Info ) )
                    Debug.Log( "RunServerLobbi, serverPort: " + networkPort + " lobbyPort: " + ( networkPort + 1 ) + " maxConnections " + maxConnections );
                if( !Application.isEditor )
                    Console.WriteLine( "RunServerLobbi, serverPort: " + networkPort + " lobbyPort: " + ( networkPort + 1 ) );

                // Example: game port 7800 gives lobby port 7801.
                server_lobby_upd = new SimpleUDP( networkPort + 1, false );

                MenuEsc.needSelectWhere = false;    // a server asks no "where to play": its menu closes
                if( MenuEsc.me )
                    MenuEsc.me.BackToGame();

                if( !Application.isEditor )
                {
                    // Non-editor servers drop six mip levels to reduce texture memory.
                    QualitySettings.streamingMipmapsActive = false;
                    QualitySettings.masterTextureLimit = 6;
                }

                if( isServer )
                {
                    NetworkServer.Spawn( chat.InstanciateSafe() );
                    NetworkServer.Spawn( (GameObject) GameObject.Instantiate( unet_settings.gameObject ) );
                }

            }

            hCursor.CheckState();

        }

        NetManagerTools.UpLobbyServer( server_lobby_upd, this );

        UpPing();

        if( isServer )
        {
            for( int i = 0; i < NetControl.netControls.Count; i++ ) // без зацикливаний, лишь бы пометить себя на удаление
            {
                // A true result means the control removed itself from the list, so i-- revisits
                // the index now holding the next element.
                if( NetControl.netControls[i].Server_ManualUpdate() )
                    i--;
            }

            Net_EventStartManager.StartEventIfNeed();
        }
        else if( isOnlineClient )
        {
            for( int i = 0; i < NetControl.netControls.Count; i++ )
            {
                NetControl.netControls[i].UpdateCreateOnClient_ByDistIfNeed();
            }
            
        }


        UpDists();
        UpKiks();

        CheckDebugViewForControls();

        // Uses the snapshot taken at the top of this frame.
        if( lastWasOnlineClient )
            NetworkTime.UpdateSend();

        UpPrivateGUID();


        autoDrop.UpdateManual();
    }

    private void UpPrivateGUID()
    {
        // An inspector toggle: saves privateGUID once, then clears itself and marks the object
        // dirty.
        if( replaceGUID )
        {
            replaceGUID = false;
            NetConnect.SaveNewGUID( privateGUID );
            mEditorUtility.SetDirty( this );
        }
    }

    private void CheckDebugViewForControls()
    {
        // Acts only when the inspector flag changes, then refreshes every smooth-sync preview.
        if( previosDebugUsedForControls != useDebugViewForControls )
        {
            previosDebugUsedForControls = useDebugViewForControls;
            foreach( var c in Control.controls )
            {
                if( c.net_control && c.net_control.smoothSync )
                {
                    c.net_control.smoothSync.CheckDebugPreview();
                }
            }
        }
    }

    public override void OnDropConnection( bool success, string extendedInfo )
    {
        if( isLogType( mLogType.Info ) )
            Debug.Log( "OnDropConnection success: " + success + " extendedInfo " + extendedInfo );

        base.OnDropConnection( success, extendedInfo );
    }

    private void UpKiks()
    {
        for( int i = 0; i < needKikByNotMoveTime.Count; i++ )
        {
            NetInputControl nc = needKikByNotMoveTime[i];
            // The Unity null check skips inputs already destroyed.
            if( nc ) // если не вышел сам
            {
                if( isLogType( mLogType.Info ) )
                    Debug.Log( "Kik by Time: " + nc.nikName );

                if( nc.isConnected )
                    nc.connect2player.Disconnect();

                NetManagerTools.RemoveToCacheClientItems( nc, true );
            }
        }
        needKikByNotMoveTime.Clear();


    }

    private void UpDists()
    {
        // Throttled to one pass per 100 units of frame time; the timestamp advances even when not
        // the server.
        if( nTime.GameThisFrame - lastTimeUpDists < 100 )
            return;

        lastTimeUpDists = nTime.GameThisFrame;

        if( !isServer )
            return;

        for( int i = 0; i < Smooth.SmoothSync.instacnes.Count; i++ )
        {
            Smooth.SmoothSync.instacnes[i].UpDists();
        }
    }

    public override void OnServerReady( NetworkConnection conn )
    {
        base.OnServerReady( conn );
        if( isLogType( mLogType.Info ) )
            Debug.Log( "OnServerReady:" + conn );
    }

    public override void OnClientConnect( NetworkConnection conn )
    {
        if( isLogType( mLogType.Info ) )
           Debug.Log( "OnClientConnect " + conn );

        base.OnClientConnect( conn );
    }

    public override void OnServerConnect( NetworkConnection conn )
    {
        if( isLogInfo_orLover() )
            Debug.Log( "OnServerConnect 1 " + conn );

        base.OnServerConnect( conn );

    }

    public override void OnServerDisconnect( NetworkConnection conn )
    {

        if( isLogType( mLogType.Info ) )
            Debug.Log( "OnServerDisconnect " + conn );

        // Owned objects are detached before the connection's player objects are destroyed; the
        // base method is not called.
        NetManagerTools.UnattachOwnedObjects( conn, "OnServerDisconnect" );

        NetworkServer.DestroyPlayersForConnection( conn );


    }

    public override void OnClientDisconnect( NetworkConnection conn )
    {

        if( isLogType( mLogType.Info ) )
            Debug.Log( "OnClientDisconnect " + conn );


        base.OnClientDisconnect( conn );

    }

    internal bool isLogInfo_orLover()
    {
        // Reads the instance field, not curLogType; Update copies one into the other, so they
        // agree after the first frame.
        return mLogLevel <= mLogType.Info;
    }

    public override void OnServerError( NetworkConnection conn, int errorCode )
    {
        Debug.Log( "MMM - OnServerError: " + errorCode + " conn: " + conn );

        base.OnServerError( conn, errorCode );
    }

    public override void OnServerAddPlayer( NetworkConnection conn, short playerControllerId, NetworkReader extraMessageReader )
    {


        // The optional extra message carries a string used only for logging before the normal path
        // runs.
        if ( extraMessageReader != null )
        {
            var StringMessage = extraMessageReader.ReadMessage<UnityEngine.Networking.NetworkSystem.StringMessage>();
            Debug.Log( "my name is " + StringMessage.value );
        }

        OnServerAddPlayer( conn, playerControllerId );
    }

    public override void OnServerAddPlayer( NetworkConnection conn, short playerControllerId )
    {
        if( isLogInfo_orLover() )
            Debug.Log( "OnServerAddPlayer " + conn + " playerControllerId " + playerControllerId + " idx " + curCount + " willCount " + ( curCount + 1 ) );

        // One NetConnect per connection, timestamped with network time, becomes that connection's
        // player object.
        NetConnect c = GameObject.Instantiate( baseNetConnect, Created.me.NetConnects ) as NetConnect;
        c.conn = conn;
        c.serverTimeCreated = nTime.NetworkTimeCached;

        NetworkServer.AddPlayerForConnection( conn, c.gameObject, playerControllerId );

        foreach( var c2 in NetControl.netControls )
        {
            if( c2.control && conn is ULocalConnectionToClient )    // a TargetRpc: a remote client's copy is not this object
            {
                // Each NetControl that has a control is stored and sent back to the new connection
                // for restoring.
                NetControl.StoreData b = default( NetControl.StoreData );
                c2.Store( conn, ref b );
                c2.Target_ReStore( conn, b );
            }
        }

        for( int i = 0; i < InputControl.inputs.Count; i++ )
        {
            InputControl inpu = InputControl.inputs[i];
            if( inpu && inpu.netInput && conn is ULocalConnectionToClient )
            {
                // Same snapshot-and-restore for every networked input.
                NetInputControl.StoreData n = default( NetInputControl.StoreData );
                inpu.netInput.Store( ref n );
                inpu.netInput.Target_ReStore( conn, n );
            }

        }

    }

    internal static void RemoveSingleData()
    {
        // Deletes all inputs, returns pooled controls to cache and resets the state to Unknown.
        InputControl.DeleteAll();

        ControlArray.AllBack2Cache();

        NetManager.curState = CurState.Unknown;
    }

    public bool isNeedOnGUI()
    {
        // Wants OnGUI only in an idle editor session: no inputs, no menu, no state.
        return Application.isEditor && InputControl.inputs.Count == 0 && !MenuEsc.me && curState == CurState.Unknown;
    }

    public void OnGUI_Manual()
    {

    }
    /// <summary>
    /// Reused lists, cleared at each UpPing pass.
    /// </summary>
    List<NetInputControl> whoWatchList = new List<NetInputControl>();
    List<NetInputControl> whoWatchServerInfo = new List<NetInputControl>();

    private void UpPing()
    {
        // Server only, at most once per 500 units of nTime.Ms.
        if( !isServer || nTime.Ms - lastUpPingTime < 500 )
            return;

        lastUpPingTime = nTime.Ms;

        whoWatchList.Clear();
        whoWatchServerInfo.Clear();

        for( int i = 0; i < InputControl.inputs.Count; i++ )
        {
            NetInputControl nInp = InputControl.inputs[i].netInput;
            if( nInp && nInp.isConnected )
            {
                if( nInp.isViewUI_PlayersLists )
                {
                    whoWatchList.Add( nInp );
                }

                if( nInp.isViewUI_ServerInfo )
                {
                    whoWatchServerInfo.Add( nInp );
                }

            }
        }

        // With no watchers, the FPS display is hidden and RTT is not sampled.
        if( nHelp.isEmpty( whoWatchList ) && nHelp.isEmpty( whoWatchServerInfo ) )
        {
            hFPS.isVisible = false;
            return;
        }
        hFPS.isVisible = true;

        // Fps sending is toggled only when its need changes.
        if( NetChat.me && NetChat.me.needSendFps != nHelp.NotEmpty( whoWatchServerInfo ) )
        {
            NetChat.me.needSendFps = nHelp.NotEmpty( whoWatchServerInfo );
        }


        for( int i = 0; i < InputControl.inputs.Count; i++ )
        {
            NetInputControl nInp = InputControl.inputs[i].netInput;
            if( nInp )
            {
                // Disconnected inputs report 0; connected ones read the transport RTT, cast to
                // short.
                if( !nInp.isConnected )
                    nInp.rtt = 0;
                else
                {
                    NetworkConnection conn = nInp.netConnect.conn;
                    byte error;
                    nInp.rtt = (short) NetworkTransport.GetCurrentRTT( conn.hostId, conn.connectionId, out error );
                }
            }
        }

        for( int i = 0; i < whoWatchList.Count; i++ )
        {
            SendPlayersRTTS( whoWatchList[i] );
        }

        for( int i = 0; i < whoWatchServerInfo.Count; i++ )
        {
            SendServerInfo( whoWatchServerInfo[i] );
        }
    }

    private void SendPlayersRTTS( NetInputControl to )
    {
        for( int i = 0; i < InputControl.inputs.Count; i++ )
        {
            NetInputControl nInp = InputControl.inputs[i].netInput;
            // Sends every input's rtt to the watcher; the connection type checked is the
            // recipient's.
            if( nInp && to.connect2player is ULocalConnectionToClient )
            {
                nInp.Target_Rtt( to.connect2player, nInp.rtt );
            }
        }
    }

    private void SendServerInfo( NetInputControl to )
    {
        NetUI_ServerInfo.InfoData datainfo = new NetUI_ServerInfo.InfoData();
        datainfo.Init();

        if( to.connect2player is ULocalConnectionToClient )
            to.Target_ServerInfo( to.connect2player, datainfo );

        // One InfoData is reused and re-initialised for each player.
        NetUI_ServerInfoPlayerItem.InfoData datainfoPlayer = new NetUI_ServerInfoPlayerItem.InfoData();

        for( int i = 0; i < InputControl.inputs.Count; i++ )
        {
            NetInputControl nInp = InputControl.inputs[i].netInput;
            if( nInp && to.connect2player is ULocalConnectionToClient )
            {
                datainfoPlayer.Init( nInp );
                nInp.Target_ServerInfoPlayer( to.connect2player, datainfoPlayer );
            }
        }
    }

    public static bool isLogType( mLogType type )
    {
        // Example: with curLogType Warning, isLogType(Info) is false and isLogType(Error) is true.
        return type >= curLogType;
    }

    /// <summary>
    /// Index slots up to maxPlayersCountPossible; only the first curCount are searched.
    /// </summary>
    internal static NetInputControl[] netControlsByIndex = new NetInputControl[maxPlayersCountPossible];

    internal static int GetIndexInputControl( NetInputControl netInput )
    {
        // Returns -1 for a null input, and also, with an error log, when the input is not among
        // the first curCount slots.
        if( !netInput )
            return -1;

        for( int i = 0; i < curCount; i++ )
        {
            if( netControlsByIndex[i] == netInput )
                return i;
        }

        Debug.LogError( "Not found index for NetInputControl in netControlsByIndex, curCount: " + curCount + " nikName " + netInput.nikName );
        return -1;
    }
}
