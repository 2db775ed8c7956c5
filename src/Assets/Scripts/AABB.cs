/*
 * Axis-aligned bounding box kept as minimum and maximum corners, with a cached center and half
 * size. SetMinMax keeps that cache and is_init in step with the corners, and the constructors,
 * Merge, transformAffine and scale all go through it. A default-constructed box has is_init false,
 * and Merge, transformAffine, scale, intersects(AABB) and intersectSphere treat it as having no
 * extent. transformAffine moves the box by a rotation plus an offset: nMat3.transform handles the
 * center and nMat3.transformAffine the half size. DrawDebug draws the twelve edges after a
 * position and rotation.
 */
using UnityEngine;
using System;

[System.Serializable]
public struct AABB
{

    /// <summary>
    /// Public and serializable, so they can be assigned directly; doing so skips SetMinMax and
    /// leaves center, halfsize and is_init unchanged.
    /// </summary>
    public Vector3 mMinimum, mMaximum;
    /// <summary>
    /// Values are not in declaration order (NEAR_RIGHT_TOP is 4, NEAR_RIGHT_BOTTOM is 7), and
    /// getCorner returns Vector3.zero for any value outside these eight.
    /// </summary>
    enum CornerEnum
    {
        FAR_LEFT_BOTTOM = 0,
        FAR_LEFT_TOP = 1,
        FAR_RIGHT_TOP = 2,
        FAR_RIGHT_BOTTOM = 3,
        NEAR_RIGHT_BOTTOM = 7,
        NEAR_LEFT_BOTTOM = 6,
        NEAR_LEFT_TOP = 5,
        NEAR_RIGHT_TOP = 4
    };
    private Vector3 center;
    private Vector3 halfsize;
    private bool is_init;

    /// <summary>
    /// Builds a fresh Unity Bounds on every read; changes to it do not flow back into this box.
    /// </summary>
    public Bounds bounds
    {
        get {
            var b = new Bounds();
            b.SetMinMax(this.mMinimum, this.mMaximum);
            return b;
        }
        
    }
    public AABB(Bounds bounds)
    {
        // A struct constructor must assign every field, so the value is zeroed first, then
        // SetMinMax fills the corners, the cache and is_init.
        this = new AABB();
        this.SetMinMax(bounds.min, bounds.max);
    }
    public AABB(AABB rkBox)
    {
        mMinimum = rkBox.mMinimum;
        mMaximum = rkBox.mMaximum;
        center = rkBox.center;
        halfsize = rkBox.halfsize;
        is_init = rkBox.is_init;
    }

    public AABB(Vector3 min, Vector3 max)
    {
        this = new AABB();
        this.SetMinMax(min, max);
    }

    Vector3 GetMin()
    {
        return this.mMinimum;
    }

    Vector3 GetMax() {
        return this.mMaximum;
    }

    /// <summary>
    /// No ordering check is made; min should be at or below max on each axis. Example: min (0,0,0),
    /// max (4,2,2) gives center (2,1,1) and halfsize (2,1,1).
    /// </summary>
    public void SetMinMax(Vector3 min, Vector3 max)
    {
        mMinimum = min;
        mMaximum = max;
        center = new Vector3((mMaximum.x + mMinimum.x) * 0.5f,
            (mMaximum.y + mMinimum.y) * 0.5f,
            (mMaximum.z + mMinimum.z) * 0.5f);
        halfsize = (mMaximum - mMinimum) * 0.5f;
        is_init = true;
    }

