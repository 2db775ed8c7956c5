/*
 * Holds one decal's geometry and the Unity Mesh built from it. The geometry is either a flat flag
 * with a distance, which uses the shared quad, or arrays of vertices, normals, UVs, colors and
 * indices. SaveIt writes the layout that both LoadIt overloads read. The binary reader fills a
 * mesh directly, while the network reader fills the arrays and calls CreateMeshFromPaked. SetMesh
 * destroys whichever mesh was held before it is replaced.
 */
using UnityEngine;
using System.IO;
using System;
using LiteNetLib.Utils;

[Serializable]
public struct DecalMesh
{
    /// <summary>
    /// Not serialized, so after deserialization it is rebuilt from the arrays through
    /// GetMeshForRender or CreateMeshFromPaked.
    /// </summary>
    [NonSerialized]
    public Mesh mesh;
    public bool isFlat;
    public float flatDist;

    public int[] triangles;
    public Vector3[] vertexes;
    public Vector3[] normals;
    public Color32[] colors;
    public Vector2[] texCoords;

    static int totalMeshCount;

    //Подчищает для загрузки нового уровня или выхода в начальное меню.
    internal void CleanUp()
    {
        vertexes = null;
        normals = null;
        texCoords = null;
        colors = null;
        triangles = null;
        SetMesh(null);
    }

    /// <summary>
    /// Layout: bool isFlat, flatDist only when flat, then the vertex count followed by all
    /// positions, normals, UVs and colors, then the index count and the indices; a count of 0
    /// stands for no geometry. A readable mesh refreshes the arrays first. The loaders read exactly
    /// vertex-count normals, UVs and colors.
    /// </summary>
    public void SaveIt(BinaryWriter writer, Decal decal)
    {
        writer.Bool(isFlat);
            if (isFlat) writer.Float(flatDist);
        else if (mesh && mesh.isReadable)
        {
            vertexes = mesh.vertices;
            normals = mesh.normals;
            colors = mesh.colors32;
            texCoords = mesh.uv;
            triangles = mesh.GetTriangles(0);
        }
        if (!isFlat && vertexes != null && triangles != null && vertexes.Length != 0 && triangles.Length != 0)
        {
            writer.Write(vertexes.Length);
            foreach (Vector3 v3 in vertexes) writer.Vec3(v3);
            foreach (Vector3 v3 in normals) writer.Vec3(v3);
            foreach (Vector2 v2 in texCoords) writer.Vec2(v2);
            foreach (Color32 c in colors) writer.Color32(c);
            writer.Int(triangles.Length);
            foreach (int i in triangles) writer.Int(i);
        }
        else writer.Write(0);
    }

    public void LoadIt(BinaryReader reader, Decal decal)
    {
        isFlat = reader.Bool();
        // Only map versions 5 and 6 carry an opacity byte after the flag.
        if (MapPro.curLoadingVersion >= 5
            && MapPro.curLoadingVersion < 7)
            decal.Opacity = reader.Float01_byte();

        if (isFlat)
        {
            flatDist = reader.ReadSingle();
            CreateMeshFromPaked();
        }
        else
        {
            // For example, 4 vertices and 6 indices read 4 positions, 4 normals, 4 UVs and 4
            // colors, then 6 indices, all through shared Created temp lists.
            int vb_cnt = reader.ReadInt32();
            if (vb_cnt > 0)
            {
                //Вершинки
                Mesh m = NeedNewMesh(vb_cnt, 0);
                // Set before filling, so any old mesh is destroyed and the following calls fill
                // the new one.
                SetMesh(m);
                var vertices = Created.tempV3;
                vertices.Clear();
                for (int i = 0; i < vb_cnt; i++) vertices.Add(reader.Vec3());
                mesh.SetVertices(vertices);
                vertices.Clear();
                for (int i = 0; i < vb_cnt; i++) vertices.Add(reader.Vec3());
                mesh.SetNormals(vertices);
                var uvs = Created.tempV2;
                uvs.Clear();
                for (int i = 0; i < vb_cnt; i++) uvs.Add(reader.Vec2());
                mesh.SetUVs(0, uvs);
                Created.tempColor.Clear();
                for (int i = 0; i < vb_cnt; i++) Created.tempColor.Add(reader.Color32());
                mesh.SetColors(Created.tempColor);

                //Триугольники
                int ib_len = reader.ReadInt32();
                Created.tempInt.Clear();
                for (int i = 0; i < ib_len; i++) Created.tempInt.Add(reader.Int());
                mesh.SetTriangles(Created.tempInt, 0);

                // Tangents need positions, normals, UVs and triangles to be set first; after
                // UploadMeshData(true) the data is no longer readable from script.
                nHelp.CalculateTangents(mesh);
                mesh.UploadMeshData(true);
            }
            else CreateMeshFromPaked();
        }
    }

