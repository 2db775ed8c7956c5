using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

// The player's coins: the balance is saved in PlayerPrefs ("Money"); each change goes to Analytics with
// its reason (from).
public static class Money
{
	const string key = "Money";

	internal static int Count
	{
		get { return PlayerPrefs.GetInt(key, 0); }
	}

	// The balance the Esc menu shows.
	internal static int GetCountForMenuEsc()
	{
		return Count;
	}

	// showPopup: a "+N $" message on the game screen.
	internal static void Add(int count, string from, bool showPopup = false)
	{
		Change(count, from);
		if (showPopup && GameUI.me)
			GameUI.me.ShowPopup("+" + hString.SeparateByStep(count.ToString()) + " $", 2, true);
	}

	internal static void Minus(int count, string from)
	{
		Change(-count, from);
	}

	// Pays count if the balance has it; else false, and with showShopIfNotEnough the shop opens at coins.
	internal static bool MinusIfHave(int count, string from, bool showShopIfNotEnough = false)
	{
		if (count > Count)
		{
			if (showShopIfNotEnough)
				ShowShop(false);
			return false;
		}
		Minus(count, from);
		return true;
	}

	static void Change(int add, string from)
	{
		PlayerPrefs.SetInt(key, Count + add);
		PlayerPrefs.Save();
		Analytics.CustomEvent(key, new Dictionary<string, object> { { "from", from }, { "count", add } });
	}

	// Opens the Esc menu's shop, at the coins or at the diamonds.
	internal static void ShowShop(bool needDiamonds)
	{
		MenuShop.lastShowNeedDiamods = needDiamonds;
		MenuEsc.OpenIt().needShowShop = true;
	}
}
