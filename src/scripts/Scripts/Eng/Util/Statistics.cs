// Profiling counters the systems add their measured milliseconds (and live decal count) to.
public static class Statistics
{
	/// <summary>
	/// A live count, unlike the other fields, which hold milliseconds.
	/// </summary>
	internal static int decal_count;

	internal static float time_cam;
	internal static float up_ph_time;
	internal static float up_ph_time2;
	internal static float up_player_pre_thread;
	internal static float up_player_threaded;
	internal static float up_imposters_cam;
	internal static float up_spawn;
}
