// Stand-in for UnityEngine.Time: a simulated clock, 0.02 s a frame, scaled by timeScale (runs repeat exactly).
namespace UnityEngine
{
	public static class Time
	{
		internal const double FrameStep = 0.02;
		public static int frameCount { get; private set; }
		static double scaledTime;

		public static float time => (float)scaledTime;
		public static float deltaTime { get; internal set; }
		public static float fixedDeltaTime { get; set; } = (float)FrameStep;
		public static float timeScale { get; set; } = 1f;

		internal static void Advance()
		{
			frameCount++;
			deltaTime = (float)(FrameStep * timeScale);
			scaledTime += FrameStep * timeScale;
		}

		internal static void Reset()
		{
			frameCount = 0;
			scaledTime = 0;
			deltaTime = 0f;
			timeScale = 1f;
			fixedDeltaTime = (float)FrameStep;
		}
	}
}
