using UnityEngine;

// Purchases for real money in the app store (Google Play, App Store); products are named by GameType.InAppName.
// The store is not here: it answers every purchase as not paid and has no purchase to restore.
// Only a paid purchase gives what was bought (RemoveAds: Ads.SetRemoved, the "WR" mark).
public class InApp : MonoBehaviour
{
	internal static InApp me;

	public enum Type
	{
		Unknow,
		Diamonds,
		Coins,
		RemoveAds
	}

	static bool isInitialized;

	// False while the store is still loading the products (MenuShop shows "loading" then).
	internal static bool IsInitialized()
	{
		return isInitialized;
	}

	void Awake()
	{
		me = this;
		// The store answers at once that it is ready.
		isInitialized = true;
	}

	void OnDestroy()
	{
		if (me != this)
			return;
		me = null;
		isInitialized = false;
	}

	internal void Buy(string productId)
	{
		Debug.Log("InApp.Buy " + productId);
		if (!isInitialized)
			return;
		// The store's answer: not paid.
		Purchased(productId, false);
	}

	internal void RestorePurchases()
	{
		// The store lists the bought non-consumables here (each one comes to Purchased as paid); it has none.
		Debug.Log("InApp.RestorePurchases: nothing to restore");
	}

	// The store's answer to a purchase.
	internal void Purchased(string productId, bool paid)
	{
		if (!paid)
		{
			Debug.Log("InApp: " + productId + " was not paid");
			return;
		}
		Debug.Log("InApp: " + productId + " was paid");
		if (productId == GameType.InAppName(Type.RemoveAds))
			Ads.SetRemoved(true);
	}
}
