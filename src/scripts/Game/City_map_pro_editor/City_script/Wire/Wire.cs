/*
 * Draws sagging wires between wire objects as a mesh, in the editor and in play mode. Each wire
 * holds anchor points and the ids of wires it connects to; a rebuild pairs its points by index
 * with each target found in the static wires list and appends two crossed ribbons per sag segment
 * to shared temporary buffers, then copies them into the wire's own mesh object, which play mode
 * pools. Targets not loaded yet are recorded in waitID, and loading a wire with that id rebuilds
 * the waiting wires. Save and load carry only the id and the connection ids.
 */
using System.Collections.Generic;
using System.IO;
using LiteNetLib.Utils;
using UnityEngine;

[ExecuteInEditMode]
public class Wire : MonoBehaviour, MapProData
{
	/// <summary>
	/// Mesh objects released in play mode, kept with renderers disabled so CreateMesh can reuse
	/// them.
	/// </summary>
	private static readonly List<MeshObj> free_meshses = new List<MeshObj>();
	/// <summary>
	/// vb, ib and uv are shared by all wires and cleared at the start of each RebuildMesh, so one
	/// mesh is built completely before another begins.
	/// </summary>
	private static List<UnityEngine.Vector3> vb
	{
		get { return Created.tempV3; }
	}
	private static List<int> ib
	{
		get { return Created.tempInt; }
	}
	private static List<UnityEngine.Vector2> uv
	{
		get { return Created.tempV2; }
	}

	static Quaternion RotateRight = Quaternion.Euler(0, 90, 0);
	public List<UnityEngine.Vector3> points = new List<UnityEngine.Vector3>();
	public List<Wire> connect_to = new List<Wire>();
	public int[] connect_to_ids = new int[0];
	public int id;
	static int created_mesh_obj_count;
	MeshObj obj_cache;
	class MeshObj
	{
		public GameObject go;
		public Mesh mesh;
		public LODGroup lod;
		public MeshRenderer mr;
	}

	#region save/load
	public byte[] SaveIt()
	{
		MemoryStream m = new MemoryStream();
		BinaryWriter w = new BinaryWriter(m);
		w.Write(id);
		// Format: id, count, then count ints; a null array is written as count 0.
		w.Write(connect_to_ids == null ? 0 : connect_to_ids.Length);
		if(connect_to_ids != null)
			foreach(int i in connect_to_ids)
				w.Write(i);
		return m.ToArray();
	}
	public void LoadIt(byte[] data)
	{
		BinaryReader m = new BinaryReader(new MemoryStream(data));
		id = m.ReadInt32();
		// The count is checked against the remaining bytes before taking an array, so a stream
		// with 12 bytes left allows at most 3 ids.
		int count = CheckIdCount(m.ReadInt32(), m.BaseStream.Length - m.BaseStream.Position);
		Created.IntsToCache(ref connect_to_ids);
		connect_to_ids = Created.TakeInts(count);
		for (int i = 0; connect_to_ids != null && i < connect_to_ids.Length; i++)
			connect_to_ids[i] = m.ReadInt32();
		// Removing then adding forces the wire to re-register and rebuild with the new ids, since
		// AddToArr does nothing when the state is unchanged.
		AddToArr(false);
		AddToArr(true);
		CheckWaitID();
		mEditorUtility.SetDirty(this);
	}
	public void LoadIt(NetDataReader reader)
	{
		id = reader.ReadInt32();
		int count = CheckIdCount(reader.ReadInt32(), reader.AvailableBytes);
		Created.IntsToCache(ref connect_to_ids);
		connect_to_ids = Created.TakeInts(count);
		for (int i = 0; connect_to_ids != null && i < connect_to_ids.Length; i++)
			connect_to_ids[i] = reader.ReadInt32();
		AddToArr(false);
		AddToArr(true);
		CheckWaitID();
		mEditorUtility.SetDirty(this);
	}
	private static int CheckIdCount(int count, long availableBytes)
	{
		// Rejects negative counts and counts needing more ints than the remaining bytes hold.
		if (count < 0 || count > availableBytes / sizeof(int))
			throw new InvalidDataException("Wire connection count out of range: " + count);
		return count;
	}
	/// <summary>
	/// Rebuilds every wire that was waiting for this id, then drops their entry.
	/// </summary>
	void CheckWaitID()
	{
		#region wait properties ids
		List<Wire> l = null;
		if (waitID.TryGetValue(id, out l))
		{
			waitID.Remove(id);
			for (int i = 0; i < l.Count; i++)
			{
				Wire w = l[i];
				if (w)
					w.RebuildMesh();
			}
			l.Clear();
		}
		#endregion
	}
	#endregion

