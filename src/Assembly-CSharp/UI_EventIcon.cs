/*
 * Short-lived screen icons pinned to a world position. Each one registers in the static icons list
 * when enabled and stays hidden until ManualLateUpdate, which must run each frame. That call
 * projects each icon, shows it only while on screen, and destroys it after GetLiveTime
 * milliseconds. Subclasses change the lifetime and add a screen offset. Creation returns null on a
 * server.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_EventIcon : MonoBehaviour
{
	internal static List<UI_EventIcon> icons = new List<UI_EventIcon>();

	public RectTransform rect;

	public Canvas canvas;

	protected float timeCreated;

	internal Vector3 targetPos;

	private bool isAdded;

	public Text text;

	internal string defText;

	internal Color defColor;

	internal virtual float GetLiveTime()
	{
		return 800f;
	}

	protected virtual Vector2 GetPosOffset(float screenW, float screenH)
	{
		return default(Vector2);
	}

	private void OnEnable()
	{
		timeCreated = nTime.GameThisFrame;
		// Hidden until ManualLateUpdate has placed it, so it never shows at a stale position.
		canvas.enabled = false;
		if (!isAdded)
		{
			isAdded = true;
			icons.Add(this);
		}
	}

	private void OnDestroy()
	{
		if (isAdded)
		{
			icons.Remove(this);
			isAdded = false;
		}
	}

	private bool UpVisible()
	{
		float screenW = Screen.width;
		float marginX = screenW * 0.2f;
		float screenH = Screen.height;
		float marginY = screenH * 0.1f;
		// The 0–1 projection is scaled to pixels. Negative z is treated as not visible.
		Vector3 screenPos = nHelp.Mul(Cam.me.WorldToScreenPointScreen01(targetPos), new Vector3(screenW, screenH, 1f));
		if (screenPos.z < 0f)
		{
			return false;
		}
		Vector2 posOffset = GetPosOffset(screenW, screenH);
		screenPos.x += posOffset.x;
		screenPos.y += posOffset.y;
		// The icon may overhang by 20% of the width to the left and 10% of the height below, but
		// not past the right or top edge.
		if (screenPos.x < 0f - marginX || screenPos.x > screenW)
		{
			return false;
		}
		if (screenPos.y > screenH || screenPos.y < 0f - marginY)
		{
			return false;
		}
		// y is shifted down by the screen height, so screen y 0 maps to -Screen.height.
		rect.anchoredPosition = new Vector2(screenPos.x, (0f - Screen.height) + screenPos.y);
		return true;
	}

	public static UI_EventIcon CreateBase(Vector3 targetPos, UI_EventIcon cloneFrom)
	{
		if (NetManager.isServer)
		{
			return null;
		}
		// The prefab's text and colour are kept so subclasses can restore them.
		UI_EventIcon icon = Object.Instantiate(cloneFrom, GameUI.me.rectUI);
		icon.targetPos = targetPos;
		if (icon.text)
		{
			icon.defText = icon.text.text;
			icon.defColor = icon.text.color;
		}
		return icon;
	}

	internal static void ManualLateUpdate()
	{
		for (int i = 0; i < icons.Count; i++)
		{
			UI_EventIcon icon = icons[i];
			icon.canvas.enabled = icon.UpVisible();
			// Removing at i, then i--, keeps the next icon from being skipped. Clearing isAdded
			// stops OnDestroy from removing it again.
			if (nTime.GameThisFrame - icon.timeCreated > icon.GetLiveTime())
			{
				icons.RemoveAt(i);
				icon.isAdded = false;
				i--;
				Object.Destroy((Object)icon.gameObject);
			}
		}
	}

	public static UI_EventIcon CreateForNetControlBase(NetControl netControl, UI_EventIcon cloneFrom)
	{
		if (NetManager.isServer)
		{
			return null;
		}
		if (!netControl)
		{
			Debug.LogError((object)"CreateForNetControl, but netControl == null");
			return null;
		}
		// The fallback sits 1 unit above the minimap point; players use the head position instead.
		Vector3 pos = netControl.getPosForMiniMap + new Vector3(0f, 1f, 0f);
		PlayerControl playerControl = netControl.control as PlayerControl;
		if (playerControl)
		{
			pos = playerControl.anims.head.position;
		}
		return CreateBase(pos, cloneFrom);
	}
}
