// Stand-in for UnityEngine.Profiling.Profiler: no profiling, memory figures from the .NET runtime or zero.
namespace UnityEngine.Profiling
{
	public static class Profiler
	{
		public static void EndThreadProfiling() { }
		public static int GetRuntimeMemorySize(Object o) => 0;
		public static long GetRuntimeMemorySizeLong(Object o) => 0;
		public static long GetTotalAllocatedMemoryLong() => System.GC.GetTotalMemory(false);
		public static long GetAllocatedMemoryForGraphicsDriver() => 0;
	}
}
