using System.IO;
using LiteNetLib.Utils;
using UnityEngine;
using Xunit;

public class EngineTests : World, System.IDisposable
{
	// (a static constructor, so that it is read before any test writes its own map, not at its first use)
	static readonly string shippedStreamingAssets = Application.streamingAssetsPath;
	static EngineTests() { }

	// A fresh player's quality (a booted game's settings raise the LOD bias, and distances scale with it).
	public EngineTests()
	{
		QualitySettings.lodBias = 1;
	}

	// The tests' own Map.bytes lives in their own folder; the shipped one is there again for the next test.
	public new void Dispose()
	{
		base.Dispose();
		Application.streamingAssetsPath = shippedStreamingAssets;
	}

	// The main object that drives the per-frame parts, as scene "Misc" holds it.
	static Nuligine LayNuligine()
	{
		return new GameObject("Nuligine").AddComponent<Nuligine>();
	}

	// A scene object laid switched off, so that the fields set on its components are there when it wakes.
	static GameObject Inactive(string name)
	{
		var go = new GameObject(name);
		go.SetActive(false);
		return go;
	}

	// The loading camera, moved as the game's camera moves it (Cam.ApplyToRealCam).
	static CamCurrent cam;

	static void CameraAt(Vector3 pos)
	{
		if (!cam)
			cam = CamCurrent.CreateCamForLoad(null, pos, Quaternion.identity);
		cam.transform.position = pos;
		hCamera.UpdateCamerasInfo();
	}

	static void Put(NetDataWriter w, Vector3 v)
	{
		w.Put(v.x);
		w.Put(v.y);
		w.Put(v.z);
	}

	// A Map.bytes in MapProXZ's layout: an object info per prefab (guid = its name, view distances 1) and one top cell
	// at 0,0 holding the items; an item's data goes in a block of its own, as wires and decals keep theirs.
	static void WriteMap(params (GameObject prefab, Vector3 pos, NetDataWriter data)[] items)
	{
		var file = new FileBlocks_Writer();
		var guids = new System.Collections.Generic.List<string>();
		var cell = new NetDataWriter();
		foreach (var it in items)
		{
			if (!guids.Contains(it.prefab.name))
				guids.Add(it.prefab.name);
			Put(cell, it.pos);
			Put(cell, Vector3.one);
			Put(cell, Vector3.zero);
			cell.Put(guids.IndexOf(it.prefab.name) + 1);
			cell.Put(it.data == null ? -1 : file.AddFileBlock(it.data, "data"));
			if (it.data != null)
				cell.Put((byte)0);
		}
		var main = new NetDataWriter();
		main.Put(MapPro.binaryVersion);
		main.Put(items.Length);
		main.Put(guids.Count);
		main.Put(guids.Count);
		for (int g = 0; g < guids.Count; g++)
		{
			main.Put(g + 1);
			main.Put(guids[g]);
			main.Put("Props/" + guids[g]);
			main.Put((byte)0);
			main.Put((byte)0);
			for (int i = 0; i < 6; i++)
				main.Put(1f);
		}
		main.Put(1);
		main.Put(0);
		main.Put(0);
		main.Put(500f);
		main.Put(items.Length);
		main.Put(cell.Length);
		main.Put(cell.Data, 0, cell.Length);
		main.Put((byte)0);
		file.AddFileBlock(main, "map");
		Application.streamingAssetsPath = Path.Combine(Application.persistentDataPath, "StreamingAssets");
		Directory.CreateDirectory(Application.streamingAssetsPath);
		File.WriteAllBytes(Path.Combine(Application.streamingAssetsPath, "Map.bytes"), file.GetResultDataBytes());
	}

	static GameObject Prefab(string name, System.Action<GameObject> build = null)
	{
		using (EngineLoop.AssetScope())
		{
			var go = new GameObject(name);
			build?.Invoke(go);
			return go;
		}
	}

	// The map loader reads Map.bytes on its first frame; then the links scene binds the object infos to their prefabs.
	static MapProLoader LoadMap(params GameObject[] prefabs)
	{
		MapProLoader.wasLoaded = false;
		var loader = new GameObject("Map").AddComponent<MapProLoader>();
		EngineLoop.Frame();
		var links = Inactive("Links");
		links.AddComponent<MapProLinks>().links = System.Array.ConvertAll(prefabs, p => new MapProLinks.Link { GUID = p.name, file = p, name = p.name });
		links.SetActive(true);
		return loader;
	}

