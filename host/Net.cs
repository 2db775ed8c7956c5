// The NetManager object of "Misc" and the networked prefabs that it registers (each a NetworkIdentity with
// its NetworkBehaviours and the links between them); single play spawns none of them, online play spawns them through UNet.
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// Builds the networking side of the scene: the manager object with every networked prefab it hands
/// out, an online spawn zone, the backend client and its test tools. Lay creates all of these and
/// stores each prefab in a NetManager field, while Prefab wraps Kit.Prefab so each networked prefab
/// gets its NetworkIdentity before its own setup runs. Lobby, Loc, EventsMap, CopsVsBandits and
/// Chat fill in the UI and maps of particular prefabs, and components are linked by assigning
/// fields inside the setup callbacks. PlayersList builds a UI prefab of its own and is not called
/// from Lay.
/// </summary>
static class Net
{
	internal static void Lay()
	{
		var go = Kit.Obj("NetManager");
		// Every prefab below is built inside this callback, so each one is assigned to its
		// NetManager field as soon as it is made.
		Kit.Add<NetManager>(go, n =>
		{
			// The auto-drop component sits on the manager's own object, not on a prefab.
			n.autoDrop = Kit.Add<NetClientAudoDropConnection>(go);
			// Prefab returns the component, and the player field keeps its GameObject through the
			// trailing .gameObject.
			n.player_prefab = Prefab<NetInputControl>("NetPlayer", (p, i) =>
			{
				// The NetworkIdentity read here already exists because Prefab adds it before
				// running this callback.
				i.spawn = Kit.Add<NetSpawn>(p, s => { s.netInput = i; s.netIdentity = p.GetComponent<NetworkIdentity>(); });
				i.baseLobby_cmds = Kit.Add<Net_BaseLobby_Cmds>(p);
				i.ui = Kit.Add<NetInputControlUI>(p, u => u.netInput = i);
			}).gameObject;
			n.baseNetConnect = Prefab<NetConnect>("NetConnect");
			n.chat = Prefab<NetChat>("NetChat", Chat);
			n.netControl = Prefab<NetControl>("NetControl", (c, nc) =>
			{
				nc.netIdentity = c.GetComponent<NetworkIdentity>();
				nc.smoothSync = Kit.Add<Smooth.SmoothSync>(c);
				// The sync component is added disabled and stays off until other code enables it.
				nc.syncPlayer = Kit.Add<NetSyncPlayer>(c, s => { s.netControl = nc; s.netIdentity = nc.netIdentity; s.enabled = false; });
				nc.NetWeapones = Kit.Add<NetControlWeapones>(c, w => w.netControl = nc);
			});
			n.netWeapone = Prefab<NetWeapone>("NetWeapone");
			// Lobby runs first because it creates rootLobbiUI, which every race-specific child
			// below is placed under.
			n.netRace = Prefab<NetRace>("NetRace", (r, race) => race.ui = Kit.Add<NetRaceLobbiUI>(r, u =>
			{
				Lobby(r, u);
				u.race = race;
				u.selectCarTxt = Loc(u.rootLobbiUI, "SelectedCar");
				u.nowInParkurRace = Kit.UI(u.rootLobbiUI, "Parkour");
				// The racer row is a template: Place, Nik, Ready and Car are added as its
				// children, and the RectTransform is kept, not the row's object.
				u.baseRacer = Kit.UI(u.rootLobbiUI, "Racer").GetComponent<RectTransform>();
				Kit.UI<Text>(u.baseRacer.gameObject, "Place");
				Kit.UI<Text>(u.baseRacer.gameObject, "Nik");
				Kit.UI(u.baseRacer.gameObject, "Ready");
				Kit.UI<Text>(u.baseRacer.gameObject, "Car");
				// A car-list template whose name is localized, with text, image and selection
				// marker children.
				u.baseCarItem = Kit.UI<NetRace_LobbiCarItem>(u.rootLobbiUI, "CarItem", c =>
				{
					c.carNameTxt = Loc(c.gameObject, "Name");
					c.idx = Kit.UI<Text>(c.gameObject, "Index");
					c.carImg = Kit.UI<LoadTextureFromResource>(c.gameObject, "Image");
					c.nowSelected = Kit.UI<Image>(c.gameObject, "Selected");
				});
			}));
			// CopsVsBandits builds this event's lobby, shop, stats and minimap zone.
			n.netCS = Prefab<Net_CS>("Net_CS", CopsVsBandits);
			n.bomb = Prefab<NetBomb>("NetBomb");
			n.netRagDollSync = Prefab<NetRagDollSync>("NetRagDollSync", (r, s) =>
			{
				s.netIdentity = r.GetComponent<NetworkIdentity>();
				s.smoothSync = Kit.Add<Smooth.SmoothSync>(r);
			});
			n.netCarForkLift = Prefab<NetCarForkLift>("NetCarForkLift", (f, s) => s.netIdentity = f.GetComponent<NetworkIdentity>());
			n.netControlGhost = Prefab<NetControlGhost>("NetControlGhost");
			n.loot = Prefab<Net_Loot>("Net_Loot");
			n.unet_settings = Prefab<UNet_Settings>("UNet_Settings");
			// The events map is built as a child of the manager's object.
			n.loadEventsMap = EventsMap(go);
		});
		// the online spawn zone that a game server reads at its start (SpawnPos.InitSpawnZoneName): its children are the
		// spawn points, the city's NetPos
		var zone = Kit.Obj("NetZone");
		Kit.Add<SpawnPos>(zone, s => s.type = SpawnPos.Type.NetZone);
		// The spawn point is a child of the zone, so it moves with the zone if the zone is moved.
		var netPos = Kit.Child(zone, "NetPos");
		// It is raised 0.1 m, just above the ground plane, and placed 110 m along negative z.
		netPos.transform.position = new Vector3(0, 0.1f, -110);
		Kit.Add<SpawnPos>(netPos, s => s.type = SpawnPos.Type.NetPos);
		// the backend's client (kept across scenes): hand-shake, token, login, session and stats with the backend at server_ip
		Kit.Add<bend_Client>(Kit.Obj("bend_Client"));
		// the backend's test tools, off until their inspector switch (the TCP test server's object is inactive; the TCP
		// clients and the request flood wait for addNewList), their remote IP the backend's (server_ip)
		var tools = Kit.Obj("bend_Tests");
		// The third argument false creates the TCP test server's object inactive.
		Kit.Add<bend_TestTCP>(Kit.Child(tools, "TestTCP", false));
		// The remote IP is read from RemoteSettings once, while the scene is laid, and is not
		// refreshed afterwards.
		Kit.Add<bend_TestClientsTCP>(tools, c => c.remoteIP = RemoteSettings.GetString("server_ip"));
		Kit.Add<bend_TestManyREQ>(tools, r => r.remoteIP = RemoteSettings.GetString("server_ip"));
	}

