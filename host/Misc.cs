// Scene "Misc", the game's main scene: the Nuligine main object with the prefabs that it holds, and the
// managers that the code reaches through their `me` singletons. Roots wake in the order they are laid.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

static class Misc
{
	internal static void Lay()
	{
		var nuligine = Kit.Obj("Nuligine");
		var main = Kit.Add<Nuligine>(nuligine);
		Kit.Add<CreateUserInput>(nuligine, c => c.enabled = false);
		main.ui.PupuMessage = Hud.Popup();
		main.ui.ParkMessage = Hud.Parking();
		main.ui.menuBuy = Hud.MenuBuy();
		main.ui.targetPointerData = Hud.TargetPointer();
		Hud.UserPoint();
		main.ui.EventIconDead = Hud.EventIcon<UI_EventIcon_Dead>("Dead");
		main.ui.EventLiveChanget = Hud.EventIcon<UI_EventIcon_LiveChanget>("LiveChanget");
		main.ui.menuTouchs = Hud.Touchs();
		main.ui.netPalyersList = Net.PlayersList();
		Weapons(main.weapones);
		main.materials.trassa = new Material(Shader.Find("Trassa")) { name = "Trassa" };

		Settings();
		Kit.Add<Created>(Kit.Obj("Created"));
		Kit.Add<Initializer>(Kit.Obj("Initializer"));
		Camera();
		Home();
		Ground();
		Kit.Add<MapProLoader>(Kit.Obj("Map"), m => main.map = m);
		Hud.Wires();
		Weathers();
		Net.Lay();
		Kit.Add<PlayerWeaponesOwn>(Kit.Obj("PlayerWeaponesOwn"));
		Kit.Add<PlayerSkinsOwn>(Kit.Obj("PlayerSkinsOwn"));
		var music = Kit.Obj("MusicPlayer");
		Kit.Add<AudioSource>(music);
		Kit.Add<MusicPlayer>(music, m => m.musicsList = new[] { AudioClip.Create("Music1", 44100 * 60, 2, 44100, false), AudioClip.Create("Music2", 44100 * 60, 2, 44100, false) });
		var stations = Sounds.Radio();
		Kit.Add<PlayerSkins>(Kit.Obj("PlayerSkins"), s =>
		{
			s.male.sexType = PlayerSkins.Sex.Male;
			s.feMale.sexType = PlayerSkins.Sex.FeMale;
			Skins.Catalogue(s);
		});
		Kit.Add<PlayerGlobalData>(Kit.Obj("PlayerGlobalData"), d =>
		{
			Kit.Sounds(d.player_sound);
			d.player_sound.WordForHuman = d.player_sound.WordForWoman = new[] { "Hey", "Stop", "Help", "Police", "Run", "Go", "Dead" }.Select(Kit.Sound).ToArray();
			d.ragDoll = d.ragdoll_pubg_skelect = People.RagDoll();
			Kit.Set(d, "PlayerDead_MiniMapIcon", Kit.Prefab("PlayerDeadIcon", g => Kit.Add<MiniMap_Icon>(g, i =>
			{
				i.spriteTexture = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
				i.DistShow = 200;
			})));
			ParticleSystem Particles(string name) => Kit.Prefab(name, g => Kit.Add<ParticleSystem>(g)).GetComponent<ParticleSystem>();
			d.impactParticles = new[] { Particles("ImpactLow"), Particles("ImpactMid"), Particles("ImpactHi") };
			d.HandHitParticles = new[] { Particles("HandHit"), Particles("HandHitBlood"), Particles("HandHitTeeth") };
			d.ShotsParticles = new[] { new PlayerGlobalData.ShotParticle { Particle = Particles("ShotBlood").gameObject, MinDist = 40 }, new PlayerGlobalData.ShotParticle { Particle = Particles("ShotFar").gameObject } };
			var capsule = AnimationCurve.Linear(0, 0, 1, 0);
			d.jumpData = new PlayerGlobalData.JumpData { capsuleSize_Hide = capsule, capsuleSize_Over = capsule, capsuleSize_Low = capsule, capsuleSize_VeryLow = capsule, capsuleSize_None = capsule };
			d.speedCurve = AnimationCurve.Linear(0, 0, 4, 1);
			Arms.Models(d.weapones, main.weapones);
		});
		var misData = Kit.Add<Mis_Data>(Kit.Obj("Mis_Data"), d => Kit.Sounds(d.mis_sound));
		Cars.Lay().GetComponent<CarData>().carLockedUI = Shops.CarLocked(main.ui.menuBuy);
		Arms.Lay(main.weapones);
		Hud.PaintSprites();
		Services();
		// the deps file of the game's build: the Car Parking game's also lists its forklift
		Kit.Add<DownloadAssetBundle>(Kit.Obj("DownloadAssetBundle"), d => d.depsFile = Resources.Load<TextAsset>(GameType.curType == GameType.Type.MadOut_CarParking ? "Bundles_CarParking" : "Bundles"));
		Kit.Add<ResourceLoading>(Kit.Obj("ResourceLoading"));
		Controls();
		Traffic.Lay();
		Loots.Lay(main.weapones);

		var gameUI = Kit.Add<GameUI>(Kit.Obj("GameUI"), g =>
		{
			g.SplitScreenUI = Hud.SplitScreenUI();
			g.miniMap = Hud.MiniMap();
			g.WeaponeUiTool = Hud.WeaponeTool();
			g.weaponeSelect = Hud.WeaponeSelect(stations);
			g.sitSelect = Hud.SitSelect();
		});
		Menu.Loading();
		main.ui.menuEsc = Menu.Lay(main.weapones).gameObject;
		main.ui.askBoxUI = Menu.AskBox();
		main.ui.gamePhone = Menu.Phone();
		Shops.CarShopApp(main.ui.gamePhone);
		foreach (var part in City.Parts)
			Kit.Add<Scenes>(Kit.Obj("Scene " + part), s => s.sceneName = part);
		Sounds.Streamer();
		Races.Lay(main, misData, gameUI);
		Engine.Misc();
	}

