// The race and mission parts of scene "Misc": the race settings with their HUD and start/finish prefabs, the
// mission result window and message, the funnels, the HUD's radial progress items, the Esc menu's events page
// behind its Events button, and the phone's car delivery app. The events' catalogue is not laid here: the
// events page loads it from Resources ("Missions_BCO/EventsData" or "Missions_CarParking/EventsData").
using UnityEngine;
using UnityEngine.UI;

static class Races
{
	internal static void Lay(Nuligine main, Mis_Data data, GameUI gameUI)
	{
		main.ui.missionResutUI = ResultWindow();
		data.ui_message = Message();
		Settings();
		Kit.Add<Funnels>(Kit.Obj("Funnels"));
		using (EngineLoop.AssetScope())
		{
			ProgressCenter(gameUI.SplitScreenUI.transform.GetChild(0).gameObject);
			DeliveryApp(main.ui.gamePhone, main);
		}
		EventsMenu(main.ui.menuEsc.GetComponent<MenuEsc>());
	}

	// RaceSettings: the race HUD (position and laps, the "back to race" countdown), the time trial's clock,
	// the start and finish animations, the engines that race (the city's car, Resources "Cars/Sedan"), the bonus boxes.
	static void Settings()
	{
		Kit.Add<RaceSettings>(Kit.Obj("RaceSettings"), r =>
		{
			r.raceUi = Kit.Prefab<RaceUI>("RaceUI", (go, u) =>
			{
				Kit.Canvas(go);
				u.PosLapsRoot = Kit.UI(go, "PosLaps").GetComponent<RectTransform>();
				u.Position = Kit.UI<Text>(u.PosLapsRoot.gameObject, "Position");
				u.Laps = Kit.UI<Text>(u.PosLapsRoot.gameObject, "Laps");
				u.Back2RaceRoot = Kit.UI(go, "Back2Race").GetComponent<RectTransform>();
				u.Back2RaceTxt = Kit.UI<Text>(u.Back2RaceRoot.gameObject, "Text");
			});
			r.raceTimeUI = Kit.Prefab<RaceTimeUI>("RaceTimeUI", (go, u) =>
			{
				Kit.Canvas(go);
				u.time = Kit.UI<Text>(go, "Time");
				u.time_ms = Kit.UI<Text>(go, "Ms");
			});
			r.RespauMaterial = new Material(Shader.Find("Standard"));
			r.enginesForRace = new[] { Resources.Load<CarControl>("Cars/Sedan").GetComponentInChildren<CarEngine>(true) };
			r.startRace = RaceAnim("StartRace");
			r.finishRace = RaceAnim("FinishRace");
			r.bonuses.mine = BonusBox(Bonus.BonusType.BonusMine);
			r.bonuses.bullet = BonusBox(Bonus.BonusType.BonusBullet);
			r.bonuses.roket = BonusBox(Bonus.BonusType.BonusRoket);
			r.bonuses.azot = BonusBox(Bonus.BonusType.BonusAzot);
		});
	}

	// A bonus box that a car killed in a combat race drops (a small body that a racer's car takes by hitting it).
	static BonusBox BonusBox(Bonus.BonusType type)
	{
		return Kit.Prefab<BonusBox>("BonusBox_" + type, (go, b) =>
		{
			Kit.Add<Rigidbody>(go);
			Kit.Add<BoxCollider>(go);
			b.type = type;
		});
	}

	// A race animation (3 s): its win and lose texts; its clip's last frame calls RaceAnim.Finish.
	static Animator RaceAnim(string name)
	{
		return Kit.Prefab<Animator>(name, (go, a) =>
		{
			Kit.Canvas(go);
			Kit.Add<RaceAnim>(go, r =>
			{
				r.winText = Hud.Text(go, "Win");
				r.loseText = Hud.Text(go, "Lose");
			});
			Kit.Add<ClipEvent>(go, e => { e.time = 3; e.method = "Finish"; });
		});
	}

