using System;
using UnityEngine;
using UnityEngine.UI;

// A line of the purchase window (MenuBuy): the thing bought (obj), its name, icon and price. The player
// can untick a line to leave that thing out of the purchase.
public class MenuBuy_Item : MonoBehaviour
{
	public Text txt_name;
	public Image icon;
	public LoadTextureFromResource textureFromResource;
	public PriceUI price;
	public GameObject tick;

	internal object obj;
	internal int cost;
	internal bool useCoins;
	internal MenuBuy menu;
	// Called when any line of the window is ticked or unticked, and when the window opens.
	internal Action eventListItemsWasChanget;
	bool active = true;

	internal bool isActive()
	{
		return active;
	}

	// UI: the line pressed.
	public void ChangeActive()
	{
		active = !active;
		if (tick)
			tick.SetActive(active);
		if (menu)
			menu.ItemsChanged();
	}

	internal void SetCost(int setCost, bool setUseCoins)
	{
		cost = setCost;
		useCoins = setUseCoins;
		if (price)
			price.SetPrice(cost, !useCoins);
	}

	// The icon drawn inverted, as the vinyl it shows.
	internal void SetIconInvertColor(bool invert)
	{
		RawImage image = textureFromResource ? textureFromResource.GetComponent<RawImage>() : null;
		if (!image)
			return;
		image.material = Instantiate(image.material);
		CarPaintSprites.SpriteInfo.SetInvert2Mat(image.material, invert);
	}
}