	// Settings with the localization file and the audio mixer's groups that the volume settings drive.
	static void Settings()
	{
		var go = Kit.Obj("Settings");
		var mixer = new UnityEngine.Audio.AudioMixer { name = "Mixer" };
		UnityEngine.Audio.AudioMixerGroup Group(string name) => new UnityEngine.Audio.AudioMixerGroup { name = name, audioMixer = mixer };
		Kit.Add<global::Settings>(go, s =>
		{
			s.LocalizationXml = Resources.Load<TextAsset>("Localization");
			s.links = Kit.Add<AudioMixerLinks>(go, l =>
			{
				l.master = Group("Master");
				l.effects = Group("Effects");
				l.music = Group("Music");
				l.carEngine = Group("CarEngine");
				l.menuMusic = Group("MenuMusic");
			});
		});
	}

	// The store, the ads with their two panels (the countdown before an interstitial, the offer to turn ads
	// off), the FPS counter, the analytics (crash mark, "Where2" reports) and the rate box (on Nuligine's ask box).
	static void Services()
	{
		Kit.Add<InApp>(Kit.Obj("InApp"));
		Kit.Add<Analitics>(Kit.Obj("Analitics"));
		Kit.Add<RateApp>(Kit.Obj("RateApp"));
		Kit.Add<Ads>(Kit.Obj("Ads"), a =>
		{
			a.time2Ads = Kit.Prefab("Time2Ads", go =>
			{
				go.AddComponent<RectTransform>();
				Kit.UI<Image>(Kit.UI(go, "scale"), "back pannel");
				var close = Kit.UI<Image>(go, "Close").gameObject;
				Kit.Add<MenuButtonEvent>(close, b => b.text = Hud.Text(close, "Text"));
			});
			a.adsUI_src = Kit.Prefab<Ads_UI>("AdsUI", (go, u) =>
			{
				go.AddComponent<RectTransform>();
				u.disableTxt = Kit.UI(go, "Disable");
				u.disable25Min = Hud.Text(u.disableTxt, "Text");
				u.removeTxt = Kit.UI(go, "Remove");
				u.removeAdsTxt = Hud.Text(u.removeTxt, "Text");
				u.loadingImg = Kit.UI(go, "Loading").transform;
			});
		});
		var fps = Kit.Obj("FPS");
		fps.AddComponent<RectTransform>();
		Kit.Add<hFPS>(fps, f =>
		{
			f.root = Kit.UI(fps, "Root").transform;
			f.fpsTxt = Kit.UI<TMPro.TextMeshProUGUI>(f.root.gameObject, "Fps");
			f.cpuTxt = Kit.UI<Text>(f.root.gameObject, "CpuTxt");
			f.gpuTxt = Kit.UI<Text>(f.root.gameObject, "GpuTxt");
			f.cpu = Kit.UI<Image>(f.root.gameObject, "Cpu");
			f.gpu = Kit.UI<Image>(f.root.gameObject, "Gpu");
			f.garbage = Kit.UI<Image>(f.root.gameObject, "Garbage");
		});
	}

