/*
 * Wraps one non-blocking IPv4 UDP socket for UTF-8 text datagrams. Send and SendString write out
 * at once. GetNewMessages drains everything the socket holds into a reused list, and each Message
 * keeps its sender's endpoint so it can answer through SendBack. After Destroy, every call does
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

/// <summary>
/// Простой UDP сокет для коротких текстовых сообщений вида "key:value|key:value|" (лобби игрового сервера на порту игры + 1:
/// клиент спрашивает "ip:..|port:..|privateID:..|", сервер отвечает числом игроков и т.п.).
/// Не блокирует: GetNewMessages забирает то, что пришло с прошлого раза (null - ничего), SendBack отвечает отправителю.
/// port 0 - любой свободный порт (клиент).
/// </summary>
public class SimpleUDP
{
    public class Message
    {
        internal string text;
        internal IPEndPoint from;
        internal SimpleUDP udp;

        /// <summary>
        /// Takes the first piece whose text before its first ':' equals key, so a value may itself
        /// contain ':'. For "port:7777|id:a:b|" with key "id", the result is "a:b". The empty piece
        /// after the last '|' has no ':' and is skipped.
        /// </summary>
        internal string GetValByKey(string key, bool logIfNotFound = true)
        {
            string[] pairs = text.Split('|');
            for (int i = 0; i < pairs.Length; i++)
            {
                int dd = pairs[i].IndexOf(':');
                if (dd != -1 && pairs[i].Substring(0, dd) == key)
                    return pairs[i].Substring(dd + 1);
            }

            if (logIfNotFound)
                Debug.LogWarning("SimpleUDP, key: " + key + " not found in message: " + text + " from " + from);
            return null;
        }

        internal void SendBack(string str)
        {
            udp.Send(str, from);
        }
    }

    Socket socket;
    /// <summary>
    /// One buffer is reused for every datagram received.
    /// </summary>
    readonly byte[] buffer = new byte[2048];
    readonly List<Message> newMessages = new List<Message>();

    /// <summary>
    /// Reads the bound port, so a socket made with setPort 0 reports the port the OS chose; it is 0
    /// after Destroy.
    /// </summary>
    internal int port { get { return socket != null ? ((IPEndPoint)socket.LocalEndPoint).Port : 0; } }

    internal SimpleUDP(int setPort, bool enableBroadcast)
    {
        socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        socket.EnableBroadcast = enableBroadcast;
        socket.Blocking = false;
        socket.Bind(new IPEndPoint(IPAddress.Any, setPort));
    }

    internal void SendString(string str, string ip, int toPort)
    {
        IPAddress address;
        // Only numeric addresses parse; a host name is logged and not sent.
        if (!IPAddress.TryParse(ip, out address))
        {
            Debug.LogError("SimpleUDP.SendString, wrong ip: " + ip);
            return;
        }
        Send(str, new IPEndPoint(address, toPort));
    }

    void Send(string str, IPEndPoint to)
    {
        if (socket == null)
            return;

        try
        {
            byte[] data = Encoding.UTF8.GetBytes(str);
            socket.SendTo(data, to);
        }
        catch (SocketException e)
        {
            // Send errors are logged and never thrown to the caller.
            Debug.LogWarning("SimpleUDP, send to " + to + " fail: " + e.SocketErrorCode);
        }
    }

    internal List<Message> GetNewMessages()
    {
        if (socket == null || socket.Available == 0)
            return null;

        // The same list object is returned on each call and cleared here, so the caller must
        // finish with the last result first.
        newMessages.Clear();
        while (socket.Available > 0)
        {
            EndPoint from = new IPEndPoint(IPAddress.Any, 0);
            int count;
            try
            {
                count = socket.ReceiveFrom(buffer, ref from);
            }
            catch (SocketException)
            {
                continue; // ответ "порт закрыт" на прошлую отправку (Windows)
            }
            newMessages.Add(new Message() { text = Encoding.UTF8.GetString(buffer, 0, count), from = (IPEndPoint)from, udp = this });
        }

        return newMessages.Count > 0 ? newMessages : null;
    }

    internal void Destroy(bool logIt = true)
    {
        if (socket == null)
            return;

        if (logIt)
            Debug.Log("SimpleUDP destroy, port: " + port);

        socket.Close();
        // With the socket null, Send, GetNewMessages and Destroy all return early.
        socket = null;
    }
}
