/*
 * Builds a flat quad mesh centred on the origin, set slightly forward along z, with UVs spanning
 * the whole texture.
 */
using UnityEngine;

public static class hGenerate {
  internal static Mesh CreateMesh(float width, float height) {
    var mesh = new Mesh();
    mesh.name = "ScriptedMesh";

    // Width and height are half-extents, so width 1 gives a quad two units across.
    mesh.vertices = new[] {
      new Vector3(-width, -height, .01f),
      new Vector3(width, -height, .01f),
      new Vector3(width, height, .01f),
      new Vector3(-width, height, .01f)
    };

    mesh.uv = new[] {
      new Vector2(0, 0),
      new Vector2(1, 0),
      new Vector2(1, 1),
      new Vector2(0, 1)
    };

    // Two triangles share the diagonal from vertex 0 to vertex 2.
    mesh.triangles = new[] {0, 2, 1, 0, 3, 2};

    mesh.RecalculateNormals();
    return mesh;
  }
}
