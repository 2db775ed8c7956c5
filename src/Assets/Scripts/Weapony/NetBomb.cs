using UnityEngine;
using UnityEngine.Networking;

// The networked magnet bomb: NetInputControl.Cmd_DropBomb spawns it on the server with where and how it was thrown and
// who threw it; the server and every online client lay their own Bomb from it. Bomb.RealActivate blows the server's
// one and tells the clients to blow theirs.
public class NetBomb : NetworkBehaviour
{
	[SyncVar] internal Vector3 pos;
	[SyncVar] internal Quaternion rot;
	[SyncVar] internal Vector3 vel;
	[SyncVar] internal GameObject netInputControlInstallIt;

	internal Bomb bomb;

	public override void OnStartClient()
	{
		if (!isServer)
			CreateBomb();
	}

	internal void CreateBomb()
	{
		if (bomb)
			return;
		NetInputControl netInput = netInputControlInstallIt ? netInputControlInstallIt.GetComponent<NetInputControl>() : null;
		bomb = PlayerWeaponeGranatBase.createBombMesh(pos, rot, netInput ? netInput.input : null, vel);
		if (bomb)
			bomb.netBomb = this;
	}

	[ClientRpc]
	internal void Rpc_DoBom()
	{
		if (!isServer && bomb)
			bomb.DoBum();
	}

	// A player who leaves takes his bombs with him.
	internal static void RemoveAllBombsByInputControl(InputControl input)
	{
		for (int i = Bomb.ListActiveBombs.Count - 1; i >= 0; i--)
		{
			Bomb it = Bomb.ListActiveBombs[i];
			if (!it || it.whoActivate != input)
				continue;
			NetBomb net = it.netBomb;
			it.Move2Cache();
			if (net && NetworkServer.active)
				NetworkServer.Destroy(net.gameObject);
		}
	}

	void OnDestroy()
	{
		if (bomb)
			bomb.Move2Cache();
		bomb = null;
	}
}
