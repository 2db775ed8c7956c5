/*
 * Server-side helpers for an online session, kept in one MonoBehaviour with mostly static state.
 * While enabled, the instance mirrors Unity log messages into a per-port file, dropping some noisy
 * send errors, and quits the app once the log grows too large. The static members assign each
 * player one of 100 colours and answer UDP lobby queries with the server's player counts. They
 * also handle a player leaving, first by a swap-remove from NetManager.netControlsByIndex and
 * SmoothSync slots and then by destroying the player's networked objects. Other members read
 * command-line switches for port, language, player cap, server and batch mode, and launch another
 * game process on macOS.
 */
using Smooth;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;


public class NetManagerTools : MonoBehaviour
{
    /// <summary>
    /// Counts every log message received, including filtered ones and those in the editor where no
    /// file is written; Update compares it against maxLogLinesCount.
    /// </summary>
    internal int logLinesCount;
    private const int maxLogLinesCount = 1000000;

    void OnDisable()
    {
        // Unsubscribe before closing the writer so HandleLog does not write to a closed stream.
        Application.logMessageReceived -= HandleLog;
        logWriter?.Flush();
        logWriter?.Close();
        logWriter = null;
    }

    private void OnEnable()
    {
        Application.logMessageReceived += HandleLog;

        // In the editor no file is opened; HandleLog still counts lines but returns before
        // writing.
        if(Application.isEditor) { return; }

        // The file name includes the network port so several server processes on one machine each
        // get their own log, e.g. port 7777 writes m_log_7777.log.
        var dPath = "m_log_" + NetManager.me.networkPort + ".log";                
        if (System.IO.File.Exists(dPath))
        {
            System.IO.File.Delete(dPath);
        }

        logWriter = System.IO.File.CreateText(dPath);
        // AutoFlush keeps the file current even if the process ends without OnDisable running.
        logWriter.AutoFlush = true;                                
    }


    public static bool wasLog;
    public static int logValidateLinesCount;
    System.IO.StreamWriter logWriter;
    internal static bool ignoreLogUnloadAsset = false;

    void HandleLog(string message, string stackTrace, LogType type)
    {
        logLinesCount++;
        wasLog = true;

        // The flags and the total count are updated before this check, so they reflect all
        // messages, not only written ones.
        if(logWriter == null) { return; }
        if(ignoreLogUnloadAsset && message.IndexOf("UnloadAsset can only be used on assets") == 0) { return; }

        // These prefixes match messages that start with the given text (IndexOf == 0); such lines
        // are dropped from the file and not counted in logValidateLinesCount.
        if (message.IndexOf("Send Error: WrongConnection channel:1 bytesToSend:") == 0) { return; }
        if (message.IndexOf("Send Error: NoResources channel:1 bytesToSend:") == 0) { return; }
        if (message.IndexOf("no free events for message in the pool") == 0) { return; }
        if (message.IndexOf("Failed to send internal buffer channel:1 bytesToSend:") == 0) { return; }

        logWriter.WriteLine(message);
        logWriter.WriteLine(stackTrace);

        logValidateLinesCount++;
    }

    void Update()
    {
        // Guards against a runaway log: past one million messages the app logs a reason and quits.
        if (logLinesCount > maxLogLinesCount)
        {
            Debug.Log("FORCE_EXIT: Log So Big, log lines count: " + logLinesCount);
            Application.Quit();
        }    
    }

    /// <summary>
    /// colors[i] pairs with colorsUseds[i]; a slot is free when its entry is null or a destroyed
    /// Unity object.
    /// </summary>
    internal static Color[] colors = InitColors();
    internal static NetInputControl[] colorsUseds = new NetInputControl[100];
    /// <summary>
    /// Takes the first free slot, records netInput there, and returns that slot's colour; with all
    /// 100 taken it logs an error and returns black.
    /// </summary>
    internal static Color FindColorForUser(NetInputControl netInput) 
    {
        for(int i = 0; i < colorsUseds.Length; i++)
        {
            if(colorsUseds[i])  { continue; }

            colorsUseds[i] = netInput;
            return colors[i];
        }

        Debug.LogError("Fail to FindColorForUser");
        return Color.black;
    }

    /// <summary>
    /// Hues are spread evenly round the colour wheel at saturation 0.8 with a random brightness
    /// between 0.6 and 1, e.g. slot 25 gets hue 0.25.
    /// </summary>
    private static Color[] InitColors() 
    {
        var arr = new Color[100];
        for(int i = 0; i < arr.Length; i++)
        {
            arr[i] = Color.HSVToRGB((float)i / arr.Length, 0.8f, mRandom.Range(0.6f, 1f));
        }
        return arr;
    }

