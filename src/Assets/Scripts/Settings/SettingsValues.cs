/*
 * Root of the settings tree. Its constructor registers itself as the static me, builds every
 * group, resets all values to defaults and then loads the saved XML, kept as one string under the
 * "Settings" PlayerPrefs key. Update drives per-frame work: render state, joystick capture and
 * resolution checks. Save serializes the whole tree through the base Values class under a
 * "Settings" root element.
 */
using UnityEngine;
using System.Xml;
using System;
using UnityStandardAssets.ImageEffects;
using UnityEngine.XR;


public partial class SettingsValues : Values
{
    public static SettingsValues me;

    internal User user;
    internal Sound sound;
    internal Render render;
    internal Keyboard keyboard;
    internal JoyStickS joystick;
    internal Touches touches;
    internal VR vr;
    internal DEV dev;

    internal SettingsValues()
    {
        // Set first because child SetValue calls made during ToDef and Load reach back through
        // SettingsValues.me.render and SettingsValues.me.sound.
        me = this;

        user = new User() { parent = this };
        render = new Render() { parent = this };
        sound = new Sound() { parent = this };
        keyboard = new Keyboard() { parent = this };
        joystick = new JoyStickS(this);
        touches = new Touches() { parent = this };
        vr = new VR() {parent = this};
        dev = new DEV() { parent = this };
        // Defaults are applied before Load, so the saved data is read on top of them.
        ToDef(false);
                
        Load();

        if (LocalizationManager.me != null)
            LocalizationManager.me.UpCurrent();

    }

    internal void Update()
    {
        render.Update();

        JoyStick.CaptureAll();

        SettingsResolution.CheckResolution();
    }

    internal void Save()
    {
        XmlDocument setDoc = new XmlDocument();
        base.Save(setDoc.Add("Settings"));



        if (Application.platform == RuntimePlatform.WindowsEditor)
        { try {
                Debug.Log("Remove Save to Disk D! ------------ !!!!");
                setDoc.Save("d:/gameSaves.xml");
            } catch (Exception f) { Debug.Log(f); }
        }

        SetDataString(setDoc.OuterXml);
    }

    void Load() 
    {
        try
        {
            XmlDocument setDoc = new XmlDocument();

            string getStr = GetDataString();

            if (getStr.Length > 0)
            {
                try
                {
                    // Malformed XML is dropped silently and the defaults stay in place.
                    setDoc.LoadXml(getStr);
                } 
                catch 
                {
                    return;
                }


                if (setDoc.FirstChild != null)
                    base.Load(setDoc.FirstChild as XmlElement);
            }
        }
        catch (Exception f)
        {
            Debug.LogError("Fail to Load xml " + f);
        }
    }

    string GetDataString()
    {
        string getStr = "";
        if (PlayerPrefs.HasKey("Settings"))
            getStr = PlayerPrefs.GetString("Settings");
        return getStr;
    }

    void SetDataString(string str)
    {
        PlayerPrefs.SetString("Settings", str);
		PlayerPrefs.Save();
	}
}
