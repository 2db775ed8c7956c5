using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

// The project's own build of Smooth Sync: keeps a net object's target (a Control, or a ragdoll's root body) in step
// over the network. The side that owns the object (the server for objects without an owner, else the owning client)
// sends its pose when it changed, at most every sendRateMs; the server passes an owner's pose on to the players that
// see the object (syncs: one SyncState per player slot, distances updated by UpDists). A receiver keeps the last pose
// (lastRecivePos/Rot: NetControl places a control created later there, and measures its distance to the camera by it)
// and applies teleports (spawn, delivery, restore). In the stand-in one object serves every side, so the owner's physics
// has already moved the target and a pose is not applied again.
namespace Smooth
{
	public class MsgType
	{
		public const short SmoothSyncFromOwnerToServer = 77;
		public const short SmoothSyncFromServerToNonOwners = 78;
	}

	public class SmoothSync : NetworkBehaviour
	{
		class SyncMsg : MessageBase
		{
			internal GameObject go;
			internal int time;
			internal Vector3 pos;
			internal Quaternion rot;
			internal bool isTeleport;

			public override void Serialize(NetworkWriter writer)
			{
				writer.Write(go);
				writer.Write(time);
				writer.Write(pos);
				writer.WritePackedUInt32(NetCompress.Rotation.Compress(rot));
				writer.Write(isTeleport);
			}

			public override void Deserialize(NetworkReader reader)
			{
				go = reader.ReadGameObject();
				time = reader.ReadInt32();
				pos = reader.ReadVector3();
				rot = NetCompress.Rotation.Decompress(reader.ReadPackedUInt32());
				isTeleport = reader.ReadBoolean();
			}
		}

		internal static List<SmoothSync> instacnes = new List<SmoothSync>();

		public float sendRateMs = 50;

		internal SyncState[] syncs = new SyncState[NetManager.maxPlayersCountPossible];
		internal Control control;
		Rigidbody body;
		NetworkIdentity identity;

		internal Vector3 lastRecivePos;
		internal Quaternion lastReciveRot = Quaternion.identity;
		internal int lastReciveTime;
		internal float LastTimeMoved;
		internal Vector3 ChagePositionValueInLastUpdate;

		Vector3 posInLastUpdate;
		float lastTimeSend;
		Vector3 lastSendPos;
		Quaternion lastSendRot = Quaternion.identity;
		GameObject preview;
		NetPreviewStatePoint statePoint;

		void Awake()
		{
			identity = GetComponent<NetworkIdentity>();
			instacnes.Add(this);
			LastTimeMoved = nTime.GameThisFrame;
		}

		void OnDestroy()
		{
			instacnes.Remove(this);
			if (preview)
				Destroy(preview);
			if (statePoint)
				Destroy(statePoint.gameObject);
		}

		// target: a Control, a ragdoll's Rigidbody, or null (nothing to move: only the last pose is kept)
		internal void Init(Component target)
		{
			control = target as Control;
			body = control ? control.body : target as Rigidbody;
			posInLastUpdate = getPosition();
			lastSendPos = posInLastUpdate;
		}

		internal Vector3 getPosition()
		{
			if (control)
				return control.body_pos;
			if (body)
				return body.position;
			return lastRecivePos;
		}

		Quaternion getRotation()
		{
			if (control)
				return control.body_rot;
			if (body)
				return body.rotation;
			return lastReciveRot;
		}

		// for every player slot now on the server; selfNetInput: the player whose own object this is (null for cars, ragdolls)
		internal void InitDistForAll(NetInputControl selfNetInput, Vector3 pos)
		{
			if (control && control.net_control)
				control.net_control.onServerSelfNetInput = selfNetInput;

			for (int i = 0; i < NetManager.curCount; i++)
				syncs[i].Init(this, NetManager.netControlsByIndex[i], pos, selfNetInput);
		}

		internal void UpDists()
		{
			Vector3 pos = getPosition();
			for (int i = 0; i < NetManager.curCount; i++)
				syncs[i].UpDist(pos);
		}

		internal void teleport(int time, Vector3 pos, Quaternion rot, bool sendToOthers)
		{
			lastRecivePos = pos;
			lastReciveRot = rot;
			lastReciveTime = time;
			Apply(pos, rot);

			if (sendToOthers)
				Send(new SyncMsg() { go = gameObject, time = time, pos = pos, rot = rot, isTeleport = true });
		}