    /// <summary>
    /// Frees the slot so FindColorForUser can hand its colour to a later player.
    /// </summary>
    private static void RemoveUserFromColorArray(NetInputControl netInput) 
    {
        if(!netInput) { return; }

        for(int i = 0; i < colorsUseds.Length; i++)
        {
            if(colorsUseds[i] != netInput)  { continue; }

            colorsUseds[i] = null;
            return;
        }

        Debug.LogError("BUG, RemoveUserFromColorArray - not found netInput in colorUserds, netInput " + netInput.nikName + " conn " + netInput.connect2player);
    }

    static List<GameObject> ownObjectsTmp = new List<GameObject>();

    /// <summary>
    /// Replies to each pending lobby query with a pipe-separated key:value string. It echoes the
    /// asker's ip and port and adds curCount, numPlayers and maxPlayersAllowed, e.g.
    /// "count:3|conn:2|max:16|". The reply also carries the language when one is set, and connState
    /// when the query has a privateID.
    /// </summary>
    internal static void UpLobbyServer(SimpleUDP server_lobby_upd, NetManager m)
    {
        if(server_lobby_upd == null) { return; }

        var newMessages = server_lobby_upd.GetNewMessages();

        if(newMessages == null) { return; }

        foreach(var mess in newMessages)
        {
            var ip = mess.GetValByKey("ip");
            var privateID = mess.GetValByKey("privateID", false);
            var sendBack = "ip:" + ip + "|";
            sendBack += "port:" + mess.GetValByKey("port") + "|"; 
            sendBack += "count:" + NetManager.curCount + "|";
            sendBack += "conn:" + m.numPlayers + "|";
            sendBack += "max:" + NetManager.maxPlayersAllowed + "|";
            if(!string.IsNullOrEmpty(NetManager.useLang))
            {
                sendBack += "lang:" + NetManager.useLang + "|";
            }

            if(!string.IsNullOrEmpty(privateID))
            {
                // Passed by ref so the helper can append to the reply being built.
                SendConnInfo(privateID, ref sendBack);   
            }


            mess.SendBack(sendBack);

        }
    }
    
    /// <summary>
    /// Finds the first input whose private connect ID matches and stamps the time of the query. It
    /// then appends connState:2 if that input currently has a network connection, else connState:1.
    /// When nothing matches, sendBack is left unchanged.
    /// </summary>
    internal static void SendConnInfo(string privateID, ref string sendBack) 
    {
        for(int i = 0; i < InputControl.inputs.Count; i++)
        {
            var input = InputControl.inputs[i];

            if(input.netInput.pirvateConnectID == privateID)
            {
                input.netInput.lastTimeAskThisConnectID = nTime.GameThisFrame;

                if(input.netInput.netConnect)
                {
                    sendBack += "connState:2|";
                }
                else
                {
                    sendBack += "connState:1|";
                }

                break;
            }
        }
    }

    /// <summary>
    /// Tears down a departing player on the server. It looks up netInput among the first curCount
    /// control slots, removes it by swapping in the last slot, and frees its colour. It also
    /// deletes its bombs and destroys the player's NetControl object. Only after the slot work is
    /// curCount decremented and the input object destroyed. If the input is not in the array, it
    /// logs and returns without touching anything.
    /// </summary>
    internal static void RemoveToCacheClientItems(NetInputControl netInput, bool isKikByTime) 
    {
        if(!netInput)
        {
            Debug.LogError("RemoveToCacheClientItems, but intem is null");
            return;
        }

        int wasUsedControlIndex = -1;
        for(int i = 0; i < NetManager.curCount; i++)
        {
            if(NetManager.netControlsByIndex[i] != netInput) { continue; }

            wasUsedControlIndex = i;
            break;
        }

        if(wasUsedControlIndex == -1)
        {
            string add = netInput.netIdentity != null ? "netInput.netIdentity.id: " + netInput.netIdentity.netId : "netInput.netIdentity == null";
            Debug.LogError("RemoveToCacheClientItems call from object, not in array( my be already removed), " + add);
            return;
        }

        // This must run before curCount is decremented, because it uses curCount - 1 as the index
        // of the last live slot.
        RemoveInputFromControlsByIndex(wasUsedControlIndex, netInput);
        RemoveUserFromColorArray(netInput);
        NetBomb.RemoveAllBombsByInputControl(netInput.input);
        var player = netInput.input.currentPlayer;

        if(player)
        {
            // Detaches the parent link before the NetControl object is destroyed.
            if(player.parent_control) { player.net_control.SetParentControl(null); }
            NetworkServer.Destroy(player.net_control.gameObject);
        }
 
        NetManager.curCount--;

        if(NetManager.me.isLogInfo_orLover())
        {
            Debug.Log((isKikByTime ? "Kik By Time: " : "User Go Out: ") + netInput.nikName + " wasUsedControlIndex: " + wasUsedControlIndex + " curCount: " + NetManager.curCount);
        }        

        NetworkServer.Destroy(netInput.gameObject);
    }

