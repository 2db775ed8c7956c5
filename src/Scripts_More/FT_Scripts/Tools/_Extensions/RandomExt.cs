/*
 * Every call shares one System.Random seeded from the clock's ticks. Range(int, int) never returns
 * max, RangeBool is true above 0.5, and Choice throws on an empty array.
 */
using System;

public static class mRandom
{
    static System.Random rd = new System.Random((int)DateTime.Now.Ticks);
    public static int Range(int min, int max)
    {
        return (rd.Next(min, max));
    }

    public static float Range(float a, float b)
    {
        return a + (float)rd.NextDouble() * (b - a);
    }

    public static float Range01()
    {
        return (float)rd.NextDouble();
    }

    public static bool RangeBool()
    {
        return (rd.NextDouble() > 0.5f);
    }

    public static T Choice<T>(T[] list)
    {
        int x = rd.Next(0, list.Length);
        return list[x];
    }
}
