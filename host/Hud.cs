// The HUD prefabs that GameUI and Nuligine hold: the split-screen canvas and the widgets that GameUI.Init
// puts on it. Each has the children and components that the code looks up; art is left blank.
using UnityEngine;
using UnityEngine.UI;

static class Hud
{
	// GameUI.SplitScreenUI: a canvas whose first child is the screen image, with the Fade, Blood and Bonus overlays.
	internal static GameObject SplitScreenUI()
	{
		return Kit.Prefab("SplitScreenUI", go =>
		{
			Kit.Canvas(go);
			Kit.Add<MenuFocusManager>(go);
			var screen = Kit.UI<RawImage>(go, "RawImage").gameObject;
			Kit.UI<Image>(screen, "Blood");
			Kit.UI<Image>(screen, "Bonus");
			Kit.UI<Image>(screen, "Fade");
			Arms.Pointer(screen);
			var hits = Kit.UI(go, "HitDirection");
			var hit = Kit.UI(hits, "Hit");
			Kit.UI<Image>(hit, "Arrow");
			Kit.Add<UI_PlayerHitDirection>(hits, h => h.baseHit = hit.GetComponent<RectTransform>());
		});
	}

	// The purchase window (Nuligine's menuBuy): its title, the line that each item's line is copied from
	// (name, icon loaded by name, tick to keep it in the purchase, price), the totals, Buy, Close and Reset (drops
	// the changes the window asks to pay for).
	internal static MenuBuy MenuBuy()
	{
		return Kit.Prefab<MenuBuy>("MenuBuy", (go, m) =>
		{
			go.AddComponent<RectTransform>();
			m.window_txt = Kit.UI<Text>(go, "Title");
			var line = Kit.UI(go, "Item");
			m.itemSample = Kit.Add<MenuBuy_Item>(line, i =>
			{
				i.txt_name = Kit.UI<Text>(line, "Name");
				i.icon = Kit.UI<Image>(line, "Icon");
				i.textureFromResource = Kit.Add<LoadTextureFromResource>(Kit.UI<RawImage>(line, "Texture").gameObject);
				i.tick = Kit.UI(line, "Tick");
				i.price = Shops.Price(line, "Price");
			});
			m.totalCoins = Shops.Price(go, "TotalCoins");
			m.totalDiamonds = Shops.Price(go, "TotalDiamonds");
			Menu.Button(go, "Buy", m, "Buy");
			Menu.Button(go, "Close", m, "Close");
			Menu.Button(go, "Reset", m, "ResertAndGo2MainMenu");
		});
	}

	// The off-screen pointer (Nuligine's targetPointerData): the icon in the centre, an arrow line for each of
	// the eight screen edges and corners (each with its inner image), scaled with the distance.
	internal static TargetPointerData TargetPointer()
	{
		return Kit.Prefab<TargetPointerData>("TargetPointer", (go, d) =>
		{
			var rect = go.AddComponent<RectTransform>();
			var scale = Kit.UI(go, "Scale");
			GameObject Side(string name)
			{
				var side = Kit.UI<Image>(scale, name).gameObject;
				Kit.UI<Image>(side, "Icon");
				return side;
			}
			Kit.Set(d, "ourTransform", rect);
			Kit.Set(d, "scaleByDistance", scale.transform);
			Kit.Set(d, "center", Kit.UI<Image>(scale, "Center").gameObject);
			Kit.Set(d, "left", Side("Left"));
			Kit.Set(d, "rigth", Side("Right"));
			Kit.Set(d, "up", Side("Up"));
			Kit.Set(d, "down", Side("Down"));
			Kit.Set(d, "left_up", Side("LeftUp"));
			Kit.Set(d, "left_down", Side("LeftDown"));
			Kit.Set(d, "right_up", Side("RightUp"));
			Kit.Set(d, "right_down", Side("RightDown"));
			d.opactiy_near = AnimationCurve.Linear(0, 0, 30, 1);
		});
	}

