/*
 * Maps four shadow levels onto Unity's QualitySettings. SetValue applies a level only when it
 * changes, setting shadows on or off, the cascade count, the shadow resolution and a base
 * distance. UpCurDist then turns that distance into shadowDistance. The last constructed instance
 * is kept in the static me so that UpDist can refresh the distance from other code. UpQulity maps
 * the overall quality level through a per-platform table.
 */
using System.Collections.Generic;
using UnityEngine;

public class SettingsShadow : Values.Value
{
    static SettingsShadow me = null;
    internal enum Types
    {
        Off,
        On,
        Medium,
        High,
    }
    internal override string GetName()
    {
        return "Shadow";
    }

    List<string> TypeStr = new List<string>();

    /// <summary>
    /// Starts as Medium without touching QualitySettings, so a first SetValue("Medium") applies
    /// nothing.
    /// </summary>
    private Types type = Types.Medium;

    internal SettingsShadow()
    {
        me = this;
        TypeStr.Add(Types.Off.ToString());
        TypeStr.Add(Types.On.ToString());
        TypeStr.Add(Types.Medium.ToString());
        TypeStr.Add(Types.High.ToString());
    }

    internal override void Init(MenuButton it)
    {
        (it as MenuSettingText).values = TypeStr.ToArray();
    }

    internal override string GetValue() { return type.ToString(); }
    internal override void SetValue(string setVal)
    {
        if (TypeStr.IndexOf(setVal) == -1)
        {
            // The base ToDef is empty and is not overridden here, so an unknown name leaves the
            // level unchanged.
            ToDef();
        }
        else
        {
            Types type = (Types)TypeStr.IndexOf(setVal);
            if (this.type != type)
            {
                this.type = type;
                QualitySettings.shadows = (this.type== Types.Off) ? ShadowQuality.Disable : ShadowQuality.All;
                // High uses 4 cascades, Medium uses 2, and On and Off use 0.
                QualitySettings.shadowCascades = this.type == Types.High ? 4 : (this.type == Types.Medium ? 2 : 0);
                // Off leaves curDist at its previous value, which does not matter because shadows
                // are disabled.
                if (this.type == Types.On) { curDist = 50; QualitySettings.shadowResolution = ShadowResolution.Low; }
                else
                if (this.type == Types.Medium) { curDist = 70; QualitySettings.shadowResolution = ShadowResolution.Medium; }
                else
                if (this.type == Types.High) { curDist = 100; QualitySettings.shadowResolution = ShadowResolution.High; }

                UpCurDist();
            }
        }
    }

    void UpCurDist()
    {
        float muldist = curDist;
        // While EditCar_Preview.me exists, the distance is fixed at 30 whatever the level.
        if (EditCar_Preview.me) muldist = 30;

        float mulDefGraph = Platform.isSteam() ? 2 : 1;

        // For example, High on Steam gives 100×2, so the shadow distance is 200.
        QualitySettings.shadowDistance = muldist * mulDefGraph;
    }

    float curDist = 100;

    /// <summary>
    /// Does nothing until an instance has been constructed.
    /// </summary>
    internal static void UpDist()
    {
        if (me != null)
            me.UpCurDist();
    }

    private Types GetByQuality(SettingsQuality.Types q)
    {
        // On Android and iOS only Beautiful (On) and Fantastic (Medium) get shadows. On other
        // platforms shadows start at Good, and Fantastic reaches High.
        if (Platform.isAndroid())
        {
            if (q == SettingsQuality.Types.Beautiful) return Types.On;
            if (q == SettingsQuality.Types.Fantastic) return Types.Medium;
            return Types.Off;
        }
        if (Platform.isOS())
        {
            if (q == SettingsQuality.Types.Beautiful) return Types.On;
            if (q == SettingsQuality.Types.Fantastic) return Types.Medium;
            return Types.Off;
        }
        else
        {
            if (q == SettingsQuality.Types.Good) return Types.On;
            if (q == SettingsQuality.Types.Beautiful) return Types.Medium;
            if (q == SettingsQuality.Types.Fantastic) return Types.High;
            return Types.Off;
        }
    }

    public void UpQulity(SettingsQuality.Types qulity)
    {
        SetValue(GetByQuality(qulity).ToString());
    }
}
