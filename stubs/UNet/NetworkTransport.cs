// Stand-in for UNet's NetworkTransport: the in-process queue that carries messages between connections, and its counters.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	// Delivery is queued: what is sent during a frame is delivered, in send order, when that frame ends
	// (EngineLoop.FrameEnded); what handlers send while being delivered waits for the next frame's end.
	// Every delivery round also counts one keep-alive packet in on each open connection, as a real transport would.
	public class NetworkTransport
	{
		struct Item { public NetworkConnection from, to; public short evt; public byte[] data; public int channel; }

		static readonly List<Item> queue = new List<Item>();
		internal static readonly List<NetworkConnection> live = new List<NetworkConnection>();
		static int nextHostId, totalIn, totalOutMessages, totalOutBytes;

		internal static int AddHost() => nextHostId++;

		internal static void Post(NetworkConnection from, NetworkConnection to, short evt, byte[] data, int channel)
		{
			queue.Add(new Item { from = from, to = to, evt = evt, data = data, channel = channel });
			if (data != null)
			{
				from.outMessages++; from.outBytes += data.Length;
				totalOutMessages++; totalOutBytes += data.Length;
			}
			EngineLoop.FrameEnded -= Deliver;
			EngineLoop.FrameEnded += Deliver;
		}

		static void Deliver()
		{
			var batch = queue.ToArray();
			queue.Clear();
			foreach (var it in batch)
			{
				if (it.data != null) { it.to.inPackets++; totalIn++; }
				try { it.to.Receive(it.evt, it.data, it.channel); }
				catch (Exception e) { Debug.LogException(e); }
			}
			foreach (var c in live.ToArray())
				if (c.open && c.Live) { c.inPackets++; totalIn++; }
			if (queue.Count == 0 && live.Count == 0) EngineLoop.FrameEnded -= Deliver;
		}

		// Drops every link, the server and all clients, and clears the queue and counters (a test's clean start).
		public static void Shutdown()
		{
			NetworkServer.Shutdown();
			foreach (var c in NetworkClient.clients.ToArray()) c.Shutdown();
			ClientScene.localClient = null;
			queue.Clear();
			live.Clear();
			nextHostId = totalIn = totalOutMessages = totalOutBytes = 0;
			EngineLoop.FrameEnded -= Deliver;
		}

		static NetworkConnection Find(int hostId, int connectionId, out byte error)
		{
			var c = live.Find(x => x.hostId == hostId && x.connectionId == connectionId);
			error = (byte)(c == null ? NetworkError.WrongConnection : NetworkError.Ok);
			return c;
		}

		public static int GetIncomingPacketCountForAllHosts() => totalIn;
		public static int GetIncomingPacketCount(int hostId, int connectionId, out byte error) => Find(hostId, connectionId, out error)?.inPackets ?? 0;
		public static int GetOutgoingMessageCount() => totalOutMessages;
		public static int GetOutgoingFullBytesCount() => totalOutBytes;
		public static int GetOutgoingMessageCountForConnection(int hostId, int connectionId, out byte error) => Find(hostId, connectionId, out error)?.outMessages ?? 0;
		public static int GetOutgoingFullBytesCountForConnection(int hostId, int connectionId, out byte error) => Find(hostId, connectionId, out error)?.outBytes ?? 0;
		// In one process a message takes no time and no bandwidth is capped.
		public static int GetCurrentRTT(int hostId, int connectionId, out byte error) { Find(hostId, connectionId, out error); return 0; }
		public static uint GetMaxAllowedBandwidth(int hostId, int connectionId, out byte error) { Find(hostId, connectionId, out error); return 0; }

		public static int GetOutgoingMessageQueueSize(int hostId, out byte error)
		{
			error = (byte)NetworkError.Ok;
			return queue.FindAll(i => i.from.hostId == hostId && i.data != null).Count;
		}
	}
}