	// The user's point (MiniMap_Icon.globalUserPoint, off until a click on the full map puts it there): its icon on
	// the maps and its pointer on the screen.
	internal static void UserPoint()
	{
		var go = Kit.Obj("UserPoint");
		Kit.Add<MiniMap_Icon>(go, i =>
		{
			i.type = MiniMap_Icon.Type.UserPoint;
			i.spriteTexture = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
			i.enableDisable = Kit.Add<TargetPointer>(go, t => t.enabled = false);
		});
	}

	// The floating icons over a human the player hit (its life lost) or killed.
	internal static T EventIcon<T>(string name) where T : UI_EventIcon
	{
		return Kit.Prefab<T>(name, (go, i) =>
		{
			i.rect = go.AddComponent<RectTransform>();
			i.canvas = Kit.Add<Canvas>(go);
			i.text = Kit.UI<Text>(go, "Text", t => t.text = name);
			if (i is UI_EventIcon_LiveChanget live)
				live.live = Kit.UI<TMPro.TextMeshProUGUI>(go, "Live");
		});
	}

	internal static PopupMessage Popup()
	{
		return Kit.Prefab<PopupMessage>("PopupMessage", (go, p) =>
		{
			Kit.Canvas(go);
			p.centerRoot = Kit.UI(go, "Center");
			p.txtCenter = Text(p.centerRoot, "Text");
			p.bottomRoot = Kit.UI(go, "Bottom");
			p.txtBottom = Text(p.bottomRoot, "Text");
		});
	}

	internal static ParkingMessage Parking()
	{
		return Kit.Prefab<ParkingMessage>("ParkingMessage", (go, p) =>
		{
			Kit.Canvas(go);
			p.txt = Text(go, "Text");
		});
	}

	// The minimap: a canvas, its root panel, the car weapons' side panel (an image with its text), the render button with
	// its camera, image and player marker.
	internal static MiniMap MiniMap()
	{
		return Kit.Prefab<MiniMap>("MiniMap", (go, m) =>
		{
			Kit.Canvas(go);
			var root = Kit.UI(go, "Root");
			m.liveBar = Kit.UI(root, "LiveBar").GetComponent<RectTransform>();
			m.rightPanel = Kit.UI<Image>(root, "RightPanel");
			Kit.UI<Text>(m.rightPanel.gameObject, "Text");	// a car weapon's charges and label
			MapRender(root);
		});
	}

	// A map view (MiniMap_Render): the button with its camera, image and player marker. It holds no setting, so
	// the settings menu does not look it up (isSkipSaves).
	internal static MiniMap_Render MapRender(GameObject parent)
	{
		var render = Kit.UI(parent, "Render");
		Kit.Add<Image>(render);
		return Kit.Add<MiniMap_Render>(render, r =>
		{
			r.isSkipSaves = true;
			r.rawImage = Kit.UI<RawImage>(render, "Map");
			r.useCamera = Kit.Add<Camera>(Kit.Child(render, "MiniMap Camera"), c => c.orthographic = true);	// zoomed by its orthographicSize
			r.PlayerImg = Kit.UI<Image>(render, "Player");
			Kit.UI<Image>(r.PlayerImg.gameObject, "Arrow");
			r.imgNoShadow = Kit.UI<Image>(render, "NoShadow");
		});
	}

	// The weapon button: the root, its panel and one item that the sub-items are copied from.
	internal static WeaponeUI_Tool WeaponeTool()
	{
		return Kit.Prefab<WeaponeUI_Tool>("WeaponeUI_Tool", (go, w) =>
		{
			go.AddComponent<RectTransform>();
			w.root = Kit.UI(go, "Root");
			w.rectForIntersection = w.root.GetComponent<RectTransform>();
			w.itemsPanel = Kit.UI(w.root, "Items");
			w.mainItem = ToolItem(w.root, "Main");
			w.subItemsFrom = ToolItem(w.itemsPanel, "Item");
		});
	}

	static WeaponeUI_ToolItem ToolItem(GameObject parent, string name)
	{
		var go = Kit.UI(parent, name);
		return Kit.Add<WeaponeUI_ToolItem>(go, i =>
		{
			i.butImg = Kit.UI<RawImage>(go, "Image");
			i.intersecton = go.GetComponent<RectTransform>();
			i.count = Kit.UI<TMPro.TextMeshProUGUI>(go, "Count");
			i.count2 = Kit.UI<TMPro.TextMeshProUGUI>(go, "Count2");
		});
	}

