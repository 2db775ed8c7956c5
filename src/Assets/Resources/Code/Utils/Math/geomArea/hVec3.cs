/*
 * Vector3 helpers, mostly taking arguments by ref and marked for inlining: per-axis clamping,
 * in-place minimum and maximum accumulation, distance, length and dot product.
 */
using UnityEngine;
using System.Runtime.CompilerServices;

public static class hVec3 {
  public static Vector3 down = Vector3.down;
  public static Vector3 up = Vector3.up;
  public static Vector3 zero = Vector3.zero;

  /// <summary>
  /// Per-axis minimum of t and of: t (5,1,3) with of (2,2,2) gives (2,1,2).
  /// </summary>
  [MethodImpl( MethodImplOptions.AggressiveInlining )]
  public static Vector3 GetMax(this Vector3 t, ref Vector3 of) {
    var ret = new Vector3( t.x, t.y, t.z );
    if (ret.x > of.x) ret.x = of.x;
    if (ret.y > of.y) ret.y = of.y;
    if (ret.z > of.z) ret.z = of.z;
    return ret;
  }

  /// <summary>
  /// Per-axis maximum of t and of: t (5,1,3) with of (2,2,2) gives (5,2,3).
  /// </summary>
  [MethodImpl( MethodImplOptions.AggressiveInlining )]
  public static Vector3 GetMin(this Vector3 t, ref Vector3 of) {
    var ret = new Vector3( t.x, t.y, t.z );
    if (ret.x < of.x) ret.x = of.x;
    if (ret.y < of.y) ret.y = of.y;
    if (ret.z < of.z) ret.z = of.z;
    return ret;
  }

  /// <summary>
  /// Lowers this_vec in place to the per-axis minimum with cmp; fed every point of a set, it ends
  /// at the bounding minimum corner.
  /// </summary>
  [MethodImpl( MethodImplOptions.AggressiveInlining )]
  public static void makeFloor(ref Vector3 this_vec, ref Vector3 cmp) {
    if (cmp.x < this_vec.x) this_vec.x = cmp.x;
    if (cmp.y < this_vec.y) this_vec.y = cmp.y;
    if (cmp.z < this_vec.z) this_vec.z = cmp.z;
  }

  /// <summary>
  /// Raises this_vec in place to the per-axis maximum with cmp, the counterpart that ends at the
  /// bounding maximum corner.
  /// </summary>
  [MethodImpl( MethodImplOptions.AggressiveInlining )]
  public static void makeCeil(ref Vector3 this_vec, ref Vector3 cmp) {
    if (cmp.x > this_vec.x) this_vec.x = cmp.x;
    if (cmp.y > this_vec.y) this_vec.y = cmp.y;
    if (cmp.z > this_vec.z) this_vec.z = cmp.z;
  }

  /// <summary>
  /// Distance between the two points, computed in double precision and then cast to float.
  /// </summary>
  [MethodImpl( MethodImplOptions.AggressiveInlining )]
  public static float FastLen(ref Vector3 vec, ref Vector3 b) {
    var x = vec.x - b.x;
    var y = vec.y - b.y;
    var z = vec.z - b.z;
    return (float) System.Math.Sqrt( x*x + y*y + z*z );
  }

  [MethodImpl( MethodImplOptions.AggressiveInlining )]
  public static float FastLen(ref Vector3 vec) {
    var x = vec.x;
    var y = vec.y;
    var z = vec.z;
    return (float) System.Math.Sqrt( x*x + y*y + z*z );
  }


  [MethodImpl( MethodImplOptions.AggressiveInlining )]
  public static float Dot(ref Vector3 a, ref Vector3 b) {
    return a.x*b.x + a.y*b.y + a.z*b.z;
  }
}