    /// <summary>
    /// Swap-removes slot idx from the shared per-player arrays so live entries stay packed in [0,
    /// curCount). If idx is not the last slot, the last control and each SmoothSync's last sync
    /// entry move into idx and idx becomes the old last index. ResetWasRemoved is then called on
    /// the sync entry at that index. Example: curCount 5, idx 1 moves slot 4 into slot 1 and resets
    /// entry 4. Returns the index that was reset, or -1 unchanged.
    /// </summary>
    private static int RemoveInputFromControlsByIndex(int idx, NetInputControl input) 
    {        
        if (idx == -1)
        {
            return idx;
        }

        if(idx + 1 < NetManager.curCount)
        {
            int lastEle = NetManager.curCount - 1;
            NetManager.netControlsByIndex[idx] = NetManager.netControlsByIndex[lastEle];
            for (int i = 0; i < SmoothSync.instacnes.Count; i++)
            {
                var smoothSync = SmoothSync.instacnes[i];
                smoothSync.syncs[idx] = smoothSync.syncs[lastEle];
            }

            idx = lastEle;
        }

        for (int i = 0; i < SmoothSync.instacnes.Count; i++)
        {
            var sSync = SmoothSync.instacnes[i].syncs[idx];
            sSync.ResetWasRemoved();
        }

        return idx;
    }

    /// <summary>
    /// Returns every object owned by the connection to the server. NetInputControl objects go back
    /// to server authority, and NetControl objects get a null owner.
    /// </summary>
    internal static void UnattachOwnedObjects(NetworkConnection conn, string fromCall)
    {
        var name = "null";
        var clientOwnedObjects = conn.clientOwnedObjects;

        // The owned IDs are first copied into ownObjectsTmp because changing authority can alter
        // conn.clientOwnedObjects while it is being walked.
        ownObjectsTmp.Clear();
        if(clientOwnedObjects != null)
        {   
            for (int i = 0; i < clientOwnedObjects.Count; i++)
            {
                ownObjectsTmp.Add(NetworkServer.FindLocalObject(clientOwnedObjects.ElementAt(i)));
            }
        }

        var wasUsedControlIndex = -1;

        for (int i = 0; i < ownObjectsTmp.Count; i++)
        {
            var remove_ownList = ownObjectsTmp[i];

            // FindLocalObject may not find an object for an ID; such entries are skipped.
            if (!remove_ownList) { continue; }

            var netInput = remove_ownList.GetComponent<NetInputControl>();
            if (netInput)
            {
                netInput.netIdentity.SetOwnerServer();                
            }

            var netControl = remove_ownList.GetComponent<NetControl>();
            if(netControl)
            {
                netControl.SetOwner_WithChecks(null);                
            }
        }

        if(NetManager.me.isLogInfo_orLover())
        {
            Debug.Log("UnttachOwnObjects, resone: " + fromCall + ", player: " + name + " conn " + conn + " wasUsedControlIndex: " + wasUsedControlIndex + " curCount: " + NetManager.curCount);
        }
    }

    /// <summary>
    /// Cached tri-state: -1 not yet known, 0 false, 1 true.
    /// </summary>
    private static int have_arg_server_str = -1;
    internal static bool isCommandLineArgHaveServerStr()
    {
        if(have_arg_server_str == -1)
        {
            // Outside play mode the answer is returned as false without caching, so it is worked
            // out again once playing.
            if(!Application.isPlaying) { return false; }

            if(Application.isEditor) { Debug.Log("InitArgIsServer, me " + NetManager.me); }

            // In the editor, the NetManager inspector options stand in for the command-line
            // switch.
            if (Application.isEditor && NetManager.me && (NetManager.me.editorRunAs_bend_GameServer || NetManager.me.editorBatchmode))
            {
                have_arg_server_str = 1; 
            }
            else
            {
                // Any argument containing bend_GameServer counts, not only an exact match.
                have_arg_server_str = Environment.GetCommandLineArgs().Any(t => t.IndexOf("bend_GameServer") != -1) ? 1 : 0;
            }
            
        }

        return have_arg_server_str == 1;
    }

