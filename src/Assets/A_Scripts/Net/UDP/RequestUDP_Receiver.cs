/*
 * Server side of the protocol. A LiteNetLib NetManager on a given port accepts peers that send a
 * recent enough client version and matching secrets, reads request packets, dispatches them by
 * path to registered async callbacks and writes each response back to its peer. UpdateEvents must
 * be called regularly: it polls network events, disconnects at most one inactive peer per call and
 * runs a self-check that sends a request to its own port through RequestUDP, restarting the
 * NetManager after three bad answers. Each peer's Tag holds the time of its last accepted
 * connection or request, and the inactivity sweep reads it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using LiteNetLib;
using LiteNetLib.Utils;
using UnityEngine;

[Serializable]
public class RequestUDP_Receiver : INetEventListener
{
    /// <summary>
    /// Only one of the two delegates is set. Which one is set decides whether the handler gets the
    /// body alone or the body together with the sender's endpoint.
    /// </summary>
    private class CallBack
    {
        internal Func<string, Task<string>> t1;
        internal Func<RequestUDP.FullRequestData, Task<string>> t2;
    }

    /// <summary>
    /// Registered in the constructor as an echo handler, so the self-check's "hello" body comes
    /// back unchanged.
    /// </summary>
    private const string url_check = "/system/check_connect";

    internal LiteNetLib.NetManager net;
    public bool test_DisableAllConnects;
    internal string check_secret_bend;
    /// <summary>
    /// Shared writer for responses and rejection messages; it is reset before each use.
    /// </summary>
    private NetDataWriter data = new NetDataWriter();
    /// <summary>
    /// Records client versions that were already warned about, so each wrong version is logged
    /// once.
    /// </summary>
    private Dictionary<int, bool> wrong_client_versions_log_warnings = new Dictionary<int, bool>();
    private Dictionary<string, CallBack> pathCallBack = new Dictionary<string, CallBack>();
    private CheckConnectionToSelf checkConnectSelf = new CheckConnectionToSelf();
    /// <summary>
    /// Cursor of the inactivity sweep, which moves on by one connected peer per UpdateEvents call.
    /// </summary>
    private NetPeer lastUpPeerToRemoveByTimeOut;

    public static bool test_exception;


    public int port;

    /// <summary>
    /// позволяет реагировать на то, что NetManager завис и требует перезапуск
    /// </summary>
    class CheckConnectionToSelf
    {
        private float lastTimeCheck;
        private RequestUDP curReq;
        private int failRequestCount;
        private int restartNetCount;

        /// <summary>
        /// With a check pending, lastTimeCheck is refreshed on every call, so the 15 s wait only
        /// counts from the end of the last check. A "hello" result resets the failure count. Any
        /// other completion, time-outs included, counts as a failure, and the third consecutive
        /// failure restarts the receiver's NetManager.
        /// </summary>
        public void Update(RequestUDP_Receiver rec)
        {
            if (curReq != null)
            {
                lastTimeCheck = nTime.Ms;

                if (curReq.isComplite)
                {
                    if (curReq.result == "hello")
                    {
                        failRequestCount = 0;
                        curReq = null;
                        return;
                    }
                    else if (++failRequestCount == 3)
                    {
                        failRequestCount = 0;
                        curReq = null;
                        restartNetCount++;

                        Debug.LogError($"* * * checkSelfConnect_FailCount == 3, {nameof(port)}: {rec.port} do restart {nameof(RequestUDP_Receiver)}.net, time: {DateTime.Now}, count: {restartNetCount}");
                        rec.RestartNet();
                    }

                    curReq = null;
                }
            }
            else
            {
                if (nTime.Ms - lastTimeCheck > 15000)
                {
                    IPEndPoint ip_v4_local_host = new IPEndPoint(IPAddress.Parse("127.0.0.1"), rec.port);

                    // The checker itself is the channel, which keeps these requests apart from
                    // others to the same local endpoint in isInRequest.
                    curReq = new RequestUDP(this, ip_v4_local_host, url_check, "hello", 10);
                }
            }
        }
    }

    /// <summary>
    /// Если вырубили форму - прокинуть пинг - 61 сек, если он не обновляет своё состояние
    /// </summary>
    private void UpCurInactivityTimeOutRemove()
    {
        // Falls back to the first peer when the cursor is missing, belongs to a NetManager
        // replaced by RestartNet, or is no longer connected.
        var curPeer = lastUpPeerToRemoveByTimeOut;
        if (curPeer == null || curPeer.NetManager != net || curPeer.ConnectionState != ConnectionState.Connected)
        {
            curPeer = net.FirstPeer;
        }

        if (curPeer == null ||
            curPeer.ConnectionState != ConnectionState.Connected)
            return;

        // Tag holds the float set by UpPeerTime. A peer idle for more than 61000 ms is
        // disconnected, and the next peer is found before Disconnect because NextPeer looks the
        // peer up in the connected list.
        bool inactive_client_disconnected = nTime.Ms - (float)curPeer.Tag > 61000;
        if (inactive_client_disconnected)
        {
            removeCountByInactivityTimeOut++;
            var disconnectPeer = curPeer;
            curPeer = NextPeer(curPeer);
            disconnectPeer.Disconnect();
        }
        else
        {
            curPeer = NextPeer(curPeer);
        }


        // A null cursor, reached after the last peer, makes the next call start again from
        // FirstPeer.
        lastUpPeerToRemoveByTimeOut = curPeer;
    }

    /// <summary>
    /// Обнавлять время должен только основной запрос, 
    /// но если каждый реализовывать обновление само внутри то будет путанница, если запросы будут падать, таким образом все они обновляется тут
    /// </summary>
    private void UpPeerTime(NetPeer peer)
    {
        // Called on accept and on each valid request packet, so the sweep measures idleness from
        // the latest of these.
        if (peer != null)
            peer.Tag = nTime.Ms;
    }

    private readonly List<NetPeer> peersTmp = new List<NetPeer>();

    /// <summary>
    /// следующий подключенный пир после этого (в LiteNetLib 2.1.5 нет NextPeer), null после последнего
    /// </summary>
    private NetPeer NextPeer(NetPeer peer)
    {
        // The connected list is rebuilt on each call. With peers [A, B, C], NextPeer(B) is C, and
        // NextPeer(C) is null, as is any peer not in the list.
        net.GetPeers(peersTmp, ConnectionState.Connected);
        int i = peersTmp.IndexOf(peer);
        return i >= 0 && i + 1 < peersTmp.Count ? peersTmp[i + 1] : null;
    }

    internal static int removeCountByInactivityTimeOut;

    /// <summary>
    /// Starts listening at once, then registers the echo handler used by the self-check.
    /// </summary>
    internal RequestUDP_Receiver(int setPort)
    {
        port = setPort;
        RestartNet();

        AddCallBack(url_check, async (s) => s);
    }

    internal void AddCallBack(string path, Func<string, Task<string>> setCallBack)
    {
        // Dictionary.Add throws on a path that is already registered, so each path has exactly one
        // handler of either kind.
        pathCallBack.Add(path, new CallBack() { t1 = setCallBack });
    }

    internal void AddCallBack(string path, Func<RequestUDP.FullRequestData, Task<string>> setCallBack)
    {
        pathCallBack.Add(path, new CallBack() { t2 = setCallBack });
    }

    internal void UpdateEvents()
    {
        net.PollEvents();
        UpCurInactivityTimeOutRemove();
        checkConnectSelf.Update(this);

        // Setting test_DisableAllConnects forces a restart on the next update; RestartNet clears
        // the flag.
        if (test_DisableAllConnects)
            RestartNet();
    }

    /// <summary>
    /// Stops the old NetManager on a worker task and waits up to 5000 ms in 50 ms sleeps, blocking
    /// the caller. It then calls Stop again on this thread either way and starts a fresh NetManager
    /// on the same port.
    /// </summary>
    internal void RestartNet()
    {
        test_DisableAllConnects = false;

        // stop old
        var stop = net;
        if (net != null)
        {
            Debug.Log("    * * Stop Port: " + port);
            net = null;

            var task = Task.Run(() => { stop.Stop(false); Debug.Log("* * Stop thread OK!"); });

            // net.Stop() may freez thead, so then we use stop flag and anyway close socket
            float t = nTime.Ms;
            while (!task.IsCompleted && nTime.Ms - t < 5000)
            {
                Thread.Sleep(50);
            }

            Debug.Log("    * * Stop Socket: " + port);
            stop?.Stop(false); // 2.1.5 keeps the socket inside: Stop closes it

            Debug.Log("    * * Start Port: " + port);
        }

        // start new
        net = new LiteNetLib.NetManager(this)
        {
            UpdateTime = 15,
            DisconnectTimeout = 5000,
            UnconnectedMessagesEnabled = true,
        };

        // DisconnectTimeout is the library's own limit of 5000 ms, separate from the 61000 ms
        // request-inactivity sweep.
        net.Start(port);

        if (stop != null)
        {
            Debug.Log("    * * Port Started: " + port);
        }
    }

    /// <summary>
    /// net is null afterwards, so UpdateEvents must not run after this.
    /// </summary>
    internal void Destroy()
    {
        net?.Stop();
        net = null;
    }

    // LiteNetLib.INetEventListener
    public void OnPeerConnected(NetPeer peer)
    {
        if (bend.isLog(bend.LogType.Info))
            Debug.Log("[S] We have new peer " + peer);
    }

    public void OnNetworkReceive(NetPeer peer, NetPacketReader reader, byte channelNumber, DeliveryMethod deliveryMethod)
    {
        // One-shot test hook: it consumes five strings and throws from inside the event handler.
        if (test_exception)
        {
            test_exception = false;
            Debug.Log("try do test_exception");

            reader.GetString(); reader.GetString(); reader.GetString(); reader.GetString(); reader.GetString();
            throw new Exception("test_exception, t " + nTime.Ms);
        }

        // Packets whose first short is not request_version_protocol, including ones shorter than 2
        // bytes (read as -1), are logged and dropped.
        int ms = reader.AvailableBytes >= 2 ? reader.GetShort() : -1;

        if (ms == RequestUDP.request_version_protocol)
        {
            try
            {
                UpPeerTime(peer);

                int id = reader.GetInt();
                string path = reader.GetString();
                string body = reader.GetString();
                // Older senders may omit the time-out byte, in which case 10 seconds is used.
                float timeOut = reader.AvailableBytes >= 1 ? reader.GetByte() : 10;

                pathCallBack.TryGetValue(path, out CallBack call_back);
                // Not awaited, so a slow handler does not hold up event polling. An unregistered
                // path leaves call_back null and is answered with a 404.
                UpdateRequestAsync(peer, id, body, path, timeOut, call_back);
            }
            catch (Exception e)
            {
                Debug.LogError("!!!!! Exception !!!!, time: " + DateTime.Now + ", err: " + e);
            }
        }
        else
        {
            Debug.LogError("OnNetworkReceive, unknown message ID: " + ms);
        }
    }

    /// <summary>
    /// A callback exception becomes ExecuteException with the exception text as the response. The
    /// reply is sent only if the peer is still connected and the handler finished within the
    /// client's time-out: with 10 s, a handler that takes 12 s sends nothing, and the client times
    /// out on its own.
    /// </summary>
    private async Task UpdateRequestAsync(NetPeer peer, int msg_index, string body, string post_path, float timeOutSec, CallBack call_back)
    {
        short isError = (short)RequestUDP.ErrorCodes.NoErrors;

        float t = nTime.Ms;

        string response;

        try
        {
            if (call_back != null)
            {
                if (call_back.t1 != null)
                    response = await call_back.t1(body);
                else if (call_back.t2 != null)
                {
                    var requestData = new RequestUDP.FullRequestData() { requestBody = body, fromIP = peer };
                    response = await call_back.t2(requestData);
                }
                else
                {
                    response = "";
                    Debug.LogError("Unkonow call back for pos url: " + post_path + ", t1 and t2 is null");
                }
            }
            else
            {
                Debug.LogWarning("404 Page not found, UDP_URL: " + post_path + " msg_index: " + msg_index + " body " + body);

                response = "404 Page not found: " + post_path;
                isError = (short)RequestUDP.ErrorCodes.PageNotFound;
            }
        }
        catch (Exception e)
        {
            isError = (short)RequestUDP.ErrorCodes.ExecuteException;
            response = e.ToString();
        }


        if (peer.ConnectionState == ConnectionState.Connected && nTime.Ms - t < timeOutSec * 1000)
        {
            data.Reset();
            // The response layout is a header short, the request index, a short error code and the
            // response string.
            data.Put((short)15777);
            data.Put(msg_index);
            data.Put(isError);
            data.Put(response);
            peer.Send(data, DeliveryMethod.ReliableUnordered);
        }
    }

    /// <summary>
    /// Accepts only when the connect data has at least 10 bytes, the client version is 8 or higher
    /// and CheckSecret passes. Otherwise it rejects, with a reason string when one was written. Any
    /// exception while reading also rejects.
    /// </summary>
    public void OnConnectionRequest(ConnectionRequest request)
    {
        try
        { 

        if (request.Data.UserDataSize < 10)
        {
            request.Reject();
            return;
        }

        int cl_version = request.Data.GetInt(); 
        string secret = request.Data.GetString();
        string secretBend = request.Data.GetString();

        // Cleared here so a message written by CheckSecret becomes the rejection payload.
        data.Reset();


        if (cl_version >= 8)
        {
            if (CheckSecret(secret, secretBend))
            {
                NetPeer peer = request.Accept();
                // Sets the first Tag value, so the inactivity sweep can read it before any request
                // arrives.
                UpPeerTime(peer);

            }
            else
                request.Reject(data);
        }
        else
        {
            data.Put("Invalid or old client version: " + cl_version);
            request.Reject(data);

            if (bend.isLog(bend.LogType.Warning) && !wrong_client_versions_log_warnings.TryGetValue(cl_version, out var wasWarning))
            {
                wrong_client_versions_log_warnings.Add(cl_version, true);

                Debug.LogWarning("[S] OnConnectionRequest, wrong client version: " + cl_version);
            }
        }

        }
        catch(Exception)
        {
            Debug.LogError("Exception on OnConnectionRequest: ex");
            request.Reject();
        }
    }

    /// <summary>
    /// The first secret must equal the built-in value. The second is only checked when
    /// check_secret_bend is set, so a null or empty setting accepts any value.
    /// </summary>
    private bool CheckSecret(string secret, string secretBend)
    {
        if (secret != "<CONNECT_SECRET>")
        {
            data.Put("Invalid secret key " + secret);
            Debug.LogWarning("[S] OnConnectionRequest, invalid secret key");
            return false;
        }

        if (!string.IsNullOrEmpty(check_secret_bend) && secretBend != check_secret_bend)
        {
            data.Put("Invalid secret bend key " + secretBend);
            Debug.LogWarning("[S] OnConnectionRequest, invalid secret bend key");
            return false;
        }

        return true;
    }



    public void OnPeerDisconnected(NetPeer peer, DisconnectInfo disconnectInfo)
    {
        if (bend.isLog(bend.LogType.Info))
        Debug.Log("[S] peer disconnected " + peer + ", info: " + disconnectInfo.Reason);
    }

    public void OnNetworkError(IPEndPoint endPoint, SocketError socketError)
    {
        if (bend.isLog(bend.LogType.Error))
            Debug.LogWarning("[S] on network error " + socketError);
    }

    public void OnNetworkReceiveUnconnected(IPEndPoint ip, NetPacketReader reader, UnconnectedMessageType messageType)
    {
    }

    public void OnNetworkLatencyUpdate(NetPeer peer, int latency)
    {
    }
}
