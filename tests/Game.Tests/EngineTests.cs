using System.Linq;
using UnityEngine;
using Xunit;

public class EngineTests : World
{
	// A fresh player's quality (a booted game's settings raise the LOD bias, and distances scale with it).
	public EngineTests()
	{
		QualitySettings.lodBias = 1;
	}

	// Frames until done: the map items' data blocks come from FileBlocks' loading thread, in real time.
	static void FramesUntil(System.Func<bool> done)
	{
		var watch = System.Diagnostics.Stopwatch.StartNew();
		// Gives up after 3000 ms of real time instead of hanging, so a load that never finishes
		// shows up as the caller's assertion failing.
		while (!done() && watch.ElapsedMilliseconds < 3000)
		{
			EngineLoop.Frame();
			// The short sleep gives FileBlocks' loading thread real time to deliver blocks between
			// frames.
			System.Threading.Thread.Sleep(2);
		}
		// One more frame runs even after a timeout, so the result of the last delivered block is
		// applied before the caller asserts.
		EngineLoop.Frame();
	}

	static Transform[] Instances(string prefabName)
	{
		// Only instantiated copies match, since Unity names them with the "(Clone)" suffix; a
		// scene object named just prefabName is not counted.
		return System.Array.FindAll(Object.FindObjectsOfType<Transform>(), t => t.name == prefabName + "(Clone)");
	}

	// The Esc menu's time and weather choice: its first press selects it, each next one steps to the next preset.
	static void Weather(string name)
	{
		Hold(KeyCode.Escape, 1);
		// The check runs before each press: if the preset is already current, the menu only opens
		// and closes. After five presses without a match, the caller's assertion fails.
		for (int i = 0; i < 5 && WeatherManager.me.cur.name != name; i++)
			Click("TimeWeather");
		Hold(KeyCode.Escape, 1);
	}

	// A street car of the traffic driving near home (on the lane at x -100).
	static CarControl StreetCar()
	{
		CarControl car = null;
		// Returns null if no such car turns up within 300 frames. The speed above 1 leaves out
		// parked cars, and the 60 m radius keeps to the lane near home.
		for (int i = 0; i < 300 && !car; i++)
		{
			EngineLoop.Frame();
			car = Object.FindObjectsOfType<CarControl>().FirstOrDefault(c => Vector3.Distance(c.body_pos, new Vector3(-90, 0, -110)) < 60 && c.body.velocity.magnitude > 1);
		}
		return car;
	}

	// E1: the city map lays its poles around home; photo mode (Escape, PhotoMode) flies its camera from the menu stage's
	// view, over the city's middle: the poles, beyond reach from there, go back to the pool; back at the player
	// (Backspace leaves photo mode) the same ones come back.
	[Fact]
	public void E1_MapStreaming_TheMapLaysItsObjectsInReachAndPoolsThemBeyond()
	{
		Play();
		FramesUntil(() => Instances("Pole").Length == 3);
		var poles = Instances("Pole");
		Assert.Equal(3, poles.Length);
		Assert.Contains(poles, p => p.position == new Vector3(-80, 0, -104));
		// The instance count is kept so the last check can prove the returning poles came from the
		// pool and were not made again.
		int made = MapProLoader.me.Instance_Count;

		Hold(KeyCode.Escape, 1);
		Click("PhotoMode");
		// The pole references stay usable here because pooling only deactivates them.
		FramesUntil(() => poles.All(p => !p.gameObject.activeSelf));
		Assert.True(Vector3.Distance(hCamera.firstCamGlobalPos, City.home) > 100);
		Assert.All(poles, p => Assert.False(p.gameObject.activeSelf));
		Assert.Equal(0, MapProLoader.me.Used_Count);

		Hold(KeyCode.Backspace, 1);
		FramesUntil(() => poles.All(p => p.gameObject.activeSelf));
		Assert.All(poles, p => Assert.True(p.gameObject.activeSelf));
		Assert.Equal(made, MapProLoader.me.Instance_Count);
	}

