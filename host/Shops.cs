// The city's shops (scene "City"): the car dealer's lot, whose cars stand locked for sale once a player
// comes in; and the window that a locked car shows (CarData's carLockedUI).
using UnityEngine;
using UnityEngine.UI;

static class Shops
{
	// The lot: its area (a trigger with its minimap icon) and one sale spot for each car, with the place of
	// the car and the sign (mesh) taken away once the car is bought.
	internal static void CarLot(Vector3 at, params string[] cars)
	{
		var lot = Kit.Obj("CarSellArea");
		lot.transform.position = at;
		Kit.Add<BoxCollider>(lot, b => { b.size = new Vector3(40, 4, 40); b.isTrigger = true; });
		Kit.Add<MiniMap_Icon>(lot);
		Kit.Add<CarSellArea>(lot);
		for (int i = 0; i < cars.Length; i++)
		{
			var spot = Kit.Child(lot, "CarSell_" + cars[i]);
			spot.transform.localPosition = new Vector3(i * 8 - 4, 0, 0);
			Kit.Add<BoxCollider>(spot, b => b.isTrigger = true);
			var place = Kit.Child(spot, "CarPos");
			place.transform.localPosition = new Vector3(0, 0, 4);
			Kit.Add<MeshFilter>(place);
			Kit.Add<MeshRenderer>(place);
			Kit.Child(spot, "mesh");
			Kit.Add<CarSell>(spot, s => s.file_name = cars[i]);
		}
	}

	// A tuning garage of the city (EventCarGarage): a car driven onto its spot (its sign is the first
	// child) opens the menu's garage page for it.
	internal static void Garage(Vector3 at)
	{
		var go = Kit.Obj("EventCarGarage");
		go.transform.position = at;
		Kit.Add<BoxCollider>(go, b => { b.size = new Vector3(6, 4, 6); b.isTrigger = true; });
		Kit.Child(go, "Sign");
		Kit.Add<EventCarGarage>(go);
	}

	// The phone's car shop app (its home screen button "CarShop"): the groups' buttons, the group's car list,
	// the car's screen with its price and Buy.
	internal static void CarShopApp(GamePhone phone)
	{
		var go = Kit.UI(phone.appsRoot, "App_CarShop", false);
		var app = Kit.Add<App_CarShop>(go);
		var main = Kit.UI(go, "Groups");
		app.mainScreen = Kit.Add<GamePhone_AppScreen>(main);
		Menu.Button(main, "CarsUsual", app, "OpenCars_Usual");
		Menu.Button(main, "CarsJip", app, "OpenCars_Jip");
		Menu.Button(main, "CarsKamaz", app, "OpenCars_Kamaz");
		Menu.Button(main, "CarsAll", app, "OpenCars_All");
		var car = Kit.UI(go, "Car", false);
		var carScreen = Kit.Add<App_CarShop_Car>(car, c =>
		{
			c.carImg = Kit.UI<LoadTextureFromResource>(car, "Img");
			c.carNameTxt = Kit.UI<Text>(car, "Name");
			c.priceUI = Price(car, "Price");
			c.buyButton = Menu.Button(car, "BuyInPhone", c, "Buy").gameObject;
		});
		var cars = Kit.UI(go, "Cars", false);
		app.cars = Kit.Add<App_CarShop_Cars>(cars, c =>
		{
			c.car = carScreen;
			var list = Kit.UI(cars, "List");
			c.carScrollList = Kit.Add<CarUI_ScrollList>(list, l =>
			{
				l.baseCarItem = Kit.UI<CarUI_ScrollList_Item>(list, "CarItem", i =>
				{
					Kit.Add<Image>(i.gameObject);
					i.carNameTxt = Hud.Text(i.gameObject, "Name");
					i.idx = Kit.UI<Text>(i.gameObject, "Idx");
					i.carImg = Kit.UI<LoadTextureFromResource>(i.gameObject, "Img");
					i.nowSelected = Kit.UI<Image>(i.gameObject, "Selected");
					Kit.Bind(i, "OnClickEvent", i, "PressEvent");
				});
			});
		});
		Kit.Bind(Menu.Button(phone.homeRoot, "CarShop"), "OnClickEvent", phone, "AppPressed", app);
	}

	// A price (PriceUI): its text and the coin or diamond sign.
	internal static PriceUI Price(GameObject parent, string name)
	{
		return Kit.UI<PriceUI>(parent, name, p =>
		{
			p.imgCoins = Kit.UI(p.gameObject, "Coins");
			p.imgDiamond = Kit.UI(p.gameObject, "Diamond");
			p.txtPrice = Kit.UI<Text>(p.gameObject, "Text");
		});
	}

	// "This car is locked": its cost text and the button that opens the purchase of unlocking any car.
	internal static CarLockedUI CarLocked(MenuBuy buyMenu)
	{
		return Kit.Prefab<CarLockedUI>("CarLockedUI", (go, c) =>
		{
			go.AddComponent<RectTransform>();
			c.buyMenu = buyMenu;
			c.cost = 50;
			c.costTxt = Kit.UI<Text>(go, "Cost");
			var panel = Kit.UI(go, "Panel");
			c.but = Menu.Button(panel, "UnlockAnyCar");
			Kit.Bind(c.but, "OnClickEvent", c, "PressUnlockAnyCar", c.but);
			c.unlockSprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
		});
	}
}