	// The result window (Nuligine's missionResutUI): the win and fail animations (2 s; their last frame calls
	// Mis_Anim.Complite), then the main window with the money won and the Next, Restart and Close buttons.
	static MissionResultUI ResultWindow()
	{
		return Kit.Prefab<MissionResultUI>("MissionResultUI", (go, r) =>
		{
			Kit.Canvas(go);
			Kit.Add<MenuFocusManager>(go);
			r.raceAnim = Kit.UI<RaceAnim>(go, "RaceAnim");
			Mis_Anim Anim(string name)
			{
				var anim = Kit.UI<Mis_Anim>(go, name);
				Kit.Add<ClipEvent>(anim.gameObject, e => { e.time = 2; e.method = "Complite"; });
				return anim;
			}
			r.misComplite = Anim("Complite");
			r.misFail = Anim("Fail");
			r.MainWin = Kit.UI(go, "MainWin");
			r.nextEventButton = Menu.Button(r.MainWin, "Next", r, "Pressed_NexMission");
			Menu.Button(r.MainWin, "Restart", r, "Pressed_Restart");
			Menu.Button(r.MainWin, "Close", r, "Pressed_CloseWin");
			r.can_next = Kit.UI(r.MainWin, "CanNext");
			r.complite_txt = Kit.UI(r.MainWin, "CompliteTxt");
			r.moneyRoot = Kit.UI(r.MainWin, "MoneyRoot");
			r.money = Kit.UI<Text>(r.moneyRoot, "Money");
		});
	}

	// A mission's message (Mis_Data's ui_message): its panel, text and OK button.
	static Mis_Message Message()
	{
		return Kit.Prefab<Mis_Message>("Mis_Message", (go, m) =>
		{
			Kit.Canvas(go);
			m.panel = Kit.UI(go, "Panel").GetComponent<RectTransform>();
			m.msg = Hud.Text(m.panel.gameObject, "Msg");
			m.firstBut = Menu.Button(m.panel.gameObject, "Ok", m, "Yes");
		});
	}

	// The HUD's radial progress items (on the screen image of GameUI's SplitScreenUI): the respawn hold, the
	// car's lock and unlock.
	static void ProgressCenter(GameObject screen)
	{
		var go = Kit.UI(screen, "ProgressCenter");
		Kit.Add<UI_EventProgressCenter>(go, c =>
		{
			c.baseItem = Kit.UI(go, "Item");
			Kit.UI<RawImage>(c.baseItem, "img", r => r.material = new Material(Shader.Find("UI/Default")));
			Hud.Text(c.baseItem, "txt");
			c.items.Add(new UI_EventProgressCenter.Item { name = "#[Respawn]", type = UI_EventProgressCenter.Type.Respaum, time = 1000 });
			c.items.Add(new UI_EventProgressCenter.Item { name = "#[Lock]", type = UI_EventProgressCenter.Type.CarLocked, time = 500 });
			c.items.Add(new UI_EventProgressCenter.Item { name = "#[Unlock]", type = UI_EventProgressCenter.Type.CarUnLocked, time = 500 });
		});
	}