	// E1: the map's bench (density 80) stays away while the settings' Quality gives fewer objects (Fastest: 70) and
	// comes back with more (Fast: 87).
	[Fact]
	public void E1_MapStreaming_ObjectsAboveTheDensitySettingStayAway()
	{
		Play();
		FramesUntil(() => Instances("Bench").Length == 1);
		var bench = Instances("Bench")[0].gameObject;
		Hold(KeyCode.Escape, 1);
		Click("Settings");
		EngineLoop.Frame();
		// At most five presses. The loop stops on Fastest, so the single press below steps on to
		// Fast.
		for (int i = 0; i < 5 && SettingsQuality.type != SettingsQuality.Types.Fastest; i++)
			Click("Quality");	// the first press selects it; then Beautiful, Fantastic, Fastest
		FramesUntil(() => !bench.activeSelf);
		Assert.False(bench.activeSelf);
		Click("Quality");
		Assert.Equal(SettingsQuality.Types.Fast, SettingsQuality.type);
		FramesUntil(() => bench.activeSelf);
		Assert.True(bench.activeSelf);
	}

	[Fact]
	public void E4_Weather_TheMenusChoiceAppliesTheNightPreset()
	{
		Play();
		Assert.Equal("Main", WeatherManager.me.cur.name);
		Assert.True(DayNight.isNowDay);
		var dayFog = RenderSettings.fogColor;

		Weather("Night");
		Assert.Equal("Night", WeatherManager.me.cur.name);
		Assert.NotEqual(dayFog, RenderSettings.fogColor);
		Assert.False(DayNight.isNowDay);
		Assert.True(AmbienceWeather.isNight);
		Assert.True(Object.FindObjectOfType<DayNight>().nightLight.canEnabled);

		WeatherManager.me.MakeCurrentByName("Rain");	// a mission's weather by name (a caller with no input): one not laid changes nothing
		Assert.Equal("Night", WeatherManager.me.cur.name);
	}

	// E5: the ambience of scene "Sound" plays by day the birds near home; the crickets (night) and the far shore's
	// waves (beyond their 450 m), laid before them, stay silent.
	[Fact]
	public void E5_Ambience_PlaysTheSoundsOfTheWeatherNearTheCamera()
	{
		Play();
		var sounds = Object.FindObjectOfType<AmbienceWeather>().ambienceSounds;
		AmbienceItem Sound(string name) => sounds.Single(a => a.name == name);
		for (int i = 0; i < 500 && !Sound("Birds").source.isPlaying; i++)
			EngineLoop.Frame();
		Assert.True(Sound("Birds").gameObject.activeSelf && Sound("Birds").source.isPlaying);
		Assert.False(Sound("Crickets").gameObject.activeSelf);
		Assert.False(Sound("Waves").gameObject.activeSelf);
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

		Weather("Night");
		Assert.True(light.enabled);
		Assert.Equal(2, light.intensity, 3);
		Assert.True(lamp.GetComponent<LensFlare>().enabled);

		// the lamp taken away from the camera, as far as a user's walk or drive would leave it
		var near = lamp.transform.position;
		// The lamp moves straight away from the camera by the gap left to 55 × lodBias. With
		// lodBias 1 and the lamp 20 m away, it moves 35 m further and ends 55 m from the camera,
		// inside its fade, so its intensity lies between off and the full 2.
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
		// MinusLive returns true while the player survives the blow.
		Assert.True(player.MinusLive(Vector3.zero, 20, default(WhoKill)));	// a blow or a shot: a caller with no input
		var played = System.Array.Find(CachParticles.me.GetComponentsInChildren<AudioSource>(), a => a.name == hurt.name + "(Clone)" && a.isPlaying);
		Assert.InRange(played.volume, 0.8f, 0.9999f);
		Assert.Equal(player.body_pos, played.transform.position);
		Assert.Same(Nuligine.me.transform, CachParticles.me.transform.parent);

		// Waits at most 400 frames for the sound to end. Only then does Get hand the same instance
		// out again.
		for (int i = 0; i < 400 && played.isPlaying; i++)
			EngineLoop.Frame();
		var again = CachParticles.me.Get(hurt);
		Assert.Equal(played.gameObject, again.obj);
	}