    Vector3 getCorner(CornerEnum cornerToGet)
    {
        switch (cornerToGet)
        {
            case AABB.CornerEnum.FAR_LEFT_BOTTOM:
                return mMinimum;
            
            case AABB.CornerEnum.FAR_LEFT_TOP:
                return new Vector3(mMinimum.x, mMaximum.y, mMinimum.z);
            
            case AABB.CornerEnum.FAR_RIGHT_TOP:
                return new Vector3(mMaximum.x, mMaximum.y, mMinimum.z);
            
            case AABB.CornerEnum.FAR_RIGHT_BOTTOM:
                return new Vector3(mMaximum.x, mMinimum.y, mMinimum.z);
            
            case AABB.CornerEnum.NEAR_RIGHT_BOTTOM:
                return new Vector3(mMaximum.x, mMinimum.y, mMaximum.z);
            
            case AABB.CornerEnum.NEAR_LEFT_BOTTOM:
                return new Vector3(mMinimum.x, mMinimum.y, mMaximum.z);
            
            case AABB.CornerEnum.NEAR_LEFT_TOP:
                return new Vector3(mMinimum.x, mMaximum.y, mMaximum.z);
            
            case AABB.CornerEnum.NEAR_RIGHT_TOP:
                return mMaximum;
            default:
                return Vector3.zero;
        }
    }
    /// <summary>
    /// An uninitialized rhs leaves this box as it is, and an uninitialized this takes rhs's
    /// corners. Otherwise the corners are combined through hVec3.makeCeil and makeFloor and stored
    /// with SetMinMax. rhs is a by-value copy, so the caller's box is not touched by the ref
    /// arguments.
    /// </summary>
    internal void Merge(AABB rhs) {

        if (rhs.is_init)
        {
            if (this.is_init)
            {
                Vector3 max = this.mMaximum;

                hVec3.makeCeil(ref max, ref rhs.mMaximum);
                Vector3 min = this.mMinimum;
                hVec3.makeFloor(ref min, ref rhs.mMinimum);
                
                this.SetMinMax(min, max);
            }
            else
            {
                this.SetMinMax(rhs.GetMin(), rhs.GetMax());
            }
            
        }
    }

    private void MergeVector3(Vector3 point)
    {
        throw new Exception("Not implemented, we can't jsut modifi min and maxx");
    }
    // "Transforming an AABB by an affine matrix"
    internal void transformAffine( Vector3 p, Quaternion r)
    {
       
        if (this.is_init)
        {
            // The new center is the rotated old center plus p, and the absolute-value matrix
            // spreads the half size so the result encloses the rotated box. Example: 90 degrees
            // about z turns halfsize (2,1,0.5) into (1,2,0.5); at 45 degrees the x half size
            // becomes 0.707*2 + 0.707*1, about 2.12.
            nMat3 m = new nMat3();
            m.FromQuat(r);
            Vector3 newCenter = p + m.transform(center);
            Vector3 newHalfSize = m.transformAffine(halfsize);
            SetMinMax(newCenter - newHalfSize, newCenter + newHalfSize);
        }

    }

    /// <summary>
    /// Same steps as the Quaternion overload, using m directly without FromQuat; any scale in m is
    /// applied to both center and half size.
    /// </summary>
    internal void transformAffine(Vector3 p, nMat3 m)
    {
        if (is_init)
        {
            Vector3 newCenter = p + m.transform(center);
            Vector3 newHalfSize = m.transformAffine(halfsize);
            this.SetMinMax(newCenter - newHalfSize, newCenter + newHalfSize);
        }
    }
    /// <summary>
    /// The boxes overlap unless one lies wholly past the other on some axis; the tests are strict,
    /// so faces that only touch count as intersecting.
    /// </summary>
    internal bool intersects(AABB b2)
    {
        if (this.is_init)
        {
            if (this.mMaximum.x < b2.mMinimum.x
                || this.mMaximum.y < b2.mMinimum.y
                || this.mMaximum.z < b2.mMinimum.z)
                return false;
            if (this.mMinimum.x > b2.mMaximum.x
                || this.mMinimum.y > b2.mMaximum.y
                || this.mMinimum.z > b2.mMaximum.z)
                return false;
           
            return true;
        }

        return false;
    }

