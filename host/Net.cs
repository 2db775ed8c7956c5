// The NetManager object of "Misc" and the networked prefabs that it registers (each a NetworkIdentity with
// its NetworkBehaviour); single play spawns none of them, online play spawns them through UNet.
using UnityEngine;
using UnityEngine.Networking;

static class Net
{
	internal static void Lay()
	{
		var go = Kit.Obj("NetManager");
		Kit.Add<NetManager>(go, n =>
		{
			n.autoDrop = Kit.Add<NetClientAudoDropConnection>(go);
			n.player_prefab = Prefab<NetInputControl>("NetPlayer", p => Kit.Add<InputControl>(p.gameObject)).gameObject;
			n.baseNetConnect = Prefab<NetConnect>("NetConnect");
			n.chat = Prefab<NetChat>("NetChat");
			n.netControl = Prefab<NetControl>("NetControl");
			n.netWeapone = Prefab<NetWeapone>("NetWeapone");
			n.netRace = Prefab<NetRace>("NetRace");
			n.netCS = Prefab<Net_CS>("Net_CS");
			n.bomb = Prefab<NetBomb>("NetBomb");
			n.netRagDollSync = Prefab<NetRagDollSync>("NetRagDollSync");
			n.netCarForkLift = Prefab<NetCarForkLift>("NetCarForkLift");
			n.netControlGhost = Prefab<NetControlGhost>("NetControlGhost");
			n.loot = Prefab<Net_Loot>("Net_Loot");
			n.unet_settings = Prefab<UNet_Settings>("UNet_Settings");
			n.loadEventsMap = Kit.Child(go, "EventsMap", false);
		});
	}

	static T Prefab<T>(string name, System.Action<T> more = null) where T : NetworkBehaviour
	{
		return Kit.Prefab<T>(name, (go, c) =>
		{
			Kit.Add<NetworkIdentity>(go);
			more?.Invoke(c);
		});
	}
}
