using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drives the imposters each frame on the main thread: clears the atlas command buffers, then lets each ImposterJob take,
/// keep or free its atlas slot and draw itself again when needed (after a move, a light change or a quality change).
/// </summary>
public class ImposterManager : MonoBehaviour
{
	internal static ImposterManager instance;
	internal static bool debugMode;
	internal static List<ImposterJob> jobs = new List<ImposterJob>();
	internal static float texelsPerMeter = 8;

	private void OnEnable()
	{
		instance = this;
	}

	private void OnDisable()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	private void LateUpdate()
	{
		var atlas = ImposterAtlas.instance;
		if (!atlas || !Settings.useImposters)
		{
			return;
		}
		atlas.ResetBuffers();
		for (int i = 0; i < jobs.Count; i++)
		{
			jobs[i].UpdateOnMainThread(atlas);
		}
	}

	internal static void UpQuality()
	{
		texelsPerMeter = 4 * SettingsQuality.type_1_to_5;
		ReRenderAll();
	}

	internal void UpCurLight()
	{
		ReRenderAll();
	}

	private static void ReRenderAll()
	{
		for (int i = 0; i < jobs.Count; i++)
		{
			jobs[i].needUpBounds = true;
		}
	}
}
