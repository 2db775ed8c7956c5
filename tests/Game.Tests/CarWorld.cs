using System.Linq;
using UnityEngine;

// The scene data that cars and weapons reach: the main object, the car data with its sound prefabs, the
// containers of created objects, a ground to stand on.
static class CarWorld
{
	internal static void Lay()
	{
		if (Nuligine.me)
		{
			if (!CarData.me)
				Data(Nuligine.me.gameObject);
			return;
		}
		nTime.UpTime();	// the game clock starts again with the engine's, the camera at the origin
		hCamera.firstCamPos = Vector3.zero;

		var main = new GameObject("Nuligine");
		main.SetActive(false);
		var nuligine = main.AddComponent<Nuligine>();
		nuligine.ui = new Nuligine.UI();
		nuligine.weapones = new Nuligine.Weapones
		{
			rockets = new[] { Resources.Load<GameObject>("Weapones/Roket") },
			mines = new[] { Resources.Load<GameObject>("Weapones/Mine") },
			bullets = new GameObject[0],
		};
		nuligine.destruction = new Nuligine.Destruction();
		main.AddComponent<Created>();
		main.AddComponent<Initializer>();
		Data(main);
		main.AddComponent<PlayerWeaponesOwn>();
		var cam = new GameObject("Cam");
		cam.SetActive(false);
		cam.AddComponent<Cam>().unityCam = cam.AddComponent<Camera>();
		cam.SetActive(true);
		var ground = new GameObject("Ground");
		ground.layer = hPhysics.layerStatic;
		ground.transform.position = new Vector3(0, -0.5f, 0);
		ground.AddComponent<BoxCollider>().size = new Vector3(2000, 1, 2000);
		main.SetActive(true);
	}

	// The game as the player starts it (World.Play), with what the host does not lay yet. Gives the player.
	internal static PlayerControl Game()
	{
		var player = World.Play();
		nTime.UpTime();
		Complete(player);
		EngineLoop.Frames(2);
		return player;
	}

