// The Esc menu of scene "Misc" (the game opens on it), the podium behind it and the loading screen that
// covers the city's loading once play starts. Buttons are the game's MenuButtonEvent widgets; their
// clicks call the menu's own methods, as the scene's event bindings do.
using UnityEngine;
using UnityEngine.UI;

static class Menu
{
	// The menu object, woken with the scene: its top panel (Play, Back), money, the main page's buttons, the
	// "play where" choice (single or online) and the settings it shows.
	internal static MenuEsc Lay(Nuligine.Weapones guns)
	{
		var go = Kit.Obj("MenuEsc");
		Kit.Canvas(go);
		Kit.Add<MenuFocusManager>(go);
		Kit.Add<MenuGroup>(go);
		Kit.Add<AudioSource>(go);
		var menu = Kit.Add<MenuEsc>(go);
		menu.panel = Kit.UI<Image>(go, "Panel");
		Kit.UI<Text>(go, "Logo");
		var main = Kit.UI(go, "Main");	// the main page's buttons, hidden while a page is open
		menu.top = Top(go, menu, main);
		menu.money = Kit.UI<Text>(go, "Money");
		menu.diamonds = Kit.UI<Text>(go, "Diamonds");
		menu.phonoMode = Button(main, "PhotoMode", menu, "PhotoMode");
		menu.restorePurchases = Button(main, "RestorePurchases", menu, "RestorePurchases");
		menu.debugViewVR = Button(main, "DebugViewVR");
		menu.exitButton = menu.ExitButton = Button(main, "Exit", menu, "ExitGamePressed");
		menu.remove_ads = Button(main, "RemoveAds", menu, "RemoveAds");
		menu.buttonCars = Button(main, "But_Car");
		menu.buttonGuns = Button(main, "But_Gun");
		Button(main, "But_Player");
		menu.shop = Button(main, "Shop");
		menu.eventsButton = Button(main, "Events");
		menu.onlineButton = Button(main, "Online");
		menu.buttonMap = Button(main, "Map");
		menu.GarageUI_Esc = Button(main, "GarageUI_Esc");
		Button(main, "EditTouches", menu, "EditTouches");
		menu.VrTV = Switch(main, "VrTV");
		menu.timeWeather = Choice(main, "TimeWeather");
		Kit.Bind(menu.timeWeather, "ChangeEvent", menu, "UpTimeWeather");
		menu.playWhere = Kit.UI(go, "PlayWhere", false);
		Kit.Add<MenuSetTopGroup>(menu.playWhere, g => g.set_text = "play_where");
		Button(menu.playWhere, "Single", menu, "Where_PlaySingle");
		menu.podiumObj = Podium();
		EscPages.Lay(menu, guns);
		return menu;
	}

	// The question box (Nuligine's ui.askBoxUI): its text, Yes and No.
	internal static AskBoxUI AskBox()
	{
		return Kit.Prefab<AskBoxUI>("AskBoxUI", (go, a) =>
		{
			Kit.Canvas(go);
			Kit.Add<MenuFocusManager>(go);
			a.panel = Kit.UI(go, "Panel").GetComponent<RectTransform>();
			a.msg = Hud.Text(a.panel.gameObject, "Msg");
			a.firstBut = Button(a.panel.gameObject, "Yes", a, "Yes");
			Button(a.panel.gameObject, "No", a, "Cansel");
		});
	}

	// The in-game phone (Nuligine's ui.gamePhone): a canvas with the phone's screen, its home screen with
	// the buttons that open the menu and close the phone, and the apps' place.
	internal static GamePhone Phone()
	{
		return Kit.Prefab<GamePhone>("GamePhone", (go, p) =>
		{
			Kit.Canvas(go);
			Kit.Add<MenuFocusManager>(go);
			var phone = Kit.UI(go, "Phone");
			p.rectSize = Kit.Add<RectTransformSize>(phone, r => { r.target = new Vector2(600, 1000); r.mulScale = 1; });
			p.screenBackGround = Kit.UI<Image>(phone, "Screen");
			p.homeRoot = Kit.UI(phone, "Home");
			Button(p.homeRoot, "Menu", p, "ShowMenuEsc");
			Button(p.homeRoot, "Close", p, "PressClose");
			p.appsRoot = Kit.UI(phone, "Apps");
			Button(phone, "Back", p, "PressBack");
			Button(phone, "HomeButton", p, "PressHome");
		});
	}