	// Frames until done: the items' data blocks come from FileBlocks' loading thread, in real time.
	static void FramesUntil(System.Func<bool> done)
	{
		var watch = System.Diagnostics.Stopwatch.StartNew();
		while (!done() && watch.ElapsedMilliseconds < 3000)
		{
			EngineLoop.Frame();
			System.Threading.Thread.Sleep(2);
		}
		EngineLoop.Frame();
	}

	static Transform[] Instances(string prefabName)
	{
		return System.Array.FindAll(Object.FindObjectsOfType<Transform>(), t => t.name == prefabName + "(Clone)");
	}

	[Fact]
	public void E1_MapStreaming_TheCityMapLaysItsObjectsAroundHome()
	{
		MapProLoader.wasLoaded = false;
		Boot();
		FramesUntil(() => Instances("Pole").Length == 3);
		var poles = Instances("Pole");
		Assert.Equal(3, poles.Length);
		Assert.Contains(poles, p => p.position == new Vector3(-80, 0, -104));
	}

	[Fact]
	public void E1_MapStreaming_ObjectsBeyondReachGoBackToThePoolAndComeBackFromIt()
	{
		var box = Prefab("Box");
		WriteMap((box, new Vector3(-100, 0, -90), null), (box, new Vector3(100, 0, 0), null));
		LayNuligine();
		CameraAt(new Vector3(-90, 3, -110));
		var loader = LoadMap(box);
		EngineLoop.Frames(10);
		var near = Instances("Box");
		Assert.Single(near);
		Assert.Equal(new Vector3(-100, 0, -90), near[0].position);
		Assert.Equal(1, loader.Used_Count);

		CameraAt(new Vector3(300, 3, 300));
		EngineLoop.Frames(10);
		Assert.False(near[0].gameObject.activeSelf);
		Assert.Equal(0, loader.Used_Count);

		CameraAt(new Vector3(-90, 3, -110));
		EngineLoop.Frames(10);
		Assert.True(near[0].gameObject.activeSelf);
		Assert.Equal(1, loader.Instance_Count);
	}

	[Fact]
	public void E1_MapStreaming_ObjectsAboveTheDensitySettingStayAway()
	{
		var bench = Prefab("Bench", go => go.AddComponent<Quality>().from = go.GetComponent<Quality>().to = 60);
		WriteMap((bench, new Vector3(-95, 0, -105), null));
		LayNuligine();
		CameraAt(new Vector3(-90, 3, -110));
		var loader = LoadMap(bench);
		EngineLoop.Frames(5);
		var made = Instances("Bench")[0].gameObject;
		Assert.True(made.activeSelf);
		try
		{
			Settings.objects_dencity = 40;
			loader.mapPro.UpdateObjectsDencity();
			EngineLoop.Frames(5);
			Assert.False(made.activeSelf);
			Settings.objects_dencity = 100;
			loader.mapPro.UpdateObjectsDencity();
			EngineLoop.Frames(5);
			Assert.True(made.activeSelf);
		}
		finally
		{
			Settings.objects_dencity = 100;
		}
	}

	[Fact]
	public void E4_Weather_SwitchingByNameAppliesTheNightPreset()
	{
		Play();
		Assert.Equal("Main", WeatherManager.me.cur.name);
		Assert.True(DayNight.isNowDay);
		var dayFog = RenderSettings.fogColor;

		WeatherManager.me.MakeCurrentByName("Night");
		EngineLoop.Frame();
		Assert.NotEqual(dayFog, RenderSettings.fogColor);
		Assert.False(DayNight.isNowDay);
		Assert.True(AmbienceWeather.isNight);
		Assert.True(Object.FindObjectOfType<DayNight>().nightLight.canEnabled);

		WeatherManager.me.MakeCurrentByName("Rain");
		Assert.Equal("Night", WeatherManager.me.cur.name);
	}

