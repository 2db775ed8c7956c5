/*
 * Controls render scale as the percentage val of a default screen size defW×defH, which the first
 * CheckResolution call captures. SetValue snaps values near 50, 100 and 150, and on a change calls
 * Apply. Apply either resizes the screen by that fraction or, when rendering to a texture, sets
 * full default resolution or re-captures the window size. UpQulity turns a quality level into a
 * platform-specific target width and expresses it as a percentage of defW. The class also tracks a
 * DPI scaled by width changes and a cached wide-screen flag.
 */
using UnityEngine;
using System;

class SettingsResolution : Values.Value
{
    internal const int minW = 300; internal const int minH = 200;

    static bool wasInited = false;
    internal static int defW;
    internal static int defH;
	internal static float defDpi;
	internal static int curW;
	internal static int curH;
	internal static float actualDpi;

    internal static int val = 80;
    internal static float valAlpha { get { return (val / 100f); } }
    /// <summary>
    /// The first call captures the defaults, using 100 when the reported DPI is below 1. Later
    /// calls only recompute when the screen size differs from curW/curH.
    /// </summary>
    internal static void CheckResolution()
    {
        if (wasInited == false)
        {
            wasInited = true;

			defDpi = Screen.dpi;
			if (defDpi < 1)
				defDpi = 100;
			
			defW = Screen.width;
			defH = Screen.height;
		}
        
        if (Screen.width != curW || Screen.height != curH)
        {
            curW = Screen.width;
            curH = Screen.height;

			// For example, with defW 1920, curW 960 and defDpi 100, mul is 0.5 and actualDpi is
			// 50.
			float mul = curW / (float)defW;

			actualDpi = defDpi * mul;

			Debug.Log("Resized, curW " + curW + " curH " + curH + " actualDpi " + actualDpi + "    defW " + defW + " H " + defH + " dpi " + defDpi);
        }
    }

    internal static bool isWideScreen
    {
        get
        {
            // isWideScreenActual is -1 until the first read, then caches 1 or 0, so a later aspect
            // change is not seen.
            if (isWideScreenActual != -1)
                return isWideScreenActual == 1;

            // Wide means an aspect ratio above 2.1, such as 2400×1080 (about 2.22).
            isWideScreenActual = Screen.width / (float)Screen.height > 2.1 ? 1 : 0;
            return isWideScreenActual == 1;
        }
    }

	public static Vector2 lastCenterOfScreen;

    internal SettingsResolution()
    {
        // Reading the property forces the wide-screen flag to be cached when the setting is built.
        bool b = isWideScreen;
    }

    internal void OnGUI_Manual()
    {
        GUI.Label(new Rect(200, 50, 200, 50), "defW " + defW + " H " + defH);
        GUI.Label(new Rect(200, 80, 200, 50), "screenW " + Screen.width + " H " + Screen.height);
        GUI.Label(new Rect(200, 110, 200, 50), "curResW " + Screen.currentResolution.width + " H " + Screen.currentResolution.height + " dpi " + Screen.dpi);
        if (Cam.me && Cam.me.unityCam && Cam.me.unityCam.targetTexture != null)
        {
            RenderTexture tar = Cam.me.unityCam.targetTexture;
            GUI.Label(new Rect(200, 140, 200, 50), "cam wh " + tar.width + " H " + tar.height);
        }

        GUI.Label(new Rect(200, 170, 200, 50), "Inches " + Inches);
    }

    internal static void SetDefWH(int setW, int setH)
    {
        // Nothing changes until SettingsValues.me exists. After the defaults are replaced,
        // CheckResolution recomputes actualDpi only if the screen size has changed.
        if (SettingsValues.me == null)
            return;
        Debug.Log("Change Def WH " + setW + " " + setH);
        defW = setW;
        defH = setH;
        CheckResolution();
    }
    internal override string GetName()
    {
        return "Resolution";
    }

	internal static float CalcInches()
	{
		// Gives the diagonal in pixels divided by pixels per inch, for example 3000 px at 400 dpi
		// giving 7.5.
		float ret = Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) / Screen.dpi;
		
