/*
 * Shows a temporary popup saying that a car is locked, with an option to buy "Unlock Any Car".
 * Only one popup exists at a time: Show refreshes it or creates it under the UI root, and
 * OnDestroy clears the static reference. A successful purchase is saved to PlayerPrefs, and
 * isAnyCarUnlocked reads that value through a cache.
 */
using UnityEngine;
using UnityEngine.UI;

public class CarLockedUI : MonoBehaviour
{
	private static CarLockedUI me;

	/// <summary>
	/// -1 means PlayerPrefs has not been read yet. After the first read, later queries use the
	/// cached value.
	/// </summary>
	private static int saveState = -1;

	public MenuBuy buyMenu;

	public MenuBuy buy;

	public MenuButton but;

	public int cost;

	public Text costTxt;

	public Sprite unlockSprite;

	private float showTime;

	internal static void Show()
	{
		if (me)
		{
			// Calling Show again on an existing popup restarts its 2500-unit lifetime.
			me.showTime = nTime.GameThisFrame;
			return;
		}
		me = Object.Instantiate(CarData.me.carLockedUI, (Transform)GameUI.me.rectUI);
	}

	internal static bool isAnyCarUnlocked
	{
		get
		{
			if (saveState == -1)
			{
				saveState = PlayerPrefs.GetInt("UnlockAnyCar", 0);
			}
			return saveState == 1;
		}
	}

	private void Awake()
	{
		costTxt.text = hString.SeparateByStep(cost.ToString(), 3u, " ", true);
		showTime = nTime.GameThisFrame;
		if (isAnyCarUnlocked)
		{
			// Once the unlock is owned, the purchase button is hidden.
			but.gameObject.SetActive(value: false);
		}
	}

	private void OnDestroy()
	{
		me = null;
	}

	private void Update()
	{
		// The popup closes itself after 2500 units unless the buy menu is open.
		if (nTime.GameThisFrame - showTime > 2500f && !buy)
		{
			Object.Destroy(base.gameObject);
		}
	}

	public void PressUnlockAnyCar(MenuButton but)
	{
		but.transform.parent.gameObject.SetActive(value: false);
		buy = Object.Instantiate(buyMenu, (Transform)GameUI.me.rectUI);
		buy.set_text = (buy.window_txt.text = "Shop");
		buy.AddIfNotExits(this, cost, isOneHide: false, "Unlock Any Car", unlockSprite);
		buy.eventBuy = delegate
		{
			bool flag = false;
			var array = buy.items;
			foreach (MenuBuy_Item menuBuy_Item in array)
			{
				// The unlock is saved only if this popup's item in the menu reports active.
				if (menuBuy_Item.obj as CarLockedUI == this && menuBuy_Item.isActive())
				{
					flag = true;
				}
			}
			if (flag)
			{
				saveState = 1;
				PlayerPrefs.SetInt("UnlockAnyCar", 1);
				PlayerPrefs.Save();
			}
			// After a purchase or a close, the popup destroys itself either way.
			buy = null;
			Object.Destroy(base.gameObject);
		};
		buy.eventClose = delegate
		{
			buy = null;
			Object.Destroy(base.gameObject);
		};
		buy.gameObject.SetActive(value: true);
	}
}
