/*
 * Sets up global settings state through a single Settings component: localization and settings
 * values at startup, memory cleanup, difficulty and render-to-texture choices. A PlayerPrefs flag
 * marks settings as possibly bad, and it is cleared after 50000 ms of uptime or on destroy. If the
 * flag is still there at the next launch, quality is forced to fastest and saved.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Help_Settings_iOS
{
    public static bool isFastDevice()
    {

        return true;
    }
}

public class Settings : MonoBehaviour
{
    public enum HardLevel {Easy, Normal, Hard};
    public static int objects_dencity = 100;


    /// <summary>
    /// Checks in order: fullscreen GUI off or batch mode gives false, VR without a virtual screen
    /// gives false, a virtual screen gives true, and otherwise any resolution scale other than 100
    /// gives true.
    /// </summary>
    public static bool isUseRender2Texture
    {
        get
        {
            if (!SettingsValues.Render.FullScreenGUI.enabled || NetManagerTools.isCommandLineArgBatchmode())
            {
                return false;
            }
            if (hVR.isVrNoVirtualScreen)
            {
                return false;
            }
            if (hVR.isVirtualScreen)
            {
                return true;
            }
            return SettingsResolution.val != 100;
        }
    }

    static bool isPrint;
    static bool wasLowMem = false;


    /// <summary>
    /// Caches the result: -1 means not yet checked, 0 means not low, 1 means low. Only 1 to 1599 MB
    /// counts as low, so a reported 0 does not, and the warning is logged once.
    /// </summary>
    static int isLowMemResult = -1;
    public static bool isLowMemory()
    {
        if (isLowMemResult != -1)
        {
            return isLowMemResult == 1;
        }

        int mem = SystemInfo.systemMemorySize;
        isLowMemResult = 0;

        if (mem > 0 && mem < 1600)
        {
            if (!isPrint)
            {
                Debug.LogWarning("Low memory: " + SystemInfo.systemMemorySize);
                isPrint = true;
            }
            isLowMemResult = 1;
        }

        return isLowMemResult == 1;
    }

    static float lastTimeUnloadUnused = 0;

    /// <summary>
    /// Runs at most once per 60000 ms unless isIgnoreTimer is set. The cache clearing happens only
    /// on a low-memory pass, while unloading unused assets and garbage collection happen on every
    /// pass that gets through.
    /// </summary>
    public static void UnloadAllUnused(bool isLowMem = false, bool isIgnoreTimer = false)
    {
        if (nTime.Ms - lastTimeUnloadUnused < 60000 && !isIgnoreTimer)
            return;

        wasLowMem |= isLowMem;

        lastTimeUnloadUnused = nTime.Ms;
        if (wasLowMem)
        {
            wasLowMem = false;
            CachParticles.RemveAllCache();
            CachObj.RemveAllCache();
            ControlArray.RemoveAllCache();
            LinkResourceFile.RemoveUnusedResources();

            if (GroundLoader.me)
            {
                GroundLoader.me.UnloadUnusedCaches();
            }

            if (MapPro_ObjItem.cached != null)
                MapPro_ObjItem.cached.Clear();
        }

        Resources.UnloadUnusedAssets();
        hFPS.ShowGarbage(isLowMem);
        System.GC.Collect();
    }

    public AudioMixerLinks links;
    internal AudioMixerLinks linksFromBundle;
    public string linksGUID;

    public TextAsset LocalizationXml;

    public static bool isDefferedRendering = true;
    public static bool isActualDefferedRendering = true;

    /// <summary>
    /// Holds the time of the last SettingsMayBeBad call; 0 means no check is pending.
    /// </summary>
    static float time_check_bad_settings;

    public static HardLevel hardLevel = HardLevel.Normal;
    public static bool useImposters = true;

    /// <summary>
    /// A second instance destroys its own GameObject. The flag is read before SettingsMayBeBad
    /// rewrites it, so the last run's state is what gets checked.
    /// </summary>
    void Awake()
    {
        if (me != null)
        {
            Destroy(gameObject);
            return;
        } 
        
        me = this;

        bool  wasBadSettings = PlayerPrefs.HasKey(key_bad_settings);
        new LocalizationManager();
        new SettingsValues();

        CheckWasCrashLastTime(wasBadSettings);
    }

    const string key_bad_settings = "maybe_bad_settings";

    void CheckWasCrashLastTime(bool wasBadSettings)
    {
        if (wasBadSettings)
        {
            Debug.Log("key_bad_settings exists in pres, set quality to Fastest");
            SettingsValues.me.render.quality.ForceResetToFastest();
            SettingsValues.me.Save();
        }

        SettingsMayBeBad();
    }

    internal static void SettingsMayBeBad()
    {
        time_check_bad_settings = nTime.Ms;
        if (!PlayerPrefs.HasKey(key_bad_settings))
        {
            PlayerPrefs.SetInt(key_bad_settings, 1);
            PlayerPrefs.Save();
        }
    }

    internal static void SettingsAreOk()
    {
        if (PlayerPrefs.HasKey(key_bad_settings))
        {
            PlayerPrefs.DeleteKey(key_bad_settings);
            PlayerPrefs.Save();
        }
        time_check_bad_settings = 0;
    }

    /// <summary>
    /// Once 50000 ms have passed since the settings were marked, they count as good and the flag is
    /// removed.
    /// </summary>
    internal void Up()
    {
        if (time_check_bad_settings > Mathf.Epsilon && nTime.Ms - time_check_bad_settings > 50000)
            SettingsAreOk();
    }

    /// <summary>
    /// Applies listener volume at once, then again after the bundle's AudioMixerLinks loads.
    /// </summary>
    void Start()
    {
        SettingsValues.me.sound.UpListnerVolume();

        DownloadAssetBundle.DownloadByGUID(linksGUID, delegate (DownloadAssetBundle.Bundle bundle)
        {
            linksFromBundle = bundle.FindByType< AudioMixerLinks>();
            SettingsValues.me.sound.UpListnerVolume();
        });
    }

    /// <summary>
    /// Clears the singleton only if it points to this instance, and removes the flag on a normal
    /// shutdown.
    /// </summary>
    void OnDestroy()
    {
        if (me == this)
        {
            me = null;
        }
        SettingsAreOk();
    }

    internal static Settings me;
    void OnGUI_not_used()
    {
        SettingsValues.me.render.resolution.OnGUI_Manual();
    }

    /// <summary>
    /// Gives 0.3 for Easy, 0.6 for Normal and 1 for Hard.
    /// </summary>
    public static float curHardLevelMul
    {
        get
        {
            if (hardLevel == HardLevel.Easy)
                return 0.3f;
            else if (hardLevel == HardLevel.Normal)
                return 0.6f;
            else
                return 1;
        }
    }
}
