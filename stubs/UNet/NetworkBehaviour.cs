// Stand-in for UNet's NetworkBehaviour: side flags from the NetworkIdentity, SyncVar bits, and Command/TargetRpc messages.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	[RequireComponent(typeof(NetworkIdentity))]
	public class NetworkBehaviour : MonoBehaviour
	{
		public delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);

		internal static readonly Dictionary<int, (Type type, CmdDelegate func)> commands = new Dictionary<int, (Type, CmdDelegate)>();
		internal static readonly Dictionary<int, (Type type, CmdDelegate func)> rpcs = new Dictionary<int, (Type, CmdDelegate)>();

		/// <summary>
		/// The properties below look this up on every read and give false or -1 when there is no
		/// NetworkIdentity; UNet instead caches it and logs an error when it is missing.
		/// </summary>
		NetworkIdentity myView => GetComponent<NetworkIdentity>();

		public bool isServer { get { var v = myView; return v && v.isServer; } }
		public bool isClient { get { var v = myView; return v && v.isClient; } }
		public bool hasAuthority { get { var v = myView; return v && v.hasAuthority; } }
		public short playerControllerId { get { var v = myView; return v ? v.PlayerControllerId : (short)-1; } }

		// Set by SyncVar setters; nothing is replicated (the object is shared), so the bits only record changes.
		protected uint syncVarDirtyBits { get; private set; }

		protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit)
		{
			if (EqualityComparer<T>.Default.Equals(value, fieldValue)) return;
			fieldValue = value;
			syncVarDirtyBits |= dirtyBit;
		}

		public virtual void OnStartServer() { }
		public virtual void OnStartClient() { }
		public virtual void OnStartLocalPlayer() { }
		public virtual void OnStartAuthority() { }
		public virtual void PreStartClient() { }
		public virtual bool OnSerialize(NetworkWriter writer, bool initialState) => false;
		public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }

		protected static void RegisterCommandDelegate(Type invokeClass, int cmdHash, CmdDelegate func) => commands[cmdHash] = (invokeClass, func);
		protected static void RegisterRpcDelegate(Type invokeClass, int cmdHash, CmdDelegate func) => rpcs[cmdHash] = (invokeClass, func);

		// The writer holds [size][MsgType.Command][hash][netId][args]; it goes to the server over the client's ready connection.
		protected void SendCommandInternal(NetworkWriter writer, int channelId, string cmdName)
		{
			var conn = ClientScene.readyConnection;
			if (conn == null) { Debug.LogError("Send command attempted with no client running [client=" + conn + "]."); return; }
			var v = myView;
			if (!v || !v.IsLocalPlayer && !v.hasAuthority) { Debug.LogWarning("Trying to send command for object without authority."); return; }
			writer.FinishMessage();
			conn.SendWriter(writer, channelId);
		}

		protected void SendTargetRPCInternal(NetworkConnection conn, NetworkWriter writer, int channelId, string rpcName)
		{
			var v = myView;
			if (!NetworkServer.active || !v || !v.IsSpawned) { Debug.LogWarning("TargetRpc call on un-spawned object"); return; }
			writer.FinishMessage();
			conn.SendWriter(writer, channelId);
		}

		// Runs a registered Command or Rpc on the object's behaviour of the registered class.
		internal static void Invoke(Dictionary<int, (Type type, CmdDelegate func)> table, int hash, NetworkIdentity id, NetworkReader reader)
		{
			if (!table.TryGetValue(hash, out var inv)) { Debug.LogError("Found no receiver for incoming [" + hash + "] on " + id.gameObject); return; }
			foreach (var b in id.GetComponents<NetworkBehaviour>())
				if (inv.type.IsInstanceOfType(b)) { inv.func(b, reader); return; }
			Debug.LogError("Found no behaviour of " + inv.type + " for incoming [" + hash + "] on " + id.gameObject);
		}
	}
}
