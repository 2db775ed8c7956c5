/*
 * Keeps one persistent client object that advances the backend connection and pumps RequestUDP
 * every frame. Startup runs in order, one stage per frame: fetch the mirror handshake GUID, then
 * the main one, then hand control to bend_Token.c_Update. Stats and events are queued as JSON in
 * needSend and sent one at a time to /stat/data/ once a session is open. A failed message moves to
 * the back of the queue, and each success records the last server message time that bend_Token's
 * silence check reads. LiteNetLib debug output is also routed to the Unity log through this
 * object.
 */
using LiteNetLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

[System.Serializable]
public class bend_Client : MonoBehaviour, INetLogger
{
	public static bend_Client me;

    private float lastTimeSendRequest = 0;
    public int test_SaveLoginAndPass_IDX;
    public static float sendWhereAfterSec = 5;

    private float notInFocusMs = 0;
    private Thread threadClosePeerWhenLostFocus;
    public bend_Token token;

    public string hand_shake_guid_mirror;
    public string hand_shake_guid_main;

    private void OnEnable()
    {
        // A second instance disables and destroys itself, so me and its token stay with the first
        // instance, which survives scene loads.
        if (me != null && me != this)
        {
            gameObject.SetActive(false);
            Destroy(gameObject);
            return;
        }

        me = this;
        NetDebug.Logger = this;
        
        DontDestroyOnLoad(gameObject);
        token = new bend_Token();
        
        if(!Application.isEditor) test_SaveLoginAndPass_IDX = 0;
    }

    private async Task UpdateTask ()
    {
        // Does nothing in a server process, whether that is detected from command-line arguments
        // or from NetManager.isServer.
        if (NetManagerTools.isCommandLineArgHaveServerStr() || NetManager.isServer) return;

        try
        {
            // Each stage returns after its request, so one frame performs at most one stage, and a
            // stage repeats on later frames until its GUID is set.
            if (string.IsNullOrEmpty(hand_shake_guid_mirror))
            {
                await TakeHandShakeGUID_Mirror();
                return;
            }

            if (string.IsNullOrEmpty(hand_shake_guid_main))
            {
                await TakeHandShakeGUID_Main();
                return;
            }
            await token.c_Update();
        }
        catch (System.Exception er)
        {
			if (bend.isLog(bend.LogType.Exception)) Debug.LogError("Fail up Stat_Client, ex: " + er);
        }
    }

    private async Task TakeHandShakeGUID_Main()
    {
        if (RequestUDP.isInRequest(RequestUDP.ip_Mirror, "/main/hand_shake/", 6000)) return;
        JObject json = (await RequestUDP.AsyncRequestString(RequestUDP.ip_Mirror, "/main/hand_shake/", "", 10f)).ConvertAnsverToJson();

        // A missing answer (null) is retried on the next frame without logging; only an answer
        // that lacks the key is logged.
        if (json != null && json.ContainsKey("hand_shake_guid"))
        {
            hand_shake_guid_main = (string)json["hand_shake_guid"];
        }
        else if (json != null)
        {
            Debug.LogError("Hand shake not exists in server answer, json: " + json.ToString());
        }
    }

    private async Task TakeHandShakeGUID_Mirror()
    {
        if (RequestUDP.isInRequest(RequestUDP.ip_Mirror, "/mirror/hand_shake/", 6000)) return;
        JObject json = (await RequestUDP.AsyncRequestString(RequestUDP.ip_Mirror, "/mirror/hand_shake/", "", 10f)).ConvertAnsverToJson();

        if (json != null && json.ContainsKey("hand_shake_guid"))
        {
            hand_shake_guid_mirror = (string)json["hand_shake_guid"];
        }
        else if (json != null)
        {
            Debug.LogError("Hand shake mirror not exists in server answer, json: " + json.ToString());
        }
    }

    private void Update()
    {
        // UpdateTask is started without being awaited, so a call can begin while an earlier one is
        // still waiting. The isInRequest checks at the start of each request step are what stop
        // the same request from being sent again in the meantime.
        UpdateTask();
        RequestUDP.UpdateRequests();
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            notInFocusMs = 0;
        }
        else
        {
            // The check keeps the time of the first focus loss when several loss events arrive
            // before focus returns.
            if (notInFocusMs < 1) notInFocusMs = nTime.Ms;
        }

