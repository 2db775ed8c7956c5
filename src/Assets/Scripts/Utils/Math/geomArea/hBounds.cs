/*
 * Extension methods giving the eight corners of a Bounds by index, either singly or filled into an
 * array.
 */
using System;
using UnityEngine;

public static class hBounds {
  //
  // Summary:
  //     ///
  //     A selected corner of this bounding box.
  //     ///
  public static Vector3 GetCornerPoint(this Bounds b, int index) {
    var min = b.min;
    var max = b.max;
    // Index 0 is min and 4 is max; 0 to 3 lie at min y and 4 to 7 at max y, and any other index
    // throws.
    switch (index) {
      case 0: return min;
      case 1: return new Vector3(min.x, min.y, max.z);
      case 2: return new Vector3(max.x, min.y, min.z);
      case 3: return new Vector3(max.x, min.y, max.z);
      case 4: return max;
      case 5: return new Vector3(min.x, max.y, min.z);
      case 6: return new Vector3(max.x, max.y, min.z);
      case 7: return new Vector3(min.x, max.y, max.z);
      default:
        throw new Exception($"Over index(max 7), cur {index}");
    }
  }

  public static Vector3[] GetCorners(this Bounds b) {
    var arr = new Vector3[8];
    for (var i = 0; i < arr.Length; i++)
      arr[i] = GetCornerPoint(b, i);

    return arr;
  }

  /// <summary>
  /// Fills arr.Length corners, so an array longer than eight throws at index 8.
  /// </summary>
  public static void GetCorners(this Bounds b, Vector3[] arr) {
    for (var i = 0; i < arr.Length; i++)
      arr[i] = GetCornerPoint(b, i);
  }
}