	static AmbienceItem LaySound(string name, Vector3 pos, WeatherType weather)
	{
		var go = new GameObject(name);
		go.transform.position = pos;
		go.AddComponent<AudioSource>().clip = AudioClip.Create(name, 88200, 1, 44100, false);
		var item = go.AddComponent<AmbienceItem>();
		item.weatherType = weather;
		item.frequency = FrequencyType.Often;
		return item;
	}

	[Fact]
	public void E5_Ambience_PlaysTheSoundsOfTheWeatherNearTheCamera()
	{
		AmbienceItem birds = null, crickets = null, far = null;
		var lay = EngineLoop.LayScene;
		EngineLoop.LayScene = name =>
		{
			birds = LaySound("Birds", new Vector3(10, 0, 0), WeatherType.Day);
			crickets = LaySound("Crickets", new Vector3(0, 0, 10), WeatherType.Night);
			far = LaySound("FarBirds", new Vector3(1000, 0, 0), WeatherType.Day);
			return true;
		};
		try
		{
			UnityEngine.SceneManagement.SceneManager.LoadScene("Sound", UnityEngine.SceneManagement.LoadSceneMode.Additive);
			EngineLoop.Frame();
		}
		finally
		{
			EngineLoop.LayScene = lay;
		}
		LayNuligine();
		CameraAt(Vector3.zero);
		AmbienceWeather.isDay = true;
		AmbienceWeather.isNight = AmbienceWeather.isRain = false;
		new GameObject("Ambience").AddComponent<AmbienceWeather>();
		EngineLoop.Frames(150);
		Assert.True(birds.gameObject.activeSelf && birds.source.isPlaying);
		Assert.False(crickets.gameObject.activeSelf);
		Assert.False(far.gameObject.activeSelf);
	}

	[Fact]
	public void E6_DistanceView_TheStreetLampLightsAtNightAndFadesAndTheSmokeStopsWithDistance()
	{
		Play();
		var lamp = Object.FindObjectOfType<DayNight>().gameObject;
		var light = lamp.GetComponent<Light>();
		var smoke = Object.FindObjectOfType<DistanceViewParticles>().GetComponent<ParticleSystem>();
		EngineLoop.Frame();
		Assert.False(light.enabled);
		Assert.True(smoke.emission.enabled);

		WeatherManager.me.MakeCurrentByName("Night");
		EngineLoop.Frame();
		Assert.True(light.enabled);
		Assert.Equal(2, light.intensity, 3);
		Assert.True(lamp.GetComponent<LensFlare>().enabled);

		var near = lamp.transform.position;
		lamp.transform.position = near + (near - hCamera.firstCamGlobalPos).normalized * (55 * QualitySettings.lodBias - Vector3.Distance(near, hCamera.firstCamGlobalPos));
		EngineLoop.Frame();
		Assert.InRange(light.intensity, 0.1f, 1.9f);

		lamp.transform.position = smoke.transform.position = new Vector3(2000, 0, 2000);
		EngineLoop.Frame();
		Assert.False(light.enabled);
		Assert.False(smoke.emission.enabled);
	}

	[Fact]
	public void E7_Pools_AnEffectPlaysAtItsPlaceAndItsInstanceIsReusedWhenDone()
	{
		var player = Play();
		var hurt = PlayerGlobalData.me.player_sound.HumanDamageSound;
		Assert.True(player.MinusLive(Vector3.zero, 20, default(WhoKill)));
		var played = System.Array.Find(CachParticles.me.GetComponentsInChildren<AudioSource>(), a => a.name == hurt.name + "(Clone)" && a.isPlaying);
		Assert.InRange(played.volume, 0.8f, 0.9999f);
		Assert.Equal(player.body_pos, played.transform.position);
		Assert.Same(Nuligine.me.transform, CachParticles.me.transform.parent);

		EngineLoop.Frames(300);
		var again = CachParticles.me.Get(hurt);
		Assert.Equal(played.gameObject, again.obj);
	}

	static NetDataWriter WireData(int id, params int[] connectTo)
	{
		var w = new NetDataWriter();
		w.Put(id);
		w.Put(connectTo.Length);
		foreach (int to in connectTo)
			w.Put(to);
		return w;
	}