		return ret;
	}

	/// <summary>
	/// A static initializer, so it is computed once when the class is first used and is not
	/// refreshed on resize.
	/// </summary>
	internal static float Inches = CalcInches();

	internal float GetAlpha()
    {
		// Clamped to 0.1–1.5. Apply then limits it further to 1, so values above 100 never exceed
		// the default size in the direct-resize path.
		return Mathf.Clamp(val / 100f, 0.1f, 1.5f);
	}

	internal override void Init(MenuButton it)
	{
		(it as MenuSettingSlider).isPrecents = true;
        (it as MenuSettingSlider).min = 10;
		(it as MenuSettingSlider).max = Platform.isEditor() || Platform.isSteam() ? 150:100;
	}

	internal override string GetValue()
	{
		return "" + val;
	}

	internal override void SetValue(string setVal)
	{
		int newVal = nHelp.ToIntFafe(setVal, 0);
		// Snaps values: 148 and above become 150, 98–102 become 100, and 48–52 become 50. Apply
		// runs only if the result differs from val.
		if (newVal > 147)
			newVal = 150;
		if (newVal > 97 && newVal < 103)
			newVal = 100;
		if (newVal > 47 && newVal < 53)
			newVal = 50;
		if (val != newVal)
		{
			val = newVal;
			Apply();
		}
	}

	internal void Apply()
	{
		// Full screen is used either when already in full screen or when the full-screen setting
		// requires it.
		bool isFullScrean = Screen.fullScreen || SettingsValues.Render.FullScrean.isMustAlwaysFullScreen();

		if (Settings.isUseRender2Texture)
		{
			if (isFullScrean)
			{
				Screen.SetResolution(Math.Max(defW, minW), Math.Max(defH, minH), true);
			}
			else
            {
                // In windowed render-to-texture mode the current window size becomes the new
                // default instead of being scaled.
                SetDefWH(Screen.width, Screen.height);
            }
        }
		else
		{
			float mul = Mathf.Clamp01(GetAlpha());

			float nw_f = defW * mul;
			float nh_f = defH * mul;

			// For example, defW 1920, defH 1080 and val 80 give 1536×864. Results are never
			// smaller than 300×200.
			Screen.SetResolution(Math.Max((int)nw_f, minW), Math.Max((int)nh_f, minH), isFullScrean);
        }

		if (GameUI.me != null)
			GameUI.me.UpResolution();
	}

    internal void UpQulity(SettingsQuality.Types q)
    {
        float systemMemorySize = SystemInfo.systemMemorySize;

        float mulbymem = 1;
        // Sizes of 100 MB or less are treated as unreported and leave the multiplier at 1.
        if (systemMemorySize > 100)
        {
            if (Platform.isAndroid() && systemMemorySize < 1600)
                mulbymem = 0.85f;
            else if (Platform.isAndroid() && systemMemorySize < 2600)
                mulbymem = 0.95f;
        }

        // Unknown matches no branch and leaves the resolution unchanged.
        if (q == SettingsQuality.Types.Fastest) InitWithMul(0.8f * mulbymem); else
        if (q == SettingsQuality.Types.Fast) InitWithMul(0.9f * mulbymem); else
        if (q == SettingsQuality.Types.Good) InitWithMul(1f * mulbymem); else
        if (q == SettingsQuality.Types.Beautiful) InitWithMul(1.1f * mulbymem); else
        if (q == SettingsQuality.Types.Fantastic) InitWithMul(1.2f * mulbymem);
    }

    void InitWithMul(float mul)
    {
        CheckResolution();
		// Desktop builds other than Steam keep defW as the base width, while mobile uses a fixed
		// 1200 (or 1100 on low-memory iOS) and Steam uses 1920.
		int curVal = defW;
		{
			if (Platform.isAndroid() || Platform.isOS())
			{
				curVal = 1200;
				if (Platform.isOS() && Settings.isLowMemory())
				{
					curVal = 1100;
				} 
			}

			else
			if (Platform.isSteam())
				curVal = 1920; 
		}

		curVal = (int)(curVal * mul);

		// iOS screens narrower than 1150 stay at 100%.
		if (Platform.isOS() && defW < 1150) curVal = defW;

		// For example, on Android with defW 2400 at Fast and 2000 MB: 1200×0.9×0.95 = 1026 (after
		// truncation), and 1026/2400×100 = 42.75, which gives 42.
		float resPrecentAsi = curVal / (float)defW * 100;

        SetValue("" + (int)resPrecentAsi);
    }

    static int isWideScreenActual = -1;
}
