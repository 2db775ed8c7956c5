/*
 * Tests whether a screen point falls inside this object's RectTransform, found on first use and
 * cached.
 */
using UnityEngine;

public class MenuMaskArea : MonoBehaviour
{
	private RectTransform ourRect;

	public bool isIntersect(Vector2 pos)
	{
		if (!this.ourRect)
		{
			this.ourRect = base.GetComponent<RectTransform>();
		}
		return nHelp.isMouseIntersect(this.ourRect, pos);
	}
}