	#region Unity events
	private void OnEnable()
	{
		AddToArr(true);
	}
	private void OnDisable()
	{
		AddToArr(false);
	}
	private void OnDestroy()
	{
		AddToArr(false);
		Created.IntsToCache(ref connect_to_ids);
	}
	#endregion

	void AddToArr(bool setAdd)
	{
		// In play mode with objects_dencity below 15 wires never register, so they get no mesh.
		if (setAdd && Application.isPlaying && Settings.objects_dencity < 15)
			setAdd = false;
		if (isAddedToArr == setAdd)
			return;
		isAddedToArr = setAdd;
		if (isAddedToArr)
		{
			wires.Add(this);
			RebuildMesh();
		}
		else
		{
			UnloadPreview();
			wires.RemoveFast(this);
		}
	}

	bool isAddedToArr;

	public void InitID()
	{
		if (MapProLoader.me)
			id = MapProLoader.me.nextID();
	}

	/// <summary>
	/// In play mode the mesh object goes to the pool with its renderer off; in the editor it is
	/// destroyed.
	/// </summary>
	void UnloadPreview()
	{
		if (obj_cache != null)
		{
			if (Application.isPlaying)
			{
				free_meshses.Add(obj_cache);

				if (obj_cache.mr)
					obj_cache.mr.enabled = false;
			}
			else
			{
				if (obj_cache.go)
					DestroyImmediate(obj_cache.go);
			}
		}
		obj_cache = null;
	}
	public void RebuildMesh()
	{
		if (!WireData.me)
			return;

		FixConnectTo();

		// Without connections any previous mesh is released.
		if (connect_to_ids == null || connect_to_ids.Length == 0)
		{
			UnloadPreview();
			return;
		}
		vb.Clear();
		ib.Clear();
		uv.Clear();
		UnityEngine.Matrix4x4 local2world_1 = transform.localToWorldMatrix;
		for (int i = 0; i < connect_to_ids.Length; i++)
		{
			int toId = connect_to_ids[i];

            Wire w = GetWireByID(toId);
            if (!w)
            {
				// The missing target is recorded so this wire rebuilds when a wire with that id
				// loads.
				waitID.Add(toId, this);
				continue;
			}
			UnityEngine.Matrix4x4 local2world_2 = w.transform.localToWorldMatrix;

			// Points are paired by index, so the shorter list sets how many lines are drawn.
			for (int ip = 0; ip < points.Count && ip < w.points.Count; ip++)
			{
				Vector3 a = local2world_1.MultiplyPoint(points[ip]), b = local2world_2.MultiplyPoint(w.points[ip]);
				AddLine(a, b);
			}
		}

		if (vb.isEmpty())
		{
			UnloadPreview();
			return;
		}
		if (obj_cache == null)
			CreateMesh();

		obj_cache.mesh.Clear();
		obj_cache.mesh.SetVertices(vb);
		obj_cache.mesh.SetUVs(0, uv);
		obj_cache.mesh.SetTriangles(ib, 0);
		// Normals are computed only outside play mode.
		if (!Application.isPlaying)
			obj_cache.mesh.RecalculateNormals();
		obj_cache.mesh.RecalculateBounds();
		obj_cache.lod.RecalculateBounds();

	}
	void CreateMesh()
	{
		// Pooling only applies in play mode; editor objects are hidden and not saved with the
		// scene.
		if (!free_meshses.isEmpty() && Application.isPlaying)
		{
			obj_cache = free_meshses.Last_NoAlloc();
			free_meshses.RemoveAt(free_meshses.Count - 1);
			obj_cache.mr.enabled = true;
		}
		else
		{

			obj_cache = new MeshObj();
			obj_cache.go = new GameObject("Preview, " + (++created_mesh_obj_count));
			obj_cache.go.transform.SetParent(Created.me.Wires);
			obj_cache.go.layer = LayerMask.NameToLayer("Ignore Raycast");
			obj_cache.go.hideFlags = Application.isPlaying ? HideFlags.None : HideFlags.HideAndDontSave;
			obj_cache.mesh = new Mesh();
			obj_cache.mesh.MarkDynamic();
			obj_cache.mesh.name = "Wire temp mesh";
			obj_cache.go.AddComponent<MeshFilter>().sharedMesh = obj_cache.mesh;
			MeshRenderer mr = obj_cache.mr = obj_cache.go.AddComponent<MeshRenderer>();
			mr.sharedMaterial = WireData.me.Material;
			mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			mr.motionVectorGenerationMode = MotionVectorGenerationMode.Camera;
			mr.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
			LODGroup lod = obj_cache.lod = obj_cache.go.AddComponent<LODGroup>();
			// A single LOD culls the wire once it takes less than a tenth of the screen height.
			lod.SetLODs(new LOD[] { new LOD(.1f, new UnityEngine.Renderer[] { mr }) });
		}
	}