	[Fact]
	public void E10_Wires_MapPolesConnectWithASaggingWireMesh()
	{
		// a fresh player: no wire meshes pooled by an earlier game (their objects went with its scene)
		((System.Collections.IList)typeof(Wire).GetField("free_meshses", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
		var pole = Prefab("Pole", go => go.AddComponent<Wire>().points.Add(new Vector3(0, 8, 0)));
		WriteMap((pole, new Vector3(0, 0, 0), WireData(1, 2)), (pole, new Vector3(20, 0, 0), WireData(2)));
		var main = Inactive("Nuligine");
		main.AddComponent<Nuligine>();
		main.AddComponent<Created>();
		var data = main.AddComponent<WireData>();
		data.curve = AnimationCurve.Linear(0, 0, 0.5f, -1);
		main.SetActive(true);
		CameraAt(Vector3.zero);
		LoadMap(pole);
		FramesUntil(() => Instances("Pole").Length == 2);
		var wire = Created.me.Wires.GetComponentInChildren<MeshFilter>().sharedMesh.vertices;
		Assert.NotEmpty(wire);
		float minX = 99, maxX = -99, minY = 99;
		foreach (var v in wire)
		{
			minX = Mathf.Min(minX, v.x);
			maxX = Mathf.Max(maxX, v.x);
			minY = Mathf.Min(minY, v.y);
		}
		Assert.True(minX < 0.1f && maxX > 19.9f);
		Assert.True(minY < 7);
	}

	[Fact]
	public void E12_Switches_SceneObjectsFollowTheGameTypeAndTheGame()
	{
		Play();
		var roots = UnityEngine.SceneManagement.SceneManager.GetSceneByName("City").GetRootGameObjects();
		GameObject Root(string name) => System.Array.Find(roots, g => g && g.name == name);
		Assert.Equal(GameType.Type.MadOut2_BCO, GameType.curType);
		Assert.False(Root("ParkingLot").activeSelf);
		Assert.True(Root("Billboard").transform.Find("Poster").gameObject.activeSelf);
		Assert.Null(Root("EditorHelpers"));
		Assert.False(Root("EditorGizmos").activeSelf);
		Assert.True(Root("ChimneySmoke").activeSelf);
	}

	[Fact]
	public void E12_Switches_TimedObjectsGoAfterTheirSecondsOfGameTime()
	{
		Play();
		var broken = Object.FindObjectOfType<Destruction>().DestractIt(Vector3.zero);
		var fountain = broken.transform.Find("Fountain").gameObject;
		var part = broken.transform.Find("Part0").gameObject;
		EngineLoop.Frames(240);
		Assert.True(fountain.activeSelf);
		for (int i = 0; i < 30 && fountain.activeSelf; i++)
			EngineLoop.Frame();
		Assert.False(fountain.activeSelf);
		Assert.True(part != null);
		for (int i = 0; i < 200 && part != null; i++)
			EngineLoop.Frame();
		Assert.True(part == null);
	}

	[Fact]
	public void E13_PrefabLinks_TheLinkedPrefabsAreLaidUnderTheirHolder()
	{
		var cone = Prefab("Cone");
		var track = Inactive("Track");
		track.transform.position = new Vector3(100, 0, 0);
		var links = track.AddComponent<PrefabLinks>();
		links.items.Add(new PrefabLinks.Item { from_go = cone, pos = new Vector3(1, 0, 2), rot = new Vector3(0, 90, 0), scale = new Vector3(2, 2, 2) });
		track.SetActive(true);
		var laid = track.transform.GetChild(0);
		Assert.Equal("Cone(Clone)", laid.name);
		Assert.Equal(new Vector3(101, 0, 2), laid.position);
		Assert.Equal(90, laid.eulerAngles.y, 3);
		Assert.Equal(new Vector3(2, 2, 2), laid.localScale);
		Assert.Empty(links.items);
	}

	// E16: the settings page's ResourcesInfo goes back to the game with the textures overlay on, counting the
	// loaded textures.
	[Fact]
	public void E16_DebugOverlays_TheMenuShowsTheTexturesOverlay()
	{
		Play();
		Hold(KeyCode.Escape, 1);
		Click("Settings");
		Click("ResourcesInfo");
		EngineLoop.Frame();
		Assert.False(MenuEsc.me);
		Assert.True(hResourcesInfo.me.isActiveAndEnabled);
		Assert.Contains(" mb C:", hResourcesInfo.me.textures.text);
		Assert.Empty(errors);
		hResourcesInfo.isVisible = false;	// a static of the game's, off as at a fresh start
	}

	[Fact]
	public void E16_DebugOverlays_ADevelopmentBuildsMapButtonSwitchesTheMapOffAndOn()
	{
		EngineLoop.DevelopmentBuild = true;
		try
		{
			Boot();
		}
		finally
		{
			EngineLoop.DevelopmentBuild = false;
		}
		Assert.True(hFPS.isActualyVisible);
		GUI.Press("Disable Map");
		EngineLoop.Frame();
		Assert.False(Nuligine.me.map.gameObject.activeSelf);
		GUI.Press("Enable Map");
		EngineLoop.Frame();
		Assert.True(Nuligine.me.map.gameObject.activeSelf);
	}

	[Fact]
	public void E16_DebugOverlays_TheGlobalOverlayOffersWhatIsSwitchedOffAndTheTexturesShow()
	{
		var nuligine = Boot();
		Assert.Null(Object.FindObjectOfType<DisablePhysics>());
		nuligine.map.Remove();
		Assert.False(nuligine.map.gameObject.activeSelf);
		EngineLoop.Frames(2);
		GUI.Press("Enable Map");
		EngineLoop.Frame();
		Assert.True(nuligine.map.gameObject.activeSelf);

		hResourcesInfo.isVisible = true;
		EngineLoop.Frame();
		hResourcesInfo.isVisible = false;
		Assert.Contains(" mb C:", hResourcesInfo.me.textures.text);
	}

	[Fact]
	public void E2_GroundTiles_TheGroundUnderHomeStreamsInAndCanBeStoodOn()
	{
		Boot();
		for (int i = 0; i < 100 && !GroundLoader.isAllLoaded; i++)
			EngineLoop.Frame();
		Assert.True(GroundLoader.underCamLoaded && GroundLoader.isAllLoaded);
		Assert.True(Physics.Raycast(new Vector3(-90, 10, -110), Vector3.down, out RaycastHit hit, 20));
		Assert.Equal(0, hit.point.y, 2);
		Assert.Same(GroundLoader.me.transform, hit.collider.transform.parent);
	}

	[Fact]
	public void E3_Meshes_TheManAndTheCarsInViewGetTheirMeshesFromTheirResourceFiles()
	{
		var player = Play();
		CarControl Car(string name, float x) => Object.Instantiate(Resources.Load<GameObject>("Cars/" + name), player.body_pos + new Vector3(x, 0.1f, 8), Quaternion.identity).GetComponent<CarControl>();
		var sedan = Car("Sedan", -3);
		var lexi = Car("Lexi", 3);
		for (int i = 0; i < 50 && !(player.meshes_loader.isAllInited() && sedan.meshes_loader.isAllInited() && lexi.meshes_loader.isAllInited()); i++)
			EngineLoop.Frame();
		var body = player.tr_view.Find("BodyMesh").GetComponent<MeshFilter>();
		var sedanBody = sedan.tr_view.Find("Body").GetComponent<MeshFilter>();
		Assert.Equal(8, body.sharedMesh.vertexCount);
		Assert.Equal(8, sedanBody.sharedMesh.vertexCount);
		var lexiMesh = lexi.tr_view.Find("Body").GetComponent<MeshFilter>().sharedMesh;
		Assert.Equal(8, lexiMesh.vertexCount);
		Assert.NotSame(sedanBody.sharedMesh, lexiMesh);

		sedan.gameObject.SetActive(false);
		Assert.Null(sedanBody.sharedMesh);
	}

	[Fact]
	public void E9_Control_TheUsersButtonsReachItsControl()
	{
		Play();
		var slot = Cam.me.cur_slot.type;
		Hold(KeyCode.C, 2);
		Assert.NotEqual(slot, Cam.me.cur_slot.type);
	}

	static Control LayControl(string name)
	{
		var go = Inactive(name);
		var control = go.AddComponent<Control>();
		control.body = go.AddComponent<Rigidbody>();
		control.tr_view = go.transform;
		go.SetActive(true);
		return control;
	}

	[Fact]
	public void E9_Control_HealthDeathAndSeatsOffline()
	{
		new GameObject("Weapones").AddComponent<PlayerWeaponesOwn>();
		var car = LayControl("Car");
		var man = LayControl("Man");
		Assert.True(man.MinusLive(Vector3.zero, 30, default(WhoKill)));
		Assert.Equal(55, man.live);
		Assert.False(man.MinusLive(Vector3.zero, 80, default(WhoKill)));
		Assert.True(man.isDead);
		Assert.True(man.AddLive(200));
		Assert.Equal(100, man.live);
		Assert.False(man.AddLive(10));

		man.SetParentControl(car);
		Assert.Same(car, man.parent_control);
		Assert.Contains(man, car.child_controls);
		man.gameObject.SetActive(false);
		Assert.Empty(car.child_controls);
		Assert.Equal(85, man.live);
	}

	[Fact]
	public void E8_Physics_AnExplosionPushesAndDamagesTheCarsAroundIt()
	{
		Play();
		var car = Object.Instantiate(Resources.Load<GameObject>("Cars/Sedan"), new Vector3(-90, 0.1f, -80), Quaternion.identity).GetComponent<CarControl>();
		EngineLoop.Frames(2);
		var at = car.body.position + new Vector3(-2, 0, 0);
		hPhysics.Explosion(at, 15, default(WhoKill));
		EngineLoop.Frame();
		Assert.True(car.live < 85);
		Assert.True(car.body.velocity.x > 0);
	}

	[Fact]
	public void E8_Physics_AShotHitsThePlayersBoneUnlessAWallIsInTheWay()
	{
		var player = Play();
		var head = player.anims.head;
		player.ShotBones.bones = new[] { new PlayerShotsBones.Bone { radius = 0.15f, offsets = new[] { Vector3.zero }, tr = head, bone = HumanBodyBones.Head } };
		var from = head.position + new Vector3(0, 0, 20);
		var shot = hPhysics.RaycastShot(new Ray(from, head.position - from), 100, null);
		Assert.True(shot.isHitPlayer);
		Assert.Same(player, shot.hitPlayer);
		Assert.Equal(HumanBodyBones.Head, shot.hitBone);

		var wall = new GameObject("Wall");
		wall.transform.position = head.position + new Vector3(0, 0, 10);
		wall.AddComponent<BoxCollider>().size = new Vector3(4, 4, 0.3f);
		shot = hPhysics.RaycastShot(new Ray(from, head.position - from), 100, null);
		Assert.False(shot.isHitPlayer);
		Assert.Same(wall.GetComponent<Collider>(), shot.collider);
	}

	[Fact]
	public void E14_NavMesh_TheBakerFollowsThePlayerAndBakesAroundIt()
	{
		var player = Play();
		var baker = Object.FindObjectOfType<NavigationBaker>();
		EngineLoop.Frame();
		Assert.True(Vector3.Distance(player.body.position, baker.transform.position) < 0.1f);
		Assert.NotNull(baker.GetComponent<UnityEngine.AI.NavMeshSurface>().navMeshData);

		player.body.position += new Vector3(-20, 0, 0);	// west, away from the garages and the car lot
		EngineLoop.Frames(10);
		Assert.True(Vector3.Distance(player.body.position, baker.transform.position) > 10);
		for (int i = 0; i < 300 && Vector3.Distance(player.body.position, baker.transform.position) > 1; i++)
			EngineLoop.Frame();
		Assert.True(Vector3.Distance(player.body.position, baker.transform.position) < 1);
	}

	[Fact]
	public void E11_ImposterAtlas_TheImposterMeshDrawsFromTheAtlasTexture()
	{
		Boot();
		Assert.True(ImposterManager.instance);
		Assert.Same(ImposterAtlas.instance.texture, ImposterMesh.instance.material.mainTexture);
	}

	static ImposterJob Job(float size)
	{
		var go = new GameObject("Far");
		go.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { Vector3.zero, new Vector3(size, size, size) }, triangles = new[] { 0, 1, 0 } };
		var job = new ImposterJob(new Renderer[] { go.AddComponent<MeshRenderer>() });
		job.ChangeVisible(true);
		return job;
	}

	[Fact]
	public void E11_ImposterAtlas_VisibleImpostersGetSlotsThatHiddenOnesGiveBack()
	{
		ImposterManager.jobs.Clear();
		Boot();
		ImposterManager.texelsPerMeter = 8;	// the quality's (the settings set it at the start)
		var tower = Job(8);
		var house = Job(4);
		EngineLoop.Frame();
		Assert.True(tower.pasted && house.pasted);
		Assert.Equal(2, tower.pasted_size_w);
		Assert.NotEqual(tower.pasted_x, house.pasted_x);

		tower.ChangeVisible(false);
		EngineLoop.Frame();
		Assert.False(tower.pasted);
		var next = Job(8);
		EngineLoop.Frame();
		Assert.Equal(tower.pasted_x, next.pasted_x);
		ImposterManager.jobs.Clear();
	}

	// A flat decal's data, as the map editor saves it (Decal.SaveIt).
	static NetDataWriter DecalData(byte layer)
	{
		var w = new NetDataWriter();
		w.Put(80f);
		w.Put(0.009f);
		w.Put(-1);
		w.Put((byte)255);
		w.Put((byte)0);
		w.Put(layer);
		w.Put((byte)1);
		w.Put(0.01f);
		return w;
	}

	[Fact]
	public void E15_Decals_MapDecalsJoinTheRenderListInLayerOrderWhileInView()
	{
		Decal.Arr.instance.m_sDiffuse.Clear();
		MapProLoader.wasLoaded = false;
		Play();
		var list = Decal.Arr.instance.m_sDiffuse;
		for (int i = 0; i < 200 && list.Count == 0; i++)
			EngineLoop.Frame();
		Assert.Single(list);
		Assert.Equal(110, list[0].order_layer);
		Assert.Equal(new Vector3(-95, 0, -100), list[0].transform.position);
		Assert.True(list[0].mesh.isFlat && list[0].mesh.GetMeshForRender());
		Assert.Contains(Cam.me.unityCam.GetCommandBuffers(UnityEngine.Rendering.CameraEvent.BeforeLighting), b => b.name == "My! DeferredRenderer");
	}

	[Fact]
	public void E7_Pools_PooledObjectsAreHandedOutAgainAndReturnedByType()
	{
		LayNuligine();
		var bonus = Prefab("Bonus", go => go.AddComponent<BonusBox>());
		var crate = Prefab("Crate");
		var a = CachObj.me.Get(Vector3.one, Quaternion.identity, bonus);
		var b = CachObj.me.Get(Vector3.zero, Quaternion.identity, crate);
		Assert.Equal(Vector3.one, a.obj.transform.position);
		Assert.NotSame(a, CachObj.me.Get(bonus));

		CachObj.me.AllByTypeReturnToCach<BonusBox>();
		Assert.False(a.obj.activeSelf);
		Assert.True(b.obj.activeSelf);
		Assert.Same(a, CachObj.me.Get(bonus));
		Assert.True(a.obj.activeSelf);
	}

	[Fact]
	public void E8_Physics_WheelAndCameraRaysSkipTheirOwnBodiesAndTriggers()
	{
		var car = new GameObject("Car");
		var body = car.AddComponent<Rigidbody>();
		car.AddComponent<BoxCollider>().size = new Vector3(2, 1, 4);
		var zone = new GameObject("Zone");
		zone.transform.position = new Vector3(0, -1, 0);
		var trigger = zone.AddComponent<BoxCollider>();
		trigger.isTrigger = true;
		var ground = new GameObject("Ground");
		ground.transform.position = new Vector3(0, -2, 0);
		ground.AddComponent<BoxCollider>().size = new Vector3(50, 1, 50);
		var from = new Vector3(0, 2, 0);
		var down = Vector3.down;
		var hit = new RaycastHit();
		Assert.True(hPhysics.RaycastWheel(ref from, ref down, ref hit, 10, body));
		Assert.Same(ground.GetComponent<Collider>(), hit.collider);

		var eye = new Vector3(0, 0, -10);
		Assert.True(hPhysics.CamRayCast(new Ray(eye, Vector3.forward), ref hit, 20, null, null));
		Assert.Same(car.transform, hit.transform);
		Assert.False(hPhysics.CamRayCast(new Ray(eye, Vector3.forward), ref hit, 20, car.transform, null));
	}
}
