using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The start (jobs S1-S3): from the first scene to the player walking in the city, the city streaming in behind the
// loading screen, and the game clock's pause.
public class StartTests : World
{
	[Fact]
	public void S1_Boot_ReachesMisc_AndNuligineDrivesThePlayerWalkingInTheCity()
	{
		var main = Boot();
		Assert.Equal("Misc", SceneManager.GetActiveScene().name);
		Assert.True(main);
		Assert.Equal(Time.time * 1000, nTime.GameThisFrame);
		Assert.True(MenuEsc.me);

		var player = Play();
		Assert.True(player);
		Assert.False(MenuEsc.me);
		Assert.Equal(City.home.x, player.body_pos.x, 1);
		Assert.Equal(0, player.body_pos.y, 1);

		Vector3 from = player.body_pos;
		Hold(KeyCode.W, 50);
		Assert.True(player.body_pos.z > from.z + 3);
		Assert.Equal(0, player.body_pos.y, 1);
	}

	[Fact]
	public void S3_GameClock_PausesWhileNuligineIsPausedOrTheMenuIsOpen_AndResumes()
	{
		var main = Boot();
		Play();
		Assert.Equal(1f, Time.timeScale);

		main.isPaused = true;
		EngineLoop.Frame();
		Assert.Equal(0f, Time.timeScale);
		float stopped = Time.time;
		EngineLoop.Frames(5);
		Assert.Equal(stopped, Time.time);

		main.isPaused = false;
		EngineLoop.Frame();
		Assert.Equal(1f, Time.timeScale);

		Hold(KeyCode.Escape, 1);
		Assert.True(MenuEsc.me);
		Assert.Equal(0f, Time.timeScale);
		Hold(KeyCode.Escape, 1);
		Assert.False(MenuEsc.me);
		Assert.Equal(1f, Time.timeScale);
	}

	// The loading screen's fades and waits run on the real clock (nTime.Ms): here that clock moves on 100 ms with
	// each frame (a slow device's pace), so its 1.2 s fades and 3 s wait pass in a few dozen frames.
	static void Frames(int n)
	{
		var start = typeof(nTime).GetField("initMs", BindingFlags.Static | BindingFlags.NonPublic);
		for (int i = 0; i < n; i++)
		{
			start.SetValue(null, (long)start.GetValue(null) - 100 * 10000);
			EngineLoop.Frame();
		}
	}

	static bool FramesUntil(System.Func<bool> done, int max = 500)
	{
		for (int i = 0; i < max && !done(); i++)
			Frames(1);
		return done();
	}

