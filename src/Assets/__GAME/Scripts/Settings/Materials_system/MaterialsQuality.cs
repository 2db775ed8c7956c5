/*
 * Turns a material-quality level, kept in the static curType, into Shader.globalMaximumLOD: 400
 * for Maximum down to 100 for Fastest, and 0 for Null. The constructor builds the menu name list,
 * which also includes Null in the editor and in debug builds. SetValue maps a name to its list
 * index. When the level changes, it reapplies the LOD and sets two global emission colors.
 * UpQulity picks the level from the overall SettingsQuality level combined with a device score
 * from GetPerformanse.
 */
using UnityEngine;
using System.Collections.Generic;

public class MaterialsQuality : Values.Value
{
    public enum Types
    {
        Fastest,
        Fast,
        Good,
        Maximum,
        Null,
    }

    List<string> TypeStr = new List<string>();

    public MaterialsQuality()
    {
        // curType is static and SetValue only acts on a change, so the LOD for the already-stored
        // level is applied here.
        Shader.globalMaximumLOD = GetGlobalMaximulLod();

		int num = (int)Types.Maximum;
		if (Application.isEditor || UnityEngine.Debug.isDebugBuild)
			num = (int)Types.Null;

		// The names are added in enum order, so an index in TypeStr equals the enum value that
		// SetValue casts it to.
		for (int i = 0; i <= num; i++)
			TypeStr.Add(((Types)i).ToString());
    }

	internal override string GetValue() { return curType.ToString(); }
    void SetType(Types t)
    {
        SetValue(t.ToString());
    }

    internal override void Init(MenuButton it)
    {
        (it as MenuSettingText).values = TypeStr.ToArray();
    }
    internal override void SetValue(string setVal)
    {
        // An unknown name falls back to Maximum. A release build also treats "Null" this way,
        // because Null is absent from its list.
        Types type = (Types)(TypeStr.IndexOf(setVal) == -1 ? (int)Types.Maximum : TypeStr.IndexOf(setVal));
        if (curType != type)
        {
            curType = type;
            Shader.globalMaximumLOD = GetGlobalMaximulLod();

            float val = 0.3f;
            float val2 = 0.8f;
            Shader.SetGlobalColor("EmisionGlobalColor", new Color(val, val, val, 1));
            Shader.SetGlobalColor("EmisionTreeGlobalColor", new Color(val2, val2, val2, 1));
        }
    }

    /// <summary>
    /// Each overall level is paired with score thresholds. For example, Fast on an Android device
    /// with 2000 MB gives a score of 20, which falls in the under-21 band and yields Fast.
    /// Fantastic, Unknown and any other level fall through to Maximum.
    /// </summary>
    public void UpQulity(SettingsQuality.Types qulity)
    {
        if (qulity == SettingsQuality.Types.Fastest)
        {
            if (GetPerformanse() < 21)
                SetType(Types.Fastest);
            else if (GetPerformanse() < 31)
                SetType(Types.Fast);
            else
                SetType(Types.Good);

            return;
        }
        if (qulity == SettingsQuality.Types.Fast)
        {
            if (GetPerformanse() < 11)
                SetType(Types.Fastest);
            else if (GetPerformanse() < 21)
                SetType(Types.Fast);
            else if (GetPerformanse() < 31)
                SetType(Types.Good);
            else
                SetType(Types.Maximum);

            return;
        }
        if (qulity == SettingsQuality.Types.Good)
        {
            if (GetPerformanse() < 11)
                SetType(Types.Fast);
            else if (GetPerformanse() < 21)
                SetType(Types.Good);
            else
                SetType(Types.Maximum);
            return;
        }
        if (qulity == SettingsQuality.Types.Beautiful)
        {
            if (GetPerformanse() < 11)
                SetType(Types.Good);
            else
                SetType(Types.Maximum);
                return;
        }

        SetType(Types.Maximum);
    }

    /// <summary>
    /// On Android, memory is bucketed into the scores 10, 20, 30 or 50, and an unreported size (0
    /// or less) is treated as 3000 MB, which gives 30. Every other platform scores 50.
    /// </summary>
    int GetPerformanse()
    {
        if (Platform.isAndroid())
        {
            int memory = SystemInfo.systemMemorySize > 0 ? SystemInfo.systemMemorySize : 3000;

            if (memory < 1600)
            {
                return 10;
            }
            if (memory < 2600)
            {
                return 20;
            }
            if (memory < 3600)
            {
                return 30;
            }

            return 50;
        }

        return 50;
    }
	public static Types GetCurType() { return curType; }
	int GetGlobalMaximulLod()
	{
		if (curType == Types.Maximum) return 400;
        if (curType == Types.Good) return 300;
        if (curType == Types.Fast) return 200;
        if (curType == Types.Fastest) return 100;
        if (curType == Types.Null) return 0;
		return 400;
	}
    static Types curType = Types.Maximum;
}