	// The pools of humans and cars, and the links to their prefabs (the player is the human "Male", in VR "Girl02";
	// the cars, Sedan and Lexi, ship in Resources "Cars/").
	internal static GameObject Controls()
	{
		var go = Kit.Obj("Controls");
		foreach (var type in new[] { ControlArray.Type.Human, ControlArray.Type.Car, ControlArray.Type.Policeman, ControlArray.Type.PoliceCar })
			Kit.Add<ControlArray>(Kit.Child(go, type + "s"), a => a.type = type);
		Kit.Add<ControlLinks>(Kit.Child(go, "HumanLinks"), l => l.links = new[] { Link("Male", People.Human("Male", true)), Link("Girl02", People.Human("Girl02", false)) });
		Kit.Add<ControlLinks>(Kit.Child(go, "CarLinks"), l =>
		{
			l.isCars = true;
			l.links = new[] { Link("Sedan", Resources.Load<CarControl>("Cars/Sedan")), Link("Lexi", Resources.Load<CarControl>("Cars/Lexi")) };
			if (GameType.curType == GameType.Type.MadOut_CarParking)	// the Car Parking game's cars also hold its forklift (the pallet mission's car)
				l.links = l.links.Append(Link("ForkLift", Resources.Load<CarControl>("Cars/ForkLift"))).ToArray();
		});
		return go;
	}

	static ControlLinks.Link Link(string name, Control prefab)
	{
		return new ControlLinks.Link { name = name, file = prefab, GUID = name };
	}

	// The human weapons: the data of each (the player's hand, pistols, light and heavy guns, the magnet bomb).
	static void Weapons(Nuligine.Weapones w)
	{
		WeaponeInfo Info(string name, Weapone.Type type, WeaponeInfo.Group group, int cost, float damage)
		{
			return Kit.Prefab<WeaponeInfo>(name, (go, i) =>
			{
				i.type = type;
				i.group = group;
				i.cost = cost;
				i.humanDamage = damage;
				i.firePoint = Kit.Child(go, "FirePoint").transform;
			});
		}
		w.hand = Info("Hand", Weapone.Type.Player_Hand, WeaponeInfo.Group.Unknow, 0, 2);	// a blow: its power (3-8) times this, 6-16, about a light gun's bullet at most
		w.gun = Info("Gun", Weapone.Type.Player_Pistol, WeaponeInfo.Group.Guns, 500, 20);
		w.usp = Info("Usp", Weapone.Type.Player_Usp, WeaponeInfo.Group.Guns, 800, 22);
		w.deagle = Info("Deagle", Weapone.Type.Player_Deagle, WeaponeInfo.Group.Guns, 1200, 35);
		w.uzi = Info("Uzi", Weapone.Type.Player_Uzi, WeaponeInfo.Group.Light, 1500, 15);
		w.mp5 = Info("MP5", Weapone.Type.Player_MP5, WeaponeInfo.Group.Light, 2000, 18);
		w.bison = Info("Bison", Weapone.Type.Player_Bison, WeaponeInfo.Group.Light, 2500, 18);
		w.ak47 = Info("Ak47", Weapone.Type.Player_Ak47, WeaponeInfo.Group.Hi, 3500, 30);
		w.m4a1 = Info("M4A1", Weapone.Type.Player_M4A1, WeaponeInfo.Group.Hi, 4000, 28);
		w.famas = Info("Famas", Weapone.Type.Player_Famas, WeaponeInfo.Group.Hi, 4500, 28);
		w.bomb = Info("Bomb", Weapone.Type.Player_BombMagnet, WeaponeInfo.Group.Bomb, 3000, 100);
		Arms.Bomb(w.bomb.gameObject);
		Arms.Car(w);
	}

	// The player's home: where the player first appears, with the camera that looks at it while the city loads.
	static void Home()
	{
		var go = Kit.Obj("PlayerHome");
		go.transform.position = City.home;
		var cam = Kit.Child(go, "Camera");
		cam.transform.localPosition = new Vector3(0, 3, -6);
		Kit.Add<CamCurrent>(cam, c =>
		{
			c.unityCam = Kit.Add<Camera>(cam);
			c.isView = c.isSceneLoad = true;
			c.layerIndex = 5;
		});
		Kit.Add<SpawnPos>(go, s => s.type = SpawnPos.Type.Only_Player1);
	}