    public bool intersectSphere(Vector3 center, float radius)
    {
        if (!this.is_init)
        {
            return false;
        }
        // Per axis, adds the squared gap from the sphere center to the nearest face, so d is the
        // squared distance to the box (0 when inside). Example: box (0,0,0)-(1,1,1), center
        // (3,0.5,0.5), radius 2: s = 2, d = 4, 4 <= 4 gives true.
        float s;
        float d = 0f;
        //find the square of the distance
        //from the sphere to the box
        for (int i = 0; i < 3; i++)
        {
            if (center[i] < mMinimum[i])
            {
                s = center[i] - mMinimum[i];
                d += s * s;
            }

            else if (center[i] > mMaximum[i])
            {
                s = center[i] - mMaximum[i];
                d += s * s;
            }
        }

        return d <= radius * radius;
    }
    private float volume() {
        var s = mMaximum - mMinimum;
        return (s.x * s.y * s.z);
    }
    private void scale(Vector3 s)
    {
        if (this.is_init)
        {
            
            Vector3 min = nHelp.Mul( this.mMinimum , s);
            Vector3 max = nHelp.Mul(this.mMaximum, s);
        
            SetMinMax(min, max);
        }

        

    }
    /// <summary>
    /// Inclusive test on the corners alone, without is_init, so a default box matches only the
    /// origin.
    /// </summary>
    public bool intersects(ref Vector3 v)
    {
        return v.x >= mMinimum.x && v.x <= mMaximum.x
            && v.y >= mMinimum.y && v.y <= mMaximum.y
            && v.z >= mMinimum.z && v.z <= mMaximum.z;
    }

    internal Vector3 GetCenter()
    {
        return center;
    }
    internal Vector3 GetHalfSize()
    {
        return halfsize;
    }

    Vector3 GetSize() {
        return mMaximum - mMinimum;
    }

    bool contains( Vector3 v)
    {
        return mMinimum.x <= v.x && v.x <= mMaximum.x
            && mMinimum.y <= v.y && v.y <= mMaximum.y
            && mMinimum.z <= v.z && v.z <= mMaximum.z;
    }
    bool contains(AABB other)
    {
        return mMinimum.x <= other.mMinimum.x &&
               mMinimum.y <= other.mMinimum.y &&
               mMinimum.z <= other.mMinimum.z &&
               other.mMaximum.x <= mMaximum.x &&
               other.mMaximum.y <= mMaximum.y &&
               other.mMaximum.z <= mMaximum.z;
    }

    internal float GetRadius()
    {
        return (hVec3.FastLen(ref mMaximum, ref mMinimum)) * 0.5f;
    }

    internal void DrawDebug(Vector3 p, Quaternion q, Color color)
    {
        // A duration of 0 shows each line for one frame.
        float time = 0.0f;
        var min = this.GetMin();
        var max = this.GetMax();

     


        bool depthTest = true;
        // Each corner is rotated by q and then moved by p. These four lines are the edges along z,
        // the next four are along y, and the last four are along x.
        Debug.DrawLine(p + q * new Vector3(min.x, min.y, min.z), p + q * new Vector3(min.x, min.y, max.z), color, time, depthTest);
        Debug.DrawLine(p + q * new Vector3(min.x, max.y, min.z), p + q * new Vector3(min.x, max.y, max.z), color, time, depthTest);
        Debug.DrawLine(p + q * new Vector3(max.x, min.y, min.z), p + q * new Vector3(max.x, min.y, max.z), color, time,  depthTest);
        Debug.DrawLine(p + q * new Vector3(max.x, max.y, min.z), p + q * new Vector3(max.x, max.y, max.z), color, time, depthTest);
        Debug.DrawLine(p + q * new Vector3(min.x, min.y, min.z), p + q * new Vector3(min.x, max.y, min.z), color, time, depthTest);
        Debug.DrawLine(p + q * new Vector3(min.x, min.y, max.z), p + q * new Vector3(min.x, max.y, max.z), color, time, depthTest);
        Debug.DrawLine(p + q * new Vector3(max.x, min.y, min.z), p + q * new Vector3(max.x, max.y, min.z), color, time, depthTest);
        Debug.DrawLine(p + q * new Vector3(max.x, min.y, max.z), p + q * new Vector3(max.x, max.y, max.z), color, time, depthTest);
        Debug.DrawLine(p + q * new Vector3(min.x, min.y, min.z), p + q * new Vector3(max.x, min.y, min.z), color, time, depthTest);
        Debug.DrawLine(p + q * new Vector3(min.x, max.y, min.z), p + q * new Vector3(max.x, max.y, min.z), color, time, depthTest);
        Debug.DrawLine(p + q * new Vector3(max.x, max.y, max.z), p + q * new Vector3(min.x, max.y, max.z), color, time, depthTest);
        Debug.DrawLine(p + q * new Vector3(max.x, min.y, max.z), p + q * new Vector3(min.x, min.y, max.z), color, time, depthTest);
    }
}
