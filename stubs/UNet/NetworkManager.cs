// Stand-in for UNet's NetworkManager: starts the in-process server or client and calls the virtual callbacks at Unity's points.
using System.Linq;

namespace UnityEngine.Networking
{
	public class NetworkManager : MonoBehaviour
	{
		public string networkAddress = "localhost";
		public int networkPort = 7777;
		public int maxConnections = 4;
		public NetworkClient client;

		ConnectionConfig connConfig;
		GlobalConfig globConfig;
		public ConnectionConfig connectionConfig => connConfig ??= new ConnectionConfig();
		public GlobalConfig globalConfig => globConfig ??= new GlobalConfig();

		// Players on the server's connections.
		public int numPlayers => NetworkServer.connections.Where(c => c != null).Sum(c => c.players.Count(p => p));

		public bool StartServer()
		{
			OnStartServer();
			NetworkServer.maxConnections = maxConnections;
			if (!NetworkServer.Listen(networkPort)) { Debug.LogError("StartServer listen failed."); return false; }
			NetworkServer.RegisterHandler(MsgType.Connect, m => OnServerConnect(m.conn));
			NetworkServer.RegisterHandler(MsgType.Disconnect, m => OnServerDisconnect(m.conn));
			NetworkServer.RegisterHandler(MsgType.Ready, m => OnServerReady(m.conn));
			NetworkServer.RegisterHandler(MsgType.AddPlayer, OnServerAddPlayerMessage);
			return true;
		}

		void OnServerAddPlayerMessage(NetworkMessage m)
		{
			var msg = m.ReadMessage<AddPlayerMsg>();
			if (msg.msgData.Length > 0) OnServerAddPlayer(m.conn, msg.playerControllerId, new NetworkReader(msg.msgData));
			else OnServerAddPlayer(m.conn, msg.playerControllerId);
		}

		// Connects to networkAddress:networkPort; the server must be of this process (any address, matched by port).
		public NetworkClient StartClient()
		{
			client = new NetworkClient();
			client.RegisterHandler(MsgType.Connect, m => OnClientConnect(m.conn));
			client.RegisterHandler(MsgType.Disconnect, m => OnClientDisconnect(m.conn));
			ClientScene.localClient = client;
			client.Connect(networkAddress, networkPort);
			OnStartClient(client);
			return client;
		}

		public void StopHost()
		{
			OnStopHost();
			StopServer();
			StopClient();
		}

		public void StopServer()
		{
			if (!NetworkServer.active) return;
			OnStopServer();
			NetworkServer.Shutdown();
		}

		public void StopClient()
		{
			OnStopClient();
			if (client == null) return;
			client.Shutdown();
			client = null;
		}

		public virtual void OnServerConnect(NetworkConnection conn) { }
		public virtual void OnServerDisconnect(NetworkConnection conn) => NetworkServer.DestroyPlayersForConnection(conn);
		public virtual void OnServerReady(NetworkConnection conn) => NetworkServer.SetClientReady(conn);
		public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId, NetworkReader extraMessageReader) => OnServerAddPlayer(conn, playerControllerId);
		// Unity's default makes a player from playerPrefab; the code always overrides this, so the stand-in adds none.
		public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId) { }
		// No transport errors happen in one process, so this is never called.
		public virtual void OnServerError(NetworkConnection conn, int errorCode) { }

		public virtual void OnClientConnect(NetworkConnection conn)
		{
			ClientScene.Ready(conn);
			ClientScene.AddPlayer(conn, 0);
		}
		public virtual void OnClientDisconnect(NetworkConnection conn) => StopClient();

		public virtual void OnStartServer() { }
		public virtual void OnStartHost() { }
		public virtual void OnStartClient(NetworkClient client) { }
		public virtual void OnStopServer() { }
		public virtual void OnStopHost() { }
		public virtual void OnStopClient() { }
		// Match-maker callback; there is no match maker in the stand-in.
		public virtual void OnDropConnection(bool success, string extendedInfo) { }
	}
}
