// Stand-in for UNet's NetworkClient: connects, by port, to the NetworkServer of this process; a missing server gives a disconnect.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public class NetworkClient
	{
		internal static readonly List<NetworkClient> clients = new List<NetworkClient>();

		public Dictionary<short, NetworkMessageDelegate> handlers { get; } = new Dictionary<short, NetworkMessageDelegate>();
		public NetworkConnection connection { get; private set; }
		public bool isConnected => connection != null && connection.open && connection.Live;

		// True for the process while a NetworkManager's client runs, and inside any client's message handling.
		public static bool active => ClientScene.localClient != null || ClientScene.View != null;

		public NetworkClient() { handlers[MsgType.Rpc] = OnRpc; }

		public void RegisterHandler(short msgType, NetworkMessageDelegate handler) => handlers[msgType] = handler;

		public void Connect(string serverIp, int serverPort)
		{
			Disconnect();
			if (!clients.Contains(this)) clients.Add(this);
			connection = new NetworkConnection(NetworkTransport.AddHost(), 1, serverIp) { client = this };
			NetworkTransport.live.Add(connection);
			if (NetworkServer.Accept(connection, serverPort)) return;
			connection.lastError = NetworkError.Timeout;
			// A failed link is posted from Connect itself as a Disconnect with lastError Timeout;
			// UNet reports a failed connect only once its connection attempts have timed out.
			NetworkTransport.Post(connection, connection, MsgType.Disconnect, null, 0);
		}

		// Leaves the server; the server gets Disconnect, this client's handlers do not.
		public void Disconnect()
		{
			if (connection == null) return;
			connection.Close(false);
			connection.closed = true;
			NetworkTransport.live.Remove(connection);
			connection = null;
		}

		public void Shutdown()
		{
			Disconnect();
			clients.Remove(this);
			if (ClientScene.localClient == this) ClientScene.localClient = null;
		}

		static void OnRpc(NetworkMessage m)
		{
			int hash = (int)m.reader.ReadPackedUInt32();
			var netId = m.reader.ReadNetworkId();
			// The target is looked up in the server's table, since the objects are shared; UNet
			// looks it up among the client's own spawned objects.
			if (!NetworkServer.objects.TryGetValue(netId, out var id) || !id)
			{
				Debug.LogWarning("Did not find target for RPC message for " + netId);
				return;
			}
			NetworkBehaviour.Invoke(NetworkBehaviour.rpcs, hash, id, m.reader);
		}
	}

	public class ClientScene
	{
		internal static NetworkClient localClient;                      // the NetworkManager's client
		internal static readonly List<GameObject> prefabs = new List<GameObject>();
		static NetworkConnection viewConn;
		static bool viewSet;

		internal static NetworkConnection LocalConn =>
			localClient != null && localClient.connection != null && localClient.connection.open && localClient.connection.Live ? localClient.connection : null;

		// The client end whose side is current (null: the server's side).
		internal static NetworkConnection View => viewSet ? viewConn : LocalConn;

		internal static System.IDisposable ViewOf(NetworkConnection clientEnd)
		{
			var back = new ViewBack { set = viewSet, conn = viewConn };
			viewSet = true;
			viewConn = clientEnd;
			return back;
		}

		class ViewBack : System.IDisposable
		{
			internal bool set;
			internal NetworkConnection conn;
			public void Dispose() { viewSet = set; viewConn = conn; }
		}

		public static NetworkConnection readyConnection => View != null && View.isReady ? View : null;

		// Prefabs are only kept: spawned objects are shared, so clients never re-create them.
		public static void RegisterPrefab(GameObject prefab) { if (!prefabs.Contains(prefab)) prefabs.Add(prefab); }

		public static bool Ready(NetworkConnection conn)
		{
			if (conn == null) { Debug.LogError("Ready() called with invalid connection object: conn=null"); return false; }
			conn.isReady = true;
			return conn.Send(MsgType.Ready, new EmptyMsg());
		}

		public static bool AddPlayer(NetworkConnection readyConn, short playerControllerId)
		{
			if (readyConn == null || !readyConn.isReady) { Debug.LogError("Must call AddPlayer() with a connection the first time to become ready."); return false; }
			return readyConn.Send(MsgType.AddPlayer, new AddPlayerMsg { playerControllerId = playerControllerId });
		}
	}
}
