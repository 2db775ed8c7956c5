// The Esc menu's pages behind its main buttons (scene "Misc"): each is an inactive child of the menu with
// its MenuSetTopGroup, opened by its button's click as the scene's event binding does.
using UnityEngine;
using UnityEngine.UI;

static class EscPages
{
	internal static void Lay(MenuEsc esc)
	{
		Page(esc.buttonCars, Cars(esc.gameObject));
		Page(esc.shop, Shop(esc));
	}

	// The button's click opens the page.
	static void Page(MenuButton button, GameObject page)
	{
		Kit.Bind(button, "OnClickEvent", page, "SetActive", true);
	}

	// The car page (EditCar_UI): the podium's car with its shop line (name, cost, Buy), Prev and Next, Edit
	// (the tuning garage), the dots of the car list.
	static GameObject Cars(GameObject menu)
	{
		var go = Kit.UI(menu, "EditCar_UI", false);
		var page = Kit.Add<EditCar_UI>(go, p =>
		{
			p.set_text = "Cars";
			p.bottomPanel = Kit.UI(go, "Bottom");
			p.butPrev = Menu.Button(go, "PrevCar", p, "PrevPlayer");
			p.butNext = Menu.Button(go, "NextCar", p, "NetPlayer");
			p.editBug = Menu.Button(p.bottomPanel, "EditCar", p, "StartEdit").gameObject;
			p.shopItem = ShopItem(p.bottomPanel);
			p.buyBut = p.shopItem.buy.gameObject;
			var dots = Kit.UI(go, "Dots");
			p.menuCircle = Kit.Add<MenuCircleCount>(dots, c =>
			{
				c.imgCurGroup = Kit.UI<Image>(dots, "Dot");
				c.imgCurGroupSelect = Kit.UI<Image>(dots, "DotSelect");
			});
			p.garateUI = Kit.Prefab<CarGarageUI>("CarGarageUI");
		});
		return go;
	}

	// The shop (MenuShop): coins and diamonds, the store's state (the stand-in store is never ready), and
	// the trade of 5 diamonds for 5000 coins.
	static GameObject Shop(MenuEsc esc)
	{
		var go = Kit.UI(esc.gameObject, "MenuShop", false);
		Kit.Add<MenuShop>(go, s =>
		{
			s.set_text = "Shop";
			s.coinsBut = Menu.Button(go, "Coins");
			s.diamodsBut = Menu.Button(go, "DiamondsShop");
			s.processingRoot = Kit.UI(go, "Processing");
			s.restorePurchases = Kit.UI(go, "Restore");
			s.loadingInApps = Kit.UI(go, "LoadingInApps");
			s.disableAds25Min = Hud.Text(go, "DisableAds");
			s.isDemoMod = Kit.UI(go, "Demo");
		});
		Menu.Button(go, "Buy5000", esc, "Buy5000_dollasr_by_5_diamonds");
		return go;
	}

	// A car's shop line (CarShop_Item): name, cost in coins or diamonds, Buy, and the delivery buttons.
	static CarShop_Item ShopItem(GameObject parent)
	{
		var go = Kit.UI(parent, "CarShop_Item");
		return Kit.Add<CarShop_Item>(go, i =>
		{
			i.car_name = Kit.UI<Text>(go, "Name");
			i.cost = Kit.UI<Text>(go, "Cost");
			i.car_img = Kit.UI<Image>(go, "Img");
			i.imgCoins = Kit.UI<Image>(go, "Coins");
			i.imgDeamods = Kit.UI<Image>(go, "Diamonds");
			MenuButton Delivery(string name)
			{
				var b = Menu.Button(go, name);
				Kit.Bind(b, "OnClickEvent", i, "Delivery", b);
				return b;
			}
			i.buy = Delivery("BuyCar");
			i.delivery = Delivery("Delivery");
			i.delivery_slow = Delivery("DeliverySlow");
			i.delivery_normal = Delivery("DeliveryNormal");
			i.delivery_fast = Delivery("DeliveryFast");
			i.delivery_cancel = Delivery("DeliveryCancel");
			i.useInGarage = Delivery("UseInGarage");
			i.watch = Delivery("Watch");
			i.watchLoading = Kit.UI<Image>(go, "WatchLoading");
			i.delivering = Kit.UI<RectTransform>(go, "Delivering");
			i.progress = Kit.UI<RectTransform>(i.delivering.gameObject, "Progress", r => r.sizeDelta = new Vector2(300, 20));
			var closed = Kit.UI(go, "Closed");
			Kit.Set(i, "delivery_closed", closed);
			Kit.Set(i, "delivery_closed_progress", Kit.UI<RectTransform>(closed, "Progress"));
		});
	}
}
