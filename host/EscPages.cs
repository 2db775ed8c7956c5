// The Esc menu's pages behind its main buttons (scene "Misc"): each is an inactive child of the menu with
// its MenuSetTopGroup, opened by its button's click as the scene's event binding does.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

static class EscPages
{
	internal static void Lay(MenuEsc esc, Nuligine.Weapones guns)
	{
		Page(esc.buttonCars, Cars(esc.gameObject));
		Page(esc.shop, Shop(esc));
		Page(esc.GarageUI_Esc, GarageEsc(esc.gameObject));
		Page(esc.buttonGuns, Guns(esc.gameObject, guns));
		Page(esc.top.mainPanel.transform.Find("But_Player").GetComponent<MenuButton>(), Player(esc.gameObject));
		Page(esc.buttonMap, Map(esc.gameObject));
		var online = Online(esc.gameObject);
		Page(esc.onlineButton, online);
		Page(Menu.Button(esc.playWhere, "PlayOnline"), online);
		var settings = Settings(esc.gameObject);
		Menu.Button(settings, "ResourcesInfo", esc, "ShowResourcesInfo");
		ResourcesInfo();
		Page(Menu.Button(esc.top.mainPanel, "Settings"), settings);
		Page(Menu.Button(settings, "Keys"), Keys(esc.gameObject, "Keyboard"));
		Page(Menu.Button(settings, "Pad"), Keys(esc.gameObject, "JoyGroup"));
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
			p.garateUI = Garage();
		});
		return go;
	}

	// The page of a car tuned in a city garage (GarageUI_Esc: the menu opens it for the car in the garage
	// zone): it makes the tuning garage for that car.
	static GameObject GarageEsc(GameObject menu)
	{
		var go = Kit.UI(menu, "GarageUI_Esc", false);
		Kit.Add<GarageUI_Esc>(go, g =>
		{
			g.set_text = "Garage";
			g.garateUI = Garage();
		});
		return go;
	}

	// The tuning garage (CarGarageUI, made for the car when tuning starts): the body and wheel colour
	// swatches and their colour picker, the vinyls' tiles, the paid repair, the orbit camera round the car.
	// Back asks to pay for and save the changes.
	static CarGarageUI Garage()
	{
		return Kit.Prefab<CarGarageUI>("CarGarageUI", (go, g) =>
		{
			go.AddComponent<RectTransform>();
			Kit.Add<MenuFocusManager>(go);
			Kit.Add<MenuGroup>(go);
			g.root = Kit.UI<RectTransform>(go, "Root");
			var picker = Picker(go);
			g.bodyColor = Swatch(g.root.gameObject, "BodyColor", picker);
			g.wheelColor = Swatch(g.root.gameObject, "WheelColor", picker);
			g.paintLayerText = Kit.UI<Text>(go, "Layer");
			g.paintSprites = Kit.UI<RectTransform>(go, "Sprites");
			g.paintSpriteSrc = Vinyl(g.paintSprites.gameObject);
			Kit.Set(g, "fixCar", Menu.Button(g.root.gameObject, "FixCar", g, "FixCar"));
			var orbit = Kit.UI(go, "Menu_RotCamControl");
			Kit.Add<Image>(orbit);
			Kit.Add<Menu_RotCamUI>(orbit, r =>
			{
				r.mainRect = orbit.GetComponent<RectTransform>();
				var cam = Kit.Child(orbit, "Camera");
				r.cam = Kit.Add<CamCurrent>(cam, c => c.unityCam = Kit.Add<Camera>(cam));
			});
		});
	}

	// A vinyl's tile: its picture (a sprite, or a texture loaded by name), its price in coins or diamonds.
	static CarPaintSprite Vinyl(GameObject parent)
	{
		var go = Kit.UI(parent, "Sprite");
		return Kit.Add<CarPaintSprite>(go, v =>
		{
			v.panel = Kit.Add<RawImage>(go);
			v.image = Kit.UI<Image>(go, "Image");
			v.rawImage = Kit.UI<RawImage>(go, "Texture");
			Kit.Add<LoadTextureFromResource>(v.rawImage.gameObject);
			v.costPanel = Kit.UI(go, "Cost");
			v.img_coin = Kit.UI<Image>(v.costPanel, "Coin");
			v.img_diamond = Kit.UI<Image>(v.costPanel, "Diamond");
			v.txt_cost = Kit.UI<Text>(v.costPanel, "Price");
		});
	}

	// A colour swatch whose press opens the picker on its colour.
	static MenuColor Swatch(GameObject parent, string name, MenuColorPicker picker)
	{
		var go = Kit.UI(parent, name);
		Kit.Add<Image>(go);
		return Kit.Add<MenuColor>(go, c =>
		{
			c.picker = picker;
			c.colorView = Kit.UI<Image>(go, "Color");
		});
	}

	// The colour picker (MenuColorPicker): hue strip, saturation-value square, the opacity, gloss and metal
	// sliders, Close. Arrows and the keypad move it, as the mouse and the pad do.
	internal static MenuColorPicker Picker(GameObject parent)
	{
		var go = Kit.UI(parent, "MenuColorPicker", false);
		return Kit.Add<MenuColorPicker>(go, p =>
		{
			p.set_text = "Color";
			p.panel = Kit.UI<Image>(go, "Panel", i => i.rectTransform.sizeDelta = new Vector2(300, 300));
			p.hRoot = Kit.UI<RawImage>(go, "H", i => i.rectTransform.sizeDelta = new Vector2(64, 8));
			p.hPoint = Kit.UI<RawImage>(p.hRoot.gameObject, "Point");
			p.svRoot = Kit.UI<RawImage>(go, "SV", i => i.rectTransform.sizeDelta = new Vector2(64, 64));
			p.svPoint = Kit.UI<RawImage>(p.svRoot.gameObject, "Point");
			p.opacity = Slider(go, "Opacity");
			p.gloss = Slider(go, "Gloss");
			p.mettalic = Slider(go, "Mettalic");
			Menu.Button(go, "CloseColor", p, "PressedClosse");
		});
	}

	static MenuSliderPanel Slider(GameObject parent, string name)
	{
		var go = Kit.UI(parent, name);
		return Kit.Add<MenuSliderPanel>(go, s =>
		{
			s.panel = Kit.UI<Image>(go, "Panel", i => i.rectTransform.sizeDelta = new Vector2(300, 40));
			s.hRoot = Kit.UI<RawImage>(go, "Line");
			s.hPoint = Kit.UI<RawImage>(s.hRoot.gameObject, "Point");
			s.text = Hud.Text(go, "Text");
			s.value = Kit.UI<Text>(go, "Value");
			s.L = Kit.UI<Text>(go, "L");
			s.R = Kit.UI<Text>(go, "R");
		});
	}

	// The gun shop (GunShop): a grid made from its one item for the player's guns; an item's Take buys the gun
	// (diamonds or coins), a gun owned is taken in hand by its picture.
	static GameObject Guns(GameObject menu, Nuligine.Weapones w)
	{
		var go = Kit.UI(menu, "GunShop", false);
		go.GetComponent<RectTransform>().sizeDelta = new Vector2(1200, 600);
		var item = Kit.UI(go, "GunShop_Item");
		Kit.Add<Image>(item);
		Kit.Add<GunShop_Item>(item, i =>
		{
			i.car_name = Kit.UI<Text>(item, "Name");
			i.cost = Kit.UI<Text>(item, "Cost");
			i.gun_info = Kit.UI<Text>(item, "Info");
			i.car_img = Kit.UI<Image>(item, "Icon");
			i.select_img = Kit.UI<RawImage>(item, "Select");
			i.selectIcon = Kit.UI<Image>(item, "Selected");
			i.coin_img = Kit.UI<Image>(item, "Coin");
			i.diamond_img = Kit.UI<Image>(item, "Diamond");
			i.watchLoading = Kit.UI<Image>(item, "WatchLoading");
			i.we_as_button_top = Menu.Button(item, "Top", i, "PressWeAsButtonTop");
			i.we_as_button_full = Menu.Button(item, "Gun", i, "PressWeAsButtonFull");
			i.take = Menu.Button(item, "Take", i, "Take");
			i.watch = Menu.Button(item, "Watch", i, "PressWatchAds");
		});
		Kit.Add<GunShop>(go, g =>
		{
			g.set_text = "Guns";
			g.show_guns.AddRange(new[] { w.hand, w.gun, w.usp, w.deagle, w.uzi, w.mp5, w.bison, w.ak47, w.m4a1, w.famas, w.bomb });
		});
		return go;
	}

	// The edit-player page (EditPlayer_UI, its preview is the podium's human): a button for each group of
	// clothes, the group's icons made from one base icon (a press dresses the preview), the male and female
	// buttons. Back asks to buy what is not owned and saves the look.
	static GameObject Player(GameObject menu)
	{
		var go = Kit.UI(menu, "EditPlayer_UI", false);
		Kit.Add<EditPlayer_UI>(go, p =>
		{
			p.set_text = "Edit Player";
			p.root = Kit.UI(go, "Root");
			var grid = Kit.UI(Kit.UI(p.root, "Scroll"), "Grid");
			var icon = Kit.UI(grid, "Icon");
			icon.GetComponent<RectTransform>().sizeDelta = new Vector2(60, 60);
			p.baseSkinIcons = new[] { Kit.Add<EditPlayer_SkinIcon>(icon, i =>
			{
				i.forType = PlayerSkin.Type.Count;
				i.panel = Kit.UI<RawImage>(icon, "Panel");
				i.image = Kit.UI<Image>(icon, "Image");
				i.costPanel = Kit.UI(icon, "Cost");
				i.img_coin = Kit.UI<Image>(i.costPanel, "Coin");
				i.img_diamond = Kit.UI<Image>(i.costPanel, "Diamond");
				i.txt_cost = Kit.UI<Text>(i.costPanel, "Text");
			}) };
			foreach (var type in new[] { PlayerSkin.Type.Head, PlayerSkin.Type.Hat, PlayerSkin.Type.TShort, PlayerSkin.Type.Pants, PlayerSkin.Type.Shoes, PlayerSkin.Type.BodyArmor })
			{
				var group = Kit.UI(p.root, type.ToString());
				var item = Kit.Add<EditPlayer_ItemUI>(group, g => g.curTypes = new List<PlayerSkin.Type> { type });
				Menu.Button(group, "Group" + type, item, "MakeGroupSelect");
			}
			p.curSkinType = Hud.Text(p.root, "Type");
			p.curSkinIndex = Kit.UI<Text>(p.root, "Index");
			p.maleBut = Menu.Button(p.root, "Male", p, "PressOn_Male").gameObject;
			p.feMaleBut = Menu.Button(p.root, "Female", p, "PressOn_Female").gameObject;
		});
		return go;
	}

	// The full map (EscMapRender over a map view; keys, mouse and pad move and zoom it, a click puts the user's
	// point) and the map's shop at its right edge (MiniMapShop: health and nitro for 2 diamonds each), where a
	// click puts no point.
	static GameObject Map(GameObject menu)
	{
		var go = Kit.UI(menu, "EscMap", false);
		Kit.Add<MenuSetTopGroup>(go, g => g.set_text = "Map");
		var map = Kit.UI(go, "EscMapRender");
		var render = Hud.MapRender(map);
		map.GetComponent<RectTransform>().sizeDelta = render.GetComponent<RectTransform>().sizeDelta = render.rawImage.rectTransform.sizeDelta = new Vector2(1000, 600);
		var shop = Kit.UI(go, "MiniMapShop");
		shop.GetComponent<RectTransform>().anchoredPosition = new Vector2(430, 0);
		Kit.Add<EscMapRender>(map, e => e.ingorePastUserPoint = shop.GetComponent<RectTransform>());
		Kit.Add<MiniMapShop>(shop, m =>
		{
			m.live = Menu.Button(shop, "Live", m, "DoLive").GetComponent<RectTransform>();
			m.azot = Menu.Button(shop, "Azot", m, "DoAzot").GetComponent<RectTransform>();
		});
		return go;
	}

	// The online page: the server browser (NetUI_ClinetChoiseServer: mode tabs, the server row template with
	// Join, Connect to any server, Disconnect) and the player's online name (NetUI_NikName).
	static GameObject Online(GameObject menu)
	{
		var go = Kit.UI(menu, "NetUI_ClinetChoiseServer", false);
		Kit.Add<MenuSetTopGroup>(go, g => g.set_text = "Online");
		var modes = Kit.UI(go, "Modes");
		foreach (NetUI_OnlineModeGroup.ModeGroup mode in System.Enum.GetValues(typeof(NetUI_OnlineModeGroup.ModeGroup)))
		{
			var tab = Kit.UI<NetUI_OnlineModeGroup>(modes, mode.ToString(), m =>
			{
				m.mode = mode;
				m.countTxt = Kit.UI<Text>(m.gameObject, "Count");
				m.selected = Kit.UI(m.gameObject, "Selected");
			});
			Menu.Button(tab.gameObject, "Mode" + mode, tab, "Pressed");
		}
		var content = Kit.UI(go, "Content");
		var browser = Kit.Add<NetUI_ClinetChoiseServer>(go, b =>
		{
			b.modes = modes;
			b.disconnectButton = Menu.Button(go, "Disconnect", b, "DisconectPressed");
			b.connectButton = Menu.Button(go, "Connect", b, "Press_ConnectToServer");
			b.connectingToServer = Kit.UI(go, "Connecting");
			b.updateList = Kit.UI(go, "Updating");
			b.onlineVersion = Kit.UI<Text>(go, "Version");
			b.totalPlayersTxt = Kit.UI<Text>(go, "Players");
			b.contentRect = content.GetComponent<RectTransform>();
			b.baseItem = Kit.UI<NetUI_ServerItem>(content, "Server", i =>
			{
				var row = i.gameObject;
				i.txt_index = Kit.UI<Text>(row, "Index");
				i.txt_player_count = Hud.Text(row, "PlayersCount");
				i.txt_conn_count = Hud.Text(row, "Connects");
				i.txt_ip = Hud.Text(row, "Port");
				i.txt_ping = Hud.Text(row, "Ping");
				i.txt_desk = Hud.Text(row, "Desc");
				i.waitInfo = Kit.UI<Image>(row, "Wait");
				i.canReConnect = Kit.UI(row, "CanReConnect");
				i.alredyConnected = Kit.UI(row, "Connected");
				i.lang = Kit.UI<Text>(row, "Lang");
				i.lang_ru = Kit.UI<Image>(row, "Ru");
				i.lang_en = Kit.UI<Image>(row, "En");
				i.lang_ch = Kit.UI<Image>(row, "Ch");
				Menu.Button(row, "Join", i, "UIPressed");
			});
		});
		var nik = Kit.UI(go, "NetUI_NikName");
		Kit.Add<NetUI_NikName>(nik, n => n.nikName = Kit.UI<InputField>(nik, "Name"));
		return go;
	}

	// The textures overlay (hResourcesInfo, off till the settings page's ResourcesInfo shows it): its canvas,
	// the memory text, the texture tile that each texture's tile is copied from, the preview under the mouse.
	static void ResourcesInfo()
	{
		var go = Kit.Obj("hResourcesInfo");
		go.AddComponent<RectTransform>();
		Kit.Add<hResourcesInfo>(go, r =>
		{
			r.canvas = Kit.UI<Canvas>(go, "Canvas");
			r.textures = Kit.UI<Text>(r.canvas.gameObject, "Textures");
			var zone = Kit.UI(r.canvas.gameObject, "Zone");
			zone.GetComponent<RectTransform>().sizeDelta = new Vector2(1000, 600);
			r.textureData = Kit.UI<RawImage>(zone, "Texture", i => i.rectTransform.sizeDelta = new Vector2(64, 64));
			r.preview = Kit.UI<RawImage>(r.canvas.gameObject, "Preview");
			Kit.UI<Text>(r.preview.gameObject, "Name");
		});
	}

	// The settings page: widgets named after the saved settings (SettingsValues) in a group; a change is
	// applied and saved at once. Keys and Pad open the key and the gamepad bindings.
	static GameObject Settings(GameObject menu)
	{
		var go = Kit.UI(menu, "Settings", false);
		Kit.Add<MenuSetTopGroup>(go, g => g.set_text = "Settings");
		Kit.Add<MenuGroup>(go);
		Menu.Switch(go, "Sound_Enabled", false);
		Menu.Switch(go, "AutoFire", false);
		Menu.Switch(go, "InvMouseY", false);
		Menu.Switch(go, "ShowFPS", false);
		Menu.Choice(go, "HardLevel", false);
		Menu.Choice(go, "Language", false);
		Menu.Choice(go, "Quality", false);
		return go;
	}

	// A page of bindings (MenuGroup "Keyboard" or "JoyGroup"): its button template is copied for each input
	// button; pressing one waits for the key or pad button to bind.
	static GameObject Keys(GameObject menu, string name)
	{
		var go = Kit.UI(menu, name, false);
		go.GetComponent<RectTransform>().sizeDelta = new Vector2(800, 2000);
		Kit.Add<MenuSetTopGroup>(go, g => g.set_text = name);
		Kit.Add<MenuGroup>(go);
		var but = Kit.UI<Image>(go, "But").gameObject;
		but.GetComponent<RectTransform>().sizeDelta = new Vector2(600, 40);
		Kit.Add<MenuSettingBut>(but, b =>
		{
			b.text = Hud.Text(but, "Text");
			b.value = Hud.Text(but, "Value");
			b.valueImg = Kit.UI<Image>(but, "Img");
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
