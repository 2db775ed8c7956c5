/*
 * Keeps a tree of nodes, each with a local scale, rotation and position, and works out world
 * transforms lazily. Every setter changes the local transform and then calls WasTransformed, which
 * marks the node and its whole subtree dirty. GetGlobalTransform rebuilds a dirty node's world
 * transform from its parent's world transform on demand and caches it until the next change. The
 * world-space setters undo the parent's world transform to find the local value that gives the
 * requested world value. The rotation helpers build quaternions from an angle and an axis and
 * apply them in local, parent or world space, and SetLookAt and SetDirection turn a chosen local
 * axis toward a point or a direction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class nNode
{
    /// <summary>
    /// Frame in which Rotate, SetDirection and SetLookAt read their inputs: the node's own axes,
    /// the parent's axes, or world axes.
    /// </summary>
    internal enum TransformSpace
    {
        TS_LOCAL,
        TS_PARENT,
        TS_WORLD
    }

    /// <summary>
    /// True while the cached global transform is stale. WasTransformed sets it, and
    /// GetGlobalTransform clears it when it recomputes.
    /// </summary>
    bool is_dirty_tr;

    nNode parent;
    /// <summary>
    /// Child list, kept in step with each child's parent field by SetParentNode only.
    /// </summary>
    List<nNode> childs = new List<nNode>();

    /// <summary>
    /// Scale, rotation and position applied in that order. A point p maps to rot * (scale ⊙ p) +
    /// pos.
    /// </summary>
    public struct mTr
    {
        internal Vector3 scale;
        internal Quaternion rot;
        internal Vector3 pos;

        internal void Reset()
        {
            scale = Vector3.one;
            rot = Quaternion.identity;
            pos = Vector3.zero;
        }

        //global
        internal Vector3 ToLocal(Vector3 curGPos)
        {
            // Undoes the translation and then applies nHelp.Inverse(rot). Scale is not divided
            // out, so the result matches the forward mapping only when scale is one.
            return nHelp.Inverse(rot) * (curGPos - pos);
        }

        /// <summary>
        /// Treats this as a local transform under parent t, the same composition as
        /// t.TransformIt(this). Example: t has pos (10,0,0), scale 2 and identity rot, this has pos
        /// (1,0,0), so the result pos is (12,0,0).
        /// </summary>
        internal mTr ToGlobal(mTr t)
        {
            mTr transform = new mTr();
            transform.rot = t.rot * rot;
            transform.scale = Vector3.Scale(t.scale, scale);
            transform.pos = t.rot * Vector3.Scale(t.scale, pos) + t.pos;
            return transform;
        }

        /// <summary>
        /// Composes this as the parent with child. Rotations multiply parent first, scales multiply
        /// per axis, and the child position is scaled, rotated and offset by the parent.
        /// </summary>
        internal mTr TransformIt(mTr child)
        {
            var parent = this;
            mTr transform = new mTr();
            transform.rot = parent.rot * child.rot;
            transform.scale = Vector3.Scale(parent.scale, child.scale);
            transform.pos = parent.rot * Vector3.Scale(parent.scale, child.pos) + parent.pos;
            return transform;
        }

        /// <summary>
        /// Position and scale are blended linearly and rotation is slerped. At alpha 0 the result
        /// is this and at alpha 1 it is to; alpha 0.25 from pos (0,0,0) to (4,0,0) gives (1,0,0).
        /// </summary>
        internal mTr Blend(float alpha, mTr to)
        {
            float beta = 1 - alpha;
            mTr tr = new mTr
            {
                pos = pos * beta + to.pos * alpha,
                rot = Quaternion.Slerp(rot, to.rot, alpha),
                scale = scale * beta + to.scale * alpha
            };

            return tr;
        }
    }


    mTr local;
    mTr global;

    /// <summary>
    /// Both transforms start as identity with the dirty flag false, so a new node with no parent
    /// reports an identity world transform without recomputing.
    /// </summary>
    internal nNode()
    {
        local.Reset();
        global.Reset();
    }

    /// <summary>
    /// Detaches this node and then tears down the subtree. Each child's own SetParentNode(null)
    /// takes it out of this list, so childs[0] moves to the next child on each pass and the loop
    /// ends once the list is empty.
    /// </summary>
    internal void DestoroyIt()
    {
        SetParentNode(null);

        while (nHelp.NotEmpty(childs))
        {
            childs[0].DestoroyIt();
        }
    }

    /// <summary>
    /// Stops at a node that is already dirty. Marking any node dirty also marks all its
    /// descendants, so that subtree is already flagged and the recursion can end there.
    /// </summary>
    void WasTransformed()
    {
        if (is_dirty_tr)
            return;

        is_dirty_tr = true;

        for (int i = 0; i < childs.Count; i++)
        {
            childs[i].WasTransformed();
        }
    }

    /// <summary>
    /// Ignores self-parenting and re-setting the same parent. The local transform is kept as it is,
    /// so the world transform changes to follow the new parent, and the node is marked dirty.
    /// </summary>
    internal void SetParentNode(nNode _parent)
    {
        if (this == _parent || parent == _parent)
            return;

        if (parent != null)
            parent.childs.Remove(this);

        parent = _parent;

        if (parent != null)
            parent.childs.Add(this);

        WasTransformed();
    }

    internal void SetPos(Vector3 _pos)
    {
        local.pos = _pos;
        WasTransformed();
    }

    internal void SetRot(Quaternion _rot)
    {
        local.rot = _rot;
        WasTransformed();
    }

    internal void SetScale(Vector3 _scale)
    {
        local.scale = _scale;
        WasTransformed();
    }

    /// <summary>
    /// Solves world = parentRot * (parentScale ⊙ local) + parentPos for local. Example: parent pos
    /// (10,0,0), scale (2,2,2), identity rot and world (14,0,0) give local (2,0,0). A zero parent
    /// scale component divides by zero and gives infinity or NaN.
    /// </summary>
    internal void SetPosW(Vector3 set_world_pos)
    {
        if (parent != null)
        {
            nNode.mTr parent_glob = parent.GetGlobalTransform();
            local.pos = Quaternion.Inverse(parent_glob.rot) * (set_world_pos - parent_glob.pos);
            local.pos.x /= parent_glob.scale.x;
            local.pos.y /= parent_glob.scale.y;
            local.pos.z /= parent_glob.scale.z;
        }
        else
            local.pos = set_world_pos;

        WasTransformed();
    }

    /// <summary>
    /// Left-multiplies by the inverse of the parent's world rotation so that parentRot * local
    /// equals the requested world rotation. SetRot marks the node dirty.
    /// </summary>
    internal void SetRotW(Quaternion set_world_rot)
    {
        if (parent != null)
        {
            Quaternion parentWorldRotInv = Quaternion.Inverse(parent.GetGlobalTransform().rot);
            SetRot(parentWorldRotInv * set_world_rot);
        }
        else
            SetRot(set_world_rot);
    }

    /// <summary>
    /// Divides per axis by the parent's world scale and does not take rotation into account. A zero
    /// parent scale component yields infinity or NaN.
    /// </summary>
    internal void SetScaleW(Vector3 set_world_scale)
    {
        if (parent != null)
        {
            Vector3 parentWorldScale = parent.GetGlobalTransform().scale;
            local.scale.x = set_world_scale.x / parentWorldScale.x;
            local.scale.y = set_world_scale.y / parentWorldScale.y;
            local.scale.z = set_world_scale.z / parentWorldScale.z;
        }
        else
            local.scale = set_world_scale;

        WasTransformed();
    }

    internal void Translate(Vector3 _move)
    {
        SetPos(GetPos() + _move);
    }

    /// <summary>
    /// SetPitch, SetYaw and SetRoll take degrees and convert them to radians. Pitch, Yaw and Roll
    /// take radians and rotate about right, up and forward.
    /// </summary>
    internal void SetPitch(float ange, TransformSpace _ts = TransformSpace.TS_LOCAL)
    {
        Pitch(ange * Mathf.Deg2Rad, _ts);
    }

    internal void SetYaw(float ange, TransformSpace _ts = TransformSpace.TS_LOCAL)
    {
        Yaw(ange * Mathf.Deg2Rad, _ts);
    }

    internal void SetRoll(float ange, TransformSpace _ts = TransformSpace.TS_LOCAL)
    {
        Roll(ange * Mathf.Deg2Rad, _ts);
    }

    internal void Pitch(float angle, TransformSpace relativeTo = TransformSpace.TS_LOCAL)
    {
        Rotate(Vector3.right, angle, relativeTo);
    }

    internal void Yaw(float angle, TransformSpace relativeTo = TransformSpace.TS_LOCAL)
    {
        Rotate(Vector3.up, angle, relativeTo);
    }

    internal void Roll(float angle, TransformSpace relativeTo = TransformSpace.TS_LOCAL)
    {
        Rotate(Vector3.forward, angle, relativeTo);
    }

    internal mTr GetLocalTransform()
    {
        return local;
    }

    internal mTr GetGlobalTransform()
    {
        // The flag is cleared before the parent is asked, and the parent recomputes its own chain
        // recursively, so one call refreshes every dirty ancestor.
        if (is_dirty_tr)
        {
            is_dirty_tr = false;

            if (parent != null)
                global = local.ToGlobal(parent.GetGlobalTransform());
            else
                global = local;
        }

        return global;
    }

    internal void SetLocalTransform(mTr ts)
    {
        local = ts;
        WasTransformed();
    }

    /// <summary>
    /// Each component is converted against the parent's world transform alone, which these calls do
    /// not change, so the order of the three calls does not affect the result.
    /// </summary>
    internal void SetGlobalTransform(mTr ts)
    {
        SetPosW(ts.pos);
        SetRotW(ts.rot);
        SetScaleW(ts.scale);
    }

    internal Vector3 GetPosW()
    {
        return GetGlobalTransform().pos;
    }
    internal Quaternion GetRotW()
    {
        return GetGlobalTransform().rot;
    }
    internal Vector3 GetScaleW()
    {
        return GetGlobalTransform().scale;
    }

    internal Vector3 GetPos()
    {
        return local.pos;
    }

    internal Quaternion GetRot()
    {
        return local.rot;
    }

    internal Vector3 GetScale()
    {
        return local.scale;
    }

    /// <summary>
    /// Angle is in radians. FromAngleAxis expects a unit axis, and Rotate normalises the quaternion
    /// it builds.
    /// </summary>
    internal void Rotate(Vector3 axis, float angle, TransformSpace relativeTo = TransformSpace.TS_LOCAL)
    {
        Rotate(FromAngleAxis(angle, axis), relativeTo);
    }

    /// <summary>
    /// The rotation is normalised first. In local space it is multiplied on the right, in parent
    /// space on the left, and in world space local.rot is multiplied on the right by
    /// inverse(worldRot) * q * worldRot, with the world rotation read before local.rot changes.
    /// </summary>
    void Rotate(Quaternion q, TransformSpace relativeTo = TransformSpace.TS_LOCAL)
    {
        Quaternion qdn = Norm(q);

        switch (relativeTo)
        {
            case TransformSpace.TS_PARENT:
                {
                    local.rot = qdn * local.rot;
                }
                break;
            case TransformSpace.TS_WORLD:
                {
                    var inv = Quaternion.Inverse(GetRotW());
                    local.rot = local.rot * inv * qdn * GetRotW();
                }
                break;
            case TransformSpace.TS_LOCAL:
                {
                    local.rot = local.rot * qdn;
                }
                break;
        }

        WasTransformed();
    }

    /// <summary>
    /// A zero-length vec is ignored. Otherwise vec is first brought into world space through the
    /// parent's or the node's own world rotation. The current world direction of
    /// localDirectionVector is then turned onto it by the shortest arc, and the result is converted
    /// back to a local rotation.
    /// </summary>
    void SetDirection(Vector3 vec, TransformSpace relativeTo, Vector3 localDirectionVector)
    {
        if (vec.magnitude <= Mathf.Epsilon)
            return;

        Vector3 normalizedVec = Vector3.Normalize(vec);

        switch (relativeTo)
        {
            case TransformSpace.TS_PARENT:
                {
                    if (parent != null)
                        normalizedVec = parent.GetRotW() * normalizedVec;
                }
                break;
            case TransformSpace.TS_LOCAL:
                {
                    normalizedVec = GetRotW() * normalizedVec;
                }
                break;
            case TransformSpace.TS_WORLD:
                break;
        }

        Quaternion targetWorldRotation;
        Quaternion localRotation = GetRotW();
        Vector3 vec2Forward = localRotation * localDirectionVector;

        // When the two directions are nearly opposite their sum is close to zero and the shortest
        // arc has no unique axis, so the target is built from the current rotation's components
        // rearranged.
        if ((vec2Forward + normalizedVec).magnitude < 0.00005f)
        {
            targetWorldRotation = new Quaternion(-localRotation.z, localRotation.w, localRotation.x, -localRotation.y);
        }
        else
            targetWorldRotation = getRotationTo(vec2Forward, normalizedVec) * localRotation;

        if (parent != null)
            SetRot(UnitInverse(parent.GetRotW()) * targetWorldRotation);
        else
            SetRot(targetWorldRotation);
    }

    /// <summary>
    /// The conjugate, which equals the inverse only for a unit quaternion. World rotations built
    /// here come from normalised inputs.
    /// </summary>
    Quaternion UnitInverse(Quaternion q)
    {
        return new Quaternion(-q.x, -q.y, -q.z, q.w);
    }

    /// <summary>
    /// Shortest-arc rotation from v0 to v1. Identical directions give identity. Nearly opposite
    /// directions give 180° about an axis perpendicular to v0. Otherwise s = sqrt(2(1+d)) =
    /// 2cos(θ/2). Example: v0 (1,0,0) and v1 (0,1,0) give d 0, s √2 and cross (0,0,1), so q is
    /// (0,0,0.707,0.707), which is 90° about z.
    /// </summary>
    public static Quaternion getRotationTo(Vector3 v0, Vector3 v1)
    {
        Quaternion q = Quaternion.identity;
        // Copy, since cannot modify local
        v0 = v0.normalized;
        v1 = v1.normalized;
        float d = Vector3.Dot(v0, v1);
        // If dot == 1, vectors are the same
        if (d >= 1.0f)
        {
            return Quaternion.identity;
        }
        if (d < (1e-6f - 1.0f))
        {
            // If v0 lies along the right axis, the cross product is zero, so the up axis is used
            // instead.
            Vector3 axis = Vector3.Cross(Vector3.right, v0);
            if (axis.magnitude < 1e-12)
                axis = Vector3.Cross(Vector3.up, v0);

            q = FromAngleAxis(Mathf.PI, axis.normalized);
        }
        else
        {
            float s = Mathf.Sqrt((1 + d) * 2);
            float invs = 1 / s;

            Vector3 c = Vector3.Cross(v0, v1);

            q.x = c.x * invs;
            q.y = c.y * invs;
            q.z = c.z * invs;
            q.w = s * 0.5f;
            q = Norm(q);
        }
        return q;
    }

    /// <summary>
    /// Divides by the quaternion's length. An all-zero quaternion gives division by zero and NaN
    /// components.
    /// </summary>
    public static Quaternion Norm(Quaternion q)
    {
        float w = q.w * q.w + q.x * q.x + q.y * q.y + q.z * q.z;
        float n = 1.0f / Mathf.Sqrt(w);
        return new Quaternion(q.x * n, q.y * n, q.z * n, q.w * n);
    }

    /// <summary>
    /// Half-angle form with the angle in radians. The result is a unit quaternion only when rkAxis
    /// has unit length.
    /// </summary>
    public static Quaternion FromAngleAxis(float rfAngle, Vector3 rkAxis)
    {
        Quaternion q = new Quaternion();

        float halfAngle = 0.5f * rfAngle;
        float sin = Mathf.Sin(halfAngle);
        q.x = sin * rkAxis.x;
        q.y = sin * rkAxis.y;
        q.z = sin * rkAxis.z;
        q.w = Mathf.Cos(halfAngle);

        return q;
    }


    /// <summary>
    /// The origin depends on the frame. In parent space it is the node's local position, in local
    /// space it is zero, and in world space or any other value it is the node's world position. The
    /// offset to targetPoint then becomes the direction.
    /// </summary>
    internal void SetLookAt(Vector3 targetPoint, TransformSpace relativeTo, Vector3 localDirectionVector)
    {
        Vector3 origin;

        switch (relativeTo)
        {
            case TransformSpace.TS_PARENT:
                origin = local.pos;
                break;
            case TransformSpace.TS_LOCAL:
                origin = Vector3.zero;
                break;
            case TransformSpace.TS_WORLD:
            default:
                origin = GetPosW();
                break;
        }

        SetDirection(targetPoint - origin, relativeTo, localDirectionVector);
    }

    void SetLookAtPointByZ(Vector3 to_point)
    {
        throw new Exception("Imp it");
    }
}