		void Apply(Vector3 pos, Quaternion rot)
		{
			if (control)
				control.SetPosAndRot(pos, rot);
			else if (body)
			{
				body.position = pos;
				body.rotation = rot;
			}
			posInLastUpdate = pos;
		}

		void Update()
		{
			Vector3 pos = getPosition();
			ChagePositionValueInLastUpdate = pos - posInLastUpdate;
			posInLastUpdate = pos;
			if (ChagePositionValueInLastUpdate.sqrMagnitude > 0.0001f)
				LastTimeMoved = nTime.GameThisFrame;

			if (preview)
				preview.transform.SetPositionAndRotation(lastRecivePos, lastReciveRot);
		}

		void LateUpdate()
		{
			if (!isOwnerHere() || (!control && !body) || nTime.GameThisFrame - lastTimeSend < sendRateMs)
				return;

			Vector3 pos = getPosition();
			Quaternion rot = getRotation();
			if (pos == lastSendPos && Quaternion.Angle(rot, lastSendRot) < 0.1f)
				return;

			lastTimeSend = nTime.GameThisFrame;
			lastSendPos = pos;
			lastSendRot = rot;
			lastRecivePos = pos;
			lastReciveRot = rot;
			Send(new SyncMsg() { go = gameObject, time = nTime.NetworkTimeCached, pos = pos, rot = rot });
		}

		bool isOwnerHere()
		{
			if (NetManager.isServer)
				return identity && identity.clientAuthorityOwner == null;
			return NetManager.isOnlineClient && hasAuthority;
		}

		void Send(SyncMsg msg)
		{
			if (NetManager.isServer)
				SendToNonOwners(msg);
			else if (NetManager.isOnlineClient && ClientScene.readyConnection != null)
				ClientScene.readyConnection.Send(MsgType.SmoothSyncFromOwnerToServer, msg);
		}

		// moves to the players that see the object, teleports to its owner too
		void SendToNonOwners(SyncMsg msg)
		{
			NetworkConnection owner = identity ? identity.clientAuthorityOwner : null;
			for (int i = 0; i < NetManager.curCount; i++)
			{
				SyncState state = syncs[i];
				if (msg.isTeleport ? state.isUsed_AndRealTimeOrNear : state.isUsed_AndRealTime && state.connect2player != owner)
					state.connect2player.Send(MsgType.SmoothSyncFromServerToNonOwners, msg);
			}
		}

		void Receive(SyncMsg msg)
		{
			lastRecivePos = msg.pos;
			lastReciveRot = msg.rot;
			lastReciveTime = msg.time;
			if (msg.isTeleport)
				Apply(msg.pos, msg.rot);

			if (statePoint)
				statePoint.transform.SetPositionAndRotation(msg.pos, msg.rot);
		}

		// server: a pose from the object's owner (anyone else may not move it), passed on to the players that see it
		public static void HandleSyncFromOwnerToServer(NetworkMessage netMsg)
		{
			SyncMsg msg = netMsg.ReadMessage<SyncMsg>();
			SmoothSync sync = msg.go ? msg.go.GetComponent<SmoothSync>() : null;
			if (!sync || sync.identity.clientAuthorityOwner != netMsg.conn)
				return;

			sync.Receive(msg);
			sync.SendToNonOwners(msg);
		}

		public static void HandleSyncFromServerToNonOwners(NetworkMessage netMsg)
		{
			SyncMsg msg = netMsg.ReadMessage<SyncMsg>();
			SmoothSync sync = msg.go ? msg.go.GetComponent<SmoothSync>() : null;
			if (sync)
				sync.Receive(msg);
		}

		// NetManager.useDebugViewForControls: a preview of the control at its last received pose and a point at the last state
		internal void CheckDebugPreview()
		{
			bool need = NetManager.me && NetManager.me.useDebugViewForControls;
			if (need && !preview)
			{
				preview = Instantiate(NetManager.me.PreviewForNetControls);
				statePoint = Instantiate(NetManager.me.PreviewStatePoints);
			}
			else if (!need && preview)
			{
				Destroy(preview);
				Destroy(statePoint.gameObject);
				preview = null;
				statePoint = null;
			}
		}
	}
}
