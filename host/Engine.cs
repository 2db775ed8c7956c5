// The world's engine parts (the engine area). In "Misc": the imposters, the decals' renderer, the debug overlays, the
// traffic cars' colours. In the city: a breakable hydrant, a fence, walls to jump at, the scene's switches by game type and game, a street
// lamp whose light and flare fade with the camera's distance and light up at night, a chimney's smoke that stops far away.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

static class Engine
{
	// The parts of scene "Misc": the imposter atlas with its manager and the mesh that draws from it; the decals'
	// renderer (the map's decals, drawn into the camera's buffer).
	internal static void Misc()
	{
		var imposters = Kit.Obj("Imposters");
		Kit.Add<ImposterMesh>(imposters, m => m.material = new Material(Shader.Find("Imposter")) { name = "Imposter" });
		Kit.Add<ImposterManager>(imposters);
		Kit.Add<ImposterAtlas>(imposters);
		Overlays();
		// the traffic cars' colours, each as likely as its percent
		Kit.Add<CarColorGenerator>(Kit.Obj("CarColorGenerator"), g => g.colors = new[]
		{
			new CarColorGenerator.ColorVal { color = Color.white, percent = 30 },
			new CarColorGenerator.ColorVal { color = new Color(0.1f, 0.1f, 0.1f), percent = 25 },
			new CarColorGenerator.ColorVal { color = new Color(0.6f, 0.6f, 0.65f), percent = 20 },
			new CarColorGenerator.ColorVal { color = new Color(0.7f, 0.1f, 0.1f), percent = 10 },
			new CarColorGenerator.ColorVal { color = new Color(0.1f, 0.2f, 0.6f), percent = 10 },
		});
		Kit.Add<DecalRendererSystem>(Kit.Obj("DecalRendererSystem"), d =>
		{
			d.diffuse_fd = Shader.Find("Decal/Diffuse_FD");
			Kit.Set(d, "diffuse_ds", Shader.Find("Decal/Diffuse_DS"));
			Kit.Set(d, "diffuse_ds_es30", Shader.Find("Decal/Diffuse_DS_es30"));
			d.ds_TextureStream = Shader.Find("Decal/TextureStream");
		});
	}

	// The debug overlays: the game's own (the global IMGUI host, whose buttons switch the map or the traffic back on,
	// and the texture-memory viewer, shown from the menu or the DEV settings); a development build's (buttons that
	// switch bones, triggers and the map off, the shader quality, the character sets, the memory and map profilers;
	// a development build shows the FPS counter and ignores the FPS limit).
	static void Overlays()
	{
		var traffic = UnityEngine.SceneManagement.SceneManager.GetSceneByName("Misc").GetRootGameObjects().First(g => g.name == "AI_TrafficCreator");
		Kit.Add<OnGuiGlobal>(Kit.Obj("OnGuiGlobal"), g => g.traffic = traffic);
		var info = Kit.Obj("ResourcesInfo");
		Kit.Canvas(info);
		Kit.Add<hResourcesInfo>(info, r =>
		{
			r.canvas = info.GetComponent<Canvas>();
			r.textures = Kit.UI<Text>(info, "Textures");
			r.textureData = Kit.UI<RawImage>(Kit.UI(info, "Zone"), "TextureData", t => t.material = new Material(Shader.Find("UI/Default")));
			r.preview = Kit.UI<RawImage>(info, "Preview");
			Kit.UI<Text>(r.preview.gameObject, "Name");
		});
		if (!Debug.isDebugBuild)
			return;
		var debug = Kit.Obj("Debug");
		float y = 300;
		foreach (var type in new[] { DisablePhysics.Type.Bones, DisablePhysics.Type.BonePhysics, DisablePhysics.Type.Map })
			Kit.Add<DisablePhysics>(Kit.Child(debug, type.ToString()), d => { d.type = type; d.gui_y = y += 60; });
		Kit.Add<MatLods>(debug);
		Kit.Add<PUBG_VS_OUR>(debug);
		Kit.Add<ProfilerMemory>(debug);
		Kit.Add<ProfilerMapPro>(debug);
		Kit.Add<FPS_must_be_visible>(debug);
		Kit.Add<FPS_ignore_limit>(debug);
	}

