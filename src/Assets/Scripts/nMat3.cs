/*
 * 3x3 float matrix held as nine named fields. FromQuat fills it from a unit quaternion, and
 * ToQuaternion converts back. transform multiplies a column vector; transformAffine does the same
 * with absolute entries, which AABB uses for half sizes. At and SetAt give indexed access that
 * ToQuaternion and Mul rely on, and mat4x4 embeds the matrix in a Unity Matrix4x4. At, SetAt and
 * SetColumn throw on indices outside 0 to 2.
 */
using UnityEngine;

// nMat3
public struct nMat3
{
    internal nMat3(float fEntry00, float fEntry01, float fEntry02,
          float fEntry10, float fEntry11, float fEntry12,
          float fEntry20, float fEntry21, float fEntry22)
    {
        m00 = fEntry00;
        m01 = fEntry01;
        m02 = fEntry02;
        m10 = fEntry10;
        m11 = fEntry11;
        m12 = fEntry12;
        m20 = fEntry20;
        m21 = fEntry21;
        m22 = fEntry22;
    }

    /// <summary>
    /// mRC is row R, column C, so transform treats vectors as columns.
    /// </summary>
    internal float m00, m01, m02,
             m10, m11, m12,
             m20, m21, m22;

    internal static float EPSILON = 1e-06f;
    internal static nMat3 ZERO = new nMat3(
      0.0f, 0.0f, 0.0f,
      0.0f, 0.0f, 0.0f,
      0.0f, 0.0f, 0.0f);

    internal static nMat3 IDENTITY = new nMat3(
        1.0f, 0.0f, 0.0f,
        0.0f, 1.0f, 0.0f,
        0.0f, 0.0f, 1.0f);

    internal static float ms_fSvdEpsilon = 0.0001f;
    internal static uint ms_iSvdMaxIterations = 32;


    public Quaternion ToQuaternion()
    {
        Quaternion q = Quaternion.identity;
        this.ToQuaternion(ref q);
        
        return q;
    }
    /// <summary>
    /// Static scratch buffer shared by every nMat3 and overwritten on each ToQuaternion call.
    /// s_iNext maps 0 to 1, 1 to 2 and 2 to 0, so i, j, k form a cyclic order.
    /// </summary>
    private static float[] apkQuat = new float[3];
    private static int[] s_iNext = new int[] { 1, 2, 0 };
    public void ToQuaternion(ref Quaternion ret)
    {
        // With a positive trace, w is large enough to divide by. Otherwise the largest diagonal
        // entry picks which of x, y, z comes from the square root, and the rest are derived from
        // it. Example: identity has trace 3, so fRoot = 2 and w = 1; fRoot then becomes 0.25, and
        // x, y, z come out 0.
        float fTrace = m00 + m11 + m22;
        if (fTrace > 0.0f)
        {
            float fRoot = Mathf.Sqrt(fTrace + 1f);
            ret.w = 0.5f * fRoot;
            fRoot = 0.5f / fRoot;
            ret.x = (m21 - m12) * fRoot;
            ret.y = (m02 - m20) * fRoot;
            ret.z = (m10 - m01) * fRoot;
        }
        else
        {
            int i = 0;
            if (m11 > m00)
                i = 1;
            if (m22 > At(i, i))
                i = 2;
            int j = s_iNext[i];
            int k = s_iNext[j];

            float fRoot = Mathf.Sqrt(At(i, i) - At(j, j) - At(k, k) + 1f);
            apkQuat[i] = 0.5f * fRoot;
            fRoot = 0.5f / fRoot;
            ret.w = (At(k, j) - At(j, k)) * fRoot;
            apkQuat[j] = (At(j, i) + At(i, j)) * fRoot;
            apkQuat[k] = (At(k, i) + At(i, k)) * fRoot;
            ret.x = apkQuat[0];
            ret.y = apkQuat[1];
            ret.z = apkQuat[2];
        }
    }
    // convert quaternion to matrix 
    //http://stackoverflow.com/questions/1996957/conversion-euler-to-matrix-and-matrix-to-euler
    internal void FromQuat(Quaternion q)
    {
        // Assumes q has unit length; the terms are doubled up front so each entry is one sum.
        // Example: 90 degrees about z, q = (0,0,0.7071,0.7071), gives m00 = 0, m01 = -1, m10 = 1,
        // m11 = 0, m22 = 1, turning x into y.
        float x = q.x;
        float y = q.y;
        float z = q.z;
        float w = q.w;
        float x2 = 2f * x;
        float y2 = 2f * y;
        float z2 = 2f * z;
        float xw = x2 * w;
        float yw = y2 * w;
        float zw = z2 * w;
        float xx = x2 * x;
        float xy = x2 * y;
        float xz = x2 * z;
        float yy = y2 * y;
        float yz = y2 * z;
        float zz = z2 * z;
        m00 = 1f - (yy + zz);
        m01 = xy - zw;
        m02 = xz + yw;
        m10 = xy + zw;
        m11 = 1f - (xx + zz);
        m12 = yz - xw;
        m20 = xz - yw;
        m21 = yz + xw;
        m22 = 1f - (xx + yy);
    }

