/*
 * 2D distance helpers and a test for whether two segments cross, which writes the crossing point
 * through a ref argument.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public static class hVec2 {
  [MethodImpl( MethodImplOptions.AggressiveInlining )]
  public static float FastLen(ref Vector2 a, ref Vector2 b) {
    var xd = a.x - b.x;
    var yd = a.y - b.y;
    return (float) System.Math.Sqrt( xd*xd + yd*yd );
  }

  [MethodImpl( MethodImplOptions.AggressiveInlining )]
  public static float FastLen(float a_x, float a_y, float b_x, float b_y) {
    a_x = a_x - b_x;
    a_y = a_y - b_y;
    return (float) System.Math.Sqrt( a_x*a_x + a_y*a_y );
  }
  
  /// <summary>
  /// Each segment's ends must lie strictly on opposite sides of the other's line, judged by the
  /// sign of the cross product's z. A value under 0.001 in size counts as touching and returns
  /// false, as do parallel segments, and crossing is then left untouched. Example: (0,0)-(2,0)
  /// against (1,-1)-(1,1) gives z values 2 and -2, so crossing is (0,0) + (2,0)*2/4 = (1,0).
  /// </summary>
  public static bool AreSectionsCrossing(Vector2 v11, Vector2 v12, Vector2 v21, Vector2 v22, ref Vector2 crossing) {
    var v1 = (Vector3) (v12 - v11);
    var v2 = (Vector3) (v22 - v21);

    var v3 = Vector3.Cross( v1, v21 - v11 );
    var v4 = Vector3.Cross( v1, v22 - v11 );

    if (Sign( v3.z ) == Sign( v4.z ) || Mathf.Abs( v3.z ) < 0.001f || Mathf.Abs( v4.z ) < 0.001f)
      return false;

    v3 = Vector3.Cross( v2, v11 - v21 );
    v4 = Vector3.Cross( v2, v12 - v21 );
    if (Sign( v3.z ) == Sign( v4.z ) || Mathf.Abs( v3.z ) < 0.001f || Mathf.Abs( v4.z ) < 0.001f)
      return false;

    crossing.x = v11.x + v1.x*Mathf.Abs( v3.z )/Mathf.Abs( v4.z - v3.z );
    crossing.y = v11.y + v1.y*Mathf.Abs( v3.z )/Mathf.Abs( v4.z - v3.z );

    return true;
  }

  [MethodImpl( MethodImplOptions.AggressiveInlining )]
  public static bool Sign(float x) {
    return x >= 0;
  }
}
