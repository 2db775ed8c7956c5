/*
 * Static quaternion helpers. FromAxes builds a rotation from three basis axes through nMat3. The
 * other methods are the shortest-arc rotation, normalisation, angle-axis construction and unit
 * inverse, written the same way as the ones in nNode.
 */
using UnityEngine;

public class nQuat {

/// <summary>
/// Loads xaxis, yaxis and zaxis into an nMat3 and converts that matrix to a quaternion.
/// </summary>
public static Quaternion FromAxes(Vector3 xaxis, Vector3 yaxis, Vector3 zaxis)
    {
        nMat3 kRot = new nMat3();
        kRot.FromAxes(xaxis, yaxis, zaxis);
        return kRot.ToQuaternion();
    }
    public static Quaternion UnitInverse(Quaternion q)
    {
        return new Quaternion(-q.x, -q.y, -q.z, q.w);
    }
    /// <summary>
    /// Returns identity for equal directions and 180° about a perpendicular axis for nearly
    /// opposite ones. Otherwise it uses the half-angle form: xyz = cross / s and w = s / 2, where s
    /// = 2cos(θ/2).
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

        // d below -1 + 1e-6 counts as opposite. There the cross product is near zero and dividing
        // by s would be unstable.
        if (d < (1e-6f - 1.0f))
        {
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
            q = nQuat.Norm(q);
        }
        return q;
    }

    public static Quaternion Norm(Quaternion q)
    {
        float w = q.w * q.w + q.x * q.x + q.y * q.y + q.z * q.z;
        float n = 1.0f / Mathf.Sqrt(w);
        return new Quaternion(q.x * n, q.y * n, q.z * n, q.w * n);
    }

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

}
