// Stand-in for UnityEngine.Time: a simulated clock, 0.02 s a frame, scaled by timeScale (runs repeat exactly).
namespace UnityEngine
{
	public static class Time
	{
		internal const float FrameStep = 0.02f;
		internal static int frameCount;
		internal static float unscaledTime;

		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float fixedDeltaTime { get; set; } = FrameStep;
		public static float timeScale { get; set; } = 1f;

		internal static void Advance()
		{
			frameCount++;
			unscaledTime += FrameStep;
			deltaTime = FrameStep * timeScale;
			time += deltaTime;
		}

		internal static void Reset()
		{
			frameCount = 0;
			unscaledTime = time = deltaTime = 0f;
			timeScale = 1f;
			fixedDeltaTime = FrameStep;
		}
	}
}
