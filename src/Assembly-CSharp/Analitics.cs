/*
 * Records FPS and focus-time statistics and detects whether the last session ended without losing
 * focus or quitting. The key "CrashDetect" is stored as 1 while the app has focus and 0 when it
 * loses focus or quits. A 1 read at launch marks this run as coming after a crash.
 */
using UnityEngine;

public class Analitics : MonoBehaviour
{
	public AnaliticsFps fps = new AnaliticsFps();

	public AnaliticsWhere awhere = new AnaliticsWhere();

	public static bool isRunAfterCrash;

	public static Analitics me;

	private float last_up_ms;

	private float ms;

	private bool wasEnable;

	private bool nowInFocus = true;

	private void Awake()
	{
		if (!me)
		{
			me = this;
		}
		awhere.Awake();
		wasEnable = true;
		// Read before OnApplicationFocus below overwrites the stored value with 1.
		isRunAfterCrash = PlayerPrefs.GetInt("CrashDetect") == 1;
		OnApplicationFocus(nowInFocus);
		if (isRunAfterCrash)
		{
			Debug.LogError("Run Game After crash");
		}
	}

	internal void Update()
	{
		float num = nTime.Ms;
		float num2 = num - last_up_ms;
		// A gap over one second, such as a pause, counts as zero, so the total time is not
		// inflated.
		if (num2 > 1000f)
		{
			num2 = 0f;
		}
		last_up_ms = num;
		if (nowInFocus)
		{
			fps.UpdateFPS(num);
			ms += num2;
		}
		awhere.Update(ms, nowInFocus);
		awhere.UpCurWhere(num2, nowInFocus);
	}

	private void OnApplicationFocus(bool hasFocus)
	{
		nowInFocus = hasFocus;
		if (wasEnable)
		{
			PlayerPrefs.SetInt("CrashDetect", nowInFocus ? 1 : 0);
			PlayerPrefs.Save();
		}
	}

	private void OnApplicationQuit()
	{
		OnApplicationFocus(hasFocus: false);
	}
}