        RequestUDP_Sender.ChangeFocus(hasFocus);
    }

    public string connStateDebugText()
    {
        string conStr = "token_ok";
        if (string.IsNullOrEmpty(token.access_token))
        {
            conStr = "token_null";
            if (!string.IsNullOrEmpty(bend_User.loginErrorTxt)) conStr += $" error: {bend_User.loginErrorTxt}";
        }
        else
        {
            conStr += $"useID {token.user?.ID ?? -1}";
            conStr += $" lastTimeServerAnswer: {(int)((nTime.Ms - bend_User.lastTimeReceiveMessageFromServer) / 1000f)}";
        }

        return $"Client Connected: {conStr} session: {bend_Session.sessionOpenState}";
    }

	/// <summary>
	/// Empty when no client instance or no token exists yet.
	/// </summary>
	public static string getAcessToken { get { if (me && me.token!=null) return me.token.access_token; return string.Empty; } }
	
	 /// <summary>
	 /// Pending stat messages in send order; the head is sent first and is removed only after a
	 /// successful answer.
	 /// </summary>
	 private static List<JObject> needSend = new List<JObject>();

    public static void SendWhereOrCache(bend_SessionWhere curSessionWhere)
    {
        // The fps value is taken when the message is queued, not when it is sent.
        curSessionWhere.fps_float = AnaliticsFps.avarageFps;
        JObject jsonWhere = new JObject();
        jsonWhere["t"] = bend_SessionWhere.msg_Where;
        curSessionWhere.ToJson(jsonWhere);

        needSend.Add(jsonWhere);
        SaveNeedSend();

        SendAllJsons();
    }

	
    public static void SendEvent(string group, string key, string value, bend.LogType logIt = bend.LogType.None)
    {
		if (logIt!=bend.LogType.None)
		{
			if (logIt==bend.LogType.Error || logIt==bend.LogType.Exception) Debug.LogError("SendEvent and log, group: "+group + " key: "+key + " val: "+value);
			else if (logIt==bend.LogType.Warning) Debug.LogWarning("SendEvent and log, group: "+group + " key: "+key + " val: "+value);
			else Debug.Log("SendEvent and log, group: "+group + " key: "+key + " val: "+value);
		}
		
        JObject json = new JObject();
        json["t"] = bend_SessionWhere.msg_Event;
        bend_SessionEvent.ToJson(json, group, key, value);
        if(bend.isLog(bend.LogType.All)) Debug.Log("Event json " + json.ToString(Formatting.Indented));

        needSend.Add(json);
        SaveNeedSend();

        SendAllJsons();
    }

    private static async Task SendAllJsons()
    {
        // Nothing is sent until the session is OpenOk, so earlier messages wait here until a later
        // SendWhereOrCache or SendEvent call finds the session open.
        if (me == null || RequestUDP.isInRequest(RequestUDP.ip_Mirror, "/stat/data/", 2000) 
            || bend_Session.sessionOpenState != bend_Session.SessionState.OpenOk || needSend.isEmpty()) return;

        JObject curSend = needSend[0];
        // The current token is written into the message just before sending, so a message queued
        // under an old token goes out with the current one.
        me.token.WriteToken(curSend);
        JObject json = (await RequestUDP.AsyncRequestJson(RequestUDP.ip_Mirror, "/stat/data/", curSend, 10f)).ConvertAnsverToJson();
        // On a failed or error answer the head moves to the tail so it does not block the other
        // messages, and the call stops; the queue is retried by the next queueing call.
        if (me.token.CheckForFail(json) || (json != null && json.ContainsKey("error")))
        {
            needSend.RemoveAt(0);
            needSend.Add(curSend);
            if(json != null && json.ContainsKey("error") && (string)json["error"]=="session_not_found") 
            {
                // session_not_found starts a new session without awaiting it.
                bend_Session.c_BeginSession(me.token);
            }
            return;
        }

        needSend.RemoveAt(0);
        // A successful send also counts as a server message for bend_Token's 30000 and 60000
        // silence checks.
        bend_User.lastTimeReceiveMessageFromServer = nTime.Ms;

        SaveNeedSend();
        // Sends the next queued message, so the chain continues until the queue is empty or a send
        // fails.
        SendAllJsons();

    }

    private static void SaveNeedSend()
    {
    }

    public void WriteNet(NetLogLevel level, string str, params object[] args)
    {
        // The log level is ignored, and every LiteNetLib message goes to Debug.LogFormat.
        Debug.LogFormat(str, args);
    }
}
