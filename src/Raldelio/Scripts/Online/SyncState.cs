using UnityEngine;
using UnityEngine.Networking;

// What one synced object (SmoothSync) is to one player slot of the server (NetManager.netControlsByIndex): the player's
// connection and how far its current control is from the object. The server sends the object's moves to the players that
// see it in real time (up to the distance at which a client keeps a remote control, NetControl: 90 m * 1.1) and its events
// (doors, shots, nitro, fix) to those near it as well, who may create it soon. A player's own object is always real time.
// A value type: SmoothSync.syncs[i] is the slot i; NetManagerTools moves the last slot into a freed one.
public struct SyncState
{
	internal const float distRealTime = 100f;
	internal const float distNear = 200f;

	internal NetInputControl input;
	internal NetworkConnection connect2player;
	internal bool isSelf;
	internal float dist;

	internal bool isUsed { get { return input && connect2player != null; } }
	internal bool isUsed_AndRealTime { get { return isUsed && dist < distRealTime; } }
	internal bool isUsed_AndRealTimeOrNear { get { return isUsed && dist < distNear; } }

	internal void Init(Smooth.SmoothSync sync, NetInputControl setInput, Vector3 objPos, NetInputControl selfInput)
	{
		input = setInput;
		connect2player = input ? input.connect2player : null;
		isSelf = input != null && input == selfInput;
		dist = float.MaxValue;
		UpDist(objPos);
	}

	internal void SetNewConnection(NetworkConnection conn)
	{
		connect2player = conn;
	}

	internal void ResetWasRemoved()
	{
		input = null;
		connect2player = null;
		isSelf = false;
		dist = float.MaxValue;
	}

	internal void UpDist(Vector3 objPos)
	{
		if (!input)
			return;

		if (isSelf)
		{
			dist = 0;
			return;
		}

		Control c = input.input ? input.input.currentOrParent : null;
		dist = c ? Vector3.Distance(c.body_pos, objPos) : float.MaxValue;
	}
}
