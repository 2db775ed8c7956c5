/*
 * A timer that counts up from StartTimer, or down from timeForTimer when isBackTimer is set, in
 * nTime milliseconds. start also acts as a started flag: StopTimer zeroes it, while PauseTimer
 * leaves it set. SetTime splits a value into minutes, seconds and a 0–9 fraction, and rewrites
 * each text only when it changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimerUI : MonoBehaviour
{
	public Text time;

	public Text time_ms;

	internal bool isBackTimer;

	internal float timeForTimer;

	private Canvas canvas;

	private float start;

	/// <summary>
	/// Starting at -1 forces the first SetTime to write both texts.
	/// </summary>
	private int old_min = -1;

	private int old_sec = -1;

	private int old_millisecs = -1;

	private bool _isRunning;

	private void Awake()
	{
		canvas = GetComponent<Canvas>();
		hVR.ApplyNoZTestMat(base.transform);
	}

	private void Update()
	{
		hVR.UpToVr(canvas, false);
		if (_isRunning && start > Mathf.Epsilon)
		{
			if (isBackTimer)
			{
				SetTime(timeForTimer - (nTime.GameThisFrame - start));
			}
			else
			{
				SetTime(nTime.GameThisFrame - start);
			}
		}
	}

	internal void SetTime(float setTime)
	{
		// Example: 125500 ms gives 2 minutes, then 5 seconds from the 5500 left, then fraction 500
		// / 1000 * 9 = 4. Negative parts clamp to 0.
		int minutes = (int)(setTime / 60000f);
		setTime -= (float)minutes * 1000f * 60f;
		if (minutes < 0)
		{
			minutes = 0;
		}
		int seconds = (int)(setTime / 1000f);
		setTime -= (float)seconds * 1000f;
		if (seconds < 0)
		{
			seconds = 0;
		}
		if (minutes != old_min || seconds != old_sec)
		{
			old_min = minutes;
			old_sec = seconds;
			time.text = minutes + ":" + seconds + ":";
		}
		int fraction = (int)(setTime / 1000f * 9f);
		if (fraction < 0)
		{
			fraction = 0;
		}
		if (old_millisecs != fraction)
		{
			old_millisecs = fraction;
			time_ms.text = fraction.ToString();
		}
	}

	internal void StartTimer()
	{
		start = nTime.Game;
		_isRunning = true;
	}

	public void PauseTimer()
	{
		_isRunning = false;
	}

	public void StopTimer()
	{
		_isRunning = false;
		start = 0f;
	}

	internal bool isTimeElapse()
	{
		if (isWasStarted())
		{
			// Uses nTime.Game, not GameThisFrame. This is false until StartTimer has run.
			return timeForTimer - (nTime.Game - start) < 0f;
		}
		return false;
	}

	internal bool isWasStarted()
	{
		return start > Mathf.Epsilon;
	}
}
