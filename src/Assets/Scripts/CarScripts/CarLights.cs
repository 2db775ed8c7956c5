/*
 * Drives all of a car's lamps together. Back lamps follow the braking flag passed to UpdateManual,
 * and front lamps are on whenever DayNight reports night. Whether the user is driving is forwarded
 * to each lamp so it can adjust its range.
 */
using UnityEngine;

public class CarLights : MonoBehaviour
{
	public CarControl car;

	public CarLight[] lights;

	public bool use_blink;

	public float blink_time;

	public bool is_blink_show;

	private bool wasBreak;

	internal void UpdateManual(bool setNowBreak)
	{
		wasBreak = setNowBreak;
		CheckState();
	}

	internal void CheckState()
	{
		// Night turns the front lamps on, because the negated value is passed as the front flag.
		bool isEnableFront = DayNight.isNowDay;
		CarLight[] array = lights;
		foreach (CarLight carLight in array)
		{
			carLight.UpEnabled(wasBreak, !isEnableFront);
		}
	}

	private void SetEnableFront(bool is_enable)
	{
		CarLight[] array = lights;
		foreach (CarLight carLight in array)
		{
			if (!carLight.IsBack)
			{
				carLight.SetEnable(is_enable);
			}
		}
	}

	private void SetEnableFrontLow(bool is_enable)
	{
		CarLight[] array = lights;
		foreach (CarLight carLight in array)
		{
			if (!carLight.IsBack)
			{
				carLight.SetEnableLow(is_enable);
			}
		}
	}

	public void SetInputFromUser(bool isInputFromUser)
	{
		CarLight[] array = lights;
		foreach (CarLight carLight in array)
		{
			carLight.SetUserInCar(isInputFromUser);
		}
	}
}