    private static int have_arg_batch_mode = -1;
    internal static bool isCommandLineArgBatchmode()
    {
        if(have_arg_batch_mode == -1)
        {
            if(!Application.isPlaying) { return false; }

            // This editor result is returned without being cached, so the editor setting is read
            // on every call.
            if(Application.isEditor && NetManager.me && NetManager.me.editorBatchmode)
            {
                return true;
            }

            // Unlike the server check, this needs an argument exactly equal to -batchmode.
            have_arg_batch_mode = Environment.GetCommandLineArgs().Any(t => t == "-batchmode") ? 1 : 0;
        }

           
        return have_arg_batch_mode == 1;
    }

    /// <summary>
    /// Reads -port:, -lang: and -maxConn: switches from the command line. For each one the first
    /// argument that starts with that prefix wins, and its value is the text after the prefix.
    /// </summary>
    internal static void UpdateCommandLines()
    {
        var args = Environment.GetCommandLineArgs();

        string contains = "-port:";
        foreach(var t in args)
        {
            if(t.IndexOf(contains) != 0) { continue; }

            // nHelp.ToIntFafe gets 0 as its second argument.
            NetManager.usePort = nHelp.ToIntFafe(t.Replace(contains, ""), 0);
            Debug.Log("OnlinePort: " + NetManager.usePort + " takedFromStr: " + t);
            break;
        }

        contains = "-lang:";
        foreach(var t in args)
        {
            if(t.IndexOf(contains) != 0) { continue; }

            NetManager.useLang = t.Replace(contains, "");
            Debug.Log("OnlineLang: " + NetManager.useLang + " takedFromStr: " + t);
            break;
        }        

        contains = "-maxConn:";
        // The default cap is 16 unless -maxConn: is given; the value given is clamped to the range
        // 1..100, e.g. -maxConn:250 gives 100.
        NetManager.maxPlayersAllowed = 16;
        foreach(var t in args)
        {
            if(t.IndexOf(contains) != 0) { continue; }

            NetManager.maxPlayersAllowed = nHelp.ToIntFafe(t.Replace(contains, ""), 0);

            if(NetManager.maxPlayersAllowed < 1)
            {
                NetManager.maxPlayersAllowed = 1;
                return;
            } 
            else if(NetManager.maxPlayersAllowed > 100)
            {
                NetManager.maxPlayersAllowed = 100;
            }

            Debug.Log("maxConn: " + NetManager.maxPlayersAllowed + " takedFromStr: " + t);
            break;
        }

        if(Application.isEditor)     
        {
            // The editor always overrides the cap to 21.
            NetManager.maxPlayersAllowed = 21;
        }
    } 

    /// <summary>
    /// Starts another instance of the game on macOS through the open command, passing the given
    /// arguments after --args.
    /// </summary>
    public static void RunClientProcces(IEnumerable<string> addArguments) 
    {
        // On macOS Application.dataPath ends in the bundle's Contents folder; removing "/Contents"
        // leaves the .app path that open expects.
        var path = Application.dataPath.Replace("/Contents", "");
        if (Application.isEditor)
        {
            path = "/Volumes/Work/Builds/steam/MacOs/game.app";
        }

        System.Diagnostics.ProcessStartInfo processInfo = new System.Diagnostics.ProcessStartInfo();
        processInfo.FileName = "open";

        string sendAdd = "";
        foreach(var i in addArguments)
        {
            // Null or empty arguments are skipped; the rest are joined with a trailing space each.
            if(string.IsNullOrEmpty(i)) { continue; }
            sendAdd += i + " ";
        }

        // -n asks open for a new instance even if the app is already running, and -a names the
        // application bundle.
        processInfo.Arguments = "-na '" + path + "' -n --args " + sendAdd;
        processInfo.UseShellExecute = false;

        System.Diagnostics.Process.Start(processInfo);
        Debug.Log("RunServer.start, guid: " + processInfo.FileName + ", args: " + processInfo.Arguments);
    }   

    /// <summary>
    /// Removes every '&lt;' from the string; the rest of any tag stays as text.
    /// </summary>
    public static string RemoveRitchText(string str) 
    {
        if(str.IndexOf("<") != -1)
        {
            str = str.Replace("<", "");
        }

        return str;
    }
}
