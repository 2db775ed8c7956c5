// Stand-in for UnityEngine's Screen, Resolution, Display and Cursor: a 1280x720 window that keeps what is set.
namespace UnityEngine
{
	public struct Resolution
	{
		public int width, height, refreshRate;
		public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;
		public static float dpi => 96f;
		public static bool fullScreen { get; set; }
		public static Resolution currentResolution => new Resolution { width = 1920, height = 1080, refreshRate = 60 };

		/// <summary>
		/// The size changes at once here, while Unity applies a new resolution only when the
		/// current frame ends.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
	}

	public class Display
	{
		public static Display[] displays = { new Display() };
		public int systemWidth => 1920;
		public int systemHeight => 1080;
	}

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
	}
}
