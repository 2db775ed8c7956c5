// Stand-in for UnityEngine's Light, Flare, LensFlare, Projector, ReflectionProbe, LODGroup and LOD: value holders, nothing lit or drawn.
namespace UnityEngine
{
	public sealed class Light : Behaviour
	{
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
		public Flare flare { get; set; }
	}

	public sealed class Flare : Object { }

	public sealed class LensFlare : Behaviour
	{
		public float brightness { get; set; } = 1f;
	}

	public sealed class Projector : Behaviour
	{
		public Material material { get; set; }
		public float nearClipPlane { get; set; } = 0.1f;
		public float farClipPlane { get; set; } = 100f;
		public float aspectRatio { get; set; } = 1f;
		public float orthographicSize { get; set; } = 10f;
	}

	public sealed class ReflectionProbe : Behaviour
	{
		public Texture bakedTexture { get; set; }
		/// <summary>
		/// Nothing is rendered and the result is always 0, whereas Unity starts a render and
		/// returns its id.
		/// </summary>
		public int RenderProbe() => 0;
	}

	public struct LOD
	{
		public float screenRelativeTransitionHeight;
		public Renderer[] renderers;
		public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
		{
			this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
			this.renderers = renderers;
		}
	}

	public class LODGroup : Component
	{
		LOD[] lods = new LOD[0];
		public bool enabled { get; set; } = true;
		public float size { get; set; } = 1f;
		public Vector3 localReferencePoint { get; set; }
		public LOD[] GetLODs() => (LOD[])lods.Clone();
		public void SetLODs(LOD[] scriptingLODs) => lods = scriptingLODs == null ? new LOD[0] : (LOD[])scriptingLODs.Clone();

		// Size and centre (in local space) of the box around every LOD's renderers.
		public void RecalculateBounds()
		{
			bool any = false;
			Vector3 min = Vector3.zero, max = Vector3.zero;
			foreach (var lod in lods)
				if (lod.renderers != null)
					foreach (var r in lod.renderers)
						if (r)
						{
							Bounds b = r.WorldBounds();
							min = any ? Vector3.Min(min, b.min) : b.min;
							max = any ? Vector3.Max(max, b.max) : b.max;
							any = true;
						}
			if (!any) return;
			Vector3 s = max - min, scale = transform.lossyScale;
			float k = Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
			size = Mathf.Max(s.x, Mathf.Max(s.y, s.z)) / (k > 0f ? k : 1f);
			localReferencePoint = transform.InverseTransformPoint((min + max) * 0.5f);
		}
	}
}