	// E10: the city map's three poles by the road (x -80, -60, -40 at z -104) are wired to the next one: a wire mesh
	// from the first pole's top (8 m) to the last's, sagging between them.
	[Fact]
	public void E10_Wires_MapPolesConnectWithASaggingWireMesh()
	{
		Boot();
		FramesUntil(() => Created.me.Wires.GetComponentsInChildren<MeshFilter>().Length == 2);
		var wire = Created.me.Wires.GetComponentsInChildren<MeshFilter>().SelectMany(f => f.sharedMesh.vertices).ToArray();
		Assert.NotEmpty(wire);
		Assert.InRange(wire.Min(v => v.x), -80.1f, -79.9f);
		Assert.InRange(wire.Max(v => v.x), -40.1f, -39.9f);
		Assert.InRange(wire.Max(v => v.y), 8, 8.1f);
		// The lowest vertex is more than 1 m below the 8 m pole tops, which is the sag between
		// poles.
		Assert.True(wire.Min(v => v.y) < 7);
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
		var broken = Object.FindObjectOfType<Destruction>().DestractIt(Vector3.zero);	// a car's blow (its collision calls it): no input of its own
		var fountain = broken.transform.Find("Fountain").gameObject;
		var part = broken.transform.Find("Part0").gameObject;
		EngineLoop.Frames(240);
		Assert.True(fountain.activeSelf);
		for (int i = 0; i < 30 && fountain.activeSelf; i++)
			EngineLoop.Frame();
		Assert.False(fountain.activeSelf);
		// Unity's overloaded == makes a destroyed object equal null, so these checks see the
		// part's destruction even though the reference is still held.
		Assert.True(part != null);
		for (int i = 0; i < 200 && part != null; i++)
			EngineLoop.Frame();
		Assert.True(part == null);
	}

	// E13: the combat race Fire_1 (the menu's Events, its fourth tile: three presses while closed) lays its linked
	// props under its Objects: the ramp at (50, 0, 100) from the race, turned by 90 degrees.
	[Fact]
	public void E13_PrefabLinks_TheLinkedPrefabsAreLaidUnderTheirHolder()
	{
		Play();
		Hold(KeyCode.Escape, 1);
		Click("Events");
		EngineLoop.Frame();
		for (int i = 0; i < 3; i++)
		{
			Click("Event#4");
			EngineLoop.Frame();
		}
		FramesUntil(() => Object.FindObjectOfType<PrefabLinks>());	// the screen's fade runs on the real clock
		var links = Object.FindObjectOfType<PrefabLinks>();
		Assert.Equal(3, links.transform.childCount);
		var ramp = links.transform.GetChild(2);
		Assert.Equal("Ramp(Clone)", ramp.name);
		// The expected point is in the parent's space, including the -0.15 height, and it is
		// matched within 1 cm.
		Assert.True(Vector3.Distance(links.transform.parent.TransformPoint(new Vector3(50, -0.15f, 100)), ramp.position) < 0.01f);
		Assert.Equal(links.transform.eulerAngles.y + 90, ramp.eulerAngles.y, 1);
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
		// The static outlives this test; without this reset, later tests would start with the
		// overlay on.
		hResourcesInfo.isVisible = false;	// a static of the game's, off as at a fresh start
	}

