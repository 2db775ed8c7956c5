/*
 * Opens test TCP connections on demand: when addNewList is set, the next Update creates addCount
 * mClient instances, each connecting to port 8070 on loopback or remoteIP, sending a fixed ASCII
 * greeting and logging the reply.
 */
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using System.Collections.Generic;

public class bend_TestClientsTCP : MonoBehaviour
{
    private static int PORT_NO = 8070;

    public bool addNewList = false;
    public bool useLocalIP = true;
    public int addCount = 1;

    public List<mClient> clients = new List<mClient>();

    public string remoteIP = "203.0.113.10";

    private void Update()
    {
        if (addNewList)
        {
            // The flag is cleared before the loop, so one Inspector toggle produces exactly one
            // batch.
            addNewList = false;
            for (int i = 0; i < addCount; ++i)
                clients.Add(new mClient(useLocalIP ? "127.0.0.1" : remoteIP));
        }
    }

    public class mClient
    {
        TcpClient client;

        internal mClient(string ip)
        {
            var client = new TcpClient(ip, PORT_NO);

            NetworkStream nwStream = client.GetStream();
            byte[] bytesToSend = System.Text.Encoding.ASCII.GetBytes("Hello Serever");

            nwStream.Write(bytesToSend, 0, bytesToSend.Length);

            byte[] bytesToRead = new byte[client.ReceiveBufferSize];
            // Read blocks the calling thread until the server sends data or closes, and only this
            // first chunk, up to ReceiveBufferSize bytes, is logged.
            int bytesRead = nwStream.Read(bytesToRead, 0, client.ReceiveBufferSize);
            Debug.Log("Received : " + Encoding.UTF8.GetString(bytesToRead, 0, bytesRead));
        }
    }
}