    /// <summary>
    /// With every entry made absolute, each output component is a sum of non-negative terms. This
    /// gives the half extents of the axis-aligned box enclosing a box of half size v after this
    /// matrix; v should have no negative component.
    /// </summary>
    internal Vector3 transformAffine( Vector3 v)
    {
        return new Vector3(Mathf.Abs(m00) * v.x + Mathf.Abs(m01) * v.y + Mathf.Abs(m02) * v.z,
            Mathf.Abs(m10) * v.x + Mathf.Abs(m11) * v.y + Mathf.Abs(m12) * v.z,
            Mathf.Abs(m20) * v.x + Mathf.Abs(m21) * v.y + Mathf.Abs(m22) * v.z); ;

    }

    internal Vector3 transform(Vector3 v)
    {
        return new Vector3(
            m00 * v.x + m01 * v.y + m02 * v.z,
            m10 * v.x + m11 * v.y + m12 * v.z,
            m20 * v.x + m21 * v.y + m22 * v.z
            );
    }


    private bool floatEqual( float a , float b , float tolerance )
    {
        return Mathf.Abs(b - a) <= tolerance;
    }
    /// <summary>
    /// Squared lengths are compared with 1, so no square root is taken; the 0.0001 tolerance
    /// applies to the square.
    /// </summary>
    private bool hasScale()
    {

        // Check magnitude of column vectors (==local axes)
        var t = this.m00 * this.m00 + this.m10 * this.m10 + this.m20 * this.m20;
        if (!floatEqual(t, 1.0f, 0.0001f))
            return true;
        t = this.m01 * this.m01 + this.m11 * this.m11 + this.m21 * this.m21;
        if (!floatEqual(t, 1.0f, 0.0001f))
            return true;
        t = this.m02 * this.m02 + this.m12 * this.m12 + this.m22 * this.m22;
        if (!floatEqual(t, 1.0f, 0.0001f))
            return true;

        return false;
    }
        

    /// <summary>
    /// Throws for any column other than 0, 1 or 2.
    /// </summary>
    internal void SetColumn(int iCol, Vector3 vec)
    {
        if (iCol == 0)
        {
            m00 = vec.x;
            m10 = vec.y;
            m20 = vec.z;
        }
        else if (iCol == 1)
        {
            m01 = vec.x;
            m11 = vec.y;
            m21 = vec.z;
        }
        else if (iCol == 2)
        {
            m02 = vec.x;
            m12 = vec.y;
            m22 = vec.z;
        }
        else
        {
            throw new System.Exception("iCol over 2, iCol = " + iCol);
        }
    }