	[Fact]
	public void E16_DebugOverlays_ADevelopmentBuildsMapButtonSwitchesTheMapOffAndOn()
	{
		EngineLoop.DevelopmentBuild = true;
		// The finally block clears the flag even if Boot throws, so no other test boots as a
		// development build.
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
	public void E2_GroundTiles_TheGroundUnderHomeStreamsInAndCanBeStoodOn()
	{
		Boot();
		for (int i = 0; i < 100 && !GroundLoader.isAllLoaded; i++)
			EngineLoop.Frame();
		Assert.True(GroundLoader.underCamLoaded && GroundLoader.isAllLoaded);
		// The ray starts 10 m above home and reaches 20 m down, so it must meet the ground tile at
		// height 0.
		Assert.True(Physics.Raycast(new Vector3(-90, 10, -110), Vector3.down, out RaycastHit hit, 20));
		Assert.Equal(0, hit.point.y, 2);
		Assert.Same(GroundLoader.me.transform, hit.collider.transform.parent);
	}

	// E3: the man and a street car in view (the traffic's or a parked one, drawn at random from the pool) get their
	// meshes from their own resource files; a car that goes back to its pool gives its meshes back.
	[Fact]
	public void E3_Meshes_TheManAndTheCarsInViewGetTheirMeshesFromTheirResourceFiles()
	{
		var player = Play();
		CarControl car = null;
		for (int i = 0; i < 1500 && !(car && player.meshes_loader.isAllInited()); i++)
		{
			EngineLoop.Frame();
			// The first car found with all meshes is kept. The loop goes on only until the
			// player's meshes are ready too, for at most 1500 frames.
			car = car ? car : Object.FindObjectsOfType<CarControl>().FirstOrDefault(c => c.meshes_loader.isAllInited());
		}
		var body = player.tr_view.Find("BodyMesh").GetComponent<MeshFilter>();
		var carBody = car.tr_view.Find("Body").GetComponent<MeshFilter>();
		Assert.Equal(8, body.sharedMesh.vertexCount);
		Assert.Equal(8, carBody.sharedMesh.vertexCount);
		Assert.NotSame(body.sharedMesh, carBody.sharedMesh);

		car.gameObject.SetActive(false);	// the traffic's pool takes it back: a caller with no input
		Assert.Null(carBody.sharedMesh);
	}

	[Fact]
	public void E9_Control_TheUsersButtonsReachItsControl()
	{
		Play();
		var slot = Cam.me.cur_slot.type;
		Hold(KeyCode.C, 2);
		Assert.NotEqual(slot, Cam.me.cur_slot.type);
	}

	// E9: the player's health: a blow takes from it while he lives, a heal tops it up to 100 and no further, and a blow
	// past what is left kills him (the blows and heals are callers with no input: shots, crashes, the aspirin box).
	[Fact]
	public void E9_Control_HealthAndDeath()
	{
		var man = Play();
		Assert.True(man.MinusLive(Vector3.zero, 30, default(WhoKill)));
		// A blow of 30 leaving 55 means the player starts at 85. The heal of 200 then stops at
		// 100, and at full health a heal of 10 returns false.
		Assert.Equal(55, man.live);
		Assert.True(man.AddLive(200));
		Assert.Equal(100, man.live);
		Assert.False(man.AddLive(10));
		// 120 is more than the 100 left, so the blow kills and returns false.
		Assert.False(man.MinusLive(Vector3.zero, 120, default(WhoKill)));
		Assert.True(man.isDead);
	}

	// E8: a blast beside a street car pushes it away and damages it (a bomb's or a mine's blast: no input of its own).
	[Fact]
	public void E8_Physics_AnExplosionPushesAndDamagesTheCarsAroundIt()
	{
		Play();
		var car = StreetCar();
		float live = car.live;
		// The blast is 2 m on the car's -x side, so the push shows as a positive x velocity.
		hPhysics.Explosion(car.body.position + new Vector3(-2, 0, 0), 15, default(WhoKill));
		EngineLoop.Frame();
		Assert.True(car.live < live);
		Assert.True(car.body.velocity.x > 0);
	}

	// E8: a shot (a police officer's: no input) hits the player's head bone, unless the 2.5 m block west of home stands
	// in its way.
	[Fact]
	public void E8_Physics_AShotHitsThePlayersBoneUnlessAWallIsInTheWay()
	{
		var player = Play();
		var head = player.anims.head.position;
		var from = head + new Vector3(0, 0, 20);
		var shot = hPhysics.RaycastShot(new Ray(from, head - from), 100, null);
		Assert.True(shot.isHitPlayer);
		Assert.Same(player, shot.hitPlayer);
		Assert.Equal(HumanBodyBones.Head, shot.hitBone);

		var block = Object.FindObjectsOfType<BoxCollider>().Single(c => c.name == "Wall 2.5");
		// Scaling by 1.3 puts the start 30% past the block on the far side. With the block 4 m
		// from the head, the shot starts 5.2 m away and must cross the block.
		from = head + (block.transform.position - head) * 1.3f;
		shot = hPhysics.RaycastShot(new Ray(from, head - from), 100, null);
		Assert.False(shot.isHitPlayer);
		Assert.Same(block, shot.collider);
	}

	// E14: the nav mesh baker stands at the player and bakes around him; the player walks west (the mouse turns him,
	// W walks) and the baker's next bake follows him.
	[Fact]
	public void E14_NavMesh_TheBakerFollowsThePlayerAndBakesAroundIt()
	{
		var player = Play();
		var baker = Object.FindObjectOfType<NavigationBaker>();
		EngineLoop.Frame();
		Assert.True(Vector3.Distance(player.body.position, baker.transform.position) < 0.1f);
		Assert.NotNull(baker.GetComponent<UnityEngine.AI.NavMeshSurface>().navMeshData);

		// Mouse X at -1 for 19 frames turns the player toward west before W walks him.
		Input.SetAxis("Mouse X", -1);
		EngineLoop.Frames(19);
		Input.SetAxis("Mouse X", 0);
		Input.SetKey(KeyCode.W, true);
		for (int i = 0; i < 300 && Vector3.Distance(player.body.position, baker.transform.position) < 10; i++)
			EngineLoop.Frame();
		Input.SetKey(KeyCode.W, false);
		Assert.True(Vector3.Distance(player.body.position, baker.transform.position) >= 10);
		Assert.True(player.body.position.x < -95);
		// The baker's next bake moves it back onto the player, to within 1 m.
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
		// The two vertices set the mesh bounds from the origin to size on each axis. The triangle
		// uses only those two vertices.
		go.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { Vector3.zero, new Vector3(size, size, size) }, triangles = new[] { 0, 1, 0 } };
		var job = new ImposterJob(new Renderer[] { go.AddComponent<MeshRenderer>() });
		job.ChangeVisible(true);
		return job;
	}

