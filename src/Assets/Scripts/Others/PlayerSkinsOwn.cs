/*
 * Keeps the names of owned skins per sex. It persists them in PlayerPrefs as one '@'-joined string
 * per sex, under savePrefix plus the enum name, for example "OwnSkins_Male". OnEnable sets the
 * static me and loads both lists. The static isOwn reads through me, so it works only after an
 * instance has been enabled. AddSkin records a new name, reports it to Unity Analytics and saves
 * both lists.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Analytics;

public class PlayerSkinsOwn : MonoBehaviour
{
    public static PlayerSkinsOwn me;

    private const string savePrefix = "OwnSkins_";
    private const string oldMale = "OwnSkins";

    private void OnEnable()
    {
        me = this;
        LoadOwn();
    }

    public class SkinInfo
    {
        public string name;
    }

    public static bool isOwn(string skinName, PlayerSkins.Sex sexType)
    {
        return me.FindSkinByName(skinName, sexType) != null;
    }

    List<SkinInfo> skinsMale = new List<SkinInfo>();
    List<SkinInfo> skinsFeMale = new List<SkinInfo>();

    public SkinInfo FindSkinByName(string skinName, PlayerSkins.Sex setType)
    {
        var arr = GetArrBySex(setType);
        for (int i = 0; i < arr.Count; i++)
        {
            var own = arr[i];
            if (own.name == skinName) return own;
        }
        return null;
    }

    private List<SkinInfo> GetArrBySex(PlayerSkins.Sex setType)
    {
        // Any value other than FeMale, Count included, maps to the male list.
        return setType != PlayerSkins.Sex.FeMale ? skinsMale : skinsFeMale;
    }

    /// <summary>
    /// Null skins, the Count sentinel and names already owned are ignored, so each name is reported
    /// and stored once per sex.
    /// </summary>
    public void AddSkin(PlayerSkins.Item skin, PlayerSkins.Sex sexType)
    {
        if (skin == null || sexType == PlayerSkins.Sex.Count) return;

        var skinName = skin.name;
        if (FindSkinByName(skinName, sexType) != null) return;

        var eventName = "PlayerSkin";
        var data = new Dictionary<string, object>();
        data.Add("skin_"+ sexType, skinName);

        Analytics.CustomEvent(eventName, data);
        GetArrBySex(sexType).Add(new SkinInfo { name = skinName });
        SaveOwn();
    }


    internal void SaveOwn()
    {
        SaveOwn(PlayerSkins.Sex.Male);
        SaveOwn(PlayerSkins.Sex.FeMale);
    }

    internal void SaveOwn(PlayerSkins.Sex setType)
    {
        var all = new StringBuilder();
        var arr = GetArrBySex(setType);
        foreach (var sk in arr)
        {
            all.Append(sk.name).Append("@");
        }


        PlayerPrefs.SetString(savePrefix + setType, all.ToString());
        PlayerPrefs.Save();
    }

    internal void LoadOwn()
    {
        // The older single key is copied to the male key and deleted before reading, so ownership
        // saved under it is kept as male.
        if (PlayerPrefs.HasKey(oldMale))
        {
            PlayerPrefs.SetString(savePrefix + PlayerSkins.Sex.Male, PlayerPrefs.GetString(oldMale));
            PlayerPrefs.DeleteKey(oldMale);
            PlayerPrefs.Save();
        }

        LoadOwn(PlayerSkins.Sex.Male);
        LoadOwn(PlayerSkins.Sex.FeMale);
    }

    void LoadOwn(PlayerSkins.Sex setType)
    {
        // Splitting keeps a trailing empty entry ("A@B@" gives A, B and ""), and a missing key
        // gives one empty entry; the IsNullOrEmpty check drops them. The list is cleared first, so
        // reloading replaces rather than appends.
        string[] all = PlayerPrefs.GetString(savePrefix + setType, "").Split('@');
        var arr = GetArrBySex(setType);
        arr.Clear();

        foreach (var el in all)
        {
            if (!string.IsNullOrEmpty(el))
                arr.Add(new SkinInfo { name = el });
        }
    }


}
