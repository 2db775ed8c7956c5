// Stand-in for UnityEngine's Mesh and BoneWeight: vertex and index arrays kept as set, real bounds and normals.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public struct BoneWeight
	{
		public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
		public float weight0, weight1, weight2, weight3;
	}

	public sealed class Mesh : Object
	{
		Vector3[] verts = new Vector3[0];
		Vector3[] norms = new Vector3[0];
		Vector4[] tans = new Vector4[0];
		Color32[] cols = new Color32[0];
		// Arrays are replaced, never changed in place, so a memberwise copy of a Mesh is a safe duplicate.
		Vector2[][] uvs = { new Vector2[0], new Vector2[0], new Vector2[0], new Vector2[0] };
		int[][] subMeshes = { new int[0] };

		public Mesh() { }

		static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();

		public Vector3[] vertices { get => Copy(verts); set => verts = Copy(value); }
		public Vector3[] normals { get => Copy(norms); set => norms = Copy(value); }
		public Vector4[] tangents { get => Copy(tans); set => tans = Copy(value); }
		public Vector2[] uv { get => Copy(uvs[0]); set => SetUV(0, Copy(value)); }
		public Vector2[] uv2 { get => Copy(uvs[1]); set => SetUV(1, Copy(value)); }
		public Vector2[] uv3 { get => Copy(uvs[2]); set => SetUV(2, Copy(value)); }
		public Vector2[] uv4 { get => Copy(uvs[3]); set => SetUV(3, Copy(value)); }
		void SetUV(int channel, Vector2[] value)
		{
			uvs = (Vector2[][])uvs.Clone();
			uvs[channel] = value;
		}
		public Color32[] colors32 { get => Copy(cols); set => cols = Copy(value); }
		public Color[] colors { get => Array.ConvertAll(cols, c => (Color)c); set => cols = value == null ? new Color32[0] : Array.ConvertAll(value, c => (Color32)c); }
		public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
		public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
		public Bounds bounds { get; set; }
		public int vertexCount => verts.Length;
		public IndexFormat indexFormat { get; set; }
		public bool isReadable => true;

		public int subMeshCount
		{
			get => subMeshes.Length;
			set
			{
				int old = subMeshes.Length;
				Array.Resize(ref subMeshes, Math.Max(1, value));
				for (int i = old; i < subMeshes.Length; i++) subMeshes[i] = new int[0];
			}
		}

		// All submeshes' indices, one after another; setting makes a single submesh (and recalculates bounds, as Unity does).
		public int[] triangles
		{
			get { var all = new List<int>(); foreach (var s in subMeshes) all.AddRange(s); return all.ToArray(); }
			set
			{
				subMeshes = new[] { Copy(value) };
				RecalculateBounds();
			}
		}
		public int[] GetTriangles(int submesh) => Copy(subMeshes[submesh]);
		public int[] GetIndices(int submesh) => GetTriangles(submesh);
		public uint GetIndexCount(int submesh) => (uint)subMeshes[submesh].Length;
		public void SetTriangles(int[] triangles, int submesh) => SetTriangles(triangles, submesh, true);
		public void SetTriangles(int[] triangles, int submesh, bool calculateBounds)
		{
			var subs = (int[][])subMeshes.Clone();
			if (submesh >= subs.Length) Array.Resize(ref subs, submesh + 1);
			for (int i = 0; i < subs.Length; i++) subs[i] ??= new int[0];
			subs[submesh] = Copy(triangles);
			subMeshes = subs;
			if (calculateBounds) RecalculateBounds();
		}
		public void SetTriangles(List<int> triangles, int submesh) => SetTriangles(triangles.ToArray(), submesh, true);
		public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds) => SetTriangles(triangles.ToArray(), submesh, calculateBounds);

		public void SetVertices(List<Vector3> inVertices) => verts = inVertices.ToArray();
		public void GetVertices(List<Vector3> vertices) { vertices.Clear(); vertices.AddRange(verts); }
		public void SetNormals(List<Vector3> inNormals) => norms = inNormals.ToArray();
		public void GetNormals(List<Vector3> normals) { normals.Clear(); normals.AddRange(norms); }
		public void SetUVs(int channel, List<Vector2> inUVs) => SetUV(channel, inUVs.ToArray());
		public void GetUVs(int channel, List<Vector2> outUVs) { outUVs.Clear(); outUVs.AddRange(uvs[channel]); }
		public void SetColors(List<Color32> inColors) => cols = inColors.ToArray();
		public void SetColors(List<Color> inColors) => cols = inColors.ConvertAll(c => (Color32)c).ToArray();
		public void GetColors(List<Color32> colors) { colors.Clear(); colors.AddRange(cols); }
		public void GetColors(List<Color> colors) { colors.Clear(); foreach (var c in cols) colors.Add(c); }

		public void Clear() => Clear(true);
		public void Clear(bool keepVertexLayout)
		{
			verts = new Vector3[0];
			norms = new Vector3[0];
			tans = new Vector4[0];
			cols = new Color32[0];
			uvs = new[] { new Vector2[0], new Vector2[0], new Vector2[0], new Vector2[0] };
			subMeshes = new[] { new int[0] };
			boneWeights = new BoneWeight[0];
			bounds = default;
		}

		public void RecalculateBounds()
		{
			if (verts.Length == 0) { bounds = default; return; }
			Vector3 min = verts[0], max = verts[0];
			foreach (var v in verts)
			{
				min = Vector3.Min(min, v);
				max = Vector3.Max(max, v);
			}
			bounds = new Bounds((min + max) * 0.5f, max - min);
		}

		// Each vertex gets the normalised sum of its triangles' (area-weighted) face normals.
		public void RecalculateNormals()
		{
			var n = new Vector3[verts.Length];
			foreach (var tris in subMeshes)
				for (int i = 0; i + 2 < tris.Length; i += 3)
				{
					int a = tris[i], b = tris[i + 1], c = tris[i + 2];
					Vector3 face = Vector3.Cross(verts[b] - verts[a], verts[c] - verts[a]);
					n[a] += face;
					n[b] += face;
					n[c] += face;
				}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			norms = n;
		}

		public void MarkDynamic() { }
		public void UploadMeshData(bool markNoLongerReadable) { }
	}
}