	// The weapon wheel: a canvas, its root, the ring of slots (each with its hit area) and the items on them: the
	// player's weapons and the gun shop, the human group's faint, and the car radio's stations (known by their sprites); the sub-group
	// button (its image, ring and label) that each group is copied from.
	internal static WeaponeSelect WeaponeSelect(RadioStation[] stations)
	{
		string[] weapones = { "Player_Hand", "Player_Gun", "Player_Uzi", "Player_Ak47", "Player_Bomb", "Player_M4A1", "Player_MP5",
			"Player_Deagle", "Player_Famas", "Player_Bison", "Player_Usp", "Player_Chainsaw", "Player_GunShop" };
		return Kit.Prefab<WeaponeSelect>("WeaponeSelect", (go, w) =>
		{
			Kit.Canvas(go);
			var root = Kit.UI(go, "Root");
			w.tempCursor = Kit.UI(root, "Cursor").GetComponent<RectTransform>();
			w.txt = Text(root, "Text");
			w.cost = Kit.UI<Text>(root, "Cost");
			var group = Kit.UI(root, "SubGroup");
			Kit.Add<Image>(group);
			Kit.UI<Image>(group, "round");
			Kit.Add<MenuButtonEvent>(group, b => b.text = Text(group, "Text"));
			w.subGroup = group.GetComponent<RectTransform>();
			w.baseImages = new Image[weapones.Length];
			for (int i = 0; i < weapones.Length; i++)
			{
				var at = Quaternion.Euler(0, 0, -360f * i / weapones.Length) * new Vector3(0, 200);
				w.baseImages[i] = Kit.UI<Image>(root, "Slot" + i, img => img.rectTransform.anchoredPosition = at);
				Kit.UI<Image>(w.baseImages[i].gameObject, "Hit");
				SelectItem(root, weapones[i], weapones[i], at, null);
				if (i < stations.Length)
					SelectItem(root, stations[i].name, "Car_Radio", at, stations[i].sprite);
				if (i == 0)
					SelectItem(root, "Human_Faint", "Human_Faint", at, null);
			}
		});
	}

	static void SelectItem(GameObject root, string name, string subType, Vector2 at, Sprite sprite)
	{
		var go = Kit.UI<Image>(root, name, img =>
		{
			img.sprite = sprite;
			img.rectTransform.anchoredPosition = at;
		}).gameObject;
		Kit.Add<WeaponeSelectItem>(go, i =>
		{
			i.SubTypeStr = subType;
			i.txt = name;
		});
	}

	// The seat selector: a canvas with one image for each seat and exit, placed as the car's seats around the cursor
	// (front seats up, back seats down, exits at the sides) for the mouse to point at, each with its select point.
	internal static UI_SitSelect SitSelect()
	{
		return Kit.Prefab<UI_SitSelect>("UI_SitSelect", (go, s) =>
		{
			Kit.Canvas(go);
			var root = Kit.UI(go, "Root");
			s.tempCursor = Kit.UI(root, "Cursor").GetComponent<RectTransform>();
			s.txt = Text(root, "Text");
			var at = new[] { new Vector2(-70, 70), new Vector2(70, 70), new Vector2(-70, -70), new Vector2(70, -70), new Vector2(-100, 0), new Vector2(100, 0) };
			for (var t = UI_SitSelect.Type.Sit_f_l; t < UI_SitSelect.Type.Count; t++)
			{
				var item = Kit.UI<Image>(root, t.ToString());
				item.rectTransform.anchoredPosition = at[(int)t];
				Kit.UI<Image>(item.gameObject, "selectPoint");
			}
		});
	}