	// The ground tiles' loader (tiles "Ground/x X z Z" from Resources) with the far ground that it shows
	// beyond the tiles, and the plane that it draws the ground into the minimap with.
	static void Ground()
	{
		Mesh Plane(float half)
		{
			var mesh = new Mesh
			{
				vertices = new[] { new Vector3(-half, 0, -half), new Vector3(-half, 0, half), new Vector3(half, 0, half), new Vector3(half, 0, -half) },
				uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) },
				triangles = new[] { 0, 1, 2, 0, 2, 3 },
			};
			mesh.RecalculateBounds();
			return mesh;
		}
		var go = Kit.Obj("GroundLoader");
		Kit.Add<GroundLoader>(go, g =>
		{
			g.lodFrom = Kit.Prefab("GroundLod", lod =>
			{
				Kit.Add<MeshFilter>(lod, f => f.sharedMesh = Plane(2000));
				Kit.Add<MeshRenderer>(lod, r => r.sharedMaterial = new Material(Shader.Find("Standard")));
			});
			g.emptyMat = new Material(Shader.Find("Standard"));
			Kit.Set(g, "shaderForMiniMap", Shader.Find("MiniMap/Ground"));
			Kit.Set(g, "miniMapMesh", Plane(2000));
		});
	}

	// The weather presets (render settings, sun, sky) that the code names: "Main" is the current one, "Day" and
	// "Night" are what the missions switch to; the Esc menu lists them all.
	static void Weathers()
	{
		var go = Kit.Obj("WeatherManager");
		Weather(go, "Main", false, new Color(0.6f, 0.65f, 0.7f), new Color(0.7f, 0.75f, 0.8f));
		Weather(go, "Day", false, new Color(0.7f, 0.7f, 0.7f), new Color(0.8f, 0.85f, 0.9f)).SetActive(false);
		Weather(go, "Night", true, new Color(0.1f, 0.1f, 0.2f), new Color(0.05f, 0.05f, 0.1f)).SetActive(false);
		Kit.Add<WeatherManager>(go);
	}

	static GameObject Weather(GameObject manager, string name, bool night, Color ambient, Color fog)
	{
		var go = Kit.Child(manager, name);
		go.transform.rotation = Quaternion.Euler(night ? 20 : 50, -30, 0);
		Kit.Add<Light>(go);
		Kit.Add<global::Weather>(go, w =>
		{
			w.IsNight = night;
			w.skyBoxPath = "Skyboxes/Day";
			w.postProcces = new UnityEngine.PostProcessing.PostProcessingProfile();
			w.ambientLight = w.ambientSkyColor = ambient;
			w.fogColor = fog;
			w.miniMapColor = w.groundLodColor = Color.white;
		});
		return go;
	}

	// The game camera: Cam on the root; the rendering camera on a child that follows the current view; the
	// player's view, a camera that does not render, whose pose Cam works out each frame.
	static void Camera()
	{
		var root = Kit.Obj("Cam");
		var view = Kit.Child(root, "View");
		var camera = Kit.Add<Camera>(view);
		Kit.Add<UnityStandardAssets.ImageEffects.GlobalFog>(view);
		Kit.Add<UnityEngine.PostProcessing.PostProcessingBehaviour>(view, p => p.profile = new UnityEngine.PostProcessing.PostProcessingProfile());
		Kit.Add<Anim2ShadersCam>(view);	// before each render: the GPU-skinned meshes and the guns in hand follow the animation
		var player = Kit.Child(root, "PlayerView");
		var current = Kit.Add<CamCurrent>(player, c =>
		{
			c.unityCam = Kit.Add<Camera>(player);
			c.isView = c.isSceneLoad = true;
		});
		var limits = Kit.Add<CamPlayerLimits>(root, l =>
		{
			l.baseSlot = new CamPlayerLimits.Slot { pos = new Vector3(0, 0.3f, -3f), rootOffset = new Vector3(0, 1.6f, 0), camRot = new Vector3(5, 0, 0), fovy = 60 };
			l.weaponeSlot = new CamPlayerLimits.Slot { pos = new Vector3(0.6f, 0.2f, -1.8f), rootOffset = new Vector3(0, 1.6f, 0), camRot = new Vector3(3, 0, 0), fovy = 50 };
		});
		Kit.Add<Cam>(root, c =>
		{
			c.unityCam = camera;
			c.currentForPlayer = current;
			c.camPlayerLimits = limits;
			c.ParentTr = view.transform;
		});
		Kit.Add<CamApply>(root);
	}
}
