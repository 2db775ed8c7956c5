using UnityEngine;
using UnityEngine.Networking;

// The networked side of a Loot drop: the server spawns it beside its Loot (LootGlobalData.TryCreateOne); online clients
// lay their own copy of the Loot from it, and the client who took the loot is told so to play the pick-up.
public class Net_Loot : NetworkBehaviour
{
	internal Loot Loot;

	[SyncVar] internal Loot.Type lootType;
	[SyncVar] internal Weapone.Type weaponeType;
	[SyncVar(hook = "UpPos")] internal Vector3 pos;

	public override void OnStartClient()
	{
		if (isServer || Loot || !LootGlobalData.me)
			return;
		Loot sample = LootGlobalData.me.TryFindLootByType(lootType, weaponeType);
		if (!sample)
			return;
		Loot = Instantiate(sample, Created.me.Loots);
		Loot.type = lootType;
		Loot.weponeType = weaponeType;
		Loot.transform.position = pos;
	}

	void UpPos(Vector3 setPos)
	{
		pos = setPos;
		if (Loot && !isServer)
			Loot.transform.position = setPos;
	}

	[TargetRpc]
	internal void Target_YouTaked(NetworkConnection conn)
	{
		if (Loot)
			Loot.PlayTaked();
	}

	void OnDestroy()
	{
		if (Loot && !isServer)
			Destroy(Loot.gameObject);
		Loot = null;
	}
}
