// Stand-in for UnityEngine's Camera and GeometryUtility: settings kept, real projection maths, nothing drawn
// (each frame the enabled cameras "render": their scripts get OnPreRender, the scripts of the renderers in view OnWillRenderObject).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		float? fixedAspect;
		readonly Dictionary<CameraEvent, List<CommandBuffer>> buffers = new Dictionary<CameraEvent, List<CommandBuffer>>();

		public static Camera main => allCameras.FirstOrDefault(c => c.tag == "MainCamera");
		public static Camera[] allCameras => FindObjectsOfType<Camera>().Where(c => c.isActiveAndEnabled).ToArray();
		public static Camera current { get; private set; }
		static readonly List<Camera> made = new List<Camera>();

		public Camera() => made.Add(this);

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public int cullingMask { get; set; } = -1;
		public int eventMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
		public RenderTexture targetTexture { get; set; }
		public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
		public RenderingPath actualRenderingPath => renderingPath == RenderingPath.UsePlayerSettings ? RenderingPath.Forward : renderingPath;
		public DepthTextureMode depthTextureMode { get; set; }
		public bool allowHDR { get; set; } = true;
		public bool useOcclusionCulling { get; set; } = true;
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		// The viewport rect in pixels of the target (the target texture, else the screen).
		internal Rect PixelRect
		{
			get
			{
				float w = targetTexture != null ? targetTexture.width : Screen.width;
				float h = targetTexture != null ? targetTexture.height : Screen.height;
				Rect r = rect;
				float x0 = Mathf.Clamp01(r.x) * w, y0 = Mathf.Clamp01(r.y) * h;
				return new Rect(x0, y0, Mathf.Clamp01(r.x + r.width) * w - x0, Mathf.Clamp01(r.y + r.height) * h - y0);
			}
		}
		public int pixelWidth => Math.Max(1, (int)PixelRect.width);
		public int pixelHeight => Math.Max(1, (int)PixelRect.height);
		public float aspect { get => fixedAspect ?? (float)pixelWidth / pixelHeight; set => fixedAspect = value; }

		// Camera space looks down -Z (OpenGL style); the transform's scale is ignored.
		public Matrix4x4 worldToCameraMatrix
		{
			get
			{
				Quaternion q = transform.rotation;
				Vector3 p = transform.position, r = q * Vector3.right, u = q * Vector3.up, b = -(q * Vector3.forward);
				var m = Matrix4x4.identity;
				m.m00 = r.x; m.m01 = r.y; m.m02 = r.z; m.m03 = -Vector3.Dot(r, p);
				m.m10 = u.x; m.m11 = u.y; m.m12 = u.z; m.m13 = -Vector3.Dot(u, p);
				m.m20 = b.x; m.m21 = b.y; m.m22 = b.z; m.m23 = -Vector3.Dot(b, p);
				return m;
			}
		}
		// OpenGL-style projection (clip z from -1 at the near plane to 1 at the far plane), as Unity reports it.
		public Matrix4x4 projectionMatrix
		{
			get
			{
				float n = nearClipPlane, f = farClipPlane, a = aspect;
				var m = Matrix4x4.zero;
				if (orthographic)
				{
					float s = orthographicSize;
					m.m00 = 1f / (s * a); m.m11 = 1f / s;
					m.m22 = -2f / (f - n); m.m23 = -(f + n) / (f - n); m.m33 = 1f;
				}
				else
				{
					float t = 1f / (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
					m.m00 = t / a; m.m11 = t;
					m.m22 = -(f + n) / (f - n); m.m23 = -2f * f * n / (f - n); m.m32 = -1f;
				}
				return m;
			}
		}

		// World point -> camera local (x right, y up, z forward distance).
		Vector3 ToLocal(Vector3 world) => Quaternion.Inverse(transform.rotation) * (world - transform.position);
		Vector3 FromLocal(Vector3 local) => transform.position + transform.rotation * local;
		// Camera local -> normalised device x, y in -1..1 across the view.
		Vector2 ToNdc(Vector3 local)
		{
			if (orthographic) return new Vector2(local.x / (orthographicSize * aspect), local.y / orthographicSize);
			float t = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector2(local.x / (local.z * t * aspect), local.y / (local.z * t));
		}
		// Normalised device x, y and a forward distance -> camera local.
		Vector3 FromNdc(Vector2 ndc, float distance)
		{
			if (orthographic) return new Vector3(ndc.x * orthographicSize * aspect, ndc.y * orthographicSize, distance);
			float t = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector3(ndc.x * distance * t * aspect, ndc.y * distance * t, distance);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = ToLocal(position);
			Vector2 ndc = ToNdc(local);
			return new Vector3((ndc.x + 1f) * 0.5f, (ndc.y + 1f) * 0.5f, local.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
		public Vector3 ViewportToWorldPoint(Vector3 position) => FromLocal(FromNdc(new Vector2(position.x * 2f - 1f, position.y * 2f - 1f), position.z));
		public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
		Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect r = PixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}
		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = PixelRect;
			return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
		}
		// A ray from the near plane through the point (parallel to the view for an orthographic camera).
		public Ray ViewportPointToRay(Vector3 position)
		{
			var ndc = new Vector2(position.x * 2f - 1f, position.y * 2f - 1f);
			Vector3 near = FromLocal(FromNdc(ndc, nearClipPlane)), far = FromLocal(FromNdc(ndc, farClipPlane));
			return new Ray(near, (far - near).normalized);
		}
		public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));

		public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
		{
			if (!buffers.TryGetValue(evt, out var list)) buffers[evt] = list = new List<CommandBuffer>();
			list.Add(buffer);
		}
		public CommandBuffer[] GetCommandBuffers(CameraEvent evt) => buffers.TryGetValue(evt, out var list) ? list.ToArray() : new CommandBuffer[0];
		public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer)
		{
			if (buffers.TryGetValue(evt, out var list)) list.Remove(buffer);
		}

		public void Render()
		{
			current = this;
			try
			{
				gameObject.SendMessage("OnPreRender", null, SendMessageOptions.DontRequireReceiver);
				// the scripts on each renderer in view
				var planes = GeometryUtility.CalculateFrustumPlanes(this);
				foreach (var mb in EngineLoop.behaviours.ToArray())
					if (mb.running && EngineLoop.Method(mb.GetType(), "OnWillRenderObject") != null && mb.GetComponent<Renderer>() is Renderer r && r.enabled && GeometryUtility.TestPlanesAABB(planes, r.bounds))
						EngineLoop.Call(mb, "OnWillRenderObject", null);
			}
			finally { current = null; }
		}

		// After LateUpdate, as Unity renders: each enabled camera in a scene.
		internal static void RenderAll()
		{
			made.RemoveAll(c => c.destroyed);
			foreach (var c in made.ToArray())
				if (c.isActiveAndEnabled) c.Render();
		}
	}

	public static class GeometryUtility
	{
		// Left, right, bottom, top, near, far; normals point into the frustum.
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			Matrix4x4 m = camera.projectionMatrix * camera.worldToCameraMatrix;
			var planes = new Plane[6];
			for (int i = 0; i < 6; i++)
			{
				// Row 3 plus (even i) or minus (odd i) row 0, 1 or 2 of the matrix.
				int a = i / 2;
				Vector4 row = a == 0 ? new Vector4(m.m00, m.m01, m.m02, m.m03) : a == 1 ? new Vector4(m.m10, m.m11, m.m12, m.m13) : new Vector4(m.m20, m.m21, m.m22, m.m23);
				float k = i % 2 == 0 ? 1f : -1f;
				var normal = new Vector3(m.m30 + k * row.x, m.m31 + k * row.y, m.m32 + k * row.z);
				float len = normal.magnitude;
				planes[i] = new Plane(normal / len, (m.m33 + k * row.w) / len);
			}
			return planes;
		}

		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			Vector3 c = bounds.center, e = bounds.extents;
			foreach (var p in planes)
			{
				Vector3 n = p.normal;
				float r = Mathf.Abs(n.x) * e.x + Mathf.Abs(n.y) * e.y + Mathf.Abs(n.z) * e.z;
				if (Vector3.Dot(n, c) + p.distance + r < 0f) return false;
			}
			return true;
		}

		// An axis-aligned box around a local box carried by a matrix.
		internal static Bounds TransformBounds(Matrix4x4 m, Bounds local)
		{
			Vector3 c = m.MultiplyPoint(local.center), e = local.extents;
			var ext = new Vector3(
				Mathf.Abs(m.m00) * e.x + Mathf.Abs(m.m01) * e.y + Mathf.Abs(m.m02) * e.z,
				Mathf.Abs(m.m10) * e.x + Mathf.Abs(m.m11) * e.y + Mathf.Abs(m.m12) * e.z,
				Mathf.Abs(m.m20) * e.x + Mathf.Abs(m.m21) * e.y + Mathf.Abs(m.m22) * e.z);
			return new Bounds(c, ext * 2f);
		}
	}
}