	// The top panel, at the top of the screen: the current group's name, Back and Play (back to the game), the
	// coins and diamonds.
	static MenuTopPanel Top(GameObject menu, MenuEsc esc, GameObject main)
	{
		var go = Kit.UI(menu, "Top");
		go.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 480);
		return Kit.Add<MenuTopPanel>(go, t =>
		{
			t.cur_gruop_txt = Hud.Text(go, "Group");
			t.back_button = Button(go, "Back", t, "BackPressed");
			t.back_to_game = Button(go, "Play", t, "BackToGaemPressed");
			t.def_button = t.back_to_game.gameObject;
			t.root = go;
			t.mainPanel = main;
			t.right_panel = Kit.UI(go, "Right").GetComponent<RectTransform>();
			t.eventsButton = Kit.UI(go, "EventsButton").GetComponent<RectTransform>();
			t.coins = Kit.UI(go, "Coins").GetComponent<RectTransform>();
			t.diamondsTxt = Kit.UI<Text>(go, "DiamondsTxt");
			t.shopImg = Kit.UI<Image>(go, "ShopImg");
		});
	}

	// A menu button (an image with its text) whose click calls the target's method.
	internal static MenuButtonEvent Button(GameObject parent, string name, Object target = null, string method = null)
	{
		var go = Kit.UI(parent, name);
		Kit.Add<Image>(go);
		var text = Hud.Text(go, "Text");
		var button = Kit.Add<MenuButtonEvent>(go, b => b.text = text);
		if (target)
			Kit.Bind(button, "OnClickEvent", target, method);
		return button;
	}

	// Settings widgets: a switch and a list of values (saved under their names, unless the menu keeps them).
	internal static MenuSettingBool Switch(GameObject parent, string name, bool skipSaves = true)
	{
		var go = Kit.UI(parent, name);
		Kit.Add<Image>(go);
		return Kit.Add<MenuSettingBool>(go, s =>
		{
			s.isSkipSaves = skipSaves;
			s.text = Hud.Text(go, "Text");
			s.value = Hud.Text(go, "Value");
			s.OnOff = Kit.UI<Image>(go, "OnOff");
		});
	}

	internal static MenuSettingText Choice(GameObject parent, string name, bool skipSaves = true)
	{
		var go = Kit.UI(parent, name);
		Kit.Add<Image>(go);
		return Kit.Add<MenuSettingText>(go, s =>
		{
			s.isSkipSaves = skipSaves;
			s.text = Hud.Text(go, "Text");
			s.value = Hud.Text(go, "Value");
			s.L = Kit.UI<Text>(go, "L");
			s.R = Kit.UI<Text>(go, "R");
		});
	}

	// The stage behind the menu: where the player, the car and the guns are shown, and its camera.
	static MenuPodium Podium()
	{
		return Kit.Prefab<MenuPodium>("MenuPodium", (go, p) =>
		{
			go.AddComponent<RectTransform>().sizeDelta = new Vector2(512, 512);	// the edit-player preview's image
			Kit.Add<RawImage>(go);
			p.pos_human = Kit.Child(go, "Human").transform;
			p.pos_car = Kit.Child(go, "Car").transform;
			var cam = Kit.Child(go, "Camera");
			cam.transform.localPosition = new Vector3(0, 1.5f, -5);
			p.pos_cam = Kit.Add<Camera>(cam);
			p.cam_fovy = 40;
			p.camCur = Kit.Add<CamCurrent>(cam, c =>
			{
				c.unityCam = p.pos_cam;
				c.isView = true;
				c.layerIndex = 10;
			});
			p.guns = Kit.Child(go, "Guns");
			p.sprites = Kit.Child(go, "Sprites");
			p.carSprite = Kit.Add<SpriteRenderer>(Kit.Child(p.sprites, "Car"));
			p.humanSprite = Kit.Add<SpriteRenderer>(Kit.Child(p.sprites, "Human"));
			p.gunSprite = Kit.Add<SpriteRenderer>(Kit.Child(p.sprites, "Gun"));
			p.bodyCover = Kit.Child(go, "BodyCover");
			Kit.Add<EditCar_Preview>(go);
			Kit.Add<EditPlayer_Preview>(go, e => e.cam = Kit.Add<Camera>(Kit.Child(go, "PlayerCamera")));
		});
	}

	// The loading screen: its panel (first child), the background, the picture and the fade over them.
	internal static void Loading()
	{
		var go = Kit.Obj("Loading");
		go.AddComponent<RectTransform>();
		var load = Kit.Add<global::Loading>(go);
		Kit.UI(go, "Panel");
		load.backGound = Kit.UI<Image>(go, "BackGround");
		load.img = Kit.UI<RawImage>(go, "Image");
		load.over = Kit.UI<Image>(go, "Over");
	}
}
