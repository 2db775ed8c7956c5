/*
 * Tree of ragdoll bones. Each bone has an optional Rigidbody and its children in childs, and every
 * operation recurses from the called bone down. Init2animator binds each physics bone to the
 * animator's matching bone and copies its pose. UpdateBonePos then drives those animated bones
 * from the physics bodies. StoreRotatioin and InterpolateRotation blend the transforms toward a
 * saved pose, and impacts on any bone are forwarded to the owning player.
 */
using System;
using UnityEngine;


public class RagDoll_Bone : ImpactHandler
{
    public Transform tr;
    public RagDoll_Bone[] childs;
    public HumanBodyBones boneType;

    internal Quaternion storedRotation;

    Rigidbody body;
    PlayerRagDoll_Item curBoneRef;
    PlayerControl player;   



    /// <summary>
    /// The position is copied only at the bone this is called on; all children get rotation alone.
    /// </summary>
    internal void Init2animator(PlayerControl setPlayer, bool andSetPos)
    {
        player = setPlayer;
        body = GetComponent<Rigidbody>();

        // Bones without a Rigidbody, or calls while the animator is inactive, leave curBoneRef
        // unset, so UpdateBonePos skips that bone but still visits its children.
        if (body && player.AnimatorActive)
        {
            curBoneRef = player.animator.GetBoneTransform(boneType).GetComponent<PlayerRagDoll_Item>();
            Quaternion newRot = curBoneRef.tr.rotation;
            body.rotation = newRot;

            if (andSetPos)
            {
                Vector3 pos = curBoneRef.tr.position;
                transform.SetPositionAndRotation(pos, newRot);
                body.position = pos;
            }
            else
                transform.rotation = newRot;
        }

        for (int i = 0; i < childs.Length; i++)
        {
            childs[i].Init2animator(player, andSetPos: false);
        }
    }

    /// <summary>
    /// Depth-first, pre-order search; returns the first transform with the name, or null.
    /// </summary>
    Transform FindByNameTr(Transform tr, string name)
    {
        if(tr.name == name)
            return tr;

        for (int i = 0; i < tr.childCount; i++)
        {
            Transform find = FindByNameTr(tr.GetChild(i), name);

            if (find) return find;
        }

        return null;
    }

    /// <summary>
    /// Only the called bone moves its animated bone. Children set rotation only, and isNewSkelect
    /// leaves out additionalRot.
    /// </summary>
    internal void UpdateBonePos(bool andSetPos, bool isNewSkelect)
    {
        if (curBoneRef)
        {
            if (andSetPos)
            {
                var pos = body.position;
                curBoneRef.tr.SetPositionAndRotation(pos, body.rotation * Quaternion.Euler(curBoneRef.additionalRot));

                //Утановка тела на старое место в случае если оно "Уплыло" куда то.. Из за багов с физикой(Склеивание частиц в мясо)
                if (pos.y < -1000 || pos.y > 1000)
                {
                    // The bone is moved to pos.xYz(30) while deactivated, then forces on it and
                    // all its descendants are cleared.
                    gameObject.SetActive(false);
                    transform.position = pos.xYz(30);
                    gameObject.SetActive(true);
                    ResetBodyForcesRecurcive();
                }
            }
            else if(isNewSkelect)
            {
                curBoneRef.tr.rotation = body.rotation;
            }
            else
                curBoneRef.tr.rotation = body.rotation * Quaternion.Euler(curBoneRef.additionalRot);
        }

        for (int i = 0; i < childs.Length; i++)
        {
            childs[i].UpdateBonePos(false, isNewSkelect);
        }
    }

    void ResetBodyForcesRecurcive()
    {
        if (body) nHelp.ResetForces(body);

        for (int i = 0; i < childs.Length; i++)
            childs[i].ResetBodyForcesRecurcive();
    }

    /// <summary>
    /// Sends every body in the subtree to the world origin with identity rotation and clears its
    /// forces.
    /// </summary>
    public void ResetBodyPoses_WhenNanDetected()
    {
        if (body)
        {
            body.position = Vector3.zero;
            body.rotation = Quaternion.identity;
            nHelp.ResetForces(body);
        }

        for (int i = 0; i < childs.Length; i++)
            childs[i].ResetBodyPoses_WhenNanDetected();
    }

    /// <summary>
    /// Maximum speed over the subtree, with the head counted at half. A head at 10 m/s counts as 5.
    /// </summary>
    internal float GetMaxBodyVelocity()
    {
        float maxBodyVelocity = 0;

        if (body)
            maxBodyVelocity = body.velocity.magnitude * (this.boneType == HumanBodyBones.Head ? .5f : 1);

        for (int i = 0; i < childs.Length; i++)
            maxBodyVelocity = Math.Max(maxBodyVelocity, childs[i].GetMaxBodyVelocity());

        return maxBodyVelocity;
    }

    /// <summary>
    /// Every body in the subtree gets the same velocity.
    /// </summary>
    internal void SetBodyesVelocity(Vector3 velocity)
    {
        if (body) body.velocity = velocity;

        for (int i = 0; i < childs.Length; i++)
            childs[i].SetBodyesVelocity(velocity);
    }



    internal override void Impact(ref Data data)
    {
        // Mine impacts stop here and are not passed to the player.
        if (data.type == Type.Mine) return;

        player.ImpactCallBack(ref data);
    }



    public void StoreRotatioin(bool isRoot)
    {
        // The root stores a world rotation and the others local ones, to match
        // InterpolateRotation.
        storedRotation = isRoot ? tr.rotation : tr.localRotation;

        for (int i = 0; i < childs.Length; i++)
            childs[i].StoreRotatioin(false);
    }

    /// <summary>
    /// An amount of 0 keeps the current rotation and 1 snaps to the stored one.
    /// </summary>
    public void InterpolateRotation(float ragdollBlendAmount, bool isRoot)
    {
        if (isRoot)
            tr.rotation = Quaternion.Slerp(tr.rotation, storedRotation, ragdollBlendAmount);
        else
            tr.localRotation = Quaternion.Slerp(tr.localRotation, storedRotation, ragdollBlendAmount);

        for (int i = 0, cnt = childs.Length; i < cnt; i++)
            childs[i].InterpolateRotation(ragdollBlendAmount, false);
    }


    /// <summary>
    /// Looks on tr, not on this object's body, then depth-first through the children; returns the
    /// first Rigidbody found.
    /// </summary>
    internal Rigidbody RootBody()
    {
        Rigidbody rb = tr.GetComponent<Rigidbody>();

        if (rb) return rb;

        foreach (RagDoll_Bone item in childs)
        {
            rb = item.RootBody();

            if (rb) return rb;
        }

        return null;
    }


    internal PlayerControl GetPlayerControl()
    {
        return player;
    }
}