	[Fact]
	public void E11_ImposterAtlas_VisibleImpostersGetSlotsThatHiddenOnesGiveBack()
	{
		// ImposterManager.jobs is static. Clearing it before and after keeps other tests' jobs
		// from holding atlas slots.
		ImposterManager.jobs.Clear();
		Boot();	// the settings' quality (Good) gives 12 texels a metre
		var tower = Job(8);
		var house = Job(4);
		EngineLoop.Frame();
		Assert.True(tower.pasted && house.pasted);
		Assert.Equal(3, tower.pasted_size_w);
		Assert.NotEqual((tower.pasted_sliceIdx, tower.pasted_x, tower.pasted_y), (house.pasted_sliceIdx, house.pasted_x, house.pasted_y));

		var slot = (tower.pasted_sliceIdx, tower.pasted_x, tower.pasted_y);
		tower.ChangeVisible(false);
		EngineLoop.Frame();
		Assert.False(tower.pasted);
		var next = Job(8);
		EngineLoop.Frame();
		// The slot the hidden tower gave back goes to the next job of the same size.
		Assert.Equal(slot, (next.pasted_sliceIdx, next.pasted_x, next.pasted_y));
		ImposterManager.jobs.Clear();
	}

	[Fact]
	public void E15_Decals_MapDecalsJoinTheRenderListInLayerOrderWhileInView()
	{
		// The static render list keeps entries between tests, so it is emptied before the map lays
		// its decal.
		Decal.Arr.instance.m_sDiffuse.Clear();
		Play();
		var list = Decal.Arr.instance.m_sDiffuse;
		for (int i = 0; i < 200 && list.Count == 0; i++)
			EngineLoop.Frame();
		Assert.Single(list);
		Assert.Equal(110, list[0].order_layer);
		Assert.Equal(new Vector3(-95, 0, -100), list[0].transform.position);
		Assert.True(list[0].mesh.isFlat && list[0].mesh.GetMeshForRender());
		Assert.Contains(Cam.me.unityCam.GetCommandBuffers(UnityEngine.Rendering.CameraEvent.BeforeLighting), b => b.name == "My! DeferredRenderer");
		var system = Object.FindObjectOfType<DecalRendererSystem>().gameObject;	// switched off and on again, it puts its buffer back
		system.SetActive(false);
		system.SetActive(true);
		EngineLoop.Frame();
		Assert.Contains(Cam.me.unityCam.GetCommandBuffers(UnityEngine.Rendering.CameraEvent.BeforeLighting), b => b.name == "My! DeferredRenderer");
	}

