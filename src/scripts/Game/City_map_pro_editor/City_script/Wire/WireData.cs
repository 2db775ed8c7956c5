/*
 * Holds the shared wire settings as a singleton and sets the wire segment length from the quality
 * level.
 */
using UnityEngine;

using UnityEngine.SceneManagement;

[ExecuteInEditMode]
public class WireData : MonoBehaviour
{
	public static WireData me;
	public float mulValue = 0.16f;
	public float segDist = 1.3f;

	public Material Material;
	public AnimationCurve curve;
    #region Unity event
    void Awake()
    {
		me = this;
    }
	void Start()
    {
		me = this;
		UpQuality();
	}
    #endregion

    /// <summary>
    /// Low memory forces Fast, and without SettingsValues.me the level stays Good. A shorter
    /// segDist gives more segments per wire, from 3.5 at Fastest down to 0.7 at Fantastic.
    /// </summary>
    internal static void UpQuality()
	{
		if (!me)
			return;
		SettingsQuality.Types qua = SettingsQuality.Types.Good;
		if (Settings.isLowMemory())
			qua = SettingsQuality.Types.Fast;
		else
		if (SettingsValues.me != null)
			qua = SettingsQuality.type;
		if (qua == SettingsQuality.Types.Fastest)
		{
			me.segDist = 3.5f;
			return;
		}
		if (qua == SettingsQuality.Types.Fast)
		{
			me.segDist = 3.0f;
			return;
		}
		if (qua == SettingsQuality.Types.Good)
		{
			me.segDist = 2.0f;
			return;
		}
		if (qua == SettingsQuality.Types.Beautiful)
		{
			me.segDist = 1.3f;
			return;
		}
		if (qua == SettingsQuality.Types.Fantastic)
		{
			me.segDist = 0.7f;
			return;
		}
	}
}
