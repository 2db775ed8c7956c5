/*
 * A death marker that lives 1400 ms and rises by a twentieth of the screen height per second. It
 * shows either the prefab's own text or a white kill-count string.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_EventIcon_Dead : UI_EventIcon
{
	internal override float GetLiveTime()
	{
		return 1400f;
	}

	protected override Vector2 GetPosOffset(float screenW, float screenH)
	{
		// Example: on a 1080 px screen, after 0.7 s it has risen 54 * 0.7 = 37.8 px.
		float seconds = (nTime.GameThisFrame - timeCreated) / 1000f;
		return new Vector2(0f, screenH / 20f * seconds);
	}

	public static void Create(Vector3 targetPos)
	{
		UI_EventIcon icon = CreateBase(targetPos, Nuligine.me.ui.EventIconDead);
		if (icon && icon.text)
		{
			// Restores the prefab text and colour kept by CreateBase.
			icon.text.text = icon.defText;
			icon.text.color = icon.defColor;
		}
	}

	public static void CreateForNetControl(NetControl netControl, string killCount)
	{
		UI_EventIcon icon = CreateForNetControlBase(netControl, Nuligine.me.ui.EventIconDead);
		if (icon && icon.text)
		{
			icon.text.text = killCount;
			icon.text.color = Color.white;
		}
	}
}
