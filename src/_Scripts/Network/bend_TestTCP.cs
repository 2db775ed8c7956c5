/*
 * Runs a test TCP server on a background thread. Awake starts UpdateServer, which listens on port
 * 8070 on all interfaces, writes a UTF-8 greeting with the current client count to each accepted
 * client, closes its stream and records it in a list. OnDestroy stops the listener, which makes
 * AcceptTcpClient throw and ends the loop, then waits up to one second for the thread.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Console = System.Console;
using Debug = UnityEngine.Debug;
using System.Collections.Generic;

public class bend_TestTCP : MonoBehaviour
{
    private TcpListener server;
    private Thread thread;
    int lastClientsCount;

    private void Awake()
    {
        try
        {
            thread = new Thread(UpdateServer);
            thread.Start();
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
        finally
        {
            if (server != null && !thread.IsAlive) // the listener thread may already run: stop it only if it did not start
                server.Stop();
        }
    }

    private void OnDestroy()
    {
        if (server != null)
            server.Stop();

        server = null;

        if (thread != null)
            thread.Join(1000); // no Thread.Abort on .NET: server.Stop() above ends AcceptTcpClient

        thread = null;

    }

    private void UpdateServer()
    {
        server = new TcpListener(IPAddress.Any, 8070);

        server.Start();
        while (true)
        {
            TcpClient client; try { client = server.AcceptTcpClient(); } catch (Exception) { break; } // stopped

            // The greeting is sent before the client is added to the list, so the first client
            // receives count 0 and the second receives 1.
            SendMsg(client);

            clients.Add(client);

            Thread.Sleep(20);

            lastClientsCount = clients.Count;


            Debug.Log("Clients Count "+clients.Count);
        }
    }

    List<TcpClient> clients = new List<TcpClient>();

    private void SendMsg(TcpClient client)
    {
        var clientStream = client.GetStream();

        string msgAnswer = "Привет мир, "+clients.Count;
        var message = Encoding.UTF8.GetBytes(msgAnswer);
        clientStream.Write(message, 0, message.Length);
        // Closing the stream ends the exchange, so each client gets this single message.
        clientStream.Close();
    }
}
