/*
 * Sound settings: a master on/off flag and five volume sliders, each saved under its own retName.
 * Any real change calls UpListnerVolume, which passes the enabled flag and all five volumes to
 * Settings.me.links and, when present, to linksFromBundle.
 */
using UnityEngine;

partial class SettingsValues : Values
{
    internal class Sound : Values
    {
        internal Sound_Enabled enabled;
        internal Sound_Slider total;
        internal Sound_Slider effects;
        internal Sound_Slider music;
        internal Sound_Slider carEngine;
        internal Sound_Slider menuMusic;

        internal Sound()
        {
            enabled = new Sound_Enabled() { parent = this };
            total = new Sound_Slider() { retName = "Sound_Total", parent = this };
            effects = new Sound_Slider() { retName = "Sound_Effects", parent = this };
            music = new Sound_Slider() { retName = "Sound_Music", parent = this, defVal = 70 };
            carEngine = new Sound_Slider() { retName = "Sound_CarEngine", parent = this, defVal = 50 };
            menuMusic = new Sound_Slider() { retName = "Sound_MenuMusic", parent = this};
        }

        public void UpListnerVolume() 
        {            
            Settings stg = Settings.me;
            stg.links.UpVolume(nHelp.toBoolSafe(enabled.GetValue()), total.Value, effects.Value, music.Value, carEngine.Value, menuMusic.Value);

            // The bundle links are optional and updated only when assigned.
            if (stg.linksFromBundle)
                stg.linksFromBundle.UpVolume(nHelp.toBoolSafe(enabled.GetValue()), total.Value, effects.Value, music.Value, carEngine.Value, menuMusic.Value);
        }

        internal class Sound_Enabled : Value
        {
            internal Sound_Enabled() { strValue = "true"; }

            internal override void SetValue(string setVal)
            {
                if (nHelp.toBoolSafe(strValue) != nHelp.toBoolSafe(setVal))
                {
                    strValue = nHelp.toBoolSafe(setVal) ? "true" : "false";
                    SettingsValues.me.sound.UpListnerVolume();
                }                
            }
        }

        /// <summary>
        /// Integer volume starting at 100. ToDef resets it to defVal (100, or 70 for music and 50
        /// for car engine) without calling UpListnerVolume. Value returns the integer as a float,
        /// so 70 stays 70 rather than 0.7.
        /// </summary>
        internal class Sound_Slider : Value
        {
            int val = 100;
            internal int defVal = 100;
            internal string retName;

            /// <summary>
            /// The name comes from retName, so each of the five sliders gets its own key.
            /// </summary>
            internal override string GetName()
            {
                return retName;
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
                    SettingsValues.me.sound.UpListnerVolume();
                }
            }
            internal override void ToDef()
            { 
                val = defVal;
            }

            internal float Value 
            {
                get { return val; }
            }
        }
    }
}
