// Stand-in for UnityEngine's Renderer family (MeshRenderer, SkinnedMeshRenderer, LineRenderer, SpriteRenderer) and MeshFilter: value holders, no drawing.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] mats = new Material[0];
		Dictionary<int, object> block;

		public bool enabled { get; set; } = true;
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public bool receiveShadows { get; set; } = true;
		public int sortingOrder { get; set; }
		public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
		public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
		public MotionVectorGenerationMode motionVectorGenerationMode { get; set; }

		public Material[] sharedMaterials { get => (Material[])mats.Clone(); set => mats = value == null ? new Material[0] : (Material[])value.Clone(); }
		public void GetSharedMaterials(List<Material> m) { m.Clear(); m.AddRange(mats); }
		public void GetMaterials(List<Material> m) { m.Clear(); m.AddRange(materials); }
		public Material sharedMaterial
		{
			get => mats.Length > 0 ? mats[0] : null;
			set { if (mats.Length == 0) mats = new Material[1]; mats[0] = value; }
		}
		// As Unity: the first read makes this renderer its own copy of the shared material.
		public Material material { get => Own(0); set => sharedMaterial = value; }
		public Material[] materials { get { for (int i = 0; i < mats.Length; i++) Own(i); return sharedMaterials; } }
		Material Own(int i)
		{
			if (i >= mats.Length || mats[i] == null) return null;
			if (mats[i].owner != this) mats[i] = new Material(mats[i]) { name = mats[i].name + " (Instance)", owner = this };
			return mats[i];
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties) => block = properties == null ? null : new Dictionary<int, object>(properties.values);
		public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.values = block == null ? new Dictionary<int, object>() : new Dictionary<int, object>(block);

		internal virtual Mesh BoundsMesh => null;
		// The mesh's bounds carried into world space by the transform (a point at the position when there is no mesh).
		internal Bounds WorldBounds() => GeometryUtility.TransformBounds(transform.localToWorldMatrix, BoundsMesh != null ? BoundsMesh.bounds : default);
		public Bounds bounds => WorldBounds();

		// Seen when enabled, active and inside some enabled camera's view.
		public bool isVisible
		{
			get
			{
				if (!enabled || !gameObject.activeInHierarchy) return false;
				Bounds b = WorldBounds();
				// Unity sets isVisible from actual rendering, including shadow passes and scene
				// view cameras; this stub only tests the bounds against each camera's frustum.
				foreach (var cam in Camera.allCameras)
					if (GeometryUtility.TestPlanesAABB(GeometryUtility.CalculateFrustumPlanes(cam), b)) return true;
				return false;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
		public Mesh additionalVertexStreams { get; set; }
		internal override Mesh BoundsMesh => GetComponent<MeshFilter>()?.sharedMesh;
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
		public Transform[] bones { get; set; } = new Transform[0];
		public Transform rootBone { get; set; }
		public SkinQuality quality { get; set; }
		public bool skinnedMotionVectors { get; set; } = true;
		internal override Mesh BoundsMesh => sharedMesh;
	}

	public sealed class MeshFilter : Component
	{
		Mesh own;
		public Mesh sharedMesh { get; set; }
		// As Unity: reading `mesh` makes this filter its own copy of the shared mesh.
		public Mesh mesh
		{
			get
			{
				if (sharedMesh != null && !ReferenceEquals(sharedMesh, own))
				{
					own = Instantiate(sharedMesh);
					own.name = sharedMesh.name + " Instance";
					sharedMesh = own;
				}
				return sharedMesh;
			}
			set => sharedMesh = own = value;
		}
	}

	/// <summary>
	/// LineRenderer, like SpriteRenderer, keeps the base null BoundsMesh, so its bounds is a point
	/// at the transform position and isVisible ignores the line's points, whereas Unity bounds the
	/// drawn geometry.
	/// </summary>
	public sealed class LineRenderer : Renderer
	{
		Vector3[] points = new Vector3[0];
		public int positionCount { get => points.Length; set => Array.Resize(ref points, Math.Max(0, value)); }
		public void SetPositions(Vector3[] positions) { positionCount = positions.Length; positions.CopyTo(points, 0); }
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Color color { get; set; } = Color.white;
	}
}