	// The parts of the city's scene.
	internal static void City()
	{
		var lamp = Kit.Obj("StreetLamp");
		lamp.transform.position = new Vector3(-85, 6, -100);
		Kit.Add<Light>(lamp, l => { l.range = 15; l.intensity = 2; });
		var light = Kit.Add<DistanceViewLight>(lamp, d => d.dist = 120);
		Kit.Add<LensFlare>(lamp);
		Kit.Add<DistanceViewFlare>(lamp, d => d.dist = 200);
		Kit.Add<DayNight>(lamp, d => d.nightLight = light);

		var smoke = Kit.Obj("ChimneySmoke");
		smoke.transform.position = new Vector3(-70, 12, -60);
		Kit.Add<ParticleSystem>(smoke);
		Kit.Add<DistanceViewParticles>(smoke, d => d.dist = 300);
		Kit.Add<DisableInVr>(smoke);

		Hydrant(new Vector3(-100, 0, -103));
		// a fence that sparks when hit, and that the debug overlay can hide (Fence)
		var fence = Kit.Obj("Fence");
		fence.transform.position = new Vector3(-110, 0, -108);
		Kit.Add<MeshFilter>(fence, f => f.sharedMesh = new Mesh { vertices = new[] { new Vector3(-5, 0, 0), new Vector3(-5, 1, 0), new Vector3(5, 1, 0), new Vector3(5, 0, 0) }, triangles = new[] { 0, 1, 2, 0, 2, 3 } });
		Kit.Add<MeshRenderer>(fence);
		Kit.Add<BoxCollider>(fence, c => { c.size = new Vector3(10, 1, 0.1f); Kit.Set(c, "center", new Vector3(0, 0.5f, 0)); });
		Kit.Add<Fence>(fence);
		Kit.Add<CollisionParticles>(fence, c => c.Particles = Kit.Prefab("Sparks", g => Kit.Add<ParticleSystem>(g)).GetComponent<ParticleSystem>());

		// walls to jump at, west of home, their faces to the north at z -114: 0.45, 1.15 and 1.9 m high, and a 2.5 m
		// block to climb onto
		var walls = Kit.Obj("Walls");
		foreach (var (x, h, deep) in new[] { (-112f, 0.45f, 0.3f), (-116f, 1.15f, 0.2f), (-120f, 1.9f, 0.2f), (-124f, 2.5f, 2f) })
		{
			var wall = Kit.Child(walls, "Wall " + h);
			wall.transform.position = new Vector3(x, h / 2, -114 - deep / 2);
			Kit.Add<BoxCollider>(wall, c => c.size = new Vector3(2, h, deep));
		}

		// the scene's switches: a lot for the parking game only, a poster that the BCO game shows, the editor's helpers
		var parking = Kit.Obj("ParkingLot");
		Kit.Add<DisableByGameType>(parking, d => { d.type = GameType.Type.MadOut_CarParking; d.method = DisableByGameType.Method.DisableIfNotEqual; });
		var billboard = Kit.Obj("Billboard");
		var poster = Kit.Child(billboard, "Poster", false);
		Kit.Add<EnableByGameType>(billboard, e => { e.type = GameType.Type.MadOut2_BCO; e.customeTarget = poster; });
		Kit.Add<RemoveInGame>(Kit.Obj("EditorHelpers"));
		Kit.Add<DisableInGame>(Kit.Obj("EditorGizmos"));
	}

	// A fire hydrant that a car breaks (Destruction): a splash, and the broken hydrant in its place, whose parts go
	// after 8 s (DestroyByTime) and whose fountain stops after 5 s (DisableByTime).
	static void Hydrant(Vector3 pos)
	{
		var broken = Kit.Prefab("HydrantBroken", go =>
		{
			Kit.Add<DisableByTime>(Kit.Add<ParticleSystem>(Kit.Child(go, "Fountain")).gameObject, d => d.sec = 5);
			for (int i = 0; i < 2; i++)
			{
				var part = Kit.Child(go, "Part" + i);
				part.transform.localPosition = new Vector3(0, 0.2f + i * 0.4f, 0);
				Kit.Add<Rigidbody>(part, b => b.mass = 20);
				Kit.Add<BoxCollider>(part, c => c.size = new Vector3(0.3f, 0.4f, 0.3f));
				Kit.Add<DestroyByTime>(part, d => d.sec = 8);
			}
		});
		var hydrant = Kit.Obj("Hydrant");
		hydrant.transform.position = pos;
		Kit.Add<BoxCollider>(hydrant, c => { c.size = new Vector3(0.4f, 0.8f, 0.4f); Kit.Set(c, "center", new Vector3(0, 0.4f, 0)); });
		Kit.Add<Destruction>(hydrant, d =>
		{
			d.Particles = Kit.Prefab("Splash", g => Kit.Add<ParticleSystem>(g)).GetComponent<ParticleSystem>();
			d.DestroedObject = broken;
		});
	}

	// A blob shadow under a man (ProjectorCulling fades it with distance).
	internal static void BlobShadow(GameObject man, PlayerControl p)
	{
		var shadow = Kit.Child(man, "BlobShadow");
		shadow.transform.localPosition = new Vector3(0, 3, 0);
		shadow.transform.localRotation = Quaternion.Euler(90, 0, 0);
		Kit.Add<ProjectorCulling>(shadow, c =>
		{
			c.playerControl = p;
			c.pr = Kit.Add<Projector>(shadow, r =>
			{
				r.material = Resources.Load<Material>("Materials/BlobShadow");
				r.orthographicSize = 0.6f;
				r.farClipPlane = 4;
			});
		});
	}
}
