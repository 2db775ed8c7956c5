/*
 * The scrollbar for the MenuSroll_Area found among its parents. It sizes the handle by the visible
 * share of the content and places it from the area's scrollAlpha_100. For a vertical area,
 * dragging it writes scrollAlpha_100 back to the area.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuSroll_Bar : MenuPress
{
	private MenuSroll_Area scrollArea;

	public Image handelPos;

	private Vector2 handleOffsetWhenPress;

	private bool isPressOverHandel;

	private void Awake()
	{
		scrollArea = GetComponentInParent<MenuSroll_Area>();
	}

	internal override void isNowPressedChanget()
	{
		if (isNowPressed)
		{
			// If the press grabs the handle, the pointer-to-handle offset is kept so the handle
			// does not jump. Otherwise the offset is zero and the handle snaps to the pointer.
			isPressOverHandel = nHelp.isMouseIntersect(handelPos.rectTransform, pressPos);
			if (isPressOverHandel)
			{
				handleOffsetWhenPress = getPressLocal() - handelPos.rectTransform.anchoredPosition;
				Debug.LogWarning((object)("handleOffsetWhenPress " + handleOffsetWhenPress + " P " + getPressLocal() + " ancP " + handelPos.rectTransform.anchoredPosition));
			}
			else
			{
				handleOffsetWhenPress = Vector2.zero;
			}
		}
	}

	private Vector2 getPressLocal()
	{
		RectTransform rect = GetComponent<RectTransform>();
		Vector2 sizeDelta = rect.sizeDelta;
		Vector2 result = nHelp.MouseToLocal_0UP(rect, pressPos);
		result.x *= sizeDelta.x;
		// Local x is scaled by the width and local y by minus the height.
		result.y *= 0f - sizeDelta.y;
		return result;
	}

	protected void Update()
	{
		base.Update();
		RectTransform ourRect = GetComponent<RectTransform>();
		RectTransform handleRect = handelPos.rectTransform;
		if (scrollArea.isHorizontal)
		{
			// Handle length = bar height * area_size / cur_max_size. Example: a 600 px area over
			// 1200 px of content gives half the bar.
			handleRect.sizeDelta = new Vector2(handleRect.sizeDelta.x, ourRect.sizeDelta.y * (scrollArea.area_size / scrollArea.cur_max_size));
		}
		else
		{
			handleRect.sizeDelta = new Vector2(handleRect.sizeDelta.x, ourRect.sizeDelta.y * (scrollArea.area_size / scrollArea.cur_max_size));
		}
		if (isNowPressed)
		{
			Vector2 local = getPressLocal() - handleOffsetWhenPress;
			if (!scrollArea.isHorizontal)
			{
				float y = local.y;
				float freeSpace = ourRect.sizeDelta.y - handleRect.sizeDelta.y;
				// The free track converts handle position to a percentage: -y / freeSpace * 100.
				// Horizontal areas are not driven from here.
				scrollArea.scrollAlpha_100 = (0f - y) / freeSpace * 100f;
			}
		}
		float alpha = scrollArea.scrollAlpha_100 / 100f;
		if (scrollArea.isHorizontal)
		{
			float freeSpaceHor = ourRect.sizeDelta.y - handleRect.sizeDelta.y;
			handleRect.anchoredPosition = new Vector2(0f, freeSpaceHor * alpha);
		}
		else
		{
			float freeSpaceVer = ourRect.sizeDelta.y - handleRect.sizeDelta.y;
			// Negative y moves the handle down the track as alpha grows.
			handleRect.anchoredPosition = new Vector2(0f, (0f - freeSpaceVer) * alpha);
		}
	}
}
