/*
 * Holds the render settings as a group of Value objects, each turning a stored string into live
 * engine state such as QualitySettings, Screen or static flags. The constructor creates every
 * child and sets its parent to this group. Update must be called repeatedly: its first call
 * applies the display and fullscreen choice, later calls count down a pending display switch and
 * notify GameUI when the screen size changes. Apply does nothing on iOS and Android; elsewhere it
 * switches between windowed and fullscreen at the chosen display's native size. Most children also
 * offer UpQulity, which maps a SettingsQuality.Types preset to a value through SetValue.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine.Rendering;
using UnityStandardAssets.ImageEffects;



partial class SettingsValues : Values
{ 
    internal class Render : Values
    {
        /// <summary>
        /// Set by the first Update. Until then FullScrean and ActiveDisplay only store the value,
        /// so values set while loading do not trigger Apply.
        /// </summary>
        public bool isInited;
        /// <summary>
        /// Number of Update calls left before a deferred Apply(false) after a display change; 0
        /// means no switch is pending. Apply sets it to 8.
        /// </summary>
        int isNeedChangeScreenIndex;
        /// <summary>
        /// Last screen size seen by Update, used to notice a resize and refresh the GUI once per
        /// change.
        /// </summary>
        int lastScreenW;
        int lastScreenH;

        internal SettingsResolution resolution;
        FullScrean fullScrean;
        internal ActiveDisplay activeDisplay;
        internal SettingsQuality quality;
        internal VSync vSync;
        internal Textures textures;
        internal Anisotropic anisotropic;
        internal DistanceView distanceView;
        internal Animation animation;
        internal Reflection reflection;
        internal SSAO ssao;
        internal ColorCorrection colorCorrection;
        internal Aliasing aliasing;
        internal MotionBlur blur;
        internal DefferedRendering deffered;
        internal TrafficDencity traffic_dencity;
        internal ObjectsDencity objects_dencity;
        internal FullScreenGUI full_screen_gui;
        internal SettingsShadow shadows;
        internal MaterialsQuality materialsQuality;
        internal CarsDeformation carsDeformation;

        /// <summary>
        /// Gate for the SSAO and motion blur menu items; it returns true on every platform.
        /// </summary>
        private static bool isAllowiOS_Extra { get { return true; } }

        /// <summary>
        /// Creates every render setting with this group as its parent.
        /// </summary>
        internal Render()
        {
            fullScrean = new FullScrean() { parent = this };
            activeDisplay = new ActiveDisplay() { parent = this };
            quality = new SettingsQuality() { parent = this };
            resolution = new SettingsResolution() { parent = this};
            vSync = new VSync() { parent = this};
            textures = new Textures() {parent = this};
            anisotropic = new Anisotropic() {parent = this};
            distanceView = new DistanceView() {parent = this};
            animation = new Animation() { parent = this};
            reflection = new Reflection() { parent = this};
            ssao = new SSAO() { parent = this};
            colorCorrection = new ColorCorrection() { parent = this};
            aliasing = new Aliasing() {parent = this};
            blur = new MotionBlur() {parent = this};
            deffered = new DefferedRendering() {parent = this};
            traffic_dencity = new TrafficDencity() {parent = this};
            objects_dencity = new ObjectsDencity() { parent = this };
            full_screen_gui = new FullScreenGUI() { parent = this };
            shadows = new SettingsShadow() {parent = this};
            materialsQuality = new MaterialsQuality() { parent = this };
            carsDeformation = new CarsDeformation() { parent = this };
        }

        /// <summary>
        /// Builds a Resolution from the display's systemWidth and systemHeight, its native size,
        /// rather than from the current window size.
        /// </summary>
        Resolution GetMaxResolution(int index)
        {
            Resolution maxRes = default(Resolution);
            if (index < 0 || index >= Display.displays.Length)
                Debug.LogError("GetMaxResolution index " + index);

            Display display = Display.displays[index];
            maxRes.width = display.systemWidth;
            maxRes.height = display.systemHeight;
            return maxRes;
        }

        /// <summary>
        /// Expected to run every frame, through SettingsValues.Update.
        /// </summary>
        internal void Update()
        {
            // The first call applies the stored display and fullscreen choice once, after loading
            // has finished setting values.
            if (!isInited)
            {
                isInited = true;
                Apply(false);
            }

            // Counts down a display switch started by Apply. Apply sets 8, so the eighth Update
            // after the switch reaches 0 and runs Apply(false) on the new display.
            if (isNeedChangeScreenIndex > 0)
            {
                isNeedChangeScreenIndex--;
                if (isNeedChangeScreenIndex == 0)
                    Apply(false);
            }

            // Any size change, whether made by Apply or by the user resizing the window, refreshes
            // the GUI layout.
            if (lastScreenW != Screen.width || lastScreenH != Screen.height)
            {
                lastScreenW = Screen.width;
                lastScreenH = Screen.height;
                if (GameUI.me)
                    GameUI.me.UpResolution();
            }
        }

        /// <summary>
        /// isChangedCurDisplay true starts a two-step display switch; false only reconciles
        /// fullscreen with the setting.
        /// </summary>
        internal void Apply(bool isChangedCurDisplay = true)
        {
            // Mobile players leave the resolution and display choice to the OS.
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
                return;

            // The clamped 0-based index is saved under UnitySelectMonitor, the key the
            // ActiveDisplay constructor reads back.
            int displayIndex = activeDisplay.DisplayIndex();
            PlayerPrefs.SetInt("UnitySelectMonitor", displayIndex);
            PlayerPrefs.Save();
            Resolution maxRes = GetMaxResolution(displayIndex);

            // On a display change, drop out of fullscreen (to half size) or shrink the window by
            // one pixel now, and defer the full Apply by 8 Update calls. While a countdown is
            // running this step is skipped, and the code falls through to the fullscreen logic
            // below.
            if (isChangedCurDisplay && isNeedChangeScreenIndex == 0)
            {
                isNeedChangeScreenIndex = 8;
                // Cleared because the window leaves fullscreen here.
                fullScrean.wasInFullScreen = false;
                if (Screen.fullScreen)
                    Screen.SetResolution(Screen.width / 2, Screen.height / 2, false);
                else
                    Screen.SetResolution(Screen.width - 1, Screen.height - 1, false);
                return;
            }

            // Fullscreen requested: if not already fullscreen, switch at the display's native size
            // and record that size as SettingsResolution's default width and height.
            if (nHelp.toBoolSafe(fullScrean.GetValue()))
            {
                fullScrean.wasInFullScreen = true;
                if (!Screen.fullScreen)
                {
                    SettingsResolution.SetDefWH(maxRes.width, maxRes.height);
                    Screen.SetResolution(maxRes.width, maxRes.height, true);
                }
            }
            else
            if (Screen.fullScreen)
            {
                // Windowed requested while still fullscreen: use 75% of native size if Apply
                // entered fullscreen earlier, otherwise the full native size. Example: a native
                // size of 1920x1080 with wasInFullScreen set gives a 1440x810 window.
                float scale = fullScrean.wasInFullScreen ? 0.75f : 1f;
                Screen.SetResolution((int)(maxRes.width * scale), (int)(maxRes.height * scale), false);
            }
        }

        /// <summary>
        /// Fullscreen on/off, stored as "true" or "false". On Android, iOS (Platform.isOS) and in
        /// the editor it is pinned to true and its menu item is hidden.
        /// </summary>
        public class FullScrean : Value
        {
            bool isAlwaysTrue;
            /// <summary>
            /// True once Apply has entered fullscreen. It chooses the 0.75 scale when fullscreen is
            /// left.
            /// </summary>
            internal bool wasInFullScreen;

			/// <summary>
			/// The same platform test the constructor uses to set isAlwaysTrue.
			/// </summary>
			internal static bool isMustAlwaysFullScreen() { return (Platform.isAndroid() || Platform.isOS() || Platform.isEditor()); }

			internal FullScrean() 
            {               
                strValue = "true";

                if (Platform.isAndroid() || Platform.isOS() || Platform.isEditor())
                    isAlwaysTrue = true;            
            }

            internal override void ToDef()
            {
                SetValue("true");
            }

            internal override void Init(MenuButton it)
            {
                it.gameObject.SetActive(!isAlwaysTrue);
            }

            /// <summary>
            /// Acts only when the boolean actually changes, and a pinned instance always stores
            /// true. Apply runs only after Render is inited, so values loaded at startup wait for
            /// the first Update.
            /// </summary>
            internal override void SetValue(string setVal)
            {
                if (nHelp.toBoolSafe(strValue) != nHelp.toBoolSafe(setVal))
                {
                    strValue = isAlwaysTrue ? "true" : (nHelp.toBoolSafe(setVal) ? "true" : "false");
                    if (SettingsValues.me.render.isInited)
                        SettingsValues.me.render.Apply(false);
                }
            }
        }

        /// <summary>
        /// Toggle mirrored into the static enabled flag. On Steam builds it cannot change and its
        /// menu item is hidden; any change re-applies the current resolution.
        /// </summary>
        public class FullScreenGUI : Value
        {
            public static bool enabled = true;

            bool canChange;
            internal FullScreenGUI()
            {
                strValue = "true";
                canChange = !Platform.isSteam();
            }

            internal override void Init(MenuButton it)
            {
                it.gameObject.SetActive(canChange);
            }

            internal override void SetValue(string setVal)
            {
                if (nHelp.toBoolSafe(strValue) != nHelp.toBoolSafe(setVal) && canChange)
                {
                    enabled = nHelp.toBoolSafe(setVal);
                    strValue = nHelp.toBoolSafe(setVal) ? "true" : "false";

                    if (SettingsValues.me.render.resolution != null)
                    {
                        SettingsValues.me.render.resolution.Apply();
                    }
                }
            }

            /// <summary>
            /// Fastest and Fast presets on Android devices with less than 2800 MB of system memory
            /// turn it off; every other case turns it on.
            /// </summary>
            public void UpQulity(SettingsQuality.Types type)
            {
                if (type == SettingsQuality.Types.Fastest || type == SettingsQuality.Types.Fast)
                {
                    if (Platform.isAndroid() && SystemInfo.systemMemorySize < 2800)
                    {
                        SetValue("false");
                        return;
                    }
                }
                SetValue("true");
            }
        }

        /// <summary>
        /// The chosen monitor as a 1-based string. DisplayIndex turns it into a 0-based index
        /// clamped to the connected displays.
        /// </summary>
        public class ActiveDisplay : Value
        {
            internal ActiveDisplay() 
            {
                // The saved key is 0-based, so a stored 0 becomes "1". A result outside 1..8 after
                // adding one falls back to "1".
                if (PlayerPrefs.HasKey("UnitySelectMonitor"))
                {
                    int savedDisplay = PlayerPrefs.GetInt("UnitySelectMonitor") + 1;
                    strValue = savedDisplay > 0 && savedDisplay <= 8 ? savedDisplay.ToString() : "1";
                }
                else strValue = "1";
            }

            internal override void ToDef()
            {
                SetValue("1");
            }

            internal override void Init(MenuButton it)
            {
                // Shown only when more than one display is connected and outside the editor. The
                // options are "1" to "N" for N displays.
                it.gameObject.SetActive(Display.displays.Length > 1 && !Application.isEditor);
                List<string> res = new List<string>();
                for (int i = 0; i < Display.displays.Length; i++)
                {
                    res.Add((i + 1).ToString());
                }

                (it as MenuSettingText).values = res.ToArray();
            }

            /// <summary>
            /// Any different string calls Apply(true) once Render is inited, which starts the
            /// deferred display switch.
            /// </summary>
            internal override void SetValue(string setVal)
            {
                if (strValue != setVal)
                {
                    strValue = setVal;
                    int newDisplayIndex = DisplayIndex();
                    if (newDisplayIndex != -1)
                    {
                        if (newDisplayIndex < -1 || newDisplayIndex > Display.displays.Count())
                        {
                            strValue = "1";
                        }
                        
                    }

                    if (SettingsValues.me.render.isInited)
                        SettingsValues.me.render.Apply(isChangedCurDisplay: true);
                }
            }

            /// <summary>
            /// Parses the string, with 0 passed as the fallback, subtracts one and clamps to
            /// 0..Length-1. Example: "3" with two displays gives 2, which is clamped to 1; "0"
            /// gives -1, which is clamped to 0.
            /// </summary>
            internal int DisplayIndex()
            {
                int getRes = nHelp.ToIntFafe(strValue, 0) - 1;

                if (getRes < 0)
                    return 0;
                else
                if (getRes >= Display.displays.Length)
                    return Display.displays.Length - 1;

                return getRes;
            }
        }

        /// <summary>
        /// Stored as "true" or "false". In the editor and on Android, iOS and WebGL it is pinned to
        /// true and its menu item is hidden.
        /// </summary>
        internal class VSync : Value
        {
            bool alwaysEnable;

            internal VSync() 
            {
                strValue = "false";
                alwaysEnable = Application.isEditor || Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.WebGLPlayer;
            }

            internal override void Init(MenuButton it)
            {
                it.gameObject.SetActive(!alwaysEnable);
            }

            /// <summary>
            /// The change is pushed only when quality.ToCustom() returns true.
            /// </summary>
            internal override void SetValue(string setVal)
            {
                if (nHelp.toBoolSafe(strValue) != nHelp.toBoolSafe(setVal))
                {
                    strValue = alwaysEnable || nHelp.toBoolSafe(setVal) ? "true" : "false";
                    if (SettingsValues.me.render.quality.ToCustom()) ApplyQuality();                    
                }
            }
            
            internal void ApplyQuality()
            {
            }

            /// <summary>
            /// Every preset asks for false, which the pinned platforms store as true.
            /// </summary>
            internal void UpQulity(SettingsQuality.Types qulity)
            {
                SetValue("false");
            }
        }

        /// <summary>
        /// Texture resolution. The index of "Full Size" (0) or "Half Size" (1) is written to
        /// QualitySettings.masterTextureLimit, where 1 drops one mip level. It is shown and applied
        /// only on low-memory devices or in debug builds.
        /// </summary>
        public class Textures : Value
        {
            internal Textures() 
            {
                strValue = GetDefValue();
            }

            static string[] sizes = new string[] { "Full Size", "Half Size" };

            internal override void Init(MenuButton it)
            {
                (it as MenuSettingText).values = sizes;

                it.gameObject.SetActive(Settings.isLowMemory() || UnityEngine.Debug.isDebugBuild);
            }

            internal override void SetValue(string val)
            {
                // Unknown names become "Full Size".
                val = sizes.ToList().IndexOf(val) == -1 ? sizes.First() : val;

                if (strValue != val)
                {
                    strValue = val;
                    ApplyQuality();
                }
            }

            /// <summary>
            /// Writes the default directly instead of through SetValue, so ApplyQuality runs even
            /// when the value did not change.
            /// </summary>
            internal override void ToDef()
            {
                strValue = GetDefValue();
                ApplyQuality();
            }

            internal void ApplyQuality()
            {
                if (!Settings.isLowMemory() && !UnityEngine.Debug.isDebugBuild)
                    return;

                int mm = sizes.ToList().IndexOf(strValue);
                // An unknown string (index -1) maps to limit 0.
                int newVal = mm < 0 || mm > 1 ? 0 : mm;

                if (newVal != UnityEngine.QualitySettings.masterTextureLimit)
                {
                    UnityEngine.Debug.Log("Set QualitySettings.masterTextureLimit: " + newVal);
                    UnityEngine.QualitySettings.masterTextureLimit = newVal;
                }
            }

            public void UpQulity(SettingsQuality.Types qulity)
            {
                ToDef();
            }
            
            /// <summary>
            /// Full Size when mip streaming is supported and active; otherwise Half Size on
            /// low-memory devices and Full Size elsewhere.
            /// </summary>
            string GetDefValue()
            {
                if (SystemInfo.supportsMipStreaming && QualitySettings.streamingMipmapsActive)
                    return sizes.First();

                if (Settings.isLowMemory())
                    return sizes.Last();

                return sizes.First();
            }
        }

        /// <summary>
        /// The index into Types is cast to Unity's AnisotropicFiltering, so the order Disable,
        /// ByTexture, ForceOn lines up with Disable, Enable, ForceEnable. Unknown strings become
        /// ByTexture.
        /// </summary>
        public class Anisotropic : Value
        {
            static string[] Types = new string[] { "Disable", "ByTexture", "ForceOn" };     
            internal Anisotropic() 
            {
                strValue = Types[0];  
            }

            internal override void Init(MenuButton it)
            {
                (it as MenuSettingText).values = Types;
            }

            internal override void SetValue(string val)
            {
                if (strValue != val)
                {
                    strValue = Types.ToList().IndexOf(val) == -1 ? Types[1] : val;
                    QualitySettings.anisotropicFiltering = (AnisotropicFiltering)Types.ToList().IndexOf(strValue);
                }
            }

            /// <summary>
            /// Fast and Fastest disable it, Fantastic forces it on, and all other presets use
            /// per-texture settings.
            /// </summary>
            public void UpQulity(SettingsQuality.Types qulity)
            {
				if (qulity == SettingsQuality.Types.Fast || qulity == SettingsQuality.Types.Fastest)
					SetValue(Types.First());
				else
				if (qulity == SettingsQuality.Types.Fantastic)
					SetValue(Types.Last());
				else SetValue(Types[1]);
			}
        }

        /// <summary>
        /// Traffic percentage, default 50, mirrored into a static alpha. GetAlpha maps 0..100 onto
        /// 0.3..1.0, so 50 gives 0.3 + 0.5 * 0.7 = 0.65.
        /// </summary>
        internal class TrafficDencity : Value
        {
            int val = 50;
            internal static float alpha = 0.5f;

            internal float GetAlpha()
            {
                return 0.3f + val / 100f * 0.7f;
            }
            internal override string GetValue()
            {
                return val.ToString();
            }
            internal override void SetValue(string setVal)
            {
                if (val != nHelp.ToIntFafe(setVal))
                {
                    val = nHelp.ToIntFafe(setVal);
                    alpha = GetAlpha();
                }
            }

            /// <summary>
            /// The preset's integer value divided by 4 gives the percentage, scaled by 0.6 on
            /// Android. Example: value 2 gives "50", or "30" on Android.
            /// </summary>
            public void UpQulity(SettingsQuality.Types qulity)
            {
                float m = (int)qulity / 4f;
                if (Platform.isAndroid())
                    m *= 0.6f;
                SetValue(((int)(m * 100f)).ToString());
            }
        }

        /// <summary>
        /// Stored in Settings.objects_dencity rather than strValue. A change refreshes the loaded
        /// map, the weather flare state and every Decal instance.
        /// </summary>
        internal class ObjectsDencity : Value
        {
            internal override string GetValue()
            {
                return Settings.objects_dencity.ToString();
            }
            internal override void SetValue(string setVal)
            {
                if (Settings.objects_dencity != nHelp.ToIntFafe(setVal))
                {
                    Settings.objects_dencity = nHelp.ToIntFafe(setVal);

                    // The map refresh is skipped when no MapProLoader exists.
                    if (MapProLoader.me)
                        MapProLoader.me.mapPro.UpdateObjectsDencity();

                    WeatherManager.CheckFlareEnabled();
                    foreach (var it in Decal.instances)
                        it.UpdateObjectsDencity();
                }
            }

            /// <summary>
            /// Percentage from the preset value divided by 4. Android bends it with a 1.4 power,
            /// iOS lifts it into 50..100, and Steam without an Intel GPU into 70..140. Example:
            /// value 4 on Steam with a non-Intel GPU gives 1.4, so "140"; value 2 on Android alone
            /// gives 0.5^1.4 ≈ 0.379, so "37".
            /// </summary>
            public void UpQulity(SettingsQuality.Types qulity)
            {
                float m = (int)qulity / 4f;
                if (Platform.isAndroid())
                    m = Mathf.Pow(m, 1.4f);
                if (Platform.isOS())
                    m = 0.5f + m * 0.5f;
                else
                if (Platform.isSteam() && !SettingsQuality.isIntelGPU())
                    m = 0.7f + m * 0.7f;
                SetValue(((int)(m * 100f)).ToString());
            }
        }

        /// <summary>
        /// View distance percentage, default 30, with a static alpha of val/100 (0 for values of 0
        /// or below). ApplyQuality sets QualitySettings.lodBias to 1 + 2 * alpha, so 30 gives 1.6
        /// and 100 gives 3.
        /// </summary>
        internal class DistanceView : Value
        {
            int val = 30;
            internal static float alpha = 0.3f;

            internal float GetAlpha()
            {
                if (val <= 0) return 0;
                return val / 100f;
            }
            internal override string GetValue()
            {
                return val.ToString();
            }
            internal override void SetValue(string setVal)
            {
                if (val != nHelp.ToIntFafe(setVal))
                {
                    val = nHelp.ToIntFafe(setVal);
                    alpha = GetAlpha();
                    ApplyQuality();
                }
            }

            /// <summary>
            /// The preset value divided by 4 as a percentage, times 0.7 on Android: value 4 gives
            /// "100", or "70" on Android.
            /// </summary>
            public void UpQulity(SettingsQuality.Types qulity)
            {
                float m = (int)qulity / 4f;
                if (Platform.isAndroid())
                    m *= 0.7f;
                SetValue(((int)(m * 100f)).ToString());            
            }

            internal void ApplyQuality()
            {
                float newVal = 1f + GetAlpha() * 2;               
                // lodBias is written, and every global::DistanceView component told to UpLoadBias,
                // only when the value actually changes.
                if (Math.Abs(QualitySettings.lodBias - newVal) > Mathf.Epsilon)
                {
                    QualitySettings.lodBias = newVal;
                    foreach (var d in GameObject.FindObjectsOfType<global::DistanceView>())
                        d.UpLoadBias();                    
                }
            }

            /// <summary>
            /// Reads the static SettingsQuality.type, not this setting's value. The base of 30
            /// drops to 25, 20 or 18 for Good, Fast and Fastest, then is scaled by 0.9 on iOS or
            /// 0.8 on Android. Example: Fast on Android gives 20 * 0.8 = 16.
            /// </summary>
            public static float GetDistViewForPlayerInCar()
            {               
                float getVal = 30;
                if (SettingsQuality.type == SettingsQuality.Types.Fastest)
                    getVal = 18;
                else
                if (SettingsQuality.type == SettingsQuality.Types.Fast)
                    getVal = 20;
                else
                if (SettingsQuality.type == SettingsQuality.Types.Good)
                    getVal = 25;

                getVal *= Platform.isOS() ? 0.9f : Platform.isAndroid() ? 0.8f : 1;
                return getVal;
            }
        }

        /// <summary>
        /// Low or Normal, with a menu item that is always hidden. Unknown strings become Normal.
        /// </summary>
        public class Animation : Value
        {
            static string[] Types = new string[] { "Low", "Normal" };         

            internal Animation() 
            {
                strValue = Types.Last();  
            }

            internal override void Init(MenuButton it)
            {
                (it as MenuSettingText).values = Types;
                it.gameObject.SetActive(false);
            }

            internal override void SetValue(string val)
            {
                if (strValue != val)
                {
                    strValue = Types.ToList().IndexOf(val) == -1 ? Types.Last() : val;

                    Debug.LogError("Animation quality not emplemented");
                }
            }

            /// <summary>
            /// Fastest and Fast choose Low, other presets Normal.
            /// </summary>
            public void UpQulity(SettingsQuality.Types qulity)
            {
                if (qulity == SettingsQuality.Types.Fastest || qulity == SettingsQuality.Types.Fast)
                    SetValue(Types.First());
                else SetValue(Types.Last());
            }
        }

        /// <summary>
        /// On/off flag with a hidden menu item. When a change is pushed, WaterSettings.me is asked
        /// to refresh.
        /// </summary>
        internal class Reflection : Value
        {           
            internal Reflection() 
            {
                strValue = "true";
            }

            internal override void Init(MenuButton it)
            {
                it.gameObject.SetActive(false);
            }

            internal override void SetValue(string setVal)
            {
                if (nHelp.toBoolSafe(strValue) != nHelp.toBoolSafe(setVal))
                {
                    strValue = nHelp.toBoolSafe(setVal) ? "true" : "false";
                    // Pushed only when quality.ToCustom() returns true.
                    if (SettingsValues.me.render.quality.ToCustom()) 
                        ApplyQuality();
                }
            }

            internal void ApplyQuality()
            {                
                if (WaterSettings.me != null)
                    WaterSettings.me.UpQuality();
            }

            /// <summary>
            /// On for presets whose integer value is above 2.
            /// </summary>
            public void UpQulity(SettingsQuality.Types qulity)
            {
                SetValue((int)qulity > 2 ? "true" : "false");
            }
        }

        /// <summary>
        /// Off, Low, Medium or High. The default is Off on Android and iOS and Medium elsewhere;
        /// unknown strings become Medium. Changes call GameUI.me.UpResolution.
        /// </summary>
        public class SSAO : Value
        {            
            static string[] Types = new string[] { "Off" , "Low", "Medium", "High"};

            internal SSAO()
            {               
                strValue = (Platform.isAndroid() || Platform.isOS()) ? Types.First() : "Medium";
            }

            internal override void Init(MenuButton it)
            {
                it.gameObject.SetActive(isAllowiOS_Extra);
               
                (it as MenuSettingText).values = Types;
            }

            internal override void SetValue(string val)
            {
                if (strValue != val)
                {
                    strValue = Types.ToList().IndexOf(val) == -1 ? "Medium" : val;
                    if (GameUI.me)
                        GameUI.me.UpResolution();
                }
            }

            /// <summary>
            /// Android and iOS always get Off. Elsewhere the preset's integer value indexes Types,
            /// clamped to High; for example, value 4 gives index 3, High.
            /// </summary>
            public void UpQulity(SettingsQuality.Types qulity)
            {
                if (Platform.isAndroid() || Platform.isOS())
                    SetValue(Types.First());
                else
                {
                    int valNeed = (int)qulity;
                    if (valNeed >= Types.Length)
                        valNeed = Types.Length - 1;
                    SetValue(Types[valNeed]);
                }
            }

            /// <summary>
            /// Anything past Off counts as enabled.
            /// </summary>
            internal bool isEnabled()
            {
                return Types.ToList().IndexOf(strValue) > 0;
            }

            /// <summary>
            /// Shifts the index down by one into ScreenSpaceAmbientOcclusion.SSAOSamples: Low gives
            /// 0, Medium 1, High 2. Off also gives 0, so only isEnabled tells Off apart from Low.
            /// </summary>
            internal ScreenSpaceAmbientOcclusion.SSAOSamples GetSamples()
            {
                int m = Types.ToList().IndexOf(strValue) - 1;
                if (m < 0) m = 0;
                return (ScreenSpaceAmbientOcclusion.SSAOSamples)m;
            }            
        }

        /// <summary>
        /// Level kept as the Types enum. TypeStr holds the enum names in order, so a list index
        /// equals the enum value; unknown strings become High (3).
        /// </summary>
        public class ColorCorrection : Value
        {
            List<string> TypeStr = new List<string>();
            internal enum Types { Off, Low, Medium, High }
            Types type = Types.High;

            internal ColorCorrection()
            {
                for (int i = 0; i <= 3; i++)
                    TypeStr.Add(((Types)i).ToString());
            }

            internal override void Init(MenuButton it)
            {
                (it as MenuSettingText).values = TypeStr.ToArray();
            }

            internal override string GetValue()
            {
                return type.ToString();
            }

            internal override void SetValue(string setVal)
            {
                Types newType = (Types)(TypeStr.IndexOf(setVal) == -1 ? 3 : TypeStr.IndexOf(setVal));

                if (type != newType)
                {
                    type = newType;
                    if (GameUI.me)
                        GameUI.me.UpResolution();
                }
            }

            /// <summary>
            /// The order of checks matters: Fastest or low memory gives Off before the Android/iOS
            /// test can give Low. Good gives Medium and the rest High.
            /// </summary>
            public void UpQulity(SettingsQuality.Types qulity)
            {
                if (qulity == SettingsQuality.Types.Fastest || Settings.isLowMemory())
                    SetValue(Types.Off.ToString());
                else
                if (qulity == SettingsQuality.Types.Fast || Platform.isAndroid() || Platform.isOS())
                    SetValue(Types.Low.ToString());
                else
                if (qulity == SettingsQuality.Types.Good)
                    SetValue(Types.Medium.ToString());
                else SetValue(Types.High.ToString());
            }

            internal Types CurType()
            {
                return type;
            }
        }

        /// <summary>
        /// FXAA level kept as Types, with each name in TypeStr at its enum index. Unknown strings
        /// become FXAA_normal (2).
        /// </summary>
        public class Aliasing : Value
        {
            List<string> TypeStr = new List<string>();
            internal enum Types { Off = 0, FXAA_low = 1, FXAA_normal = 2, FXAA_hi = 3} 
            Types type = Types.FXAA_normal;

            internal Aliasing()
            {
                for (int i = 0; i <= 3; i++)
                    TypeStr.Add(((Types)i).ToString());
            }

            internal override void Init(MenuButton it)
            {
                (it as MenuSettingText).values = TypeStr.ToArray();
            }

            internal override string GetValue()
            {
                return type.ToString();
            }

            internal override void SetValue(string setVal)
            {
                Types newType = (Types)(TypeStr.IndexOf(setVal) == -1 ? 2 : TypeStr.IndexOf(setVal));

                if (type != newType)
                {
                    type = newType;
                    if (GameUI.me)
                        GameUI.me.UpResolution();
                }
            }

            /// <summary>
            /// Android, iOS, Fastest and Fast get Off; Good gets FXAA_normal and higher presets
            /// FXAA_hi.
            /// </summary>
            public void UpQulity(SettingsQuality.Types qulity)
            {
                if (Platform.isAndroid() || Platform.isOS())
                    SetValue(Types.Off.ToString());
                else
				if (qulity == SettingsQuality.Types.Fastest || qulity == SettingsQuality.Types.Fast)
					SetValue(Types.Off.ToString());
				else
				if (qulity == SettingsQuality.Types.Good)
					SetValue(Types.FXAA_normal.ToString());
				else SetValue(Types.FXAA_hi.ToString());
			}

			internal Types CurType()
            {
                return type;
            }
        }

        /// <summary>
        /// Off, Medium or High, with unknown strings becoming High. The static isEnabled is
        /// recomputed on every SetValue call, even when the type does not change. The menu item
        /// appears only where motion vectors are supported.
        /// </summary>
        public class MotionBlur : Value
        {
            List<string> TypeStr = new List<string>();
            internal static bool isEnabled;
            internal enum Types { Off = 0, Medium = 1, High = 2 }
            Types type = Types.High;

            internal MotionBlur()
            {
                for (int i = 0; i <= 2; i++)
                    TypeStr.Add(((Types)i).ToString());
            }

            internal override void Init(MenuButton it)
            {
                (it as MenuSettingText).values = TypeStr.ToArray();
                it.gameObject.SetActive(SystemInfo.supportsMotionVectors && isAllowiOS_Extra);
            }

            internal override string GetValue()
            {
                return type.ToString();
            }

            internal override void SetValue(string setVal)
            {
                Types newType = (Types)(TypeStr.IndexOf(setVal) == -1 ? 2 : TypeStr.IndexOf(setVal));
                isEnabled = newType != 0;

                if (type != newType)
                {
                    type = newType;
                    if (GameUI.me)
                        GameUI.me.UpResolution();
                }
            }

            /// <summary>
            /// Off on Fastest, Fast, Android and iOS; Medium for Good and Beautiful; High
            /// otherwise.
            /// </summary>
            public void UpQulity(SettingsQuality.Types qulity)
            {
                if (qulity == SettingsQuality.Types.Fastest || qulity == SettingsQuality.Types.Fast ||
                    Platform.isAndroid() || Platform.isOS())
                    SetValue(Types.Off.ToString());
                else
                if (qulity == SettingsQuality.Types.Good || qulity == SettingsQuality.Types.Beautiful)
                    SetValue(Types.Medium.ToString());
                else SetValue(Types.High.ToString());
            }

            internal Types CurType()
            {
                return type;
            }
        }

        /// <summary>
        /// Backed by Settings.isDefferedRendering and needs more than 3 render targets. On hardware
        /// with fewer, the flag stays false even when true is requested.
        /// </summary>
        internal class DefferedRendering : Value
        {
            internal override void Init(MenuButton it)
            {
                it.gameObject.SetActive(SystemInfo.supportedRenderTargetCount > 3);
            }
            internal override string GetValue()
            {
                return !Settings.isDefferedRendering ? "false" : "true";
            }
            internal override void SetValue(string setVal)
            {
                if (Settings.isDefferedRendering != nHelp.toBoolSafe(setVal))
                {
                    Settings.isDefferedRendering = nHelp.toBoolSafe(setVal) && SystemInfo.supportedRenderTargetCount > 3;
                    if (GameUI.me) GameUI.me.UpResolution();
                    // After a change, all decal objects are removed through
                    // Decal.Arr.instance.RemoveAllGo.
                    Decal.Arr.instance.RemoveAllGo();
                }
            }

            /// <summary>
            /// Only ever turns deferred rendering off (on iOS, Android or Intel GPUs), otherwise
            /// leaving it as it is. It writes the flag directly, so the GUI refresh and decal
            /// removal in SetValue do not run.
            /// </summary>
            public void UpQulity(SettingsQuality.Types qulity)
            {
                if (Platform.isOS() || Platform.isAndroid() || SettingsQuality.isIntelGPU())
                    Settings.isDefferedRendering = false;
            }
        }

        /// <summary>
        /// Backed by CarDamageMesh.isCreateDamageMeshsForCar. Turning it off calls FixIt(false) on
        /// every CarControl in Control.controls.
        /// </summary>
        internal class CarsDeformation : Value
        {
            internal override void Init(MenuButton it)
            {
            }

            internal override string GetValue()
            {
                return !CarDamageMesh.isCreateDamageMeshsForCar ? "false" : "true";
            }

            internal override void SetValue(string setVal)
            {
                if (CarDamageMesh.isCreateDamageMeshsForCar != nHelp.toBoolSafe(setVal))
                {
                    CarDamageMesh.isCreateDamageMeshsForCar = nHelp.toBoolSafe(setVal);

                    if (!CarDamageMesh.isCreateDamageMeshsForCar)
                        foreach (Control it in Control.controls)
                            if (it is CarControl)
                                ((CarControl)it).FixIt(false);
                }
            }
            /// <summary>
            /// On by default, except on Android devices reporting between 100 and 1200 MB of system
            /// memory. It writes the flag directly, so no FixIt pass runs.
            /// </summary>
            internal override void ToDef()
            {
                CarDamageMesh.isCreateDamageMeshsForCar = true;
                if (Platform.isAndroid())
                    if (SystemInfo.systemMemorySize > 100 && SystemInfo.systemMemorySize < 1200)
                        CarDamageMesh.isCreateDamageMeshsForCar = false;                    
            }
        }
    }
}
