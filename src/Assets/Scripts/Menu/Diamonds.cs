using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

// The player's diamonds (the premium currency): the balance is saved in PlayerPrefs ("Diamonds"); each
// change goes to Analytics with its reason (from).
public static class Diamonds
{
	const string key = "Diamonds";

	internal static int Count
	{
		get { return PlayerPrefs.GetInt(key, 0); }
	}

	// The balance the Esc menu shows.
	internal static int GetCountForMenuEsc()
	{
		return Count;
	}

	internal static void Add(int count, string from)
	{
		Change(count, from);
	}

	internal static void Minus(int count, string from)
	{
		Change(-count, from);
	}

	// Pays count if the balance has it; else false, and with showShopIfNotEnough the shop opens at diamonds.
	internal static bool MinusIfHave(int count, string from, bool showShopIfNotEnough = false)
	{
		if (count > Count)
		{
			if (showShopIfNotEnough)
				Money.ShowShop(true);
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
}