	// The Esc menu's events page (opened by its Events button): the grid's template tile (its button starts the
	// event), the chapter circles and arrows, the closed-chapter panel, the loading spinner.
	static void EventsMenu(MenuEsc esc)
	{
		var go = Kit.UI(esc.gameObject, "UI_Events", false);
		go.GetComponent<RectTransform>().sizeDelta = new Vector2(800, 450);
		var circles = Kit.UI(go, "Circles");
		circles.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 20);
		Kit.Add<MenuCircleCount>(circles, c =>
		{
			c.imgCurGroup = Kit.UI<Image>(circles, "Circle");
			c.imgCurGroupSelect = Kit.UI<Image>(circles, "Select");
		});
		var tile = Kit.UI(go, "Tile");
		tile.GetComponent<RectTransform>().sizeDelta = new Vector2(180, 130);
		Kit.Add<UI_Event_Item>(tile, t =>
		{
			t.txt = Hud.Text(tile, "Txt");
			t.txt2 = Hud.Text(tile, "Txt2");
			t.txt_index = Kit.UI<Text>(tile, "Index");
			t.internalEventName = Kit.UI<Text>(tile, "Name");
			t.reward = Kit.UI<Text>(tile, "Reward");
			t.fon_img_res = Kit.UI<LoadTextureFromResource>(tile, "Fon");
			t.backGround = Kit.UI<Image>(tile, "Back");
			t.pressScale = t.backGround.transform;
			t.we_as_button_full = Menu.Button(tile, "Event", t, "Pressed");
			t.compliteImg = Kit.UI<Image>(tile, "Complite");
			t.nowActive = Kit.UI<RectTransform>(tile, "Active");
			t.closed = Kit.UI(tile, "Closed");
			t.tipFirstPress = Kit.UI<Image>(tile, "Tip");
			t.MulColor = Color.white;
		});
		var events = Kit.Add<UI_Events>(go, e =>
		{
			e.set_text = "Missions";
			e.chapterClosed = Kit.UI<Image>(go, "ChapterClosed");
			e.chapterClosedTxt = Hud.Text(go, "ChapterTxt");
			e.loading = Kit.UI<RectTransform>(Kit.UI(go, "Loading"), "Spinner");
		});
		Menu.Button(go, "NextChapter", events, "NextGroup");
		Menu.Button(go, "PrevChapter", events, "PrevGroup");
		Kit.Bind(esc.eventsButton, "OnClickEvent", go, "SetActive", true);
	}

	// The phone's car delivery app (its home screen button "DeliveryCar"): the owned cars' list, the delivery
	// options, the progress bar, the closed panel; and the delivery progress window (Nuligine's deliveryUI).
	static void DeliveryApp(GamePhone phone, Nuligine main)
	{
		main.ui.deliveryUI = Kit.Prefab<DeliveryCarUI>("DeliveryUI", (go, d) =>
		{
			Kit.Canvas(go);
			Kit.Set(d, "_percent", Kit.UI<Text>(go, "Percent"));
			Kit.Set(d, "_progressRect", Kit.UI<RectTransform>(Kit.UI(go, "Bar"), "Fill"));
		});
		var go = Kit.UI(phone.appsRoot, "App_DeliveryCar", false);
		Kit.Add<MenuGroup>(go, g => g.alighContent = MenuGroup.AlignType.None);	// the arrows move among its buttons
		var app = Kit.Add<App_DeliveryCar>(go, a =>
		{
			var list = Kit.UI(go, "Cars");
			a.carScrollList = Kit.Add<CarUI_ScrollList>(list, l =>
			{
				l.baseCarItem = Kit.UI<CarUI_ScrollList_Item>(list, "Car", i =>
				{
					Kit.Add<Image>(i.gameObject);
					i.carNameTxt = Hud.Text(i.gameObject, "Name");
					i.idx = Kit.UI<Text>(i.gameObject, "Idx");
					i.carImg = Kit.UI<LoadTextureFromResource>(i.gameObject, "Img");
					i.nowSelected = Kit.UI<Image>(i.gameObject, "Selected");
				});
				Kit.Bind(l.baseCarItem, "OnClickEvent", l.baseCarItem, "PressEvent");
			});
			a.delivery_slow = Delivery(go, "Slow", a);
			a.delivery_normal = Delivery(go, "Normal", a);
			a.delivery_fast = Delivery(go, "Fast", a);
			a.watchLoading = Kit.UI<Image>(go, "WatchLoading");
			a.watch = Delivery(go, "Watch", a);
			a.delivering = Kit.UI<RectTransform>(go, "Delivering");
			a.progress = Kit.UI<RectTransform>(a.delivering.gameObject, "Progress", r => r.sizeDelta = new Vector2(300, 20));
			a.selectCarName = Kit.UI<Text>(go, "CarName");
			a.selectCarImg = Kit.UI<LoadTextureFromResource>(go, "CarImg");
			var closed = Kit.UI(go, "Closed");
			Kit.Set(a, "delivery_closed", closed);
			Kit.Set(a, "delivery_closed_progress", Kit.UI<RectTransform>(closed, "Progress"));
		});
		Kit.Bind(Menu.Button(phone.homeRoot, "DeliveryCar"), "OnClickEvent", phone, "AppPressed", app);
	}

	// A delivery option: its click hands the button to App_DeliveryCar.Delivery.
	static MenuButton Delivery(GameObject app, string name, App_DeliveryCar target)
	{
		var button = Menu.Button(app, name);
		Kit.Bind(button, "OnClickEvent", target, "Delivery", button);
		return button;
	}
}