	// What scene "Misc" and the human prefab hold that the host does not lay yet: car data, car-weapon
	// prefabs, the shots and weapon data objects, the camera's after-animation hook, and the player's
	// animator states that fire and reload a gun.
	static void Complete(PlayerControl player)
	{
		var main = Nuligine.me;
		if (!CarData.me)
			Data(main.gameObject);
		if (main.weapones.rockets == null || main.weapones.rockets.Length == 0)
			main.weapones.rockets = new[] { Resources.Load<GameObject>("Weapones/Roket") };
		if (main.weapones.mines == null || main.weapones.mines.Length == 0)
			main.weapones.mines = new[] { Resources.Load<GameObject>("Weapones/Mine") };
		if (!Shots.me)
		{
			var shots = new GameObject("Shots");
			shots.SetActive(false);
			shots.AddComponent<Shots>().testParticles = Asset("ShotParticles", g => g.AddComponent<ParticleSystem>());
			shots.SetActive(true);
		}
		if (!WeaponeData.me)
		{
			var data = new GameObject("WeaponeData");
			data.SetActive(false);
			var d = data.AddComponent<WeaponeData>();
			d.infos = main.weapones.humanWeapones.ToArray();
			d.turn_when_shot_yaw = new Vector2(-1, 1);
			d.turn_when_shot_pitch = new Vector2(1, 2);
			d.mul_to_zero = d.mulSprey = 0.9f;
			d.addSpreyEveryShot = 1;
			data.SetActive(true);
		}
		var bomb = main.weapones.bomb.gameObject;
		if (!bomb.GetComponent<Bomb>())
		{
			bomb.AddComponent<Rigidbody>().mass = 1;
			bomb.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.1f, 0.2f);
			bomb.AddComponent<Bomb>();
		}
		if (!main.ui.menuBuy)
			main.ui.menuBuy = Kit.Prefab<MenuBuy>("MenuBuy", (go, m) =>
			{
				go.AddComponent<RectTransform>();
				m.window_txt = Kit.UI<UnityEngine.UI.Text>(go, "Title");
				var line = Kit.UI(go, "Item");
				m.itemSample = Kit.Add<MenuBuy_Item>(line, i =>
				{
					i.txt_name = Kit.UI<UnityEngine.UI.Text>(line, "Name");
					i.tick = Kit.UI(line, "Tick");
				});
			});
		var models = PlayerGlobalData.me.weapones;
		if (!models.Ak47)
		{
			var w = main.weapones;
			models.Gun = w.gun.gameObject; models.Usp = w.usp.gameObject; models.Deagle = w.deagle.gameObject;
			models.Uzi = w.uzi.gameObject; models.MP5 = w.mp5.gameObject; models.Bison = w.bison.gameObject;
			models.Ak47 = w.ak47.gameObject; models.M4A1 = w.m4a1.gameObject; models.Famas = w.famas.gameObject;
			models.Bomb = models.Detonator = w.bomb.gameObject;
		}
		if (!WeaponePointer_UI.me)
		{
			var pointer = Kit.UI(GameUI.me.rectUI.gameObject, "WeaponePointer", false);
			Kit.Add<WeaponePointer_UI>(pointer, p =>
			{
				p.moveRight = Kit.UI<RectTransform>(pointer, "Right");
				p.moveLeft = Kit.UI<RectTransform>(pointer, "Left");
				p.moveUp = Kit.UI<RectTransform>(pointer, "Up");
				p.moveDown = Kit.UI<RectTransform>(pointer, "Down");
				p.weaponePointer = Kit.UI<UnityEngine.UI.Image>(pointer, "Pointer");
				p.wepoinePointerLive = Kit.UI<UnityEngine.UI.Image>(pointer, "PointerLive");
			});
			pointer.SetActive(true);
		}
		if (!Cam.me.unityCam.GetComponent<Anim2ShadersCam>())
			Cam.me.unityCam.gameObject.AddComponent<Anim2ShadersCam>();
		if (player.ShotBones.bones.Length == 0)
			ShotBones(player);
		var aim = player.player_ik.Aim;
		if (aim && !aim.solver.target)
		{
			aim.solver.target = new GameObject("AimTarget").transform;
			aim.solver.target.SetParent(player.tr_view, false);
		}
		if (player.animator.controllerStates.Count == 0)
		{
			var unset = ScriptableObjectOf<AnimDisableParametr>();
			unset.Param = "Weapone_Reload";
			player.animator.controllerStates.Add(new Animator.State { whileBool = "Weapone_Shot", length = 0.1f, behaviours = new StateMachineBehaviour[] { ScriptableObjectOf<AnimWeaponeShot>() } });
			player.animator.controllerStates.Add(new Animator.State { whileBool = "Weapone_Reload", length = 1f, exitAtEnd = true, behaviours = new StateMachineBehaviour[] { unset, ScriptableObjectOf<AnimWeaponeReload>() } });
		}
	}

	// The human's hit spheres on its skeleton's bones, as the human prefab holds them.
	internal static void ShotBones(PlayerControl human)
	{
		PlayerShotsBones.Bone Sphere(HumanBodyBones bone, float radius) => new PlayerShotsBones.Bone
		{
			bone = bone, radius = radius, tr = human.animator.GetBoneTransform(bone), offsets = new[] { Vector3.zero },
		};
		human.ShotBones.bones = new[]
		{
			Sphere(HumanBodyBones.Head, 0.12f), Sphere(HumanBodyBones.Chest, 0.18f), Sphere(HumanBodyBones.Spine, 0.16f),
			Sphere(HumanBodyBones.Hips, 0.16f), Sphere(HumanBodyBones.LeftUpperLeg, 0.1f), Sphere(HumanBodyBones.RightUpperLeg, 0.1f),
			Sphere(HumanBodyBones.LeftLowerLeg, 0.08f), Sphere(HumanBodyBones.RightLowerLeg, 0.08f),
			Sphere(HumanBodyBones.LeftUpperArm, 0.07f), Sphere(HumanBodyBones.RightUpperArm, 0.07f),
		};
	}

	static T ScriptableObjectOf<T>() where T : StateMachineBehaviour, new() => new T();

	// The car data of scene "Misc": sound prefabs, smoke and impact particles, pooled crash sounds.
	static void Data(GameObject main)
	{
		var d = main.AddComponent<CarData>();
		{
			var s = d.car_sound = new CarData.CarSoundData();
			GameObject Sound(string name) => Asset(name, g => g.AddComponent<AudioSource>().clip = Clip(name));
			s.OpenDoorCarSound = Sound("OpenDoor"); s.CloseDoorCarSound = Sound("CloseDoor");
			s.WinSoundCarSound = new[] { Sound("Wind") }; s.EngineNoiseForCar1 = new[] { Sound("EngineNoise") };
			s.horns = new[] { Sound("Horn") }; s.JetSound = new[] { Sound("Jet") }; s.NoiseForRadio = Sound("RadioNoise");
			s.CarSoundGaz = Sound("Gaz"); s.KamazSoundGaz = Sound("KamazGaz"); s.CarSoundGear = Sound("Gear"); s.KamazSoundGear = Sound("KamazGear");
			s.StartUpSoundCar = Sound("StartCar"); s.StartUpSoundSelo = Sound("StartSelo"); s.StartUpSoundKamaz = Sound("StartKamaz");
			s.NotRisingSoundCar = new[] { Sound("NotRising") }; s.SignalSoundCar = new[] { Sound("Signal") };
			s.SignalSoundPolice = new[] { Sound("Police") }; s.DamperSoundCar = new[] { Sound("Damper") }; s.DirtSoundCar = new[] { Sound("Dirt") };
			d.percent_50 = Asset("Smoke50", g => g.AddComponent<ParticleSystem>()).GetComponent<ParticleSystem>();
			d.percent_30 = Asset("Smoke30", g => g.AddComponent<ParticleSystem>()).GetComponent<ParticleSystem>();
			d.percent_15 = Asset("Smoke15", g => g.AddComponent<ParticleSystem>()).GetComponent<ParticleSystem>();
			d.EngineNoiseSoundCar = AnimationCurve.Linear(0, 1, 1, 1);
			d.speed_open_door = AnimationCurve.Linear(0, 0, 1, 1);
			d.speed_open_door_when_jump = AnimationCurve.Linear(0, 0, 1, 1);
			d.exitFromCarAlpha = AnimationCurve.Linear(0, 0, 1, 1);
			d.Enter2CarAlpha = AnimationCurve.Linear(0, 0, 1, 1);
			d.impactParticles = new[] { "ImpactLow", "ImpactMid", "ImpactHi" }.Select(n => Asset(n, g => g.AddComponent<ParticleSystem>()).GetComponent<ParticleSystem>()).ToArray();
			for (int i = 0; i < 2; i++)
			{
				var snd = new GameObject("CollisionSound" + i);
				snd.SetActive(false);
				snd.transform.SetParent(main.transform);
				var source = snd.AddComponent<AudioSource>();
				source.clip = Clip("Crash");
				source.playOnAwake = false;
				snd.AddComponent<CarSoundCollision>().sound = source;
				snd.SetActive(true);
			}
		}
	}

	// A blank clip of a second.
	internal static AudioClip Clip(string name) => AudioClip.Create(name, 44100, 1, 44100, false);

	// A prefab: an object in no scene, woken only in its instances.
	internal static GameObject Asset(string name, System.Action<GameObject> build)
	{
		using (EngineLoop.AssetScope())
		{
			var go = new GameObject(name);
			build(go);
			return go;
		}
	}

	// The pools of controls with the car prefabs linked, as scene "Misc" holds them; gives the Sedan prefab.
	internal static CarControl Pools()
	{
		Lay();
		var sedan = Resources.Load<GameObject>("Cars/Sedan").GetComponent<CarControl>();
		var go = new GameObject("Controls");
		go.SetActive(false);
		go.AddComponent<ControlArray>().type = ControlArray.Type.Car;
		var links = go.AddComponent<ControlLinks>();
		links.isCars = true;
		links.links = new[] { new ControlLinks.Link { name = "Sedan", file = sedan, GUID = "sedan" } };
		go.SetActive(true);
		return sedan;
	}

	internal static CarControl Car(Vector3 pos = default, float yaw = 0, string name = "Sedan")
	{
		Lay();
		var prefab = Resources.Load<GameObject>("Cars/" + name);
		var go = Object.Instantiate(prefab, pos, Quaternion.Euler(0, yaw, 0));
		return go.GetComponent<CarControl>();
	}

	// The car's weapon made at its mount point, as a race does for its cars.
	internal static T Weapone<T>(CarControl car, string mount) where T : Weapone
	{
		var setup = car.tr_view.Find(mount).GetComponent<WeaponeSetup>();
		return (T)setup.Create();
	}
}