	/// <summary>
	/// Passing no extra setup gives a prefab that has only its component and a NetworkIdentity.
	/// </summary>
	static T Prefab<T>(string name, System.Action<GameObject, T> more = null) where T : NetworkBehaviour
	{
		return Kit.Prefab<T>(name, (go, c) =>
		{
			// The identity is added before the extra setup so that setup can read it with
			// GetComponent.
			Kit.Add<NetworkIdentity>(go);
			more?.Invoke(go, c);
		});
	}

	// The lobby UI of an online event (under its own canvas): the tip with the countdown and progress, the lobby panel
	// with the accept/cancel/close buttons and the player count, and the debug-build cheats.
	static GameObject Lobby(GameObject go, Net_BaseEventLobbiUI u)
	{
		// The lobby gets a canvas of its own under the event's object, and it is returned so
		// callers can add more UI beside the tip and lobby panels.
		var canvas = Kit.UI(go, "LobbyUI");
		Kit.Add<Canvas>(canvas);
		Kit.Add<MenuFocusManager>(canvas);
		u.rootTipUI = Kit.UI(canvas, "Tip");
		u.rootLobbiUI = Kit.UI(canvas, "Lobby");
		// Only the bar's RectTransform is kept; the Progress object exists as its parent.
		u.raceTipProgress = Kit.UI(Kit.UI(u.rootTipUI, "Progress"), "Bar").GetComponent<RectTransform>();
		u.bottom_tip = Loc(u.rootTipUI, "Name");
		u.whenRaceWillStartInfo = Loc(u.rootTipUI, "Start");
		u.acpectMiniTipIcon = Kit.UI(u.rootTipUI, "Accepted");
		u.miniTip_textAddedCount = Kit.UI<Text>(u.rootTipUI, "Added");
		u.pressEnter = Kit.UI(u.rootTipUI, "PressEnter");
		// The accept button sits inside its own panel, so the whole panel can be shown or hidden
		// as a unit, while Cancel and Close hang directly off the lobby.
		u.AcpectPanel = Kit.UI(u.rootLobbiUI, "Accept");
		u.ButAcpect = Kit.UI<MenuButton>(u.AcpectPanel, "Yes");
		u.ButCancel = Kit.UI<MenuButton>(u.rootLobbiUI, "Cancel");
		u.ButClose = Kit.UI<MenuButton>(u.rootLobbiUI, "Close");
		u.countUsers = Loc(u.rootLobbiUI, "Count");
		u.mapName = Loc(u.rootLobbiUI, "Map");
		// Both force buttons are set with Kit.Set by field name rather than by direct assignment.
		Kit.Set(u, "forceStartRace", Kit.UI<MenuButton>(u.rootLobbiUI, "ForceStart"));
		Kit.Set(u, "forceFinishEvent", Kit.UI<MenuButton>(u.rootLobbiUI, "ForceFinish"));
		return canvas;
	}

