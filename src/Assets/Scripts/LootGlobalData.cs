/*
 * Turns a description of a loot drop into a live pickup, copying the pickup from a prefab sample.
 * InitData.Init builds that description from a dropped weapon: its bullet count, a position at the
 * owner's body with random placement, and a lifetime of 1 to 3 minutes. TryCreateOne finds a
 * sample in loots through the static me, instantiates it under Created.me.Loots, copies the data
 * across and calls Init. On the server it also spawns a networked companion object, so clients see
 * the drop.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

public class LootGlobalData : MonoBehaviour
{
    public struct InitData
    {
        public static InitData Init(Weapone weapone)
        {
            int bullets = weapone.totalBulletsCount;
            // On the server the bullet count comes from the networked weapon record for this type
            // when one exists, and falls back to the local weapon's count otherwise.
            if (NetManager.isServer && weapone.control.net_control)
            {
                var w = weapone.control.net_control.NetWeapones.GetOrCreate(weapone.type);
                if (w != null)
                    bullets = w.totalBulletsCount;
            }

            var data = new LootGlobalData.InitData()
            {
                lootType = Loot.Type.Weapone,
                weaponeType = weapone.type,
                setBulletsCount = bullets,
                isNeedRandomPos = true,
                ignoreBody = weapone.control.body,
                setPos = weapone.control.body_pos
            };
            data.InitRandomDropLive();
            return data;
        }
        public Loot.Type lootType;
        public Weapone.Type weaponeType;
        public Vector3 setPos;
        public bool isNeedRandomPos;
        public Rigidbody ignoreBody;
        public int setBulletsCount;
        public float liveTime;
        internal void InitRandomDropLive()
        {
            // Lifetime is in milliseconds: a roll of 2 gives 2 * 60 * 1000 = 120000 ms, so the
            // range is 60000 to 180000.
            this.liveTime = mRandom.Range(1f, 3f) * 60 * 1000f;
        }
    }

    internal static LootGlobalData me;
    public Loot[] loots;
    /// <summary>
    /// Returns the first match in array order; weapon loot must also match weaponType, while other
    /// loot types ignore it; null when nothing matches.
    /// </summary>
    public Loot TryFindLootByType(Loot.Type lootType, Weapone.Type weaponeType)
    {
        foreach (var l in loots)
        {
            if (l.type == lootType)
            {
                if (lootType != Loot.Type.Weapone || l.weponeType == weaponeType)
                    return l;
            }
        }
        return null;
    }

    void OnEnable()
    {
        // TryCreateOne reads samples through me, so the most recently enabled instance is the one
        // used.
        me = this;
    }
    public Loot TryCreateOne(InitData data, Control whoCreate)
    {
        Loot sample = me.TryFindLootByType(data.lootType, data.weaponeType);
        if (!sample)
        {
            Debug.LogError("Fail to create LOOT by type: " + data.weaponeType + ", type not found in LoogGlobalData");
            return null;
        }

        Loot l = GameObject.Instantiate(sample, Created.me.Loots);
        l.type = data.lootType;
        l.weponeType = data.weaponeType;
        l.transform.position = data.setPos;
        l.bulletsCount = data.setBulletsCount;
        l.liveTime = data.liveTime;
        // Random placement runs after setPos is assigned, and the body in ignoreBody is passed
        // along to it.
        if (data.isNeedRandomPos)
        {
            l.RandomPosFromPlayer(data.ignoreBody);
        }
        l.Init(whoCreate, false);

        if (NetManager.isServer)
        {
            l.NetLoot = GameObject.Instantiate(NetManager.me.loot, Created.me.netLoots);
            l.NetLoot.Loot = l;
            l.NetLoot.lootType = data.lootType;
            l.NetLoot.weaponeType = data.weaponeType;
            // The network copy takes the position after any random placement, so it carries the
            // final spot.
            l.NetLoot.pos = l.transform.position;
            NetworkServer.Spawn(l.NetLoot.gameObject);
        }
        return l;
    }
}
