/*
 * Builds and holds one AI route made of linked WayPoint graphs, either a race route walked from
 * start_id or a traffic or pedestrian network walked from every entry in traffic_ids.
 * GeneratedMesh turns that graph into one flat quad per link and uploads it to the object's
 * MeshFilter so the route can be seen in the editor or drawn on the minimap. Mesh building and
 * Init both walk the graph with depth-first recursion, using the shared WayPoint.flag field to
 * mark visited points. Because of that, each pass first clears flag on every point in
 * WayPoint.allWayPoints. In play mode Awake adds each route to the static trasses list, and
 * DestroySelf removes it again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class AI_Trassa : MonoBehaviour
{
	public enum Type
	{
		Race,
		Traffic,
		Pedestrian,
		Max
	}

	/// <summary>
	/// Builds and stores the route mesh. UpdateMesh counts the quads first, sizes the arrays, fills
	/// them with CreateFromTrassa, then uploads them. Calling the steps in any other order would
	/// index past the arrays.
	/// </summary>
	private class GeneratedMesh
	{
		private AI_Trassa use_trassa;

		private Color use_color;

		private int curVbOffset;

		private int curIbOffset;

		private Vector3[] vertices;

		private int[] triangles;

		private bool forMiniMap;

		private Mesh mesh;

		private Material mat;

		private int matForwardIndex;

		public void RenderInToMiniMap(CommandBuffer buff)
		{
			buff.DrawMesh(mesh, use_trassa.transform.localToWorldMatrix, mat, 0, matForwardIndex);
		}

		internal GeneratedMesh(AI_Trassa set_use_trassa, bool SetForMiniMap = false)
		{
			use_trassa = set_use_trassa;
			forMiniMap = SetForMiniMap;
			UpdateMesh();
		}

		internal void DestroySelf()
		{
			use_trassa = null;
			vertices = null;
			triangles = null;
		}

		private void AddVertex(Vector3 pos)
		{
			vertices[curVbOffset] = pos;
			curVbOffset++;
		}

		/// <summary>
		/// Writes one quad that joins two points. Each end is widened to both sides by dir times
		/// radius and lowered 0.1 on Y. For example, a from point at the origin with dir (1,0,0)
		/// and radius 2 gives the vertices (-2,-0.1,0) and (2,-0.1,0).
		/// </summary>
		private void AddLine(WayPoint from, WayPoint to)
		{
			Vector3 posW = from.GetPosW();
			Vector3 posW2 = to.GetPosW();
			Vector3 vector = from.dir * from.radius;
			Vector3 vector2 = to.dir * to.radius;
			// On the minimap both ends are set to the same height, so the strip lies flat.
			if (forMiniMap)
			{
				posW.y = (posW2.y = 0.5f);
			}
			Vector3 vector3 = new Vector3(0f, 0.1f, 0f);
			int num = curVbOffset;
			AddVertex(posW - vector - vector3);
			AddVertex(posW + vector - vector3);
			AddVertex(posW2 - vector2 - vector3);
			AddVertex(posW2 + vector2 - vector3);
			int num2 = curIbOffset;
			// The two triangles are (0,2,1) and (1,2,3), counted from the quad's first vertex.
			triangles[num2] = num;
			triangles[num2 + 1] = num + 2;
			triangles[num2 + 2] = num + 1;
			triangles[num2 + 3] = num + 1;
			triangles[num2 + 4] = num + 2;
			triangles[num2 + 5] = num + 3;
			curIbOffset += 6;
		}

		private void CreateFromTrassa()
		{
			if (!use_trassa)
			{
				return;
			}
			// CalcSizeVB leaves the flags set, so they are cleared again here. Without that,
			// UpLines would stop at the first point.
			curVbOffset = (curIbOffset = 0);
			for (int i = 0; i < WayPoint.allWayPoints.Count; i++)
			{
				WayPoint wayPoint = WayPoint.allWayPoints[i];
				if (wayPoint != null)
				{
					wayPoint.flag = 0;
				}
			}
			if (use_trassa.type == Type.Traffic || use_trassa.type == Type.Pedestrian)
			{
				for (int j = 0; j < use_trassa.traffic_ids.Count; j++)
				{
					WayPoint wayPoint2 = use_trassa.traffic_ids[j];
					if (wayPoint2 != null)
					{
						UpLines(wayPoint2);
					}
				}
			}
			else if (use_trassa.start_id != null)
			{
				UpLines(use_trassa.start_id);
			}
		}

		/// <summary>
		/// Depth-first walk. It adds a quad for every non-null link out of each point it has not
		/// visited yet. Points already visited end the recursion, so loops in the graph do not
		/// repeat forever.
		/// </summary>
		private void UpLines(WayPoint point)
		{
			if (point.flag == 1)
			{
				return;
			}
			point.flag = 1;
			for (int i = 0; i < point.connect_to.Count; i++)
			{
				WayPoint wayPoint = point.connect_to[i];
				if (wayPoint != null)
				{
					AddLine(point, wayPoint);
					UpLines(wayPoint);
				}
			}
		}

		/// <summary>
		/// A null point is the entry call. It clears the flags and then starts from the same roots
		/// CreateFromTrassa uses. Each later call reserves 4 vertices and 6 indices before the
		/// visited check, so every link UpLines walks has a slot. Slots that are never written stay
		/// at zero.
		/// </summary>
		private void CalcSizeVB(WayPoint point, ref int vbSize, ref int ibSize)
		{
			if (point == null)
			{
				for (int i = 0; i < WayPoint.allWayPoints.Count; i++)
				{
					WayPoint wayPoint = WayPoint.allWayPoints[i];
					if (wayPoint != null)
					{
						wayPoint.flag = 0;
					}
				}
				if (!use_trassa)
				{
					return;
				}
				if (use_trassa.type == Type.Traffic || use_trassa.type == Type.Pedestrian)
				{
					for (int j = 0; j < use_trassa.traffic_ids.Count; j++)
					{
						WayPoint point2 = use_trassa.traffic_ids[j];
						if (point2 != null)
						{
							CalcSizeVB(point2, ref vbSize, ref ibSize);
						}
					}
				}
				else if (use_trassa.start_id != null)
				{
					CalcSizeVB(use_trassa.start_id, ref vbSize, ref ibSize);
				}
				return;
			}
			vbSize += 4;
			ibSize += 6;
			if (point.flag == 1)
			{
				return;
			}
			point.flag = 1;
			for (int k = 0; k < point.connect_to.Count; k++)
			{
				WayPoint wayPoint = point.connect_to[k];
				if (wayPoint)
				{
					CalcSizeVB(wayPoint, ref vbSize, ref ibSize);
				}
			}
		}

		internal void UpdateMesh()
		{
			MeshFilter meshFilter = use_trassa.GetComponent<MeshFilter>();
			if (meshFilter == null)
			{
				meshFilter = use_trassa.gameObject.AddComponent<MeshFilter>();
			}
			MeshRenderer meshRenderer = use_trassa.GetComponent<MeshRenderer>();
			if (meshRenderer == null)
			{
				meshRenderer = use_trassa.gameObject.AddComponent<MeshRenderer>();
			}
			// Play mode and the editor use different route materials.
			meshRenderer.sharedMaterial = (Application.isPlaying ? Nuligine.me.materials.trassa : Nuligine.me.materials.trassa_in_editor);
			// When the renderer is disabled, for example by HideMeshInGame, no mesh is built
			// unless this instance is for the minimap.
			if (!meshRenderer.enabled && !forMiniMap)
			{
				return;
			}
			int vbSize = 0;
			int ibSize = 0;
			CalcSizeVB(null, ref vbSize, ref ibSize);
			vertices = new Vector3[vbSize];
			triangles = new int[ibSize];
			CreateFromTrassa();
			Transform transform = use_trassa.transform;
			// AddLine writes world positions. They are turned into the object's local space
			// because the mesh is drawn with the object's transform.
			for (int i = 0; i < vertices.Length; i++)
			{
				vertices[i] = transform.InverseTransformPoint(vertices[i]);
			}
			mesh = (meshFilter.sharedMesh = new Mesh());
			meshFilter.sharedMesh.name = "Generated";
			meshFilter.sharedMesh.vertices = vertices;
			meshFilter.sharedMesh.triangles = triangles;
			// The arrays have been copied into the Mesh, so they are released until the next
			// rebuild.
			triangles = null;
			vertices = null;
			mat = Nuligine.me.materials.trassa;
			if (!Application.isPlaying)
			{
				mat = Nuligine.me.materials.trassa_in_editor;
			}
			// The pass index is kept for the DrawMesh call in RenderInToMiniMap.
			matForwardIndex = mat.FindPass("FORWARD");
		}
	}

	/// <summary>
	/// Every route that woke in play mode. DestroySelf removes entries from it.
	/// </summary>
	internal static List<AI_Trassa> trasses = new List<AI_Trassa>();

	public Type type;

	public WayPoint start_id;

	public WayPoint finish_id;

	[Tooltip("Спрятать меш в самой игре")]
	public bool HideMeshInGame = true;

	public bool isDrawDebugBlocks;

	public int lap_count = 1;

	public List<WayPoint> traffic_ids = new List<WayPoint>();

	internal float all_dist;

	private GeneratedMesh show_map;

	internal AI_TrassaBlocks blocks;

	private float lastTimeUpMesh;

	private float lastApplyChange;

	internal ControlArray.Type spawnType;

	public bool notUpdateMesh;

	public void RenderInToMiniMap(CommandBuffer buff)
	{
		if (show_map != null)
		{
			show_map.RenderInToMiniMap(buff);
		}
	}

	/// <summary>
	/// Uses blocks without a null check, so Init must have run before this is called.
	/// </summary>
	public void DestroySelf()
	{
		start_id = (finish_id = null);
		traffic_ids.Clear();
		if (show_map != null)
		{
			show_map.DestroySelf();
		}
		show_map = null;
		trasses.Remove(this);
		blocks.DestroySelf();
		blocks = null;
		UnityEngine.Object.Destroy(base.gameObject);
	}

	private void Awake()
	{
		// Registration and spawn type are set only in play mode. Inside the editor, under
		// ExecuteInEditMode, this stays off.
		if (Application.isPlaying)
		{
			nHelp.AddIfNotExits(trasses, this);
			spawnType = ControlArray.Type.None;
			if (type == Type.Pedestrian)
			{
				spawnType = ControlArray.Type.Human;
			}
			if (type == Type.Traffic)
			{
				spawnType = ControlArray.Type.Car;
			}
			if (HideMeshInGame && GetComponent<MeshRenderer>())
			{
				GetComponent<MeshRenderer>().enabled = false;
			}
		}
	}

	internal bool isSprint()
	{
		// A sprint is a single-lap route whose start and finish are different points.
		return lap_count == 1 && start_id != finish_id;
	}

	public void Init()
	{
		blocks = new AI_TrassaBlocks();
		for (int i = 0; i < WayPoint.allWayPoints.Count; i++)
		{
			WayPoint wayPoint = WayPoint.allWayPoints[i];
			if (wayPoint)
			{
				// Clears the distance and the visited flag on every point before CalcDist runs
				// from the roots.
				wayPoint.dist = (wayPoint.flag = 0);
			}
		}
		if (type == Type.Traffic || type == Type.Pedestrian)
		{
			for (int j = 0; j < traffic_ids.Count; j++)
			{
				WayPoint wayPoint2 = traffic_ids[j];
				if (wayPoint2)
				{
					wayPoint2.CalcDist();
				}
			}
		}
		else if (start_id != null && finish_id != null)
		{
			start_id.CalcDist();
			// The total is read before start's distance is zeroed. So when start and finish are
			// the same point, all_dist keeps the value CalcDist left on it.
			all_dist = finish_id.dist;
			start_id.dist = 0f;
		}
		blocks.Init(this);
	}

	internal void ShowMeshForMiniMap()
	{
		base.gameObject.layer = LayerMask.NameToLayer("MiniMap");
		// Clearing HideMeshInGame after Awake does not turn the renderer back on. The minimap mesh
		// is still built, because forMiniMap skips the renderer check.
		HideMeshInGame = false;
		if (show_map == null)
		{
			show_map = new GeneratedMesh(this, SetForMiniMap: true);
		}
		show_map.UpdateMesh();
	}
}
