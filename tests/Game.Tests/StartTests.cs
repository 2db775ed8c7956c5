using System.Linq;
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
		// The game clock counts milliseconds: a Time.time of 1.5 s reads 1500.
		Assert.Equal(Time.time * 1000, nTime.GameThisFrame);
		Assert.True(MenuEsc.me);

		var player = Play();
		Assert.True(player);
		Assert.False(MenuEsc.me);
		Assert.Equal(City.home.x, player.body_pos.x, 1);
		Assert.Equal(0, player.body_pos.y, 1);

		Vector3 from = player.body_pos;
		// 50 frames of W must carry the player more than 3 m along +z while he stays on the
		// ground.
		Hold(KeyCode.W, 50);
		Assert.True(player.body_pos.z > from.z + 3);
		Assert.Equal(0, player.body_pos.y, 1);
	}

	// S3: the game clock stops while the weapon wheel is held open (Mouse1) and while the menu is open (Escape), and
	// goes on when they close.
	[Fact]
	public void S3_GameClock_PausesWhileTheWeaponWheelOrTheMenuIsOpen_AndResumes()
	{
		Play();
		Assert.Equal(1f, Time.timeScale);

		Input.SetKey(KeyCode.Mouse1, true);
		// The wheel stops the clock over a few frames; 50 bound the wait.
		for (int i = 0; i < 50 && Time.timeScale > 0; i++)
			EngineLoop.Frame();
		Assert.True(WeaponeSelect.isStartSelect);
		float stopped = Time.time;
		EngineLoop.Frames(5);
		// With timeScale at 0, five frames leave Time.time where it was.
		Assert.Equal(stopped, Time.time);
		Input.SetKey(KeyCode.Mouse1, false);
		EngineLoop.Frames(2);
		Assert.Equal(1f, Time.timeScale);
		Assert.True(Time.time > stopped);

		Hold(KeyCode.Escape, 1);
		Assert.True(MenuEsc.me);
		Assert.Equal(0f, Time.timeScale);
		Hold(KeyCode.Escape, 1);
		Assert.False(MenuEsc.me);
		Assert.Equal(1f, Time.timeScale);
	}

	// The loading screen's fades (1.2 s each) and its wait (3 s) run on the real clock (nTime.Ms): frames at the
	// player's pace, 50 a second, as the host runs them.
	static bool FramesUntil(System.Func<bool> done, int max = 750)
	{
		var clock = System.Diagnostics.Stopwatch.StartNew();
		for (int i = 0; i < max && !done(); i++)
		{
			EngineLoop.Frame();
			// Frame i is held until 20 * (i + 1) ms of the real clock. A slow frame sleeps 0 and
			// the next ones catch up, so 750 frames cover about 15 s.
			System.Threading.Thread.Sleep((int)System.Math.Max(0, 20 * (i + 1) - clock.ElapsedMilliseconds));
		}
		return done();
	}

	[Fact]
	public void S2_SceneStreaming_TheCityLoadsBehindTheLoadingScreen_WhichGoesWhenAllIsIn()
	{
		Boot();
		var loading = Loading.me;
		EngineLoop.Frames(20);
		Assert.False(SceneLoaded.isLoad("City"));
		// The loading screen's first child stays hidden until Single is pressed.
		Assert.False(loading.transform.GetChild(0).gameObject.activeSelf);

		Click("Play");
		EngineLoop.Frame();
		Click("Single");
		FramesUntil(() => loading.over.gameObject.activeSelf);
		Assert.True(loading.transform.GetChild(0).gameObject.activeSelf);
		Assert.True(loading.over.gameObject.activeSelf);
		// The cover is up before the city is in: the city streams in behind it.
		Assert.False(SceneLoaded.isLoad("City"));

		Assert.True(FramesUntil(() => SceneLoaded.isLoad("City")));
		Assert.True(loading);
		Assert.True(loading.canLoadScenes);
		Assert.False(MenuEsc.me);
		Assert.True(loading.img.gameObject.activeSelf);

		// The loading screen removes itself once all is in, and a destroyed Unity object tests
		// false.
		Assert.True(FramesUntil(() => !loading));
		Assert.False(Loading.me);
		Assert.False(SpawnPos.camNearOfPlayerHome.gameObject.activeSelf);
		Assert.Equal(1f, Time.timeScale);
	}

	// S2: the menu's purchase window loads the picture of the car it sells and frees it when it closes, its only
	// holder; in the phone's car shop the list and the car's page also hold it, so the window's close keeps it.
	[Fact]
	public void S2_ResourceLoading_SharesOneLoadAmongItsHolders_AndFreesItWhenTheLastLetsGo()
	{
		Boot();
		var loader = Object.FindObjectOfType<ResourceLoading>();
		bool Loaded() => loader.items.Any(i => i.name == "CarIcons/Sedan");
		Click("But_Car");
		Click("BuyCar");
		EngineLoop.Frames(2);
		Assert.True(Loaded());
		Click("Close");
		// The icon is freed within a few frames of the close, not at once.
		for (int i = 0; i < 10 && Loaded(); i++)
			EngineLoop.Frame();
		Assert.False(Loaded());

		Click("Back");
		Play();
		Hold(KeyCode.Tab, 1);
		Click("CarShop");
		Click("CarsAll");
		EngineLoop.Frame();
		Click("CarItem(Clone)");
		Click("BuyInPhone");
		EngineLoop.Frames(2);
		Assert.True(Object.FindObjectOfType<MenuBuy>());
		Click("Close");
		EngineLoop.Frames(10);
		// The list and the car's page still hold the icon, so the window's close leaves it loaded.
		Assert.True(Loaded());
	}

	// The project's code calls no CachSounds: its user is a caller with no input (here with the menu's click sound).
	[Fact]
	public void S2_CachSounds_ReusesAnEffectOnlyAfterItsPlayFrames()
	{
		Boot();
		var shot = Mis_Data.me.mis_sound.ButtonClickSound;
		CachSounds.me.PlayAll(new Vector3(1, 0, 0), Quaternion.identity, shot);
		CachSounds.me.PlayAll(new Vector3(2, 0, 0), Quaternion.identity, shot);
		var made = CachSounds.me.GetComponentsInChildren<AudioSource>();
		// Both plays run at once, so the second one needs a second AudioSource.
		Assert.Equal(2, made.Length);
		Assert.All(made, s => Assert.True(s.isPlaying));

		EngineLoop.Frames(6);
		CachSounds.me.PlayAll(new Vector3(3, 0, 0), Quaternion.identity, shot);
		// After 6 frames the first effect's play frames are over. The third play reuses it (moved
		// to x = 3), and the count stays 2.
		Assert.Equal(2, CachSounds.me.GetComponentsInChildren<AudioSource>().Length);
		Assert.Equal(3, made[0].transform.position.x);
	}

	// S2: the dog by home (scene "Sound") barks every 3 to 6 s of game time; at night (the menu's TimeWeather) it
	// keeps quiet, by day it is there again.
	[Fact]
	public void S2_TimeSound_PlaysAtItsPace_AndKeepsQuietAtNight()
	{
		Play();
		var bark = Object.FindObjectOfType<TimeSound>().SoundSource;	// the dog by home
		Assert.True(Until(() => bark.isPlaying, 400));
		float first = Time.time;
		Assert.True(Until(() => !bark.isPlaying, 400) && Until(() => bark.isPlaying, 400));
		// Between two starts of the bark lie 3 to 6 s of game time; 6.1 leaves a frame's slack.
		Assert.InRange(Time.time - first, 3f, 6.1f);

		Weather("Night");
		Assert.True(Until(() => !bark.gameObject.activeSelf, 400));
		Assert.False(bark.isPlaying);
		Weather("Main");
		Assert.True(Until(() => bark.gameObject.activeSelf, 400));
	}

	// The Esc menu's time and weather choice: its first press selects it, each next one steps to the next preset.
	static void Weather(string name)
	{
		Hold(KeyCode.Escape, 1);
		// At most 5 presses, enough to reach any preset from the first.
		for (int i = 0; i < 5 && WeatherManager.me.cur.name != name; i++)
			Click("TimeWeather");
		Hold(KeyCode.Escape, 1);
	}
}
