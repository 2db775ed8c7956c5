/*
 * Groups user preferences: language, GUI visibility, mouse sensitivity, difficulty, frame-rate cap
 * and auto-fire. Each Value keeps a string for saving and mirrors it into a static field or a
 * global such as Settings.hardLevel or Application.targetFrameRate. Most SetValue methods act only
 * on a real change and then refresh dependent systems such as LocalizationManager or the race GUI.
 * Platform checks hide options that a given build cannot change.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityStandardAssets.ImageEffects;
using UnityEngine;
using UnityEngine.XR;

partial class SettingsValues : Values
{
    internal class User : Values
    {
        internal Language language;
        internal ShowGui showGui;
        internal MouseSenc mouseSenc;
        /// <summary>
        /// Static, so HardLevel can be reached without a User reference. Each User constructor
        /// replaces it.
        /// </summary>
        internal static HardLevel curHardLevel;
        internal TargetFPS targetFps;
        internal AutoFire autoFire;

        internal User()
        {
            language = new Language() { parent = this };
            showGui = new ShowGui() { parent = this };
            curHardLevel = new HardLevel() { parent = this };
            mouseSenc = new MouseSenc() { parent = this };
            targetFps = new TargetFPS() { parent = this };
            autoFire = new AutoFire() { parent = this };
        }

        /// <summary>
        /// Turned off and hidden on Steam builds: there isUseAutoFire stays false and SetValue
        /// ignores input.
        /// </summary>
        internal class AutoFire : Value
        {
            private bool canUseAutoFire;
            public static bool isUseAutoFire;

            internal AutoFire()
            {
                strValue = "true";
                canUseAutoFire = !Platform.isSteam();
                isUseAutoFire = canUseAutoFire && nHelp.toBoolSafe(strValue);
            }

            internal override void Init(MenuButton it)
            {
                it.gameObject.SetActive(canUseAutoFire);
            }

            internal override void SetValue(string setVal)
            {
                if (nHelp.toBoolSafe(strValue) != nHelp.toBoolSafe(setVal) && canUseAutoFire)
                {
                    isUseAutoFire = canUseAutoFire && nHelp.toBoolSafe(setVal);
                    strValue = isUseAutoFire ? "true" : "false";
                    if (GameUI.me && GameUI.me.race)
                        GameUI.me.race.UpShowGui();
                }
            }
        }

        /// <summary>
        /// Language code, defaulting to "ru" when the system language is Russian and "en"
        /// otherwise. An unknown code becomes the first one listed.
        /// </summary>
        internal class Language : Value
        {
            string[] Types;

            internal Language() 
            {              
                strValue = Application.systemLanguage == SystemLanguage.Russian ? "ru" : "en";
            }

            internal override void Init(MenuButton it)
            {
                InitTypes();

                (it as MenuSettingText).values = Types;

                it.gameObject.SetActive(Types.Length > 1);
            }

            internal override void SetValue(string val)
            {
                if (strValue != val)
                {
                    InitTypes();
                    strValue = Types.ToList().IndexOf(val) == -1 ? Types.First() : val;

                    if (LocalizationManager.me != null)
                        LocalizationManager.me.UpCurrent();
                }
            }

            /// <summary>
            /// The list is fetched from LocalizationManager.me once and reused on later calls.
            /// </summary>
            void InitTypes()
            {
                if (Types == null)
                    Types = LocalizationManager.me.GetLanguages();
            }

            internal override void ToDef()
            {
                SetValue(Application.systemLanguage == SystemLanguage.Russian ? "ru" : "en");
            }
        }

        /// <summary>
        /// Sensitivity percentage shown on a 10..200 slider, default 100, kept in statics. curAlpha
        /// is val/100, so 150 gives 1.5.
        /// </summary>
        internal class MouseSenc : Value
        {
            int min = 10;
            int max = 200;

            internal static float curAlpha = 1;
            internal static int val = 100;

            internal override void Init(MenuButton it)
            {
                (it as MenuSettingSlider).min = min;
                (it as MenuSettingSlider).max = max;
                (it as MenuSettingSlider).SetValue(val.ToString());
            }

            internal float GetAlpha()
            {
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
                    curAlpha = GetAlpha();
                }
            }
        }

        /// <summary>
        /// Parses into Settings.HardLevel with Normal as the fallback, then rewrites strValue from
        /// the enum.
        /// </summary>
        internal class HardLevel : Value
        {
            internal HardLevel() 
            {
                strValue = Settings.hardLevel.ToString();           
            }

            internal override void Init(MenuButton it)
            {
                (it as MenuSettingText).values = hEnum.GetStringValues<Settings.HardLevel>();
            }

            internal override void SetValue(string val)
            {
                if (strValue != val)
                {
                    Settings.hardLevel = (Settings.HardLevel)hEnum.ToEnum(val, Settings.HardLevel.Normal);
                    strValue = Settings.hardLevel.ToString();
                }
            }
        }

        /// <summary>
        /// Android and iPhone builds always show the GUI. isVisibleGui is the static flag, and a
        /// change refreshes the race GUI when one exists.
        /// </summary>
        internal class ShowGui : Value
        {
            bool alwaysMustShow;
            public static bool isVisibleGui = true;

            internal ShowGui() 
            {
                strValue = "true";
                alwaysMustShow = Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
            }

            internal override void Init(MenuButton it)
            {
                it.gameObject.SetActive(!alwaysMustShow);
            }    

            internal override void SetValue(string setVal)
            {
                if (nHelp.toBoolSafe(strValue) != nHelp.toBoolSafe(setVal))
                {
                    isVisibleGui = nHelp.toBoolSafe(setVal) || alwaysMustShow;
                    strValue = isVisibleGui ? "true" : "false";

                    if (GameUI.me && GameUI.me.race)
                        GameUI.me.race.UpShowGui();
                }
            }
        }

        /// <summary>
        /// Frame-rate cap, defaulting to 30 on battery and 60 otherwise. SetValue clamps to
        /// 20..120, so "15" becomes 20 and "144" becomes 120, then CheckState applies it.
        /// </summary>
        internal class TargetFPS : Value
        {
            static int targetFps = 60;

            internal TargetFPS()
            {
                SetValue(Platform.isWorkOnBattarey() ? "30" : "60");
            }

            /// <summary>
            /// The choices vary by platform: 45 is left out on iOS, 90 on battery, and 120 is
            /// offered only on PC.
            /// </summary>
            internal override void Init(MenuButton it)
            {
                List<string> arr = new List<string>();
                arr.Add("20");
                arr.Add("30");
                if (!Platform.isOS())
                    arr.Add("45");
                arr.Add("60");
                if (!Platform.isWorkOnBattarey())
                    arr.Add("90");
                if (Platform.isPC())
                    arr.Add("120");
                (it as MenuSettingText).values = arr.ToArray();
            }

            internal override void SetValue(string val)
            {
                if (strValue == val)
                    return;
                int setTargetFrameRate = nHelp.ToIntFafe(val, 0);
                if (setTargetFrameRate < 20)
                    setTargetFrameRate = 20;
                if (setTargetFrameRate > 120)
                    setTargetFrameRate = 120;
                strValue = setTargetFrameRate.ToString();
                targetFps = setTargetFrameRate;

                CheckState();
            }

            /// <summary>
            /// Application.targetFrameRate is 120 while FPS_ignore_limit.arr is not empty by
            /// nHelp.isEmpty. Otherwise it is 60 in batch mode and the stored cap elsewhere.
            /// </summary>
            public static void CheckState()
            {
                if (nHelp.isEmpty(FPS_ignore_limit.arr))
                {
                    Application.targetFrameRate = NetManagerTools.isCommandLineArgBatchmode() ? 60 : targetFps;
                }
                else Application.targetFrameRate = 120;
            }
        }
    }
}
