/*
 * Static 2D vector helpers for signed angles, rotation, cross and dot products, closest point on a
 * segment and perpendiculars. The XZ overloads project 3D vectors onto the ground plane.
 */
using UnityEngine;

public static class nVec2  {
    /// <summary>
    /// The unsigned angle comes from the acos of the clamped dot product of the normalised vectors,
    /// in the range 0 to π. It is negated when by_vec is clockwise from vec. Example: (1,0) against
    /// (0,1) gives cross 1 and +π/2.
    /// </summary>
    internal static float GetAngeInRadians(Vector2 vec, Vector2 by_vec)
    {
        float ang;

        ang = Mathf.Acos(Mathf.Clamp(Vector2.Dot(vec.normalized, by_vec.normalized), -1f, 1f));
        if (Cross(vec, by_vec) < 0)
        {
            ang = -ang;
        }

        if (float.IsNaN(ang))
        {
            ang = 0;
        }

        return ang;
    }

    /// <summary>
    /// Angle of the XZ projection measured against +Z, given as (0,1) in the projected plane.
    /// </summary>
    internal static float GetAngeInRadiansXZ(Vector3 vec)
    {
        return GetAngeInRadians(new Vector2(vec.x, vec.z), new Vector2(0, 1));
    }

    internal static float GetAngeInRadiansXZ(Vector3 vec, Vector3 by_vec)
    {
        return GetAngeInRadians(new Vector2(vec.x, vec.z), new Vector2(by_vec.x, by_vec.z));
    }

    internal static float Dot(Vector2 a, Vector2 b)
    {
        return a.x * b.x + a.y * b.y;
    }

    /// <summary>
    /// Counter-clockwise rotation by angle in radians. Example: (1,0) rotated by π/2 gives (0,1).
    /// </summary>
    public static Vector2 Rot(this Vector2 v,float angle)
    {
        float cos = Mathf.Cos(angle);
        float sin = Mathf.Sin(angle);

        Vector2 ret = new Vector2();
        ret.x = v.x * cos - v.y * sin;
        ret.y = v.y * cos + v.x * sin;

        return ret;
    }

    /// <summary>
    /// Returns degrees and does not normalise v and v2 itself. The sign is flipped when nHelp.Cross
    /// is positive, and NaN becomes 0.
    /// </summary>
    public static float Angle(this Vector2 v,Vector2 v2)
    {
        float ang;

        ang = Mathf.Acos(nHelp.Dot(v, v2))*Mathf.Rad2Deg;
        if (nHelp.Cross(v, v2) > 0)
        {
            ang = -ang;
        }

        if (float.IsNaN(ang))
            ang = 0;

        return ang;
    }

    internal static float Cross(Vector2 a, Vector2 b)
    {
        return a.x * b.y - a.y * b.x;
    }

    /// <summary>
    /// Clamps the projection to the segment. Example: A (0,0), B (4,0) and P (1,3) give a dot of 4
    /// against 16, so the result is A + 0.25·AB = (1,0). If A equals B the dot is 0 and A is
    /// returned.
    /// </summary>
    internal static Vector2 ClosestPointOnSegment(Vector2 P, Vector2 A, Vector2 B)
    {
        //Vector from A to B.
        Vector2 AB = B - A;

        //Projection of AP onto AB, scaled by the length of AB.
        float sqrMagAB = Vector2.Dot(P - A, AB);

        //Check if P projects before A.
        if (sqrMagAB <= 0) return A;

        //Squared magnitude of AB vector.
        float sqrMag = Vector2.Dot(AB, AB);

        //Check if P projection is over vectorAB     
        if (sqrMagAB >= sqrMag) return B;

        return A + (sqrMagAB / sqrMag) * AB;
    }

    /// <summary>
    /// Rotates 90° counter-clockwise: (x,y) becomes (-y,x).
    /// </summary>
    internal static Vector2 perpendicular(Vector2 v)
    {
        return new Vector2(-v.y, v.x);
    }
}
