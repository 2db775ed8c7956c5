/*
 * Keeps one Joy per pad name, each created on first lookup from a copy of the default table. The
 * me property builds the single instance and fills it from PlayerPrefs once. Set edits a slot only
 * in memory, and Save writes the whole list back, so an edit lasts only after Save.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

// Which pad input stands for each JoyStick.But, by pad name: a button index ("0") or an axis index with
// its direction ("+3", "-3"). JoyStick_Mapper sets them; they are kept as XML in PlayerPrefs "JoySticks_Mapping".
// A pad not mapped yet starts with the XBox layout of Unity's standard pad driver.
public class JoySticks_Mapping {

    /// <summary>
    /// Slot i of mapped holds the value for the JoyStick.But numbered i; slot 0 is never saved or
    /// loaded.
    /// </summary>
    internal class Joy {
        internal string name;
        internal string[] mapped;
    }

    const string prefsKey = "JoySticks_Mapping";

    static readonly string[] xboxMapping = {
        null,
        "+8", "+9", "4", "5",
        "8", "-0", "+0", "+1", "-1",
        "9", "-3", "+3", "+4", "-4",
        "6", "7", "0", "1", "3", "2",
        "-5", "+5", "+6", "-6",
    };

    static JoySticks_Mapping _me;
    internal static JoySticks_Mapping me {
        get {
            if (_me == null) {
                _me = new JoySticks_Mapping();
                _me.Load();
            }
            return _me;
        }
    }

    List<Joy> joys = new List<Joy>();

    internal Joy GetJoy(string joyName) {
        if (string.IsNullOrEmpty(joyName)) {
            return null;
        }
        for (int i = 0; i < joys.Count; i++) {
            if (joys[i].name == joyName) {
                return joys[i];
            }
        }
        // A copy, so editing one pad leaves the default table and other pads unchanged; any lookup
        // of an unknown name, Load's included, adds that pad.
        Joy joy = new Joy() { name = joyName, mapped = (string[])xboxMapping.Clone() };
        joys.Add(joy);
        return joy;
    }

    internal void Set(string joyName, JoyStick.But but, string setValue) {
        Joy joy = GetJoy(joyName);
        if (joy != null) {
            // A null or empty name yields no Joy, so the call does nothing.
            joy.mapped[(int)but] = setValue;
        }
    }

    internal void Save() {
        XmlDocument xml = new XmlDocument();
        XmlElement root = xml.CreateElement("JoySticks");
        xml.AppendChild(root);
        for (int i = 0; i < joys.Count; i++) {
            XmlElement item = xml.CreateElement("Joy");
            item.SetAttribute("name", joys[i].name);
            for (int iBut = 1; iBut < (int)JoyStick.But.Count; iBut++) {
                // Attributes are keyed by the button's enum name. A null slot is written as an
                // empty string and reads back from Load as empty, not null.
                item.SetAttribute(((JoyStick.But)iBut).ToString(), joys[i].mapped[iBut] ?? "");
            }
            root.AppendChild(item);
        }
        PlayerPrefs.SetString(prefsKey, xml.OuterXml);
        PlayerPrefs.Save();
    }

    void Load() {
        string s = PlayerPrefs.GetString(prefsKey, "");
        if (s.Length == 0) {
            return;
        }
        XmlDocument xml = new XmlDocument();
        try {
            xml.LoadXml(s);
        } catch (XmlException e) {
            Debug.LogWarning("JoySticks_Mapping: bad saved mapping, " + e.Message);
            return;
        }
        foreach (XmlNode node in xml.DocumentElement.ChildNodes) {
            XmlElement item = node as XmlElement;
            if (item == null) {
                continue;
            }
            Joy joy = GetJoy(item.GetAttribute("name"));
            if (joy == null) {
                continue;
            }
            for (int iBut = 1; iBut < (int)JoyStick.But.Count; iBut++) {
                string name = ((JoyStick.But)iBut).ToString();
                // A missing attribute keeps that button's default, and a second Joy element with
                // the same name overwrites the first one's values.
                if (item.HasAttribute(name)) {
                    joy.mapped[iBut] = item.GetAttribute(name);
                }
            }
        }
    }
}