    /// <summary>
    /// Counts are checked against the remaining bytes before arrays are allocated, and an
    /// InvalidDataException is thrown otherwise. The mesh is built at the end in every case, flat
    /// included.
    /// </summary>
    public void LoadIt(NetDataReader reader, Decal decal)
    {
        isFlat = reader.Bool();
        if (MapPro.curLoadingVersion >= 5
            && MapPro.curLoadingVersion < 7)
            decal.Opacity = reader.Float01_byte();

        if (isFlat) flatDist = reader.GetFloat();
        else
        {
            int vb_cnt = reader.ReadInt32();
            if (vb_cnt > 0)
            {
                // A corrupt count larger than the bytes left is rejected before any arrays of that
                // size are allocated.
                if (vb_cnt > reader.AvailableBytes)
                    throw new InvalidDataException("Decal vertex count exceeds packet data");
                //Вершинки
                vertexes = new Vector3[vb_cnt];
                for (int i = 0; i < vb_cnt; i++) reader.Vec3(ref vertexes[i]);
                normals = new Vector3[vb_cnt];
                for (int i = 0; i < vb_cnt; i++) reader.Vec3(ref normals[i]);
                texCoords = new Vector2[vb_cnt];
                for (int i = 0; i < vb_cnt; i++) reader.Vec2(ref texCoords[i]);
                colors = new Color32[vb_cnt];
                for (int i = 0; i < vb_cnt; i++) reader.Color32(ref colors[i]);

                //Триугольники
                int ib_len = reader.ReadInt32();
                if (ib_len < 0 || ib_len > reader.AvailableBytes)
                    throw new InvalidDataException("Decal index count exceeds packet data");
                triangles = new int[ib_len];
                for (int i = 0; i < ib_len; i++) triangles[i] = reader.ReadInt32();
            }
        }
        CreateMeshFromPaked();
    }

    /// <summary>
    /// Returns null without touching mesh when decals are disabled. Vertices are assigned before
    /// triangles because indices must refer to existing vertices.
    /// </summary>
    internal Mesh CreateMeshFromPaked()
    {
        if (!Decal.canUseDecals) return null;
            if (isFlat) SetMesh(DecalRendererSystem.GetPlaneMesh());
        else if (vertexes == null || vertexes.Length == 0 || triangles == null || triangles.Length == 0) SetMesh(null);
        else
        {
            var m = NeedNewMesh(vertexes.Length, triangles.Length);
            SetMesh(m);
            if (mesh)
            {
                mesh.vertices = vertexes;
                mesh.normals = normals;
                mesh.triangles = triangles;
                mesh.uv = texCoords;
                mesh.colors32 = colors;
                mesh.RecalculateBounds();
                nHelp.CalculateTangents(mesh);
                // Only play mode drops the CPU copy, so in the editor the mesh stays readable for
                // SaveIt.
                if (Application.isPlaying) mesh.UploadMeshData(true);
            }
        }
        return mesh;
    }

    private Mesh NeedNewMesh(int vb_len, int ib_len)
    {
        var m = new Mesh();
        // Only development builds give the mesh a name.
        if (Debug.isDebugBuild) m.name = "Mesh For Decals";
        return m;
    }

    public void SetMesh(Mesh setMesh)
    {
        // Setting the same reference is a no-op, so the current mesh is never destroyed by
        // re-setting it.
        if (mesh == setMesh) return;
        if (mesh != null)
        {
            // DestroyImmediate is used in the editor because deferred Destroy is not allowed in
            // edit mode.
            if (Application.isEditor) UnityEngine.Object.DestroyImmediate(mesh);
            else UnityEngine.Object.Destroy(mesh);
        }
        mesh = setMesh;
    }

    public Mesh GetMeshForRender()
    {
        // Rebuilds the mesh when it is missing or destroyed, and can still return null.
        if (!mesh) return CreateMeshFromPaked();
        return mesh;
    }
}