	// A localized text.
	static Localize Loc(GameObject parent, string name)
	{
		// The Localize component goes on the Text's own object and is what gets returned.
		return Kit.Add<Localize>(Kit.UI<Text>(parent, name).gameObject);
	}

	// The events map that a game server switches on (NetManager.loadEventsMap): the online race tracks, each with its
	// start places (NetRace takes one at random).
	static GameObject EventsMap(GameObject net)
	{
		// The map is created inactive, under the object it is given.
		var map = Kit.Child(net, "EventsMap", false);
		var races = Kit.Child(map, "NetRaces");
		// Each event list gets a different postfix, NetRace or CS, one for each kind of event.
		Kit.Add<EventsList>(races, l => l.savePostfix = "NetRace");
		var track = Kit.Child(races, "Race_Harbour");
		Kit.Add<RaceDirectionPoints>(track, p => p.isSprint = true);
		// Four start places in two columns 4 m apart (x 0 and 4), in rows at z 20 and z 26.
		Kit.Add<StartPoses>(track, p => p.items = new[]
		{
			new StartPoses.Item { pos = new Vector3(0, 0, 20) }, new StartPoses.Item { pos = new Vector3(4, 0, 20) },
			new StartPoses.Item { pos = new Vector3(0, 0, 26) }, new StartPoses.Item { pos = new Vector3(4, 0, 26) },
		});
		var cs = Kit.Child(map, "CS_Maps");
		Kit.Add<EventsList>(cs, l => l.savePostfix = "CS");
		var port = Kit.Child(cs, "CS_Port");
		Kit.Add<UI_Event_Item_Info>(port, i => i.txt = "Port");
		// The two teams start 40 m apart, facing each other: cops at x -20, and bandits at x 20
		// turned 180 degrees.
		Kit.Add<StartPoses>(Kit.Child(port, "CS_Conter"), p => p.items = new[]
		{
			new StartPoses.Item { pos = new Vector3(-20, 0, 0) }, new StartPoses.Item { pos = new Vector3(-20, 0, 4) },
		});
		Kit.Add<StartPoses>(Kit.Child(port, "CS_Terror"), p => p.items = new[]
		{
			new StartPoses.Item { pos = new Vector3(20, 0, 0), rot = new Vector3(0, 180, 0) }, new StartPoses.Item { pos = new Vector3(20, 0, 4), rot = new Vector3(0, 180, 0) },
		});
		return map;
	}

