/*
 * Keeps one LiteNetLib connection per server endpoint in a static list shared by all callers,
 * created on first use by GetSender. Each frame Update polls the manager, which runs the listener
 * methods below; while a request addressed to this sender is still unsent, it keeps asking
 * StartConnectIfNeed to connect. An answer completes the pending request whose index and sender
 * both match. ChangeFocus stops every manager when focus is lost and blocks new connections until
 * focus returns.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using LiteNetLib;
using LiteNetLib.Utils;
using UnityEngine;

/// <summary>
/// Клиентская сторона UDP запросов: одна связь LiteNetLib на адрес сервера.
/// RequestUDP пишет запрос в data и шлёт его в serverPeer, когда связь готова; ответ сервера (15777, индекс запроса, ошибка, текст)
/// завершает ждущий RequestUDP. Связь открывается по надобности (StartConnectIfNeed) с версией и секретом, которые проверяет RequestUDP_Receiver,
/// рвётся при потере фокуса (ChangeFocus) и открывается снова, когда запрос ждёт отправки.
/// </summary>
public class RequestUDP_Sender : INetEventListener
{
    /// <summary>
    /// These three values go into every connect request in this order: version, connect_secret,
    /// then secret_bend.
    /// </summary>
    internal const int client_version = 8;
    internal const string connect_secret = "<CONNECT_SECRET>";
    internal static string secret_bend = "";

    internal static List<RequestUDP_Sender> senders = new List<RequestUDP_Sender>();
    /// <summary>
    /// Static, so one focus flag covers every sender.
    /// </summary>
    static bool hasFocus = true;

    internal IPEndPoint serverIP;
    internal NetDataWriter data = new NetDataWriter();
    internal NetPeer serverPeer;
    internal float lastTimeSendRequest;
    LiteNetLib.NetManager net;

    /// <summary>
    /// A peer that is still connecting counts as not ready.
    /// </summary>
    internal bool isReadyToSend { get { return serverPeer != null && serverPeer.ConnectionState == ConnectionState.Connected; } }

    internal static RequestUDP_Sender GetSender(IPEndPoint ip)
    {
        for (int i = 0; i < senders.Count; i++)
        {
            var s = senders[i];
            // Address and port are compared by value, so two separate IPEndPoint objects for the
            // same server share one sender.
            if (s.serverIP.Port == ip.Port && Equals(s.serverIP.Address, ip.Address))
                return s;
        }

        // A new sender has no NetManager yet; StartConnectIfNeed creates it.
        var sender = new RequestUDP_Sender() { serverIP = ip };
        senders.Add(sender);
        return sender;
    }

    internal void StartConnectIfNeed()
    {
        // While a request waits, Update calls this every frame, so the connection opens on the
        // first frame after focus comes back.
        if (!hasFocus)
            return;

        if (net == null)
        {
            // UpdateTime is in milliseconds, and a peer that is silent for 5000 ms is dropped; the
            // manager is reused until ChangeFocus sets it to null.
            net = new LiteNetLib.NetManager(this) { UpdateTime = 15, DisconnectTimeout = 5000 };
            net.Start();
        }

        // Only a missing or disconnected peer leads to a new Connect, so repeated calls during a
        // handshake open no second connection.
        if (serverPeer != null && serverPeer.ConnectionState != ConnectionState.Disconnected)
            return;

        var connectData = new NetDataWriter();
        connectData.Put(client_version);
        connectData.Put(connect_secret);
        connectData.Put(secret_bend);
        serverPeer = net.Connect(serverIP, connectData);
    }

    /// <summary>
    /// принимает ответы; если запрос ждёт отправки, а связи нет - открывает её снова
    /// </summary>
    internal void Update()
    {
        if (net != null)
            net.PollEvents();

        if (isReadyToSend)
            return;

        // The request list is shared by all senders; one unsent request owned by this sender is
        // enough to reconnect.
        for (int i = 0; i < RequestUDP.requests.Count; i++)
        {
            var req = RequestUDP.requests[i];
            if (req.UdpSender == this && !req.isComplite && !req.wasSended)
            {
                StartConnectIfNeed();
                return;
            }
        }
    }

    internal static void ChangeFocus(bool setFocus)
    {
        hasFocus = setFocus;
        if (hasFocus)
            return;

        // без фокуса приложение не обновляется (мобильные), сервер держал бы мёртвую связь - закрываем
        for (int i = 0; i < senders.Count; i++)
        {
            var s = senders[i];
            if (s.net != null)
                s.net.Stop();
            s.net = null;
            s.serverPeer = null;
        }
    }

    // LiteNetLib.INetEventListener
    public void OnNetworkReceive(NetPeer peer, NetPacketReader reader, byte channelNumber, DeliveryMethod deliveryMethod)
    {
        // A packet shorter than two bytes reads as -1 and is logged as unknown.
        short msgID = reader.AvailableBytes >= 2 ? reader.GetShort() : (short)-1;
        if (msgID != 15777)
        {
            Debug.LogError("RequestUDP_Sender, unknown message ID: " + msgID + " from " + serverIP);
            return;
        }

        // After the ID, the fields are read in a fixed order: request index, error flag, result
        // text.
        uint index = reader.GetUInt();
        short isError = reader.GetShort();
        string result = reader.GetString();

        for (int i = 0; i < RequestUDP.requests.Count; i++)
        {
            var req = RequestUDP.requests[i];
            if (req.index == index && req.UdpSender == this)
            {
                // A repeated answer for a request that is already complete is dropped.
                if (!req.isComplite)
                    req.MakeComplite(result, isError);
                return;
            }
        }
    }

    public void OnPeerConnected(NetPeer peer)
    {
        if (bend.isLog(bend.LogType.Info))
            Debug.Log("[C] connected to " + serverIP);
    }

    public void OnPeerDisconnected(NetPeer peer, DisconnectInfo disconnectInfo)
    {
        if (bend.isLog(bend.LogType.Info))
            Debug.Log("[C] disconnected from " + serverIP + ", info: " + disconnectInfo.Reason);
    }

    public void OnNetworkError(IPEndPoint endPoint, SocketError socketError)
    {
        if (bend.isLog(bend.LogType.Error))
            Debug.LogWarning("[C] on network error " + socketError + " " + endPoint);
    }

    public void OnConnectionRequest(ConnectionRequest request)
    {
        // This side only dials out, so every incoming connection request is refused.
        request.Reject();
    }

    public void OnNetworkReceiveUnconnected(IPEndPoint ip, NetPacketReader reader, UnconnectedMessageType messageType)
    {
    }

    public void OnNetworkLatencyUpdate(NetPeer peer, int latency)
    {
    }
}
