/*
 * Tracks bombs placed by players, sticks them to moving rigidbodies they touch, and detonates all
 * bombs of one owner on command. Install registers a bomb in a static list. Detonation returns the
 * bomb to its cache and removes it from the list. A cached flag answers whether a detonator button
 * is needed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class Bomb : MonoBehaviour
{
    public GameObject explosion;

    internal InputControl whoActivate;
    internal CachObj.Item ourCach;
    internal NetBomb netBomb;
    internal static List<Bomb> ListActiveBombs = new List<Bomb>();
    /// <summary>
    /// -1 means unknown and is recomputed on the next query, while 0 or 1 is the cached answer. The
    /// answer is not tied to the control it was computed for and holds until Install or Move2Cache
    /// resets it.
    /// </summary>
    private static Int32 haveSomeOwnBomb = -1;

    private Transform tr;

    internal static Boolean isNeedShowDitonatorButUI(InputControl forControl)
    {
        if (haveSomeOwnBomb == -1)
        {
            haveSomeOwnBomb = 0;
            for (Int32 i = 0; i < ListActiveBombs.Count; i++)
                if (ListActiveBombs[i].whoActivate == forControl) {
                    haveSomeOwnBomb = 1;
                    break;
                }
        }
        return haveSomeOwnBomb == 1;
    }

    private void OnEnable()
    {
        tr = transform;
    }

    internal void Install(InputControl input)
    {
        whoActivate = input;
        ListActiveBombs.Add(this);
        haveSomeOwnBomb = -1;
        this.enabled = true;
    }

    private void Update()
    {
        // A bomb that has fallen below -1000 stops updating and its rigidbody is put to sleep.
        if (tr.localPosition.y < -1000f){
            this.enabled = false;
            GetComponent<Rigidbody>().Sleep();
        }
    }

    internal static void RealActivate(InputControl input)
    {
        for (Int32 i = 0; i < ListActiveBombs.Count; i++)
        {
            var it = ListActiveBombs[i];
            if (!it) {
                // Drops entries whose objects were destroyed.
                ListActiveBombs.RemoveAt(i--); continue;
            }
            if (it.whoActivate == input) {
                if (NetManager.isServer) {
                    NetBomb net = it.netBomb;
                    net.Rpc_DoBom();
                    it.DoBum();
                    NetworkServer.Destroy(net.gameObject);
                } else {
                    it.DoBum();
                }
                // DoBum removes the bomb from the list through Move2Cache, so the same index is
                // checked again.
                i--;
            }
        }
    }

    internal static void Activate(InputControl input)
    {
        // An online client asks the server to detonate and single mode detonates locally; in any
        // other case nothing happens here.
        if (NetManager.lastWasOnlineClient) {
            input.netInput.Cmd_BombActivate();
        } else if (NetManager.isSingleMode) {
            RealActivate(input);
        }
    }

    internal void DoBum()
    {
        // The position is read before Move2Cache returns the object to its cache.
        var pos = transform.position;
        if (explosion && !NetManager.lastWasServer)
            CachParticles.me.PlayAll(pos, Quaternion.identity, explosion);

        Move2Cache();
        hPhysics.Explosion(pos, 20f, WhoKill.Init(whoActivate, Weapone.Type.Player_BombMagnet));
    }

    private void OnCollisionEnter(Collision col)
    {
        var finded = hPhysics.tryFindControl(col.collider);
        if (finded is PlayerControl)
            return;

        // Players are ignored above. On a non-kinematic rigidbody the bomb parents itself to it,
        // turns off its own collisions and goes kinematic.
        var rb = col.collider.attachedRigidbody;
        if (rb && !rb.isKinematic)
        {
            var rb0 = GetComponent<Rigidbody>();
            rb0.transform.SetParent(rb.transform);
            rb0.detectCollisions = false;
            rb0.isKinematic = true;
        }
    }

    public void Move2Cache()
    {
        if (netBomb)
            netBomb.bomb = null;

        netBomb = null;
        whoActivate = null;
        if (ourCach != null) {
            ourCach.ReturnToCach();
            ourCach = null;
        }

        nHelp.RemoveFast(ListActiveBombs, this);
        haveSomeOwnBomb = -1;
    }
}