	// Cops vs bandits: its lobby (team lists, team buttons, kill counts), the weapon shop, the stats board and the
	// minimap's zone.
	static void CopsVsBandits(GameObject go, Net_CS cs)
	{
		cs.ui = Kit.Add<Net_CS_LobbiUi>(go, u =>
		{
			// Lobby returns the canvas, and the kill counts, wrong-way sign, shop and stats are
			// put there rather than under the lobby panel.
			var canvas = Lobby(go, u);
			u.race = cs;
			// Row builds the three team row templates with the same children, and CUR_USER marks
			// the local player's row.
			RectTransform Row(string name)
			{
				var row = Kit.UI(u.rootLobbiUI, name);
				Kit.UI<Text>(row, "Place");
				Kit.UI<Text>(row, "Nik");
				Kit.UI(row, "Ready");
				Kit.UI(row, "CUR_USER");
				return row.GetComponent<RectTransform>();
			}
			u.baseUserTerrorItem = Row("Terror");
			u.baseUserConterItem = Row("Conter");
			u.baseUserSurItem = Row("Survivor");
			u.butSelectTerror = Kit.UI<MenuButton>(u.rootLobbiUI, "ToTerror");
			u.butSelectConter = Kit.UI<MenuButton>(u.rootLobbiUI, "ToConter");
			u.pressY = Kit.UI(u.rootLobbiUI, "PressY");
			u.surMode = Kit.UI(u.rootLobbiUI, "Survival");
			u.rootKillCount = Kit.UI(canvas, "KillCount");
			u.kill_terrors = Kit.UI<Text>(u.rootKillCount, "Terrors");
			u.kill_counter = Kit.UI<Text>(u.rootKillCount, "Conters");
			u.sur_kill_count = Kit.UI<Text>(u.rootKillCount, "Survival");
			u.player_is_terror = Kit.UI<Image>(u.rootKillCount, "IsTerror");
			u.player_is_conter = Kit.UI<Image>(u.rootKillCount, "IsConter");
			u.timeElapse = Kit.UI<Text>(u.rootKillCount, "Time");
			u.sur_time_elapse = Kit.UI<Text>(u.rootKillCount, "SurTime");
			u.wrongDirection = Kit.UI(canvas, "WrongDirection");
			// The shop and stats keep a back reference to the event in cs.
			cs.rootBuyWeapone = Kit.UI<Net_CS_BuyWeapone>(canvas, "BuyWeapons", b =>
			{
				b.cs = cs;
				b.baseGroup = Kit.UI(b.gameObject, "Group");
				Kit.UI<Text>(b.baseGroup, "txt");
				b.totalPriceTxt = Kit.UI<Text>(b.gameObject, "Total");
				b.continueBut = Kit.UI<MenuButton>(b.gameObject, "Continue");
				b.haveMoneyTxt = Kit.UI<Text>(b.gameObject, "Money");
			});
			cs.stat = Kit.UI<Net_CS_Stat>(canvas, "Stats", st =>
			{
				st.cs = cs;
				st.baseItem = Kit.UI(st.gameObject, "Item").GetComponent<RectTransform>();
				// One text column for each stat, added to the row template in this order.
				foreach (var field in new[] { "IDX", "NIK_NAME", "K", "D", "MONEY", "PING", "TERROR", "CONTER" })
					Kit.UI<Text>(st.baseItem.gameObject, field);
				Kit.UI(st.baseItem.gameObject, "CUR_USER");
				Kit.UI(st.baseItem.gameObject, "DISCONECT");
				st.kill_terrors = Kit.UI<Text>(st.gameObject, "KillTerrors");
				st.kill_counter = Kit.UI<Text>(st.gameObject, "KillConters");
				st.but_change_commant_to_terrors = Kit.UI<MenuButton>(st.gameObject, "ToTerror");
				st.but_change_commant_to_conter = Kit.UI<MenuButton>(st.gameObject, "ToConter");
				st.closeBut = Kit.UI<MenuButton>(st.gameObject, "Close");
				st.splitCommandsLine = Kit.UI(st.gameObject, "Split").GetComponent<RectTransform>();
			});
		});
		// The minimap zone hangs off the prefab root, outside every canvas.
		cs.miniMap_Zone = Kit.Child(go, "Zone").transform;
	}

