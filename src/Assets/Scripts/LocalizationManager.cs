/*
 * Loads every language from one XML asset into a tree of key groups per language. It also tracks
 * the language chosen in user settings and lets Localize components replace UI text with
 * translated strings. The constructor publishes the instance in the static me, parses the XML,
 * then picks the current language. UpCurrent runs every Localize again when that choice changes.
 * Localize treats its text either as one whole key or as plain text with #[key] markers, and asks
 * KeyToString, which falls back to the key itself when no translation exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using UnityEngine;

public class LocalizationManager
{
    /// <summary>
    /// Static instance that Localize reads. It is set before Load and UpCurrent, so components
    /// localized during construction already see it.
    /// </summary>
    internal static LocalizationManager me;
    /// <summary>
    /// Stays null until UpCurrent finds a language matching the settings. While it is null,
    /// KeyToString returns keys unchanged.
    /// </summary>
    internal Lang curLang;
    private bool isInit;

    public List<Lang> langArr = new List<Lang>();
    
    internal LocalizationManager()
    {
        me = this;
        Load();

        // Needs SettingsValues.me to exist already; otherwise no language is chosen and keys are
        // shown as themselves.
        UpCurrent();
    }
    
    private void Load()
    {
        langArr.Clear();

        XmlDocument doc = new XmlDocument();
        doc.LoadXml(Settings.me.LocalizationXml.text);
        XmlElement ggg = doc.FirstChild as XmlElement;

        // Each attribute on the root element whose value is "lang" declares a language, and the
        // attribute name becomes the language code. For example, an attribute named en with value
        // lang adds language en. Every language parses the whole root element and reads only its
        // own column of each key.
        for (int u = 0; u < ggg.Attributes.Count; ++u)
        {
            XmlAttribute attr = ggg.Attributes[u];

            if (attr.Value == "lang")
            {
                Lang curLang = new Lang { lang = attr.Name };
                curLang.root.Load(ggg, curLang);

                langArr.Add(curLang);
            }
        }
    }
    
    /// <summary>
    /// Codes come out in the order their attributes appear on the root element.
    /// </summary>
    internal string[] GetLanguages()
    {
        string[] retVal = new string[langArr.Count];
        for (int l = 0; l < retVal.Length; ++l)
        {
            retVal[l] = langArr[l].lang;
        }
        return retVal;
    }

    public string KeyToString(string curKey)
    {
        if (this.curLang == null)
        {
            return curKey;
        }
        // A key missing from every group comes back unchanged, so this returns null only when
        // curKey itself is null.
        return curLang.root.KeyToString(curKey) ?? curKey;
    }

    public void UpCurrent()
    {
        if (SettingsValues.me != null)
        {
            string curSelectedLang = SettingsValues.me.user.language.GetValue();
            Lang old = curLang;

            // If no language matches the setting, curLang keeps its previous value. With duplicate
            // codes, the last match wins.
            for (int l = 0; l < langArr.Count; ++l)
            {
                Lang curLangg = langArr[l];
                if (curLangg.lang == curSelectedLang)
                {
                    this.curLang = curLangg;
                }
            }

            // Only a real change triggers localization again. FindObjectsOfTypeAll also returns
            // inactive Localize components, so hidden UI is refreshed too.
            if (old != curLang)
            {
                Localize[] locs = Resources.FindObjectsOfTypeAll<Localize>();
                foreach(Localize loc in locs)
                {
                    loc.LocalizeIt();
                }
            }
        }    
    }

    public class Lang
    {
        public string lang;
        public Group root = new Group();

        [Serializable]
        public class Group
        {
            public string name;
            public Group[] childs = new Group[0];
            /// <summary>
            /// Serializable copy of this group's own keys in document order, duplicates included.
            /// Lookups use the KeyValue dictionary instead.
            /// </summary>
            public Group.KeyVal[] KeyValArr = new KeyVal[0];

            [NonSerialized]
            internal Dictionary<string, string> KeyValue = new Dictionary<string, string>();

            internal void Load(XmlElement xml, LocalizationManager.Lang parentLang)
            {
                name = xml.Name;

                List<Group> All = new List<Group>();
                List<Group.KeyVal> spCol = new List<Group.KeyVal>();

                IEnumerable<XmlElement> enum2 = xml.ChildNodes.OfType<XmlElement>();
                
                for (int u = 0; u < enum2.Count(); ++u)
                {
                    XmlElement ggg = enum2.ElementAt(u);

                    // Elements named k are key entries. Every other element is loaded as a nested
                    // group with the same language, recursively.
                    if (ggg.Name == "k")
                    {
                        //pull all keys and create value dictionary
                        string value = (nHelp.GetString(ggg, parentLang.lang, "") == ".") ? nHelp.GetString(ggg, "k", "") : nHelp.GetString(ggg, parentLang.lang, "");
                        // A language value of "." shows the key itself, so an entry with k set to
                        // OK and "." for this language maps OK to OK. A repeated key overwrites
                        // the earlier dictionary entry, but both stay in KeyValArr.
                        KeyValue[nHelp.GetString(ggg, "k", "")] = value;
                        spCol.Add(new Lang.Group.KeyVal{Key = nHelp.GetString(ggg, "k", ""),Value=value});
                    }
                    else
                    {
                        Group group = new Group();
                        group.Load(ggg, parentLang);
                        All.Add(group);
                    }
                }

                childs = All.ToArray();
                this.KeyValArr = spCol.ToArray();
            }

            /// <summary>
            /// Searches depth first: this group's own keys, then each child in document order, so
            /// the first group holding the key wins. Returns null when no group has it.
            /// </summary>
            public string KeyToString(string curKey)
            {
                string retVal = null;

                //selfkeystring
                if (KeyValue.TryGetValue(curKey,out retVal))
                {
                    return retVal;
                }

                for (int u = 0; u < childs.Length; ++u)
                {
                    retVal = childs[u].KeyToString(curKey);
                    if (retVal != null) { return retVal; }
                }

                return null;
            }
            
            [Serializable]
            public class KeyVal
            {
                public string Key;
                public string Value;
            }
        }
    }
}

/// <summary>
/// Drives one UI Text. The authored text is kept as the source, and the displayed text is replaced
/// by its translation.
/// </summary>
public class Localize : MonoBehaviour
{
    private string _curText = "";
    /// <summary>
    /// Setting a new value shows it raw at once and then translates it. Setting the same value
    /// translates again only if a translation is still pending.
    /// </summary>
    internal string text//!!!! use this !
    {
        get
        {
            return this._curText;
        }
        set
        {
            if (_curText != value)
            {
                _curText = value;
                ui.text = value;
                needLocalize = true;
            }
            
            if (needLocalize) { LocalizeIt(); }

        }
    }

    private UnityEngine.UI.Text _ui;
    internal UnityEngine.UI.Text ui
    {
        get
        {
            return _ui ?? (_ui = GetComponent<UnityEngine.UI.Text>());
        }
    }

    /// <summary>
    /// Set in Awake. Until then LocalizeIt does nothing, so UpCurrent calls that reach a component
    /// not yet awake are ignored.
    /// </summary>
    private bool isInit;

    internal void Awake()
    {
        if (Application.isPlaying)
        {
            if (!isInit)
            {
                isInit = true;

                if (!ui)
                {
                    Debug.LogError("Localize UI == null", gameObject);
                    return;
                }
                // Captures the authored text once as the source. The setter then translates it,
                // because needLocalize starts true.
                this.text = ui.text;
            }
        }
    }

    private bool needLocalize = true;
    internal void LocalizeIt()
    {
        if (isInit)
        {
            needLocalize = false;

            if (!ui)
            {
                Debug.LogError("Localize.UI is null, name: " + name, gameObject);
                return;
            }
            if (string.IsNullOrEmpty(text))
            {
                ui.text = string.Empty;
                return;
            }

            if (LocalizationManager.me == null) { return; }

            // Text with no #[ marker is looked up as one whole key; otherwise only the marked
            // parts are looked up.
            if (text.IndexOf(key_begin) == -1)
            {
                localizedText = LocalizationManager.me.KeyToString(text);
            }
            else
            {
                localizedText = ReplaceAll(text);
            }

            ui.text = localizedText;
        }
    }
    
    private string localizedText;

    /// <summary>
    /// Copies plain text and swaps each #[key] for its lookup. For "Hi #[name]!", "Hi " is copied
    /// and beginIndex moves to 5. The ] at 9 gives key "name", index becomes 10, no further marker
    /// is found, and the remaining "!" is appended. A marker with no closing ] ends the output
    /// there and drops the rest, and "#[]" produces nothing.
    /// </summary>
    private string ReplaceAll(string source)
    {
        int beginIndex = source.IndexOf(key_begin);
        if (beginIndex != -1)
        {
            StringBuilder strBuilder = new StringBuilder();
            int index = 0;
            while (beginIndex != -1)
            {
                strBuilder.Append(Sub(source, index, beginIndex - index));

                beginIndex += 2;
                index = source.Length > beginIndex ? source.IndexOf(key_end, beginIndex) : -1;
                if (index == -1)
                {
                    return strBuilder.ToString();
                }

                if (beginIndex < index)
                {
                    string subStr = Sub(source, beginIndex, index - beginIndex);
                    string newStr = LocalizationManager.me.KeyToString(subStr);
                    if (newStr != null)
                    {
                        strBuilder.Append(newStr);
                    }
                    else
                    {
                        strBuilder.Append(key_begin).Append(subStr).Append(key_end);
                    }
                }

                // Step past the ] before searching for the next marker.
                index++;
                beginIndex = -1;
                if (index < source.Length)
                {
                    beginIndex = source.IndexOf(key_begin, index);
                }
            }
            if (index < source.Length)
            {
                // Passing the full length as the count works because Sub clamps it to the
                // remaining characters.
                strBuilder.Append(Sub(source, index, source.Length));
            }
            return strBuilder.ToString();
        }
        return source;
    }

    /// <summary>
    /// Clamps len so the substring never runs past the end; beg must still lie inside the string.
    /// </summary>
    private string Sub(string str, int beg, int len)
    {
        if (beg + len > str.Length)
        {
            len = str.Length - beg;
        }
        return str.Substring(beg, len);
    }


    private const string key_begin = "#[";
    private const string key_end = "]";
}