	[Fact]
	public void S2_SceneStreaming_TheCityLoadsBehindTheLoadingScreen_WhichGoesWhenAllIsIn()
	{
		Boot();
		var loading = Loading.me;
		EngineLoop.Frames(20);
		Assert.False(SceneLoaded.isLoad("City"));
		Assert.False(loading.transform.GetChild(0).gameObject.activeSelf);

		Click("Play");
		EngineLoop.Frame();
		Click("Single");
		Frames(1);
		Assert.True(loading.transform.GetChild(0).gameObject.activeSelf);
		Assert.True(loading.over.gameObject.activeSelf);
		Assert.False(SceneLoaded.isLoad("City"));

		Assert.True(FramesUntil(() => SceneLoaded.isLoad("City")));
		Assert.True(loading);
		Assert.True(loading.canLoadScenes);
		Assert.False(MenuEsc.me);
		Assert.True(loading.img.gameObject.activeSelf);

		Assert.True(FramesUntil(() => !loading));
		Assert.False(Loading.me);
		Assert.False(SpawnPos.camNearOfPlayerHome.gameObject.activeSelf);
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void S2_Scenes_StreamInOnlyWhenTheCameraIsInsideTheirBounds()
	{
		Boot();
		Loading.DestoryIfExists();
		var city = Object.FindObjectsOfType<Scenes>().Single(s => s.sceneName == "City");
		city.bounds = new Bounds(hCamera.firstCamPos + new Vector3(500, 0, 0), Vector3.one * 200);
		EngineLoop.Frames(10);
		Assert.False(city.isLoaded);
		Assert.False(SceneLoaded.isLoad("City"));

		city.bounds = new Bounds(hCamera.firstCamPos + new Vector3(50, 0, 0), Vector3.one * 200);
		EngineLoop.Frames(10);
		Assert.True(city.isLoaded);
		Assert.True(SceneLoaded.isLoad("City"));
	}

	// A menu icon that shows a picture from Resources, as the shops' items do.
	static LoadTextureFromResource Icon(string texture)
	{
		var go = new GameObject("Icon");
		go.AddComponent<RawImage>();
		var icon = go.AddComponent<LoadTextureFromResource>();
		icon.loadTextureName = texture;
		return icon;
	}

	[Fact]
	public void S2_ResourceLoading_SharesOneLoadAmongItsHolders_AndFreesItWhenTheLastLetsGo()
	{
		Boot();
		var loader = Object.FindObjectOfType<ResourceLoading>();
		var a = Icon("StartTests/Sedan");
		var b = Icon("StartTests/Sedan");
		EngineLoop.Frames(2);
		Assert.Equal(new[] { "StartTests/Sedan" }, loader.items.Select(i => i.name));

		a.SetTextureName("StartTests/Police");
		EngineLoop.Frames(3);
		Assert.Equal(new[] { "StartTests/Sedan", "StartTests/Police" }, loader.items.Select(i => i.name));

		Object.Destroy(b.gameObject);
		EngineLoop.Frames(3);
		Assert.Equal(new[] { "StartTests/Police" }, loader.items.Select(i => i.name));
		ResourceLoading.GetItem("StartTests/Sedan").Load();
		Assert.Equal(new[] { "StartTests/Police", "StartTests/Sedan" }, loader.items.Select(i => i.name));
	}

	[Fact]
	public void S2_CachSounds_ReusesAnEffectOnlyAfterItsPlayFrames()
	{
		Boot();
		var shot = Kit.Prefab("Shot", go => go.AddComponent<AudioSource>().clip = AudioClip.Create("Shot", 4410, 1, 44100, false));
		CachSounds.me.PlayAll(new Vector3(1, 0, 0), Quaternion.identity, shot);
		CachSounds.me.PlayAll(new Vector3(2, 0, 0), Quaternion.identity, shot);
		var made = CachSounds.me.GetComponentsInChildren<AudioSource>();
		Assert.Equal(2, made.Length);
		Assert.All(made, s => Assert.True(s.isPlaying));

		EngineLoop.Frames(6);
		CachSounds.me.PlayAll(new Vector3(3, 0, 0), Quaternion.identity, shot);
		Assert.Equal(2, CachSounds.me.GetComponentsInChildren<AudioSource>().Length);
		Assert.Equal(3, made[0].transform.position.x);
	}

	[Fact]
	public void S2_TimeSound_PlaysAtItsPace_AndKeepsQuietAtNight()
	{
		Play();
		var go = new GameObject("Birds");
		go.SetActive(false);
		var sound = new GameObject("Sound");
		sound.transform.SetParent(go.transform);
		var source = sound.AddComponent<AudioSource>();
		source.playOnAwake = false;
		source.clip = AudioClip.Create("Birds", 44100, 1, 44100, false);
		var birds = go.AddComponent<TimeSound>();
		birds.minMaxTime = new Vector2(200, 200);
		birds.SoundSource = source;
		birds.GameObjectSound = sound;
		go.SetActive(true);
		EngineLoop.Frames(5);
		Assert.False(source.isPlaying);
		EngineLoop.Frames(10);
		Assert.True(source.isPlaying);

		var night = new GameObject("Night");
		night.AddComponent<Light>();
		var weather = night.AddComponent<Weather>();
		weather.IsNight = true;
		weather.skyBoxPath = "Skyboxes/Day";
		weather.MakeCurrent();
		EngineLoop.Frames(25);
		Assert.False(sound.activeSelf);
		Assert.False(source.isPlaying);

		WeatherManager.me.MakeCurrentByName("Main");
		EngineLoop.Frames(15);
		Assert.True(sound.activeSelf);
		Assert.True(source.isPlaying);
	}
}