	// The touch HUD (Nuligine's menuTouchs, made on the first touch or by the Esc menu's "edit touches"): the buttons
	// of the default layouts of the game's Resources, the D-pad and the layout editor (its Show button shows Done,
	// Default and Cancel).
	internal static Touchs Touchs()
	{
		return Kit.Prefab<Touchs>("Touchs", (go, t) =>
		{
			Kit.Canvas(go);
			t.prefsFile = Resources.Load<TextAsset>("Touchs");
			t.RotateCamSpeed = AnimationCurve.Linear(0, 0, 1, 1);
			foreach (var but in new[] { InputBut.But.Human_Walk, InputBut.But.Human_Jump, InputBut.But.Human_Fire, InputBut.But.EnterToVehice,
				InputBut.But.Car_Gaz, InputBut.But.Car_Tormoz, InputBut.But.Car_Left, InputBut.But.Car_Right })
			{
				var b = Kit.UI<RawImage>(go, but.ToString()).gameObject;
				TopLeft(b);
				Kit.Add<TouchBut>(b, x => x.but = but);
			}
			var pad = Kit.UI<Image>(go, "DPad").gameObject;
			TopLeft(pad);
			Kit.Add<TouchDpad>(pad, d =>
			{
				d.CursorRoot = Kit.UI(pad, "CursorRoot").GetComponent<RectTransform>();
				d.Cursor = Kit.UI<Image>(d.CursorRoot.gameObject, "Cursor").rectTransform;
				d.test_canUpdatePos = true;
			});
			var edit = Kit.UI(go, "Edit");
			Kit.Add<TouchsEdit>(edit, e =>
			{
				e.showImg = Kit.UI<Image>(edit, "Show");
				e.EditUnder = Kit.UI<Image>(edit, "Under");
				Kit.Bind(Kit.Add<MenuButtonEvent>(e.showImg.gameObject), "OnClickEvent", e, "ShowEditButtons");
				e.rootButtons = Kit.UI(edit, "Buttons").GetComponent<RectTransform>();
				Menu.Button(e.rootButtons.gameObject, "Done", e, "EditFinish");
				Menu.Button(e.rootButtons.gameObject, "Default", e, "ToDef");
				Menu.Button(e.rootButtons.gameObject, "Cancel", e, "Cansel");
				var size = Kit.UI(edit, "Size");
				e.size = Kit.Add<MenuSliderPanel>(size, sl =>
				{
					sl.panel = Kit.UI<Image>(size, "Panel");
					sl.hRoot = Kit.UI<RawImage>(size, "Root");
					sl.hPoint = Kit.UI<RawImage>(size, "Point");
					sl.text = Kit.Add<Localize>(Kit.UI<Text>(size, "Text").gameObject);
					sl.value = Kit.UI<Text>(size, "Value");
					sl.L = Kit.UI<Text>(size, "L");
					sl.R = Kit.UI<Text>(size, "R");
				});
				e.CarMode = Kit.Add<MenuButtonEvent>(Kit.UI<Image>(edit, "Car").gameObject);
				e.PlayerMode = Kit.Add<MenuButtonEvent>(Kit.UI<Image>(edit, "Player").gameObject);
			});
		});
	}

	static void TopLeft(GameObject go)
	{
		var r = go.GetComponent<RectTransform>();
		r.anchorMin = r.anchorMax = new Vector2(0, 1);
		r.sizeDelta = new Vector2(100, 100);
	}

	// The wires' look (WireData of "Misc"): the material of the wire meshes drawn between the map's poles and
	// their sag, down to the wire's length times mulValue at its middle.
	internal static void Wires()
	{
		Kit.Add<WireData>(Kit.Obj("WireData"), w =>
		{
			w.Material = new Material(Shader.Find("Standard")) { name = "Wire" };
			w.curve = AnimationCurve.Linear(0, 0, 0.5f, -1);
		});
	}

	// The tuning garage's vinyl catalogue (CarPaintSprites of "Misc"): no vinyl textures ship, so its folders are empty.
	internal static void PaintSprites()
	{
		Kit.Add<CarPaintSprites>(Kit.Obj("CarPaintSprites"));
	}

	// A localized text: a Text with the Localize that sets it.
	internal static Localize Text(GameObject parent, string name)
	{
		var go = Kit.UI(parent, name);
		Kit.Add<Text>(go);
		return Kit.Add<Localize>(go);
	}
}
