// Stand-in for UNet's NetworkServer: one in-process server that clients of this process reach by port; spawning gives net ids.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Networking
{
	public class NetworkServer
	{
		public static bool active { get; private set; }
		public static int serverHostId { get; private set; } = -1;
		public static Dictionary<short, NetworkMessageDelegate> handlers { get; } = new Dictionary<short, NetworkMessageDelegate>();

		internal static int listenPort = -1, maxConnections = 4;
		internal static readonly List<NetworkConnection> connections = new List<NetworkConnection>();   // index = connectionId; 0 is a host's own
		internal static readonly Dictionary<NetworkInstanceId, NetworkIdentity> objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();
		static uint lastNetId;

		public static bool Listen(int serverPort)
		{
			if (active) { Debug.LogError("NetworkServer.Listen: already listening on port " + listenPort); return false; }
			active = true;
			listenPort = serverPort;
			serverHostId = NetworkTransport.AddHost();
			lastNetId = 0;
			connections.Clear();
			connections.Add(null);
			if (!handlers.ContainsKey(MsgType.Command)) handlers[MsgType.Command] = OnCommand;
			if (!handlers.ContainsKey(MsgType.Ready)) handlers[MsgType.Ready] = m => SetClientReady(m.conn);
			return true;
		}

		// Stops listening: every client's end is told of the disconnect; spawned objects stay but lose their net ids.
		public static void Shutdown()
		{
			if (!active) return;
			foreach (var c in connections.ToArray())
				if (c != null) { c.Close(false); c.closed = true; NetworkTransport.live.Remove(c); }
			foreach (var id in objects.Values.ToArray()) if (id) id.Unspawned();
			objects.Clear();
			connections.Clear();
			handlers.Clear();
			active = false;
			listenPort = serverHostId = -1;
			maxConnections = 4;
		}

		// A client of this process asks for a link: the server's end is made and both ends get Connect.
		internal static bool Accept(NetworkConnection clientEnd, int port)
		{
			if (!active || port != listenPort || connections.Count(c => c != null) >= maxConnections) return false;
			int id = connections.IndexOf(null, 1);
			if (id < 0) { id = connections.Count; connections.Add(null); }
			var serverEnd = new NetworkConnection(serverHostId, id, "127.0.0.1") { peer = clientEnd };
			connections[id] = serverEnd;
			clientEnd.peer = serverEnd;
			NetworkTransport.live.Add(serverEnd);
			NetworkTransport.Post(clientEnd, serverEnd, MsgType.Connect, null, 0);
			NetworkTransport.Post(serverEnd, clientEnd, MsgType.Connect, null, 0);
			return true;
		}

		internal static void Drop(NetworkConnection conn)
		{
			int i = connections.IndexOf(conn);
			if (i > 0) connections[i] = null;
		}

		public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) => handlers[msgType] = handler;

		public static GameObject FindLocalObject(NetworkInstanceId netId) =>
			objects.TryGetValue(netId, out var id) && id ? id.gameObject : null;

		// The client now sees the spawned objects: those no client saw yet start on its side, and it takes up what it owns.
		internal static void SetClientReady(NetworkConnection conn)
		{
			conn.isReady = true;
			if (conn.peer == null) return;
			foreach (var id in objects.Values.ToArray())
				if (id && id.StartClient(conn.peer) && id.OwnedBy(conn)) id.OwnerCallbacks(true);
		}

		// The client end that runs client callbacks for new objects: the NetworkManager's client first, else the first ready one.
		internal static NetworkConnection FirstReadyClient()
		{
			var local = ClientScene.LocalConn;
			if (local != null && local.peer != null && local.peer.isReady) return local;
			var c = connections.Find(x => x != null && x.isReady && x.Live && x.peer != null);
			return c?.peer;
		}

		public static void Spawn(GameObject obj) => Spawn(obj, null, null, -1);

		public static bool SpawnWithClientAuthority(GameObject obj, NetworkConnection conn)
		{
			if (conn == null || !conn.isReady) { Debug.LogError("SpawnWithClientAuthority NetworkConnection is not ready!"); return false; }
			return Spawn(obj, conn, null, -1);
		}

		public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
		{
			// A player object without a NetworkIdentity gets one added here; UNet logs an error
			// and returns false instead.
			var id = player ? player.GetComponent<NetworkIdentity>() ?? player.AddComponent<NetworkIdentity>() : null;
			if (!id) { Debug.LogError("AddPlayer: playerGameObject has no NetworkIdentity."); return false; }
			if (conn.players.Exists(p => p && p.PlayerControllerId == playerControllerId))
			{
				Debug.LogError("AddPlayer: playerControllerId of " + playerControllerId + " already in use.");
				return false;
			}
			if (!id.IsSpawned) return Spawn(player, conn, conn, playerControllerId);
			id.MakePlayer(conn, playerControllerId);
			return true;
		}

		static bool Spawn(GameObject obj, NetworkConnection owner, NetworkConnection player, short playerControllerId)
		{
			if (!active)
			{
				Debug.LogError("SpawnObject for " + obj + ", NetworkServer is not active. Cannot spawn objects without an active server.");
				return false;
			}
			if (!obj) { Debug.LogError("SpawnObject: object is null"); return false; }
			// A missing NetworkIdentity is added here; UNet's Spawn logs an error and spawns
			// nothing.
			var id = obj.GetComponent<NetworkIdentity>() ?? obj.AddComponent<NetworkIdentity>();
			if (id.IsSpawned) return true;
			var netId = new NetworkInstanceId(++lastNetId);
			objects[netId] = id;
			id.Spawned(netId, owner, player, playerControllerId);
			return true;
		}

		public static void Destroy(GameObject obj)
		{
			var id = obj ? obj.GetComponent<NetworkIdentity>() : null;
			if (!id) return;
			Forget(id);
			Object.Destroy(obj);
		}

		internal static void Forget(NetworkIdentity id)
		{
			if (!id.IsSpawned) return;
			objects.Remove(id.netId);
			id.Unspawned();
		}

		// Destroys the connection's players and the objects it has authority over.
		public static void DestroyPlayersForConnection(NetworkConnection conn)
		{
			if (conn.players.Count == 0) return;
			if (conn.clientOwnedObjects != null)
				foreach (var netId in conn.clientOwnedObjects.ToArray()) Destroy(FindLocalObject(netId));
			foreach (var p in conn.players.ToArray()) if (p) Destroy(p.gameObject);
			conn.players.Clear();
		}

		static void OnCommand(NetworkMessage m)
		{
			int hash = (int)m.reader.ReadPackedUInt32();
			var netId = m.reader.ReadNetworkId();
			if (!objects.TryGetValue(netId, out var id) || !id)
			{
				Debug.LogWarning("Instance not found when handling Command message [netId=" + netId + "]");
				return;
			}
			// Only the authority owner passes here; UNet also accepts a command aimed at one of
			// the sending connection's players. Here a player takes its connection as owner when
			// it becomes a player, unless it already has another owner.
			if (id.clientAuthorityOwner != m.conn)
			{
				Debug.LogWarning("Command for object without authority [netId=" + netId + "]");
				return;
			}
			NetworkBehaviour.Invoke(NetworkBehaviour.commands, hash, id, m.reader);
		}
	}
}
