/*
 * Gathers the time sources: wall-clock milliseconds since static start, game time in milliseconds,
 * Stopwatch ticks and server time. UpTime takes per-frame snapshots of them. UpTimeScale sets
 * Unity's time scale to 0 or 1 from pause conditions. HourMinSec splits a millisecond span into
 * hours, minutes, seconds and tenths and formats it.
 */
using System;
using System.Diagnostics;
using UnityEngine;

public class nTime
{
    /// <summary>
    /// Holds DateTime ticks of 100 ns each. Ms divides the difference by 10000, so 25,000,000 ticks
    /// becomes 2500 ms.
    /// </summary>
    static long initMs = DateTime.Now.Ticks;
    public static float Ms
    {
        get {
            return (float)((DateTime.Now.Ticks - initMs) / 10000.0); }
        // The setters of Ms, Total and Game have empty bodies, so assignments to them have no
        // effect.
        set { }
    }

    public static float Total
    {
        get { return Ms; }
        set { }
    }

    public static float Game
    {
        get { return Time.time * 1000; }
        set { }
    }

    public static float deltaTimeAlpha = 1;

    public static uint curFrameID;

    /// <summary>
    /// Set once at static initialisation and then refreshed only by UpTime.
    /// </summary>
    public static float GameThisFrame = Game;
    public static float Ms_thisFrame = Ms;
    public static int NetworkTimeCached = 0;

	public static void UpTime()
	{
        GameThisFrame = Game;
        NetworkTimeCached = NetworkTime.ServerTime;

        // The frame time as a multiple of a 60 fps frame. A deltaTime of 1/30 s gives 2.
        deltaTimeAlpha = Time.deltaTime / (1.0f / 60.0f);
        Ms_thisFrame = Ms;
    }

    public static int NetworkTimeMs { get { return NetworkTime.ServerTime; } }

    static readonly double freq = Stopwatch.Frequency;
    static Stopwatch useStopwatch = Stopwatch.StartNew();

    /// <summary>
    /// ticksWas should come from Ticks. Elapsed ticks divided by Stopwatch.Frequency give seconds,
    /// which are then scaled to milliseconds.
    /// </summary>
    public static float Millisecs(long ticksWas)
    {
        long passed = useStopwatch.ElapsedTicks - ticksWas;
        return (float)(passed / freq * 1000.0);
    }

    public static long Ticks
    {
        get {
            return useStopwatch.ElapsedTicks;
        }
    }

    /// <summary>
    /// Cur and CurProfiler are the same: each returns a Watch that starts now, and its Ms reports
    /// the milliseconds elapsed since then.
    /// </summary>
    public static Watch Cur
    {
        get { return new Watch { ticksWas = Ticks }; }
    }

    public static Watch CurProfiler
    {
        get { return new Watch { ticksWas = Ticks }; }
    }

    public struct Watch
    {
        internal long ticksWas;
        public float Ms { get { return (float)((useStopwatch.ElapsedTicks - ticksWas) / freq * 1000.0); } }
    }

    private static bool wasPaused;

	/// <summary>
	/// Rules are applied in order, so later ones win. The listed flags pause the game, an open
	/// escape menu outside the garage editor pauses it, multiplayer clears the pause, and an ad
	/// freeze forces a pause last. Paused gives timeScale 0, otherwise 1, and the log fires only on
	/// a change.
	/// </summary>
	public static void UpTimeScale()
	{
        bool isPaused = Ads.nowVisible || WeaponeSelect.isStartSelect || (Nuligine.me && Nuligine.me.isPaused) || AlwaysOnline.isTimeScaleZero || TouchsEdit.isOpen;
        if (MenuEsc.me && !MenuEsc.editCarInSceneGarage)
        {
            isPaused = true;
        }
        if (!NetManager.isSingleMode)
        {
            isPaused = false;
        }

        if (Ads.isNeedFreezeGame)
        {
            isPaused = true;
        }

        Time.timeScale = 1f + (0f - (isPaused ? 1f : 0f));
        if (wasPaused != isPaused)
        {
            wasPaused = isPaused;
            UnityEngine.Debug.Log("Game Paused: " + isPaused + " timeScale: " + Time.timeScale);
        }
	}

    public struct HourMinSec
    {
        public int hours;
        public int minutes;
        public int sec;
        public int ms;

        internal void SetNetworkTime(int networkTime)
        {
            // Counts from the server time cached by UpTime, so values are stale until UpTime has
            // run.
            float elapse = nTime.NetworkTimeCached - networkTime;
            this.SetMsElapse(elapse);
        }

        /// <summary>
        /// Example: 3,725,450 ms gives 1 h, then 2 min, then 5 s, leaving 450, which divided by 100
        /// gives ms 4. The ms field holds tenths of a second.
        /// </summary>
        internal void SetMsElapse(float elapse)
        {
            float anHour = 1000 * 60 * 60;
            this.hours = (int)(elapse / anHour);
            elapse -= this.hours * anHour;

            float oneMinute = 1000 * 60;
            this.minutes = (int)(elapse / oneMinute);
            elapse -= this.minutes * oneMinute;

            this.sec = (int)(elapse / 1000);
            elapse -= this.sec * 1000;

            this.ms = (int)(elapse / 100);
        }

        /// <summary>
        /// Fields are not zero-padded. Hours 1, minutes 2, sec 5 and ms 4 with showMs give
        /// "1:2:5_4", and a zero hour is dropped only when zeroHours is false.
        /// </summary>
        internal string GetText(bool showMs =false,  bool zeroHours = true, bool zeroMinutes = true, bool showSecs = true)
        {
            string text = "";
            if( zeroHours || hours != 0)
            text += hours + ":";

           if(zeroMinutes || minutes != 0)
            text += minutes + ":";

            if (showSecs)
                text += sec;

            if (showMs)
                text += "_" + ms;

            return text;
        }


    }

}
