// Stand-in for UNet's NetworkConnection: one end of an in-process link; Send posts framed bytes to the other end's queue.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public class NetworkConnection
	{
		public int hostId = -1;
		public int connectionId = -1;
		public bool isReady;
		internal string address;
		public NetworkError lastError;

		HashSet<NetworkInstanceId> owned;
		// Net ids of the objects this connection has authority over (null until it owns one, as in UNet).
		public HashSet<NetworkInstanceId> clientOwnedObjects => owned;

		internal NetworkConnection peer;           // the other end (null while no server took the link)
		internal NetworkClient client;             // set on a client's end; a server's end has none
		internal bool open, closing, closed;       // connect delivered; Disconnect asked; disconnect delivered
		internal readonly List<NetworkIdentity> players = new List<NetworkIdentity>();
		internal int inPackets, outMessages, outBytes;

		internal NetworkConnection(int host, int id, string addr) { hostId = host; connectionId = id; address = addr; }

		internal bool Live => !closing && !closed;
		internal void AddOwned(NetworkInstanceId id) => (owned ??= new HashSet<NetworkInstanceId>()).Add(id);
		internal void RemoveOwned(NetworkInstanceId id) => owned?.Remove(id);

		public bool Send(short msgType, MessageBase msg)
		{
			var w = new NetworkWriter();
			w.StartMessage(msgType);
			msg.Serialize(w);
			w.FinishMessage();
			return SendWriter(w, 0);
		}

		public bool SendWriter(NetworkWriter writer, int channelId)
		{
			if (!Live || peer == null) return false;
			NetworkTransport.Post(this, peer, 0, writer.ToArray(), channelId);
			return true;
		}

		// Closes the link: both ends get a Disconnect message on the next delivery.
		public void Disconnect() => Close(true);

		internal void Close(bool notifySelf)
		{
			if (!Live) return;
			closing = true;
			isReady = false;
			if (notifySelf) NetworkTransport.Post(this, this, MsgType.Disconnect, null, 0);
			if (peer != null && peer.Live) NetworkTransport.Post(this, peer, MsgType.Disconnect, null, 0);
		}

		// Runs one delivered item on this end: a connect/disconnect event or framed messages.
		internal void Receive(short evt, byte[] data, int channelId)
		{
			if (closed) return;
			if (evt == MsgType.Connect)
			{
				if (closing) return;
				open = true;
				Invoke(MsgType.Connect, new NetworkReader(), channelId);
				return;
			}
			if (evt == MsgType.Disconnect)
			{
				closed = true;
				isReady = false;
				Invoke(MsgType.Disconnect, new NetworkReader(), channelId);
				if (client == null) NetworkServer.Drop(this);
				NetworkTransport.live.Remove(this);
				hostId = -1;
				return;
			}
			if (closing || !open) return;
			var all = new NetworkReader(data);
			while (all.Position + 4 <= data.Length)
			{
				int size = all.ReadUInt16();
				short type = all.ReadInt16();
				Invoke(type, new NetworkReader(all.ReadBytes(size)), channelId);
			}
		}

		void Invoke(short msgType, NetworkReader reader, int channelId)
		{
			var table = client != null ? client.handlers : NetworkServer.handlers;
			if (!table.TryGetValue(msgType, out var handler))
			{
				if (msgType != MsgType.Connect && msgType != MsgType.Disconnect)
					Debug.LogError("Unknown message ID " + msgType + " connId:" + connectionId);
				return;
			}
			var msg = new NetworkMessage { msgType = msgType, conn = this, reader = reader, channelId = channelId };
			// A client's handlers run with that client's point of view (isClient, hasAuthority, readyConnection).
			using (ClientScene.ViewOf(client != null ? this : null))
			{
				try { handler(msg); }
				catch (System.Exception e) { Debug.LogException(e); }
			}
		}

		public override string ToString() => "hostId: " + hostId + " connectionId: " + connectionId + " isReady: " + isReady;
	}

	// The client end of a host's local link in UNet; the stand-in has no host mode, so none is ever made.
	public class ULocalConnectionToServer : NetworkConnection
	{
		ULocalConnectionToServer() : base(-1, 0, "localServer") { }
	}

	// The server end of a host's local link in UNet: a TargetRpc to it runs at once on the host's own objects. The stand-in
	// has no host mode, so none is ever made; its clients share the server's objects, which a TargetRpc's body must not change.
	public class ULocalConnectionToClient : NetworkConnection
	{
		ULocalConnectionToClient() : base(-1, 0, "localClient") { }
	}
}
