/*
 * Holds a static day/night flag. Registered objects enable their night light only when it is not
 * day. SetDay updates them, and in play mode also every CarLights.
 */
using System.Collections.Generic;
using UnityEngine;


public class DayNight : MonoBehaviour
{
    public DistanceViewLight nightLight;

    public static bool isNowDay = true;
    internal static List<DayNight> instances = new List<DayNight>();

    private void Awake()
    {
        instances.Add(this);
        Check();
    }

    private void OnDestroy()
    {
        instances.Remove(this);
    }

    private void Check()
    {
        if (nightLight)
        {
            nightLight.canEnabled = !isNowDay;
        }
    }

    public static void SetDay(bool set)
    {
        // In edit mode it always reapplies; in play mode an unchanged value is skipped.
        if(isNowDay == set && Application.isPlaying) return;

        DayNight.isNowDay = set;

        if (Application.isPlaying)
        {
            foreach (DayNight night in instances)
                night.Check();

            CarLights[] carLights = FindObjectsOfType<CarLights>();

            foreach (CarLights lights in carLights) lights.CheckState();
        }
        else
        {
            foreach (DayNight night in DayNight.FindObjectsOfType<DayNight>())
                night.Check();
        }
    }
}
