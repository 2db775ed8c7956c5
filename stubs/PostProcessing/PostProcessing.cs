// Stand-in for Unity's Post-processing Stack v1 (PostProcessingBehaviour, PostProcessingProfile, models): value holders, no effects drawn.
namespace UnityEngine.PostProcessing
{
	public class PostProcessingBehaviour : MonoBehaviour
	{
		public PostProcessingProfile profile;
	}

	// An asset in Unity (a ScriptableObject); here a plain object holding one model per effect.
	public class PostProcessingProfile : Object
	{
		public PostProcessingModel fog = new PostProcessingModel(), ambientOcclusion = new PostProcessingModel(),
			colorGrading = new PostProcessingModel(), vignette = new PostProcessingModel(), bloom = new PostProcessingModel(),
			eyeAdaptation = new PostProcessingModel(), screenSpaceReflection = new PostProcessingModel(),
			grain = new PostProcessingModel(), chromaticAberration = new PostProcessingModel();
		public MotionBlurModel motionBlur = new MotionBlurModel();
		public AntialiasingModel antialiasing = new AntialiasingModel();
	}

	public class PostProcessingModel
	{
		public bool enabled;
	}

	public class MotionBlurModel : PostProcessingModel
	{
		public struct Settings
		{
			public int sampleCount;
			public static Settings defaultSettings => new Settings { sampleCount = 10 };
		}

		public Settings settings = Settings.defaultSettings;
	}

	public class AntialiasingModel : PostProcessingModel
	{
		public enum Method { Fxaa, Taa }
		public enum FxaaPreset { ExtremePerformance, Performance, Default, Quality, ExtremeQuality }
		public struct FxaaSettings { public FxaaPreset preset; }
		public struct TaaSettings { }

		public struct Settings
		{
			public Method method;
			public FxaaSettings fxaaSettings;
			public TaaSettings taaSettings;
		}

		public Settings settings;
	}

	public static class MotionBlurComponent
	{
		public static class ReconstructionFilter
		{
			// The project's own addition to the vendor code: fixed steps seen since the last frame.
			public static int fixedUpdateCount;
		}
	}
}