	// E7: the object pool hands out the race's bonus boxes (a combat race's killed car drops them) and the magnet bomb,
	// takes the boxes back by type at the race's end and hands the same box out again (callers with no input).
	[Fact]
	public void E7_Pools_PooledObjectsAreHandedOutAgainAndReturnedByType()
	{
		Play();
		var box = RaceSettings.me.bonuses.azot.gameObject;
		var a = CachObj.me.Get(Vector3.one, Quaternion.identity, box);
		var bomb = CachObj.me.Get(Nuligine.me.weapones.bomb.gameObject, true);
		Assert.Equal(Vector3.one, a.obj.transform.position);
		// While a is handed out, another Get for the same prefab gives a different instance.
		Assert.NotSame(a, CachObj.me.Get(box));

		// Only BonusBox instances go back, so the bomb stays active.
		CachObj.me.AllByTypeReturnToCach<BonusBox>();
		Assert.False(a.obj.activeSelf);
		Assert.True(bomb.obj.activeSelf);
		Assert.Same(a, CachObj.me.Get(box));
		Assert.True(a.obj.activeSelf);
	}

	// E8: a car's wheel rays (CarPhWheel's, each frame) pass through its own body and the car lot's trigger zone to the
	// ground; the camera's ray (Cam's) hits the car unless it is the one followed.
	[Fact]
	public void E8_Physics_WheelAndCameraRaysSkipTheirOwnBodiesAndTriggers()
	{
		Play();
		var car = StreetCar();
		var from = car.body.position + new Vector3(0, 2, 0);
		var down = Vector3.down;
		var hit = new RaycastHit();
		// from and down are passed by ref, so from is set again before each cast.
		Assert.True(hPhysics.RaycastWheel(ref from, ref down, ref hit, 10, car.body));
		Assert.Same(GroundLoader.me.transform, hit.collider.transform.parent);
		var lot = Object.FindObjectsOfType<CarSellArea>().Single().transform.position;
		from = lot + new Vector3(0, 1, 0);
		Assert.True(hPhysics.RaycastWheel(ref from, ref down, ref hit, 10, car.body));
		Assert.Same(GroundLoader.me.transform, hit.collider.transform.parent);

		var eye = car.body.position + new Vector3(-10, 0.5f, 0);
		Assert.True(hPhysics.CamRayCast(new Ray(eye, Vector3.right), ref hit, 20, null, null));
		Assert.Same(car.body, hit.rigidbody);
		// With the car passed as the followed transform, the ray may hit something else, but not
		// the car's own body.
		Assert.False(hPhysics.CamRayCast(new Ray(eye, Vector3.right), ref hit, 20, car.body.transform, null) && hit.rigidbody == car.body);
	}
}
