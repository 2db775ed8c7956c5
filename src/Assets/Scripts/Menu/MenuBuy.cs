using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The purchase window: lines of things to buy (MenuBuy_Item, each can be unticked), the total in coins and
// in diamonds, and the buttons Buy, Close and Reset. Buy pays the ticked lines (or opens the shop when the
// money is short) and calls eventBuy; Close (or Back) calls eventClose; Reset calls
// eventResertAndGo2MainMenu. In the Esc menu it is a top group over the menu that opened it, and it goes
// back to wasBeforeThisGropu when done.
public class MenuBuy : MenuSetTopGroup
{
	public Text window_txt;
	public MenuBuy_Item itemSample;
	public PriceUI totalCoins;
	public PriceUI totalDiamonds;

	internal List<MenuBuy_Item> items = new List<MenuBuy_Item>();
	internal Action eventBuy;
	internal Action eventClose;
	internal Action eventResertAndGo2MainMenu;
	bool isClosed;

	// The line of obj, made if missing; isOneHide: paid in coins (else in diamonds).
	internal MenuBuy_Item AddIfNotExits(object obj, int cost, bool isOneHide, string itemName, Sprite iconSprite = null)
	{
		for (int i = 0; i < items.Count; i++)
			if (items[i].obj == obj)
				return items[i];

		itemSample.gameObject.SetActive(false);
		MenuBuy_Item item = Instantiate(itemSample, itemSample.transform.parent);
		item.menu = this;
		item.obj = obj;
		item.txt_name.text = itemName;
		if (item.icon)
		{
			item.icon.sprite = iconSprite;
			item.icon.gameObject.SetActive(iconSprite);
		}
		item.SetCost(cost, isOneHide);
		item.gameObject.SetActive(true);
		items.Add(item);
		UpTotal();
		return item;
	}

	void Awake()
	{
		if (!GetComponent<CursorRequred>())
			gameObject.AddComponent<CursorRequred>();
	}

	void Start()
	{
		ItemsChanged();
	}

	internal void ItemsChanged()
	{
		for (int i = 0; i < items.Count; i++)
		{
			if (items[i].eventListItemsWasChanget != null)
				items[i].eventListItemsWasChanget();
		}
		UpTotal();
	}

	int TotalCost(bool inCoins)
	{
		int total = 0;
		for (int i = 0; i < items.Count; i++)
		{
			if (items[i].isActive() && items[i].useCoins == inCoins)
				total += items[i].cost;
		}
		return total;
	}

	void UpTotal()
	{
		int coins = TotalCost(true);
		int diamonds = TotalCost(false);
		if (totalCoins)
		{
			totalCoins.SetPrice(coins, false);
			totalCoins.gameObject.SetActive(coins > 0 || diamonds == 0);
		}
		if (totalDiamonds)
		{
			totalDiamonds.SetPrice(diamonds, true);
			totalDiamonds.gameObject.SetActive(diamonds > 0);
		}
	}

	// UI: Buy pressed.
	public void Buy()
	{
		if (isClosed)
			return;
		int coins = TotalCost(true);
		int diamonds = TotalCost(false);
		if (coins > Money.Count || diamonds > Diamonds.Count)
		{
			Money.ShowShop(coins <= Money.Count);
			return;
		}
		if (coins > 0)
			Money.Minus(coins, set_text);
		if (diamonds > 0)
			Diamonds.Minus(diamonds, set_text);
		CloseWith(eventBuy);
	}

	// UI: Close pressed.
	public void Close()
	{
		CloseWith(eventClose);
	}

	// UI: Reset pressed: the changes are dropped and the menu goes back.
	public void ResertAndGo2MainMenu()
	{
		CloseWith(eventResertAndGo2MainMenu);
	}

	internal override bool isNeedReplaceCurMenu(MenuSetTopGroup menu)
	{
		return false;
	}

	// Back in the Esc menu closes the window; the top panel then goes back to wasBeforeThisGropu.
	internal override bool backPressed()
	{
		if (!isClosed)
		{
			isClosed = true;
			if (eventClose != null)
				eventClose();
			Destroy(gameObject);
		}
		return true;
	}

	void CloseWith(Action action)
	{
		if (isClosed)
			return;
		isClosed = true;
		if (action != null)
			action();
		MenuTopPanel top = top_panel;
		if (top && top.cur == this)
			top.SetGropuTxt(wasBeforeThisGropu, false, true);
		Destroy(gameObject);
	}
}
