/*
 * Opens the stats session for the connected client and keeps its state in the static
 * sessionOpenState, which bend_Token and bend_Client check before further work. A begin request
 * carries the token, first-run flags and either the saved hardware ID or the full hardware
 * description. The answer either confirms the hardware and opens the session, asks for the
 * hardware to be resent, or reports an error.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;


public class bend_Session
{
    public static SessionState sessionOpenState = SessionState.NotConnected;
    public enum SessionState { NotConnected, OpenOk, Error }
    public const string localMsg_FirstSessionAfterStart = "first_session_after_start";
    public const string localMsg_isRunAfterCrash = "isRunAfterCrash";
    private static bool isFirstSessionAfterStart = true;

    public int id { get; set; }
    public int? user_id { get; set; }
    public bend_User bend_user { get; set; }
    public DateTime begin { get; set; }
    public float sec { get; set; }
    public int build_version { get; set; }
    public int hardware_id { get; set; }
    public bend_Hardware bend_hardware { get; set; }
    public short user_play_day { get; set; }
    public bool after_crash { get; set; }

    private List<bend_SessionWhere> wheres;
    private List<bend_SessionEvent> events;
    internal string hardware_uid;


    public static async Task c_BeginSession(bend_Token token)
    {
        // Returns early while a session_begin request is reported as pending.
        if (RequestUDP.isInRequest(RequestUDP.ip_Mirror, "/stat/session_begin/", 6000)) return;
       
        JObject j = c_GetJsonForBeginSession();
        JObject r = (await RequestUDP.AsyncRequestJson(RequestUDP.ip_Mirror, "/stat/session_begin/", j, 10f)).ConvertAnsverToJson();

        if(token.CheckForFail(r))return;

        await bend_Session.c_BeginSession_Result(r, bend_Client.me);
    }

    private static JObject c_GetJsonForBeginSession()
    {
        bend_Hardware hard = bend_Hardware.GetClientSaved();
        
        JObject j = new JObject();
        bend_Client.me.token.WriteToken(j);
        // The first-session flags go out on every attempt until a session opens, since
        // isFirstSessionAfterStart is cleared only on success.
        if(isFirstSessionAfterStart)
        {
            j[localMsg_FirstSessionAfterStart] = 1;
            if(Analitics.isRunAfterCrash)
            {
                j[localMsg_isRunAfterCrash] = 1;
            }
        }

        // The saved hardware is non-null only while it still matches this device, and then only
        // its ID and uid are sent; otherwise the full description from InitAndWrite goes to the
        // server.
        if (hard != null)
        {
            j["hard_id"] = hard.ID;
            j["hard_uid"] = hard.uid;
        }
        else
        {
            bend_Hardware hardware = new bend_Hardware();
            hardware.InitAndWrite(j);
        }
        return j;
    }

    internal static async Task c_BeginSession_Result(JObject r, bend_Client client)
    {
        // Deletes the saved hardware and repeats the request, so the retry sends the full hardware
        // description.
        if (r.ContainsKey("re_send_hard"))
        {
            if (bend.isLog(bend.LogType.Warning)) Debug.LogWarning("[C] Begin Stat_Session - Server Required Re Send Hardware ( may not found )");
            bend_Hardware.ReceiveID(0, null);
            await c_BeginSession(client.token);
        }
        else if (r.ContainsKey("hard_id") && r.ContainsKey("hard_uid"))
        {
            // Opening the session also stores the confirmed hardware ID and uid, so later begins
            // can send only those.
            sessionOpenState = bend_Session.SessionState.OpenOk;
            isFirstSessionAfterStart = false;
            int hardId = (int)r["hard_id"];
            string hardUid = (string)r["hard_uid"];
            bend_Hardware.ReceiveID(hardId, hardUid);
            if (bend.isLog(bend.LogType.Info)) Debug.Log("[C] Begin Stat_Session ok, Hardware ID: " + hardId + " DevUID " + hardUid);
        }
        else if (r.ContainsKey("error"))
        {
            string er = (string)r["error"];
            // Error is not OpenOk, so bend_Token.c_Update tries to begin a session again on its
            // next pass; an answer with none of these keys leaves the state unchanged.
            sessionOpenState = bend_Session.SessionState.Error;
            if (bend.isLog(bend.LogType.Error)) Debug.LogError("[C] Error Begin Stat_Session, txt: " + er);
        }
    }
}
