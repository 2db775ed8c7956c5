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

	// The game as the player starts it: the first scene opens scene "Misc" on the Esc menu; Play, then Single
	// makes the player; the menu is closed as the loading screen does. Gives the player.
	internal static PlayerControl Game()
	{
		EngineLoop.SceneNames.Clear();
		EngineLoop.SceneNames.AddRange(HostScenes.Names);
		EngineLoop.LayScene = HostScenes.Lay;
		HostScenes.LayFirst();
		for (int i = 0; i < 300 && !MenuEsc.me; i++)
			EngineLoop.Frame();
		EngineLoop.Frames(2);
		HostScenes.Click("Play");
		EngineLoop.Frames(2);
		HostScenes.Click("Single");
		for (int i = 0; i < 300 && !PlayerControl.curPlyaer; i++)
			EngineLoop.Frame();
		if (MenuEsc.me)
			MenuEsc.me.gameObject.SetActive(false);
		nTime.UpTime();
		EngineLoop.Frames(2);
		return PlayerControl.curPlyaer;
	}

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
