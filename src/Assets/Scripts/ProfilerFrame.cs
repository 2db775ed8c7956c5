// Per-frame profiling counters (ms spent by a part in the frame).
internal static class ProfilerFrame
{
	internal static float curFrameTime_AiTraffic;
}
