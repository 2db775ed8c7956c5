/*
 * Tracks the weapons a networked control owns as a list of type and bullet count entries, with the
 * server deciding additions, removals and the selected type. Server calls change the list and then
 * tell clients through RPCs, while owning clients send selection requests as commands that the
 * server validates. Item.Check turns an entry into an actual weapon on the control, and
 * TryApplySelectGun makes the active weapon match the synced selection. Store replays an inventory
 * to one connection, and ControlCreated rebuilds weapons when a control appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class NetControlWeapones : NetworkBehaviour
{
    public void Store(NetworkConnection conn, ref NetControl.StoreData data)
    {
        data.selectWeapone = selectWeapone;
        // Sends each owned weapon except the bare hand to this connection alone, with its full
        // count; the selection travels separately in data.
        foreach (var item in items)
        {
            if(item.type == Weapone.Type.Player_Hand) continue;
            Target_Add(conn, item.type, item.totalBulletsCount);
        }
    }

    public void ReStore(ref NetControl.StoreData data)
    {
        selectWeapone = data.selectWeapone;
    }

    [System.Serializable]
    public class Item
    {
        public Weapone.Type type;
        public short totalBulletsCount;
        
        public void Check(NetControl netControl, Weapone.Type selectType)
        {
            bool isSelectable = selectType == type;
            // Non-owning clients build only the selected weapon; the owner and the server build
            // every entry.
            if(!isSelectable && !netControl.hasAuthority && !NetManager.isServer ) return;

            if (!netControl.control) return;
            
            var wepone = netControl.control.GetWeapone(type);
            if (!wepone)
            {
                wepone = netControl.control.TakeGun(type, disableAutoSelect: true);
                if (wepone)
                {
                    wepone.totalBulletsCount = totalBulletsCount;
                }
            }

            // The server's entry count overwrites the weapon object's count, so the server list
            // decides the ammo.
            if (wepone && NetManager.isServer)
            {
                wepone.totalBulletsCount = totalBulletsCount;
            }

            if (wepone && isSelectable)
            {
                netControl.control._ActualSelectWeapone(wepone);
            }
        }
    }
    
    public NetControl netControl;
    
    public Weapone.Type selectWeapone;
    
    public List<Item> items = new List<Item>();
    
    [TargetRpc]
    public void Target_Add(NetworkConnection conn, Weapone.Type type, short totalBulletsCount) 
    {
        AddWeaponeOnClient(type, totalBulletsCount);
    }

    [ClientRpc]
    public void Rpc_Add(Weapone.Type type, short totalBulletsCount)
    {
        AddWeaponeOnClient(type, totalBulletsCount);
    }

    [ClientRpc]
    public void Rpc_Remove(Weapone.Type type) 
    {
        RemoveByType(type);
    }

    internal void RemoveByType(Weapone.Type type)
    {
        // When the selected weapon is being removed, the server first switches to the best other
        // weapon, so selection moves off the entry before it goes.
        if (NetManager.isServer && type == selectWeapone)
        {
            SetSelectWepone(FindBestSelectWeapone(type));
        }
        for ( int i = 0; i < items.Count; i++ )
        {
            if (type == items[i].type)
            {
                // GetOrCreate keeps one entry per type, so only the first match is removed and the
                // loop returns.
                items.RemoveAt(i);
                if (NetManager.isServer) Rpc_Remove(type);
                if (!netControl.control) return;
                netControl.control.RemoveWeapone(type);
                return;
            }
        }
    }
    
    Weapone.Type FindBestSelectWeapone(Weapone.Type ignoreType = Weapone.Type.Unknow)
    {
        Item selectWeapone = null;
        int currentLevel = -1;
        for (int i = 0; i < this.items.Count; i++)
        {
            var item = this.items[i];
            int level = WeaponeInfo.GetLevel(item.type);
            // Skips empty entries, the ignored type and anything below the best level so far.
            // Example: A at level 2 with 10, B at level 2 with 10 and C at level 3 with 0 gives B,
            // since an equal count lets the later entry replace the earlier one.
            bool select = !(item.totalBulletsCount <= 0 || currentLevel > level || item.type == ignoreType);
            if (!select) continue;
            //Here we have more than 0 and level is not lower
            if (level == currentLevel && selectWeapone.totalBulletsCount > item.totalBulletsCount) continue;
            //Here we have more than 0 and level is bigger OR Level is same and total buuls count not smaller
            selectWeapone = item;
            currentLevel = level;
        }

        if (selectWeapone == null)
        {
            return Weapone.Type.Player_Hand;
        }

        return selectWeapone.type;

    }
    
    [ClientRpc]
    void Rpc_SetSelectWeapone(Weapone.Type setSelect)
    {
        selectWeapone = setSelect;
        
        TryApplySelectGun();
    }
    
    void AddWeaponeOnClient(Weapone.Type type, short addTotalBulletsCount)
    {
        var item = GetOrCreate(type);
        // AddWeapone already adds the count on the server, so only pure clients add it here, which
        // avoids counting it twice on a host.
        if (!NetManager.isServer) item.totalBulletsCount += addTotalBulletsCount;

        if (this.netControl.control)
        {
            var wepone = this.netControl.control.GetWeapone(type);
            // A weapon object that already exists just receives the extra bullets; otherwise Check
            // creates it, subject to its ownership rule.
            if (wepone)
            {
                wepone.totalBulletsCount += addTotalBulletsCount;
                return;
            }
            
            item.Check(netControl, selectWeapone);
        }
    }
    
    /// <summary>
    /// Call for client by server(or client if server disable)
    /// </summary>
    /// <param name="type"></param>
    /// <param name="totalBulletCount"></param>
    [Command]
    internal void Cmd_TakeGun(Weapone.Type type, short totalBulletCount)
    {
        AddWeapone(type, totalBulletCount);
    }

    /// <summary>
    /// Call on server
    /// </summary>
    /// <param name="type"></param>
    /// <param name="addTotalBulletsCount"></param>
    /// <param name="selectIfMinusOne"></param>
    /// <param name="forceSelect"></param>
    [Server]
    internal void AddWeapone(Weapone.Type type, int addTotalBulletsCount = -1, bool selectIfMinusOne = true, bool forceSelect = false)
    {
        Item item = GetOrCreate(type, false);
        bool isCreate = item == null;
        // Selects for a full default purchase (-1) when selectIfMinusOne holds, or always when
        // forceSelect is set.
        bool isSelect = selectIfMinusOne && addTotalBulletsCount == -1 || forceSelect;
        
        int maxBulletsCount = WeaponeInfo.GetCountBulletsWhenBuy(type);
        if (addTotalBulletsCount == -1)
        {
            addTotalBulletsCount = maxBulletsCount;
        }
        else if (item != null)
        {
            // Caps a top-up at the purchase count. Example: purchase count 90, holding 60, adding
            // 50 gives min(30, 50) = 30.
            addTotalBulletsCount = Math.Min(maxBulletsCount - item.totalBulletsCount, addTotalBulletsCount);
        }

        if (isCreate)
        {
            item = GetOrCreate(type, true);
            // A new entry is announced to all clients; a top-up goes only to the owning player's
            // connection, and only when it is ready.
            Rpc_Add(type, (short)addTotalBulletsCount);
        }
        else if (netControl.netInputControl)
        {
            var conn = netControl.netInputControl.connect2player;
            if (conn.isReady)
            {
                Target_Add(conn, type, (short)addTotalBulletsCount);
            }
        }
        item.totalBulletsCount += (short)addTotalBulletsCount;
        item.Check(netControl, selectWeapone);

        if (isSelect)
        {
            SetSelectWepone(type);
        }
    }

    [Command]
    internal void Cmd_SetSelectWeapone(Weapone.Type setType)
    {
        if(selectWeapone == setType) return;
        //Validate take weapone
        if (!(setType == Weapone.Type.Player_Hand || (int)setType == 0) && GetOrCreate(setType, false) == null)
        {
            Debug.Log("Uset Try select wepone: "+setType+" but he not own those weapone!", gameObject);
            return;
        }
        SetSelectWepone(setType);
    }

    internal void SetSelectWepone(Weapone.Type setSelect)
    {
        // With the ignore-weapons setting on, the server forces the bare hand whatever was asked.
        if (NetManager.isServer && UNet_Settings.me && UNet_Settings.me.isIgnoreWeapons) setSelect = Weapone.Type.Player_Hand;
        if(selectWeapone == setSelect) return;

        if (NetManager.isServer)
        {
            selectWeapone = setSelect;
            Rpc_SetSelectWeapone(setSelect);

            TryApplySelectGun();
            RemoveEmptyWeapones();
        }
        else if (hasAuthority)
        {
            Cmd_SetSelectWeapone(setSelect);
        }
    }

    void RemoveEmptyWeapones()
    {
        for (int i = 0; i < items.Count; i++)
        {
            var item = items[i];
            // The selected weapon is kept even when empty, so RemoveByType here does not trigger a
            // reselection.
            if (item.type != selectWeapone && item.totalBulletsCount == 0)
            {
                RemoveByType(item.type);
                // Steps back because RemoveAt shifted the next entry into this index.
                i--;
            }
        }
    }
    
    internal Item GetOrCreate(Weapone.Type type, bool canCreate = true)
    {
        foreach (var item in items)
        {
            if (item.type == type)
            {
                return item;
            }
        }

        if (!canCreate) return null;

        var result = new Item();
        result.type = type;
        items.Add(result);

        return result;
    }

    /// <summary>
    /// For run onControl
    /// </summary>
    public void ControlCreated()
    {
        for (int i = 0; i < items.Count; i++)
        {
            // Passing Unknow keeps entries of other types from selecting themselves;
            // TryApplySelectGun then applies the synced selection.
            items[i].Check(netControl, Weapone.Type.Unknow);
        }
        TryApplySelectGun();
    }

    void TryApplySelectGun()
    {
        if ((int)selectWeapone == 0) return;
        var control = netControl.control;
        if (!control) return;
        if (control.selectWeapone == null || control.selectWeapone.type != selectWeapone)
        {
            var item = GetOrCreate(selectWeapone, false);
            if (item != null)
                item.Check(netControl, selectWeapone);
            else
            {
                // The synced type is not owned, so the control is left with no active weapon.
                control._ActualSelectWeapone(null);
            }
        }
    }
    
    public bool MinusOne()
    {
        var item = GetOrCreate(selectWeapone, false);
        if (item != null && item.totalBulletsCount > 0)
        {
            // Only the list entry goes down; the weapon object's own count is not touched here.
            // Returns false when the selected type is missing or already empty.
            item.totalBulletsCount--;
            return true;
        }
        return false;
    }


    public void RemoveNotInThisArray(Weapone.Type[] arr)
    {
        for (int i = 0; i < items.Count; i++)
        {
            var it = items[i];
            if (it.type == Weapone.Type.Player_Hand) continue;
            // A null array removes every entry except the bare hand.
            if (arr == null || !arr.Any(type => type == it.type))
            {
                RemoveByType(it.type);
                i--;
            }
        }
    }

    public bool isNeedSelectWhenTake(Weapone.Type weponeType)
    {
        // Starts at 0, so with no entries any type above level 0 needs selecting. Example: with
        // levels 1 and 3 owned, a level 3 pickup gives false and a level 4 pickup gives true.
        int currentLevel = 0;
        foreach (Item i in items)
        {
            currentLevel = Math.Max(currentLevel, WeaponeInfo.GetLevel(i.type));
        }

        return currentLevel < WeaponeInfo.GetLevel(weponeType);
    }
}
