// Stand-in for UnityEngine's rendering enums, the UnityEngine.Rendering namespace's enums and SphericalHarmonicsL2 (plain values).
namespace UnityEngine
{
	/// <summary>
	/// Only a few formats are declared here; Unity's TextureFormat has many more, and the ones
	/// shown keep Unity's numbers.
	/// </summary>
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, RGB565 = 4, ARGB4444 = 5, Default = 7 }
	public enum RenderTextureReadWrite { Default, Linear, sRGB }
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
	public enum CubemapFace { Unknown = -1, PositiveX, NegativeX, PositiveY, NegativeY, PositiveZ, NegativeZ }
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
	public enum RenderingPath { UsePlayerSettings = -1, VertexLit, Forward, DeferredLighting, DeferredShading }
	[System.Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
	public enum FogMode { Linear = 1, Exponential, ExponentialSquared }
	public enum ShadowQuality { Disable, HardOnly, All }
	public enum ShadowResolution { Low, Medium, High, VeryHigh }
	public enum AnisotropicFiltering { Disable, Enable, ForceEnable }
	public enum SkinQuality { Auto = 0, Bone1 = 1, Bone2 = 2, Bone4 = 4 }
	public enum MotionVectorGenerationMode { Camera, Object, ForceNoMotion }
}

namespace UnityEngine.Rendering
{
	public enum GraphicsDeviceType { Direct3D11 = 2, Null = 4, OpenGLES2 = 8, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17, Direct3D12 = 18, Vulkan = 21 }
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
	public enum LightProbeUsage { Off, BlendProbes, UseProxyVolume = 2, CustomProvided = 4 }
	public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }
	public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
	public enum DefaultReflectionMode { Skybox, Custom }
	public enum TextureDimension { Unknown = -1, None, Any, Tex2D, Tex3D, Cube, Tex2DArray, CubeArray }
	/// <summary>
	/// This list ends at AfterEverything, while Unity's CameraEvent goes on with reflection and
	/// halo-and-lens-flare events.
	/// </summary>
	public enum CameraEvent { BeforeDepthTexture, AfterDepthTexture, BeforeDepthNormalsTexture, AfterDepthNormalsTexture, BeforeGBuffer, AfterGBuffer, BeforeLighting, AfterLighting, BeforeFinalPass, AfterFinalPass, BeforeForwardOpaque, AfterForwardOpaque, BeforeImageEffectsOpaque, AfterImageEffectsOpaque, BeforeSkybox, AfterSkybox, BeforeForwardAlpha, AfterForwardAlpha, BeforeImageEffects, AfterImageEffects, AfterEverything }
	public enum BuiltinRenderTextureType { None = 0, CurrentActive = 1, CameraTarget = 2, GBuffer0 = 10, GBuffer1, GBuffer2, GBuffer3 }
	public enum RenderBufferLoadAction { Load, Clear, DontCare }
	public enum RenderBufferStoreAction { Store, Resolve, StoreAndResolve, DontCare }

	// Spherical-harmonics lighting coefficients: only kept as a value.
	public struct SphericalHarmonicsL2 { }
}
