/*
 * Fills the gun shop menu with one GunShop_Item per entry of show_guns, cloned from the hidden
 * template child and laid out in rows. Whenever the menu is enabled, it asks for a rewarded video
 * to be cached.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;


public class GunShop : MenuSetTopGroup
{



	internal override bool IsIgnoreBackAndShowReturn2Game ()
	{
		return MenuEsc.me.IgnoreBackButton;
	}
	public List<WeaponeInfo> show_guns = new List<WeaponeInfo>();
	public int maxXCount = 6;
	GunShop_Item baseItem;

	void Awake()
	{
		baseItem = GetComponentInChildren<GunShop_Item> ();
		baseItem.gameObject.SetActive (false);

		float startPosX = 12;
		float undentX = startPosX;
		float startPosY = -20;
		int gunInLine = 0;

		var rect = GetComponent<RectTransform> ();
		Vector2 size = rect.sizeDelta;

		foreach (WeaponeInfo weapone in show_guns)
		{
			gunInLine++;

			GunShop_Item item = Instantiate(baseItem, baseItem.transform.parent);

			item.SetGun(weapone);

			item.GetComponent<RectTransform>().anchoredPosition = new Vector2(undentX, startPosY);
			// The column step is (width - 12) / maxXCount: a width of 612 with 6 columns puts
			// items at x 12, 112, 212 and so on, and after maxXCount items x restarts at 12 on the
			// lower row.
			undentX += (size.x - startPosX) / maxXCount;

			if (gunInLine == maxXCount)
			{
				undentX = startPosX;
				startPosY = -(size.y / 2 + 20);
			}
		}
	}

	public void SetVisible(bool b)
	{
		
	}
	internal void OnEnable()
	{
		base.OnEnable ();

		Ads.me.CacheRewardedVideoIfNeed ();
	}




}