	public static List<Wire> wires = new List<Wire>();

	/// <summary>
	/// Linear scan over registered wires only; unregistered ones read as missing.
	/// </summary>
	Wire GetWireByID(int toId)
	{
		for (int i = 0; i < wires.Count; i++)
		{
			Wire w = wires[i];
			if (w.id == toId)
				return w;
		}
		return null;
	}
	/// <summary>
	/// Fills ids from the connect_to references only when there are no ids yet.
	/// </summary>
	void FixConnectTo()
	{
		if (connect_to_ids == null || connect_to_ids.Length == 0)
		{
			if (connect_to_ids == null)
				connect_to_ids = new int[0];
			foreach (Wire w in connect_to)
				if (w)
					connect_to_ids = connect_to_ids.Add_AndReturnBack(w.id);
		}
	}

	void AddLine(UnityEngine.Vector3 a, UnityEngine.Vector3 b)
    {
		#region calc vertices
		Vector3 dir = b - a;
		Vector3 dirR = dir.normalized;
		float dist = dir.magnitude;
		if (dist < .01f)
			return;
		// At least 2 steps; a 10-unit span with segDist 1.3 gets 7 steps and 8 points.
		int steps = (int)(dist / WireData.me.segDist);
		if (steps < 2)
			steps = 2;
		Vector3 dirDist = dir / steps;
		Vector3 curPos = a;
		List<UnityEngine.Vector3> points = Created.tempV3_2;
		points.Clear();
		for (int i = 0; i <= steps; i++)
		{
			// dit is the distance to the nearer end over the length, 0 at both ends and 0.5 at mid
			// span; each point moves vertically by curve(dit) times mulValue times the length,
			// upward when the curve value is positive, so with mulValue 0.16 a 10-unit span moves
			// by 1.6 times the curve value at its middle.
			float dit = UnityEngine.Mathf.Min((curPos - a).magnitude, (curPos - b).magnitude) / dist;
			points.Add((curPos - new UnityEngine.Vector3(0, WireData.me.curve.Evaluate(dit) * -WireData.me.mulValue * dist)));
			curPos += dirDist;
		}
        #endregion
        #region calc triangles

        // Two ribbons 0.08 wide, one offset vertically and one sideways, keep the wire visible
        // from above and from the side.
        float r = 0.04f;
		Vector3 offset = RotateRight * dirR * r;
		Vector3 offsetUp = UnityEngine.Vector3.up * r;
		for (int i = 1; i < points.Count; i++)
		{
			DrawLine(points[i - 1], points[i], offsetUp);
			DrawLine(points[i - 1], points[i], offset);
		}
		#endregion
	}
	/// <summary>
	/// Emits one quad as two triangles, each added in both windings so it shows from either side;
	/// corners are duplicated rather than shared.
	/// </summary>
	void DrawLine(UnityEngine.Vector3 a, UnityEngine.Vector3 b, UnityEngine.Vector3 offset)
	{
		Vector3 offsetA = offset, offsetB = offset;
		int vi = vb.Count;

		vb.Add(a - offsetA);
		uv.Add(new Vector2(0, 0));
		vb.Add(a + offsetA);
		uv.Add(new Vector2(0, 1));
		vb.Add(b + offsetB);
		uv.Add(new Vector2(1, 1));
		ib.Add(vi);
		ib.Add(vi + 1);
		ib.Add(vi + 2);
		ib.Add(vi);
		ib.Add(vi + 2);
		ib.Add(vi + 1);

		vb.Add(b + offsetB);
		uv.Add(new Vector2(1, 1));
		vb.Add(b - offsetB);
		uv.Add(new Vector2(1, 0));
		vb.Add(a - offsetA);
		uv.Add(new Vector2(0, 0));
		ib.Add(vi + 3);
		ib.Add(vi + 4);
		ib.Add(vi + 5);
		ib.Add(vi + 3);
		ib.Add(vi + 5);
		ib.Add(vi + 4);
    }
    #region waitID
    /// <summary>
    /// Maps a missing target id to the wires waiting for it.
    /// </summary>
    static MultiValueDictionary<int, Wire> waitID = new MultiValueDictionary<int, Wire>();
	public static bool wasScriptLoaded;
    #endregion
}