	// The chat's canvas: the message line template, the input line and the name tag template shown over each player.
	static void Chat(GameObject go, NetChat chat)
	{
		// Message lines and the input line go on this root canvas.
		Kit.Canvas(go);
		chat.itemTemplate = Kit.UI<NetUI_ChatItem>(go, "Message", i =>
		{
			i.incomingBackGround = Kit.UI<Image>(i.gameObject, "Back");
			i.nikName = Kit.UI<Text>(i.gameObject, "Nik");
			i.txt = Kit.UI<Text>(i.gameObject, "Text");
			Kit.Set(i, "nikNamePro", Kit.UI<TMPro.TextMeshProUGUI>(i.gameObject, "NikPro"));
			Kit.Set(i, "txtPro", Kit.UI<TMPro.TextMeshProUGUI>(i.gameObject, "TextPro"));
		});
		chat.inputLine = Kit.UI<InputField>(go, "Input");
		var tags = Kit.UI(go, "NameTags");
		// Name tags get a separate canvas, and each tag template is given that same canvas below.
		Kit.Add<Canvas>(tags);
		chat.playerUI = Kit.UI<NetPlayerUI>(tags, "NameTag", p =>
		{
			var tag = p.gameObject;
			Kit.Set(p, "canvas", tags.GetComponent<Canvas>());
			Kit.Set(p, "nikName", Kit.UI<Text>(tag, "Nik"));
			Kit.Set(p, "nikNamePro", Kit.UI<TMPro.TextMeshProUGUI>(tag, "NikPro"));
			p.liveRoot = Kit.UI<Image>(tag, "Live");
			p.liveValue = Kit.UI<Image>(p.liveRoot.gameObject, "Value");
			p.watchAd = Kit.UI<Image>(tag, "WatchAd");
			p.farIcon = Kit.UI<Image>(tag, "Far");
			p.chat_message_root = Kit.UI<Image>(tag, "Chat");
			p.chat_message_txt = Kit.UI<Text>(p.chat_message_root.gameObject, "Text");
			Kit.Set(p, "chat_message_txt_pro", Kit.UI<TMPro.TextMeshProUGUI>(p.chat_message_root.gameObject, "TextPro"));
			Kit.Set(p, "chat_message_dist_pro", Kit.UI<TMPro.TextMeshProUGUI>(p.chat_message_root.gameObject, "Dist"));
			// The race place text sits inside a RacePos holder under the tag.
			p.posInRace = Kit.UI<Text>(Kit.UI(tag, "RacePos"), "Text");
		});
	}

	// Nuligine's players list (ui.netPalyersList): a panel with the row template (index, name, ping, platform, event).
	internal static NetUI_PlayersList PlayersList()
	{
		// This prefab is built with Kit.Prefab directly, so, unlike the ones from Prefab, it has
		// no NetworkIdentity.
		return Kit.Prefab<NetUI_PlayersList>("NetPlayersList", (go, l) =>
		{
			// Here the RectTransform is added by hand to the prefab root.
			go.AddComponent<RectTransform>();
			// The row template: its platform icons are RawImages, one for each platform, while Our
			// is an Image and InCar is a plain object.
			l.baseItem = Kit.UI<NetUI_PlayerListItem>(go, "Player", i =>
			{
				var row = i.gameObject;
				i.index = Kit.UI<Text>(row, "Index");
				i.nikName = Kit.UI<Text>(row, "Nik");
				i.ping = Kit.UI<Text>(row, "Ping");
				i.ourPlayer = Kit.UI<Image>(row, "Our");
				i.inCar = Kit.UI(row, "InCar");
				i.platform_ios = Kit.UI<RawImage>(row, "Ios");
				i.platform_android = Kit.UI<RawImage>(row, "Android");
				i.platform_steam_linux = Kit.UI<RawImage>(row, "Linux");
				i.platform_steam_windows = Kit.UI<RawImage>(row, "Windows");
				i.platform_steam_macos = Kit.UI<RawImage>(row, "MacOs");
				i.whereEvent = Kit.UI<Text>(row, "Event");
			});
		});
	}
}
