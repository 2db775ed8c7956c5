/*
 * Turns a transform about a pivot point instead of its own origin, using two nNode objects. One
 * holds the pivot rotation; the other is its child, placed at the negated pivot. Init must run
 * before localRotation is set, and again after Reset.
 */
using UnityEngine;


internal class RotateOverPivot
{
    internal Quaternion localRotation
    {
        get
        {
            return node_global.GetRot();
        }

        set
        {
            node_global.SetRot(value);
            // The world rotation is the parent's rotation times the offset node's world rotation.
            // The starting local rotation is then applied on top, and the position is offset from
            // the starting local position.
            tr.rotation = trParent.transform.rotation * node_local_offset.GetRotW();

            tr.localRotation = tr.localRotation * initRot;
            tr.localPosition = initPos + node_local_offset.GetPosW();
        }
    }

    Vector3 pos;

    internal Quaternion initRot;
    internal Vector3 initPos;

    Transform tr;
    Transform trParent;

    nNode node_global = new nNode();
    nNode node_local_offset = new nNode();

    internal RotateOverPivot()
    {
        //отключаем смещения родителей.
        node_local_offset.SetParentNode(node_global);        
    }

    public void Init(Transform setTr, Transform setParent, Vector3 setPos)
    {
        this.tr = setTr;
        this.trParent = setParent;

        initRot = tr.localRotation;
        initPos = tr.localPosition;

        pos = setPos;

        node_global.SetPos(this.pos);
        node_local_offset.SetPos(this.pos * -1.0f);
    }

    public void Reset()
    {
        tr = trParent = null;
    }
}
