// Stand-in for UnityEngine's Mesh: vertex and index arrays kept as set, real bounds and normals.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] verts = new Vector3[0];
		Vector3[] norms = new Vector3[0];
		Vector4[] tans = new Vector4[0];
		Color[] cols = new Color[0];
		Vector2[] uvs = new Vector2[0];
		// Arrays are replaced, never changed in place, so a memberwise copy of a Mesh is a safe duplicate.
		int[][] subMeshes = { new int[0] };

		public Mesh() { }

		static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();

		public Vector3[] vertices { get => Copy(verts); set => verts = Copy(value); }
		public Vector3[] normals { get => Copy(norms); set => norms = Copy(value); }
		public Vector4[] tangents { get => Copy(tans); set => tans = Copy(value); }
		public Vector2[] uv { get => Copy(uvs); set => uvs = Copy(value); }
		public Color32[] colors32 { get => Array.ConvertAll(cols, c => (Color32)c); set => cols = value == null ? new Color[0] : Array.ConvertAll(value, c => (Color)c); }
		public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
		public Bounds bounds { get; set; }
		public int vertexCount => verts.Length;

		public int subMeshCount => subMeshes.Length;

		// All submeshes' indices, one after another; setting makes a single submesh (and recalculates bounds, as Unity does).
		public int[] triangles
		{
			get { var all = new List<int>(); foreach (var s in subMeshes) all.AddRange(s); return all.ToArray(); }
			// No index is checked against vertexCount here, while Unity rejects out-of-range
			// triangles with an error.
			set
			{
				subMeshes = new[] { Copy(value) };
				RecalculateBounds();
			}
		}
		public int[] GetTriangles(int submesh) => Copy(subMeshes[submesh]);
		public uint GetIndexCount(int submesh) => (uint)subMeshes[submesh].Length;
		// Sets one submesh's indices (adding submeshes up to it) and recalculates bounds.
		public void SetTriangles(List<int> triangles, int submesh)
		{
			var subs = (int[][])subMeshes.Clone();
			if (submesh >= subs.Length) Array.Resize(ref subs, submesh + 1);
			for (int i = 0; i < subs.Length; i++) subs[i] ??= new int[0];
			subs[submesh] = triangles.ToArray();
			subMeshes = subs;
			RecalculateBounds();
		}

		public void SetVertices(List<Vector3> inVertices) => verts = inVertices.ToArray();
		public void GetVertices(List<Vector3> vertices) { vertices.Clear(); vertices.AddRange(verts); }
		public void SetNormals(List<Vector3> inNormals) => norms = inNormals.ToArray();
		/// <summary>
		/// Channels other than 0 are dropped here, while Unity keeps up to eight UV sets.
		/// </summary>
		public void SetUVs(int channel, List<Vector2> inUVs) { if (channel == 0) uvs = inUVs.ToArray(); }
		public void SetColors(List<Color32> inColors) => cols = inColors.ConvertAll(c => (Color)c).ToArray();
		public void SetColors(List<Color> inColors) => cols = inColors.ToArray();
		public void GetColors(List<Color> colors) { colors.Clear(); colors.AddRange(cols); }

		public void Clear(bool keepVertexLayout = true)
		{
			verts = new Vector3[0];
			norms = new Vector3[0];
			tans = new Vector4[0];
			cols = new Color[0];
			uvs = new Vector2[0];
			subMeshes = new[] { new int[0] };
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
		public bool isReadable { get; private set; } = true;
		/// <summary>
		/// Only the flag changes, and the arrays stay readable, unlike Unity.
		/// </summary>
		public void UploadMeshData(bool markNoLongerReadable) { if (markNoLongerReadable) isReadable = false; }
	}
}
