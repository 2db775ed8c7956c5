/*
 * Client side of a request/response protocol over LiteNetLib. Each RequestUDP registers itself in
 * the static requests list, takes the next sequence index and is written to the server through the
 * RequestUDP_Sender for its endpoint once that sender reports it is ready. UpdateRequests must be
 * called repeatedly, because sending and time-out detection only happen inside Update, and it also
 * prunes completed requests. A response completes a request through MakeComplite, after which Wait
 * returns and the async helpers hand back the object. A separate lastTimeRequest log remembers
 * when each url, endpoint and channel combination was last requested, so callers can throttle with
 * isInRequest.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using LiteNetLib;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class RequestUDP
{
    /// <summary>
    /// Written as the first short of every outgoing request packet; the receiver only handles
    /// packets whose first short equals this value.
    /// </summary>
    internal const short request_version_protocol = 22000;

    static IPEndPoint _ip_MainServer;
    static IPEndPoint _ip_Mirror;

    /// <summary>
    /// Resolved once and cached in _ip_MainServer; a remote setting shorter than 5 characters falls
    /// back to the built-in address. IPAddress.Parse throws on a malformed setting, in which case
    /// nothing is cached and the next access tries again.
    /// </summary>
    internal static IPEndPoint ip_MainServer
    {
        get
        {
            if (_ip_MainServer != null)
                return _ip_MainServer;

            string ip = RemoteSettings.GetString("server_ip");
            if (string.IsNullOrEmpty(ip) || ip.Length < 5)
                ip = "203.0.113.10";

            _ip_MainServer = new IPEndPoint(IPAddress.Parse(ip), 20500);

            return _ip_MainServer;
        }
    }

    /// <summary>
    /// Same host as ip_MainServer but on port 35000, cached after the first access.
    /// </summary>
    internal static IPEndPoint ip_Mirror
    {
        get
        {
            if (_ip_Mirror != null)
                return _ip_Mirror;

            _ip_Mirror = new IPEndPoint(ip_MainServer.Address, 35000);
            return _ip_Mirror;
        }
    }

    /// <summary>
    /// Throttle log entry: one per distinct url, endpoint and channel, holding the time the
    /// constructor last started such a request.
    /// </summary>
    private class LastTimeRequests
    {
        internal string post_url;
        internal IPEndPoint serverIP;
        internal float lastTimeRequest;
        internal object channel;
    }
    /// <summary>
    /// Entries are only added or updated in this class and never removed, so the list grows with
    /// the number of distinct url, endpoint and channel combinations.
    /// </summary>
    private static List<LastTimeRequests> lastTimeRequest = new List<LastTimeRequests>(10);

    internal static List<RequestUDP> requests = new List<RequestUDP>();
    static uint totalRequestsCount; // request начитываются с 1, так как 0 зарезервирован для асинхронах запросов
    public uint index;
    public string requestBody;
    public float createTime;
    public string result;
    public int isError; // ErrorCodes
    public enum ErrorCodes
    {
        NoErrors = 0,
        TimeOut = 1,
        ConnectionFail = 2,
        /// <summary>
        /// Implicitly 3, following ConnectionFail = 2; the receiver sends it when a callback
        /// throws.
        /// </summary>
        ExecuteException,
        PageNotFound = 404,
    }
    public bool isComplite;
    public RequestUDP_Sender UdpSender;
    public string post_url;
    public float timeOutMs;
    public IPEndPoint serverIP;
    /// <summary>
    /// Counts UpdateRequests passes after completion; the request leaves the list once this exceeds
    /// 5. ConvertAnsverToJson sets it to 5 as it removes the request itself.
    /// </summary>
    private byte CanRemoveCount;
    internal bool wasSended;
    private object channel;

    /// <summary>
    /// A null channel only matches requests and log entries that were also made with a null
    /// channel.
    /// </summary>
    internal static bool isInRequest(IPEndPoint serverPoint, string post_url, float lastTimeWasInRequest = 6000)
    {
        return isInRequest(null, serverPoint, post_url, lastTimeWasInRequest);
    }

    /// <summary>
    /// True if an identical request (same url, address, port and channel, the channel compared by
    /// reference) is still listed, completed ones not yet pruned included, or, when
    /// lastTimeWasInRequest is positive, if the log shows one started less than that many
    /// milliseconds ago. Example: with the default 6000 and a logged time 4000 ms behind nTime.Ms
    /// the result is true; at 7000 ms behind it is false. Passing -1 checks only the live list.
    /// </summary>
    internal static bool isInRequest(object channel, IPEndPoint serverPoint, string post_url, float lastTimeWasInRequest = 6000)
    {
        if (serverPoint == null)
        {
            return false;
        }

        for (int i = 0; i < requests.Count; i++)
        {
            var req = requests[i];
            if (req.post_url == post_url && req.serverIP.Port == serverPoint.Port && req.channel == channel && Equals(req.serverIP.Address, serverPoint.Address))
            {
                return true;
            }
        }

        if (lastTimeWasInRequest > 0)
        {
            for (int i = 0; i < lastTimeRequest.Count; i++)
            {
                var logReq = lastTimeRequest[i];
                if (logReq.post_url == post_url && logReq.serverIP.Port == serverPoint.Port && logReq.channel == channel && Equals(logReq.serverIP.Address, serverPoint.Address))
                {
                    if (nTime.Ms - logReq.lastTimeRequest < lastTimeWasInRequest)
                        return true;
                    // Log keys are unique because AddOrUpdateTimeRequest updates in place, so the
                    // first match decides and the search stops.
                    break;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Zeroing the time makes isInRequest treat the entry as expired once nTime.Ms reaches the
    /// window length. Matches url and endpoint but not channel, and only the first matching entry
    /// is reset.
    /// </summary>
    internal static void ResetRequestTime(IPEndPoint serverPoint, string post_url)
    {
        if (serverPoint == null)
        {
            return;
        }

        for (int i = 0; i < lastTimeRequest.Count; i++)
        {
            var logReq = lastTimeRequest[i];
            if (logReq.post_url == post_url && Equals(logReq.serverIP.Address, serverPoint.Address) && logReq.serverIP.Port == serverPoint.Port)
            {
                logReq.lastTimeRequest = 0;
                return;
            }
        }
    }

    internal static bool logWarningIfExistsSameRequest;
    public static bool thisRequestCallFromMirror;

    /// <summary>
    /// Registers and starts the request at once: it takes the next index, records the creation time
    /// used for the time-out, joins requests, updates the throttle log, gets the endpoint's sender
    /// and calls Update once, so a ready sender transmits without waiting for the next
    /// UpdateRequests pass. thisRequestCallFromMirror is a one-shot flag: when set, both the
    /// duplicate warning and the log update are skipped and the flag is cleared.
    /// </summary>
    internal RequestUDP(object setChannel, IPEndPoint setServerIp, string set_post_url, string requestStr, float setTimeOutSec)
    {
        if (!thisRequestCallFromMirror && isInRequest(setChannel, setServerIp, set_post_url, -1) && logWarningIfExistsSameRequest)
            Debug.LogWarning("Start Request, but Now Already in the same request: " + set_post_url + " body: " + requestStr);

        channel = setChannel;
        // Set only after the check, so the duplicate warning can first fire on the second
        // construction.
        logWarningIfExistsSameRequest = true;
        index = totalRequestsCount += 1;
        serverIP = setServerIp;
        createTime = nTime.Ms;
        requestBody = requestStr;
        post_url = set_post_url;
        // The argument is in seconds; 10 becomes 10000 ms, compared with nTime.Ms minus createTime
        // in Update.
        timeOutMs = setTimeOutSec * 1000;
        requests.Add(this);

        if (!thisRequestCallFromMirror)
        {
            AddOrUpdateTimeRequest();
        }
        else
            thisRequestCallFromMirror = false;


        UdpSender = RequestUDP_Sender.GetSender(serverIP);
        UdpSender.StartConnectIfNeed();

        Update(nTime.Ms);
    }

    void AddOrUpdateTimeRequest()
    {
        for (int i = 0; i < lastTimeRequest.Count; i++)
        {
            var logReq = lastTimeRequest[i];
            if (logReq.post_url == post_url && logReq.serverIP.Port == serverIP.Port && Equals(logReq.serverIP.Address, serverIP.Address) && logReq.channel == channel)
            {
                logReq.lastTimeRequest = nTime.Ms;
                return;
            }
        }

        lastTimeRequest.Add(new LastTimeRequests() { channel = channel, post_url = post_url, serverIP = serverIP, lastTimeRequest = nTime.Ms });
    }

    /// <summary>
    /// The object overloads serialize with Unity's JsonUtility and the JObject overloads with
    /// ToString, then all forward to AsyncRequestString.
    /// </summary>
    internal static async Task<RequestUDP> AsyncRequestObj2Json(IPEndPoint serverPoint, string setPost, object objToJson, float setTimeOut = 10)
    {
        return await AsyncRequestString(serverPoint, setPost, JsonUtility.ToJson(objToJson), setTimeOut);
    }

    internal static async Task<RequestUDP> AsyncRequestObj2Json(object channel, IPEndPoint serverPoint, string setPost, object objToJson, float setTimeOut = 10)
    {
        return await AsyncRequestString(channel, serverPoint, setPost, JsonUtility.ToJson(objToJson), setTimeOut);
    }

    internal static async Task<RequestUDP> AsyncRequestJson(IPEndPoint serverPoint, string setPost, JObject json, float setTimeOut = 10)
    {
        return await AsyncRequestString(serverPoint, setPost, json.ToString(), setTimeOut);
    }

    internal static async Task<RequestUDP> AsyncRequestJson(object channel, IPEndPoint serverPoint, string setPost, JObject json, float setTimeOut = 10)
    {
        return await AsyncRequestString(channel, serverPoint, setPost, json.ToString(), setTimeOut);
    }

    internal static async Task<RequestUDP> AsyncRequestString(IPEndPoint serverPoint, string post_url, string str, float setTimeOut = 10)
    {
        return await AsyncRequestString(null, serverPoint, post_url, str, setTimeOut);
    }

    /// <summary>
    /// Unlike isInRequest, a null endpoint throws here. Completion is awaited by polling, a
    /// non-zero error is logged with its enum name, and the request is returned even on error, so
    /// the caller must check isError and result.
    /// </summary>
    internal static async Task<RequestUDP> AsyncRequestString(object channel, IPEndPoint serverPoint, string post_url, string str, float setTimeOut = 10)
    {
        if (serverPoint == null)
            throw new Exception("serverPoint == null, for req: " + post_url);

        RequestUDP req = new RequestUDP(channel, serverPoint, post_url, str, setTimeOut);
        await req.Wait();

        if (req.isError != 0)
            Debug.LogError("Request error[" + req.isError + "], codeToStr: " + (ErrorCodes)req.isError + " result: " + req.result + " req: " + req.ToString());

        return req;
    }


    /// <summary>
    /// Parses only after completion and takes the request out of the list. Returns null on an error
    /// code or unparsable text, an empty JObject for empty text, and logs but still returns an
    /// object that has an "error" key. A later call parses again, and the list removal then finds
    /// nothing.
    /// </summary>
    internal JObject ConvertAnsverToJson()
    {
        if (!isComplite)
        {
            Debug.Log("Try Convert to JSON, but request is not complite!");
            return null;
        }

        CanRemoveCount = 5;
        requests.Remove(this);

        if (isError != (int)ErrorCodes.NoErrors)
            return null;

        if (string.IsNullOrEmpty(result))
        {
            return new JObject();
        }

        JObject json = null;
        try
        {
            json = JObject.Parse(result);
        }
        catch (Exception e)
        {
            Debug.LogError("fail to convert string to json, str: " + result + " req: " + ToString() + " exception: " + e);
        }

        if (json != null && json.ContainsKey("error"))
        {
            Debug.LogError("Request result error: " + (string)json["error"] + " request_json: \n " + requestBody);
        }

        return json;
    }

    /// <summary>
    /// Polls isComplite every 50 ms; it relies on the time-out in Update, reached through
    /// UpdateRequests, or on MakeComplite to set the flag.
    /// </summary>
    internal async Task Wait()
    {
        while (true)
        {
            if (isComplite)
                return;

            await Task.Delay(50);
        }
    }

    /// <summary>
    /// The time-out is checked before sending, so a request whose sender never becomes ready still
    /// completes with TimeOut. On a time-out the message is written to requestBody, not result.
    /// </summary>
    private void Update(float ms)
    {
        if (isComplite)
            return;

        if (ms - createTime >= timeOutMs)
        {
            isComplite = true;
            isError = (int)ErrorCodes.TimeOut;
            requestBody = "Time Out: " + (timeOutMs / 1000).ToString("0.0") + " sec, post: " + post_url + " ip " + UdpSender.serverIP;
            return;
        }

        // wasSended limits this to a single send; there is no resend here, and delivery is left to
        // ReliableUnordered.
        if (!wasSended && UdpSender.isReadyToSend)
        {
            wasSended = true;
            UdpSender.lastTimeSendRequest = ms;

            // The time-out travels as one byte of whole seconds, so it is clamped before the cast:
            // 0.5 s becomes 1, 300 s becomes 244, and 10.7 s is truncated to 10.
            float timeOutSec = timeOutMs / 1000;

            if (timeOutSec < 0.9f)
            {
                timeOutSec = 1;
                Debug.LogError("Request Time Out < 1 " + timeOutSec + " url: " + post_url);
            }
            else if (timeOutSec > 244)
            {
                timeOutSec = 244;
                Debug.LogError("Request Time Out > 244: " + timeOutSec + " url: " + post_url);
            }

            // The field order must match the receiver's reads: protocol short, index, url, body,
            // time-out byte. index is written as a uint and read back as an int of the same width.
            UdpSender.data.Reset();
            UdpSender.data.Put(request_version_protocol);
            UdpSender.data.Put(index);
            UdpSender.data.Put(post_url);
            UdpSender.data.Put(requestBody);
            UdpSender.data.Put((byte)timeOutSec);
            UdpSender.serverPeer.Send(UdpSender.data, DeliveryMethod.ReliableUnordered);
        }
    }

    /// <summary>
    /// Completion entry point for the response. A second call is logged and ignored so the first
    /// outcome stays, including a time-out already recorded by Update.
    /// </summary>
    public void MakeComplite(string setResult, short setError)
    {
        if (isComplite)
        {
            Debug.LogError("Error, MakeComplite, but isComplite already true, setResult: " + setResult + " setError: " + setError + " cur: " + ToString());
            return;
        }

        isComplite = true;
        isError = setError;
        result = setResult;
    }

    public override string ToString()
    {
        return "Request [" + index + "] complite: " + isComplite + " isError: " + isError + " result " + result + " post: " + post_url + " ip " + UdpSender.serverIP
            + " requestBody: " + requestBody;
    }

    /// <summary>
    /// Через это обновляется когда запрос в очереди - пока ФРЕЙМ не закончился
    /// после что идет пропуск вызовом дальше, так как дальше нет реакциию для ответа сервера
    /// </summary>
    internal static void UpdateRequests()
    {
        // Senders are updated first, then every request is updated with one shared timestamp.
        foreach (RequestUDP_Sender sender in RequestUDP_Sender.senders)
            sender.Update();

        var ms = nTime.Ms;
        for (int i = 0; i < requests.Count; i++)
        {
            try
            {
                var req = requests[i];
                req.Update(ms);

                if (req.isComplite)
                {
                    // A completed request stays listed for six passes before removal, so
                    // isInRequest still sees it briefly; i-- keeps the loop index right after
                    // RemoveAt.
                    req.CanRemoveCount++;
                    if (req.CanRemoveCount > 5)
                    {
                        requests.RemoveAt(i--);
                    }
                }
            }
            catch (Exception e)
            {
                if (bend.isLog(bend.LogType.Exception))
                    Debug.LogError("Fail up Stat_Client, ex: " + e);
            }
        }
    }

    /// <summary>
    /// The number in parentheses is the percent of the time-out already used: 2500 ms into a 10000
    /// ms request gives 25.
    /// </summary>
    public static string GetActiveRequests()
    {
        string a = string.Empty;
        for (int i = 0; i < requests.Count; i++)
        {
            var req = requests[i];
            a += ((i + 1) + " (" + (int)((nTime.Ms - req.createTime) / req.timeOutMs * 100) + ") " + req.post_url + ", ");
        }

        return a;
    }


    /// <summary>
    /// Payload for receiver callbacks that need the sender's endpoint as well as the body.
    /// </summary>
    public struct FullRequestData
    {
        public string requestBody;
        public IPEndPoint fromIP;
    }
}
