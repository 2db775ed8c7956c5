/*
 * Holds the master quality preset in the static type and fans it out to the render sub-settings.
 * SetValue resolves a name, skipping the work when the level is unchanged unless firstTime is set.
 * It then calls UpQulity on each render setting and applies vSync and soft particles. It also
 * refreshes wire and imposter quality, per-player bone counts and texture streaming. ToDef picks a
 * platform- and memory-based default and sets firstTime, so the full cascade runs even if the
 * level is unchanged. The static type_* properties rescale the level into ranges for other code.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class SettingsQuality : Values.Value
{
    public enum Types
    {
        Fastest,
        Fast,
        Good,
        Beautiful,
        Fantastic,
		Unknown,
    }

    private bool lockCustom;

    /// <summary>
    /// Fastest gives 1, up to Fantastic which gives 5.
    /// </summary>
    public static float type_1_to_5 { get { return 1 + (int)type; } }
    /// <summary>
    /// Steps by 0.5 per level: Fastest 1, Fast 1.5, Good 2, Beautiful 2.5, Fantastic 3.
    /// </summary>
    public static float type_1_to_3 { get { return (int)type == 0 ? 1 : 1 + ((int)type) / 2f; } }
    /// <summary>
    /// Steps by 0.25 per level: Fastest 1, Fast 1.25, Good 1.5, Beautiful 1.75, Fantastic 2.
    /// </summary>
    public static float type_1_to_2 { get { return (int)type == 0 ? 1 : 1 + ((int)type) / 4f; } }
    public static int type_1_to_5i { get { return 1 + (int)type; } }

    public static Types type = Types.Good;

    internal override string GetName()
    {
        return "Quality";
    }

    public static bool isIntelGPU()
    {
        string deviceName = SystemInfo.graphicsDeviceName;
        // Both substrings must appear and the match is case-sensitive, so a name like "Intel Iris"
        // does not count.
        return deviceName.IndexOf("Intel") != -1 && deviceName.IndexOf("HD") != -1;
    }

    List<string> TypeStr = new List<string>();

    internal SettingsQuality()
    {
        // The static type is overwritten on every construction, so on mobile the starting level is
        // Fast rather than Good.
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
            type = Types.Fast;

        // Unknown is left out of TypeStr, so it never appears in the menu, and a stored "Unknown"
        // resolves to Good in SetValue.
        for (int i = 0; i <= (int)Types.Fantastic; i++)
            TypeStr.Add(((Types)i).ToString());
    }

    internal override void Init(MenuButton it)
    {
        (it as MenuSettingText).values = TypeStr.ToArray();
    }

    internal override void ToDef()
	{
		// firstTime makes the next SetValue run the full cascade even when the default equals the
		// current level.
		firstTime = true;

        if (Application.isEditor)
			SetValue(Types.Fast.ToString());
		else if (Platform.isOS())
			SetValue(Help_Settings_iOS.isFastDevice() ? Types.Beautiful.ToString() : Types.Fast.ToString());
		else if (Platform.isAndroid())
        {
            int systemMemory = SystemInfo.systemMemorySize;
            // For example, a 3000 MB Android device falls in the 2500–3499 band and gets Fast.
            if (systemMemory < 2500)
                SetValue(Types.Fastest.ToString());
            else
            if (systemMemory < 3500)
                SetValue(Types.Fast.ToString());
            else
                SetValue(Types.Good.ToString());
        }
        else if (isIntelGPU())
        {
            Debug.Log("Detect IntelGPU, use low settings vlues");
            SetValue(Types.Fast.ToString());
        }
		else
			SetValue(Types.Good.ToString());
    }

    internal override string GetValue() { return type.ToString(); }

	internal override void SetValue(string setVal)
    {
        // The local type shadows the static field. A name not in TypeStr resolves to Good.
        Types type = (Types)(TypeStr.IndexOf(setVal) == -1 ? TypeStr.IndexOf("" + SettingsQuality.Types.Good) : TypeStr.IndexOf(setVal));
		// firstTime starts true, so the first call always applies even if the stored level
		// matches.
		if (SettingsQuality.type == type && !firstTime)
			return;

		Settings.SettingsMayBeBad();
		SettingsQuality.type = type;
		firstTime = false;

		SettingsValues inst = SettingsValues.me;
		inst.render.full_screen_gui.UpQulity(SettingsQuality.type);
        inst.render.resolution.UpQulity(SettingsQuality.type);
		if (inst.render.vSync != null) inst.render.vSync.UpQulity(SettingsQuality.type);
        if (inst.render.textures != null) inst.render.textures.UpQulity(SettingsQuality.type);
        inst.render.resolution.UpQulity(SettingsQuality.type);
		inst.render.anisotropic.UpQulity(SettingsQuality.type);
		inst.render.distanceView.UpQulity(SettingsQuality.type);
		inst.render.animation.UpQulity(SettingsQuality.type);
		inst.render.reflection.UpQulity(SettingsQuality.type);
		inst.render.ssao.UpQulity(SettingsQuality.type);
		inst.render.colorCorrection.UpQulity(SettingsQuality.type);
		inst.render.aliasing.UpQulity(SettingsQuality.type);
        inst.render.blur.UpQulity(SettingsQuality.type);
        inst.render.traffic_dencity.UpQulity(SettingsQuality.type);
        inst.render.objects_dencity.UpQulity(SettingsQuality.type);
		inst.render.shadows.UpQulity(SettingsQuality.type);
        inst.render.deffered.UpQulity(SettingsQuality.type);
			inst.render.objects_dencity.UpQulity(SettingsQuality.type);
	inst.render.materialsQuality.UpQulity(SettingsQuality.type);

		if (inst.render.vSync != null) inst.render.vSync.ApplyQuality();

        // Soft particles need Beautiful or higher on Android (index above 2) but only Good or
        // higher elsewhere.
        if (Platform.isAndroid())
            QualitySettings.softParticles = ((int)type > 2);
        else
            QualitySettings.softParticles = ((int)type >= 2);
		WireData.UpQuality();
        ImposterManager.UpQuality();

        // Every registered Control with a PlayerSaveLoad recomputes its bones-per-vertex count for
        // the new level.
        foreach(Control c in Control.controls)
        {
            PlayerSaveLoad psl = c.GetComponent<PlayerSaveLoad>();
            if (psl)
                psl.UpdateCountBonesPerVertex(true);
        }

        UpdateTextureStreamingQuality();
    }

    internal bool ToCustom()
    {
        return true;
    }

    private bool firstTime = true;

    /// <summary>
    /// This has the same parameter list as object.GetType, so on a SettingsQuality reference it
    /// hides it and returns the preset level instead of the runtime type.
    /// </summary>
    internal Types GetType()
    {
        return type;
    }

    public void ForceResetToFastest()
    {
        // Safety fallback to allow external code to force a fresh, minimal quality setup.
        firstTime = true;
        // Setting firstTime first guarantees the cascade runs even when the level is already
        // Fastest.
        SetValue(Types.Fastest.ToString());
    }

    private void UpdateTextureStreamingQuality()
    {
        // Compute the memory budget based on current device memory
        float memoryBudget = 200f; // Default for higher memory devices
        // A memory size of 0 or less (not reported) keeps the 200 budget.
        if (SystemInfo.systemMemorySize > 0f)
        {
            // For example, a 2000 MB device falls under 2100 and gets a 100 budget.
            if (SystemInfo.systemMemorySize < 1200) // < 1.2 GB
            {
                memoryBudget = 50f; // Very low memory
            }
            else if (SystemInfo.systemMemorySize < 2100) // < 2.1 GB
            {
                memoryBudget = 100f; // Low memory
            }
            else if (SystemInfo.systemMemorySize < 3100) // < 3.1 GB
            {
                memoryBudget = 150f; // Moderate memory
            }
        }

        // Set max file I/O requests based on quality type
        int maxFileIORequests = 2; // Default for Fastest
        // Any level not listed here, including Unknown, keeps 2 requests.
        if (type == Types.Fast)
        {
            maxFileIORequests = 4;
        }
        else if (type == Types.Good)
        {
            maxFileIORequests = 6;
        }
        else if (type == Types.Beautiful)
        {
            maxFileIORequests = 8;
        }
        else if (type == Types.Fantastic)
        {
            maxFileIORequests = 10;
        }

        // Apply the streaming settings
        QualitySettings.streamingMipmapsMemoryBudget = memoryBudget;
        QualitySettings.streamingMipmapsMaxFileIORequests = maxFileIORequests;
        // The mip level reduction is fixed at 3 whatever the level or memory.
        QualitySettings.streamingMipmapsMaxLevelReduction = 3;
    }
}
