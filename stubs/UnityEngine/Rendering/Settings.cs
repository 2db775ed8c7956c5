// Stand-in for UnityEngine's RenderSettings, QualitySettings, Graphics, Gizmos and UnityEngine.XR's XRSettings: settings kept, nothing drawn.
using UnityEngine.Rendering;

namespace UnityEngine
{
	/// <summary>
	/// Each property here only keeps what is set, whereas in Unity setting it changes the scene's
	/// fog, ambient light or reflections.
	/// </summary>
	public static class RenderSettings
	{
		public static bool fog { get; set; }
		public static Color fogColor { get; set; } = Color.gray;
		public static float fogDensity { get; set; } = 0.01f;
		public static float fogStartDistance { get; set; }
		public static float fogEndDistance { get; set; } = 300f;
		public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
		public static AmbientMode ambientMode { get; set; }
		public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
		public static Color ambientSkyColor { get => ambientLight; set => ambientLight = value; }
		public static Color ambientEquatorColor { get; set; } = new Color(0.11f, 0.13f, 0.13f, 1f);
		public static Color ambientGroundColor { get; set; } = new Color(0.05f, 0.04f, 0.03f, 1f);
		public static float ambientIntensity { get; set; } = 1f;
		public static Material skybox { get; set; }
		public static Light sun { get; set; }
		public static float reflectionIntensity { get; set; } = 1f;
		public static int reflectionBounces { get; set; } = 1;
		public static Cubemap customReflection { get; set; }
		public static DefaultReflectionMode defaultReflectionMode { get; set; }
		public static int defaultReflectionResolution { get; set; } = 128;
		public static float haloStrength { get; set; } = 0.5f;
		public static float flareStrength { get; set; } = 1f;
		public static float flareFadeSpeed { get; set; } = 3f;
	}

	/// <summary>
	/// These values are only kept here, whereas Unity applies them to shadows, LOD and texture
	/// quality.
	/// </summary>
	public static class QualitySettings
	{
		public static float lodBias { get; set; } = 1f;
		public static float shadowDistance { get; set; } = 150f;
		public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
		public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;
		public static int shadowCascades { get; set; } = 4;
		public static int masterTextureLimit { get; set; }
		public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
		public static bool softParticles { get; set; }
		public static bool streamingMipmapsActive { get; set; }
		public static float streamingMipmapsMemoryBudget { get; set; } = 512f;
		public static int streamingMipmapsMaxFileIORequests { get; set; } = 1024;
		public static int streamingMipmapsMaxLevelReduction { get; set; } = 2;
	}

	public static class Graphics
	{
		public static void ExecuteCommandBuffer(CommandBuffer buffer) { foreach (var a in buffer.run) a(); }
		/// <summary>
		/// This and DrawMesh draw nothing here, whereas Unity draws the texture or the mesh.
		/// </summary>
		public static void DrawTexture(Rect screenRect, Texture texture, Material mat, int pass) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}
}

namespace UnityEngine.XR
{
	public static class XRSettings
	{
		public static bool showDeviceView { get; set; } = true;
	}
}
