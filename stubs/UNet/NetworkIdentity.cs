// Stand-in for UNet's NetworkIdentity: net id, owner and player state of one shared object, seen from the server or a client.
using System;

namespace UnityEngine.Networking
{
	// One object serves the server and every client of the process. Which side is asking decides isServer, isClient and
	// hasAuthority: a client's view while its messages and callbacks run, else the NetworkManager's connected client, else the server.
	public sealed class NetworkIdentity : MonoBehaviour
	{
		NetworkInstanceId id;
		NetworkConnection owner, playerConn;
		short playerId = -1;
		bool clientStarted;

		// Spawned means registered under its id; a copy made by Instantiate carries the id but is not registered.
		internal bool IsSpawned => !id.IsEmpty() && NetworkServer.objects.TryGetValue(id, out var x) && ReferenceEquals(x, this);

		public NetworkInstanceId netId => IsSpawned ? id : default;
		public NetworkConnection clientAuthorityOwner => IsSpawned ? owner : null;
		public NetworkConnection connectionToClient => IsSpawned ? playerConn : null;
		internal short PlayerControllerId => IsSpawned && playerConn != null ? playerId : (short)-1;

		public bool isServer => IsSpawned && ClientScene.View == null;
		internal bool isClient => IsSpawned && ClientScene.View != null;
		public bool hasAuthority
		{
			get
			{
				if (!IsSpawned) return false;
				var view = ClientScene.View;
				return view == null ? owner == null : owner != null && owner.peer == view;
			}
		}
		internal bool IsLocalPlayer => IsSpawned && ClientScene.View != null && playerConn != null && playerConn.peer == ClientScene.View;

		internal void Spawned(NetworkInstanceId netId, NetworkConnection ownerConn, NetworkConnection player, short pcId)
		{
			id = netId; owner = ownerConn; playerConn = player; playerId = pcId; clientStarted = false;
			ownerConn?.AddOwned(netId);
			player?.players.Add(this);
			Each(b => b.OnStartServer(), null);
			var client = NetworkServer.FirstReadyClient();
			if (client != null) StartClient(client);
			OwnerCallbacks(true);
		}

		// The first client of the process to see the object runs OnStartClient once (the object is shared).
		internal bool StartClient(NetworkConnection view)
		{
			if (clientStarted || !IsSpawned) return false;
			clientStarted = true;
			Each(b => b.PreStartClient(), view);
			Each(b => b.OnStartClient(), view);
			return true;
		}

		// The owning client's side: OnStartLocalPlayer for its player, OnStartAuthority for what it owns.
		internal void OwnerCallbacks(bool authority)
		{
			if (!clientStarted) return;
			if (playerConn?.peer != null) Each(b => b.OnStartLocalPlayer(), playerConn.peer);
			if (authority && owner?.peer != null) Each(b => b.OnStartAuthority(), owner.peer);
		}

		internal bool OwnedBy(NetworkConnection conn) => IsSpawned && (owner == conn || playerConn == conn);

		internal void MakePlayer(NetworkConnection conn, short pcId)
		{
			playerConn = conn; playerId = pcId;
			conn.players.Add(this);
			bool gained = owner == null;
			if (gained) { owner = conn; conn.AddOwned(id); }
			OwnerCallbacks(gained);
		}

		internal void Unspawned()
		{
			owner?.RemoveOwned(id);
			playerConn?.players.Remove(this);
			id = default; owner = playerConn = null; playerId = -1; clientStarted = false;
		}

		public bool AssignClientAuthority(NetworkConnection conn)
		{
			if (!IsSpawned || !NetworkServer.active) { Debug.LogError("AssignClientAuthority can only be call on the server for spawned objects."); return false; }
			if (conn == null) { Debug.LogError("AssignClientAuthority for " + gameObject + " owner cannot be null. Use RemoveClientAuthority() instead."); return false; }
			if (owner != null && owner != conn) { Debug.LogError("AssignClientAuthority for " + gameObject + " already has an owner. Use RemoveClientAuthority() first."); return false; }
			if (owner == conn) return true;
			owner = conn;
			conn.AddOwned(id);
			if (clientStarted && conn.peer != null) Each(b => b.OnStartAuthority(), conn.peer);
			return true;
		}

		public bool RemoveClientAuthority(NetworkConnection conn)
		{
			if (!IsSpawned || !NetworkServer.active) { Debug.LogError("RemoveClientAuthority can only be call on the server for spawned objects."); return false; }
			if (playerConn != null) { Debug.LogError("RemoveClientAuthority cannot remove authority for a player object"); return false; }
			if (owner == null) { Debug.LogError("RemoveClientAuthority for " + gameObject + " has no clientAuthority owner."); return false; }
			if (owner != conn) { Debug.LogError("RemoveClientAuthority for " + gameObject + " has different owner."); return false; }
			owner.RemoveOwned(id);
			owner = null;
			return true;
		}

		// Calls one callback on each NetworkBehaviour of the object, from the given side; an exception is logged, not thrown.
		void Each(Action<NetworkBehaviour> call, NetworkConnection view)
		{
			using (ClientScene.ViewOf(view))
				foreach (var b in GetComponents<NetworkBehaviour>())
				{
					try { call(b); }
					catch (Exception e) { Debug.LogException(e); }
				}
		}

		void OnDestroy()
		{
			if (IsSpawned) NetworkServer.Forget(this);
		}
	}
}
