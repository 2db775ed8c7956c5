/*
 * Runs in edit mode as well. On enable it spawns the water prefab as a child, publishes the
 * surface height as static y and fallDown, and sets the water mode from the reflection setting.
 */
using UnityEngine;



[ExecuteInEditMode]
public class WaterSettings : MonoBehaviour
{
	internal static float y = -20;
	/// <summary>
	/// The static initializer gives -22, until Start sets both values to the same height.
	/// </summary>
	public static float  fallDown = y-2;

	public static WaterSettings me;
	public GameObject waterPrefab;

	GameObject created;


	void Start()
	{
		me = this;

        y = transform.position.y + 1.1f; // + 1(3dModel Fix) + 0.1f (Из размера подымаем за линию)
        fallDown = y;

        UpQuality();
	}

	void OnDestroy()
	{
		if(me == this) me = null;
	}

    private void OnEnable()
    {
        if (!created)
        {
            created = Instantiate( waterPrefab, transform );

            // In the editor the instance is hidden and not saved with the scene.
            if (!Application.isPlaying)
                created.hideFlags = HideFlags.HideAndDontSave;

            nHelp.ResetLocal(created.transform);
            UpQuality();
        }
    }


    internal void UpQuality()
	{
		// Called from both OnEnable and Start; it does nothing until settings exist and the prefab
		// has been spawned.
		if(SettingsValues.me != null && created)
		{
			bool reflection = SettingsValues.me.render.reflection.GetValue().toBoolSafe();

			UnityStandardAssets.Water.Water baseWater = created.GetComponent<UnityStandardAssets.Water.Water>();
			
			if(!baseWater)
			{
				return;
			}

			Debug.LogWarning("WaterSettings always disabled! Unity 5.3 because fail");

			// Refractive when reflections are on, Simple otherwise.
			baseWater.waterMode = reflection ? UnityStandardAssets.Water.Water.WaterMode.Refractive : UnityStandardAssets.Water.Water.WaterMode.Simple;
		}
	}
}
