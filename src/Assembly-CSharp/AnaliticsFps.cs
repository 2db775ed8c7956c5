/// <summary>
/// Counts frames in windows of one second or more and stores each count in a 5-slot ring buffer
/// seeded with 30. avarageFps is the mean of the five slots, so a single new count of 60 raises it
/// to 36.
/// </summary>
public class AnaliticsFps
{
	internal static int fps;

	internal static float avarageFps = 30f;

	private int fpsCount;

	private float lastFpsUp;

	private int avarageIdx;

	private float[] avarageArr = new float[5];

	internal AnaliticsFps()
	{
		for (int i = 0; i < avarageArr.Length; i++)
		{
			avarageArr[i] = 30f;
		}
	}

	internal void UpdateFPS(float ms)
	{
		fpsCount++;
		if (ms - lastFpsUp >= 1000f)
		{
			lastFpsUp = ms;
			fps = fpsCount;
			fpsCount = 0;
			UpAvarage();
		}
	}

	private void UpAvarage()
	{
		avarageArr[avarageIdx] = fps;
		avarageIdx++;
		if (avarageIdx >= avarageArr.Length)
		{
			avarageIdx = 0;
		}
		avarageFps = 0f;
		float[] array = avarageArr;
		foreach (float num in array)
		{
			avarageFps += num;
		}
		avarageFps /= avarageArr.Length;
	}
}
