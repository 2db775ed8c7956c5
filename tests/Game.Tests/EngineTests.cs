using System.IO;
using LiteNetLib.Utils;
using UnityEngine;
using Xunit;

public class EngineTests : World
{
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

	// A Map.bytes in MapProXZ's layout: one object info (guid g1, view distances 1) and one top cell at 0,0 holding
	// one item per position.
	static void WriteMap(params Vector3[] positions)
	{
		var items = new NetDataWriter();
		foreach (var pos in positions)
		{
			Put(items, pos);
			Put(items, Vector3.one);
			Put(items, Vector3.zero);
			items.Put(1);
			items.Put(-1);
		}
		var main = new NetDataWriter();
		main.Put(MapPro.binaryVersion);
		main.Put(positions.Length);
		main.Put(1);
		main.Put(1);
		main.Put(1);
		main.Put("g1");
		main.Put("Props/Box");
		main.Put((byte)0);
		main.Put((byte)0);
		for (int i = 0; i < 6; i++)
			main.Put(1f);
		main.Put(1);
		main.Put(0);
		main.Put(0);
		main.Put(500f);
		main.Put(positions.Length);
		main.Put(items.Length);
		main.Put(items.Data, 0, items.Length);
		main.Put((byte)0);
		var file = new FileBlocks_Writer();
		file.AddFileBlock(main, "map");
		Application.streamingAssetsPath = Path.Combine(Application.persistentDataPath, "StreamingAssets");
		Directory.CreateDirectory(Application.streamingAssetsPath);
		File.WriteAllBytes(Path.Combine(Application.streamingAssetsPath, "Map.bytes"), file.GetResultDataBytes());
	}

	[Fact]
	public void E1_MapStreaming_ObjectsNearTheCameraAreCreatedAtTheirPlaces()
	{
		WriteMap(new Vector3(10, 0, 20), new Vector3(400, 0, 0));
		LayNuligine();
		CameraAt(Vector3.zero);
		MapProLoader.wasLoaded = false;
		var loader = new GameObject("Map").AddComponent<MapProLoader>();
		EngineLoop.Frame();
		GameObject box;
		using (EngineLoop.AssetScope())
			box = new GameObject("Box");
		var links = new GameObject("Links");
		links.SetActive(false);
		links.AddComponent<MapProLinks>().links = new[] { new MapProLinks.Link { GUID = "g1", file = box, name = "Box" } };
		links.SetActive(true);
		EngineLoop.Frames(10);
		var created = System.Array.FindAll(Object.FindObjectsOfType<Transform>(), t => t.name == "Box(Clone)");
		Assert.Single(created);
		Assert.Equal(new Vector3(10, 0, 20), created[0].position);
		Assert.Equal(1, loader.Used_Count);
	}

	static Weather LayWeather(GameObject manager, string name, bool night, Color fog)
	{
		var go = new GameObject(name);
		go.transform.SetParent(manager.transform);
		go.AddComponent<Light>();
		var w = go.AddComponent<Weather>();
		w.IsNight = night;
		w.fogColor = fog;
		w.skyBoxPath = "Skyboxes/Day";
		return w;
	}

	[Fact]
	public void E4_Weather_SwitchingByNameAppliesTheNightPreset()
	{
		var manager = new GameObject("Weather");
		manager.SetActive(false);
		LayWeather(manager, "Main", false, Color.white);
		LayWeather(manager, "Night", true, Color.blue).gameObject.SetActive(false);
		var street = new GameObject("StreetLamp");
		var lamp = street.AddComponent<DistanceViewLight>();
		street.AddComponent<DayNight>().nightLight = lamp;
		manager.AddComponent<WeatherManager>();
		manager.SetActive(true);
		EngineLoop.Frame();
		Assert.Equal(Color.white, RenderSettings.fogColor);
		Assert.True(DayNight.isNowDay);

		WeatherManager.me.MakeCurrentByName("Night");
		EngineLoop.Frame();
		Assert.Equal(Color.blue, RenderSettings.fogColor);
		Assert.False(DayNight.isNowDay);
		Assert.True(lamp.canEnabled);
		Assert.True(AmbienceWeather.isNight);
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
	public void E6_DistanceView_LightsFadeAndParticlesStopWithDistance()
	{
		LayNuligine();
		var lamp = Inactive("Lamp");
		var light = lamp.AddComponent<Light>();
		light.intensity = 2;
		lamp.AddComponent<DistanceViewLight>().dist = 60;
		var smoke = Inactive("Smoke");
		var particles = smoke.AddComponent<ParticleSystem>();
		smoke.AddComponent<DistanceViewParticles>().dist = 60;
		lamp.SetActive(true);
		smoke.SetActive(true);
		CameraAt(new Vector3(0, 0, 10));
		EngineLoop.Frame();
		Assert.True(light.enabled);
		Assert.Equal(2, light.intensity, 3);
		Assert.True(particles.emission.enabled);

		CameraAt(new Vector3(0, 0, 26.25f));
		EngineLoop.Frame();
		Assert.Equal(1, light.intensity, 3);

		CameraAt(new Vector3(0, 0, 100));
		EngineLoop.Frame();
		Assert.False(light.enabled);
		Assert.False(particles.emission.enabled);
	}
}
