// The world's engine parts (the engine area): in "Misc", the imposters, the decals' renderer, the debug overlays; in the city, a street lamp whose light and flare fade with the
// camera's distance and light up at night, and a chimney's smoke that stops far away.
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