    /// <summary>
    /// The axes become columns, so transform maps (1,0,0) to xAxis.
    /// </summary>
    internal void FromAxes(Vector3 xAxis, Vector3 yAxis, Vector3 zAxis)
    {
        m00 = xAxis.x;
        m10 = xAxis.y;
        m20 = xAxis.z;

        m01 = yAxis.x;
        m11 = yAxis.y;
        m21 = yAxis.z;

        m02 = zAxis.x;
        m12 = zAxis.y;
        m22 = zAxis.z;
    }

    /// <summary>
    /// Returns this times rkMatrix, with this on the left; ref only avoids copying the argument,
    /// which is not changed.
    /// </summary>
    internal nMat3 Mul(ref nMat3 rkMatrix)
    {
        nMat3 kProd = new nMat3();
            for (int iRow = 0; iRow < 3; iRow++)
            {
                for (int iCol = 0; iCol < 3; iCol++)
                {
                    kProd.SetAt (iRow ,iCol, At(iRow, 0) * rkMatrix.At(0, iCol) +
                           At(iRow, 1) * rkMatrix.At(1, iCol) +
                           At(iRow, 2) * rkMatrix.At(2, iCol) );
                    
                }
            }
            return kProd;
    }

    internal Matrix4x4 mat4x4()
    {
        // Copies the 3x3 block and sets m33 to 1; the translation column and bottom row stay 0.
        return new Matrix4x4
        {
            m00 = this.At(0, 0),
            m01 = this.At(0, 1),
            m02 = this.At(0, 2),


            m10 = this.At(1, 0),
            m11 = this.At(1, 1),
            m12 = this.At(1, 2),


            m20 = this.At(2, 0),
            m21 = this.At(2, 1),
            m22 = this.At(2, 2),

            m33 = 1.0f
        };
    }
    internal bool Inverse(nMat3 rkInverse, float fTolerance) 
    {
        return true;
    }


    /// <summary>
    /// Cofactor expansion along the first row.
    /// </summary>
    float Determinant() {
        float fCofactor00 = m11 * m22 - m12 * m21;
        float fCofactor10 = m12 * m20 - m10 * m22;
        float fCofactor20 = m10 * m21 - m11 * m20;

        float fDet = m00 * fCofactor00 + m01 * fCofactor10 + m02 * fCofactor20;

        return fDet;
    }

    public float At( int a , int b )
    {
        if (a == 0)
        {
            if (b == 0) return this.m00;
            if (b == 1) return this.m01;
            if (b == 2) return this.m02;
            throw new System.Exception("Out of Mat3[" + a + "," + b + "]");
        }
        else if (a == 1)
        {
            if (b == 0) return this.m10;
            if (b == 1) return this.m11;
            if (b == 2) return this.m12;
            throw new System.Exception("Out of Mat3[" + a + "," + b + "]");
        }
        else if (a == 2)
        {
            if (b == 0) return this.m20;
            if (b == 1) return this.m21;
            if (b == 2) return this.m22;
            throw new System.Exception("Out of Mat3[" + a + "," + b + "]");
        }
        else throw new System.Exception("Out of Mat3[" + a + "," + b + "]");
    }

    /// <summary>
    /// Writes one entry and always returns 0.
    /// </summary>
    public float SetAt(int a , int b , float set )
    {
        if (a == 0)
        {
            if (b == 0) this.m00 = set;
            else if (b == 1) this.m01 = set;
            else if (b == 2) this.m02 = set;
            else throw new System.Exception("Out of Mat3[" + a + "," + b + "]");
        }
        else if (a == 1)
        {
            if (b == 0) this.m10 = set;
            else if (b == 1) this.m11 = set;
            else if (b == 2) this.m12 = set;
            else throw new System.Exception("Out of Mat3[" + a + "," + b + "]");
        }
        else if (a == 2)
        {
            if (b == 0) this.m20 = set;
            else if (b == 1) this.m21 = set;
            else if (b == 2) this.m22 = set;
            else throw new System.Exception("Out of Mat3[" + a + "," + b + "]");
        }
        else {
            throw new System.Exception("Out of Mat3[" + a + "," + b + "]");
        }
        return 0.0f;
    }
}
