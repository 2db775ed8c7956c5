using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from an empty engine and its own saved data, as a fresh start of the player.
public abstract class World : IDisposable
{
	// The exceptions that the game logs during the test.
	protected readonly List<string> errors = new List<string>();

	protected World()
	{
		EngineLoop.Reset();
		EngineLoop.SceneNames.Clear();
		EngineLoop.LayScene = null;
		NetworkTransport.Shutdown();
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Application.persistentDataPath);
		PlayerPrefs.DeleteAll();
		SettingsValues.Render.TrafficDencity.alpha = 0.5f;	// statics of the game's, as at a fresh start (a quality test lowers it,
		Settings.hardLevel = Settings.HardLevel.Normal;		// a settings test may change the difficulty)
		CarSell.alreadyBuy.Clear();		// the cars owned, loaded from the saved data
		MapProLoader.wasLoaded = false;	// the city map not yet read
		Debug.Logged += Keep;
		((System.Collections.IList)typeof(AI_TrafficCreator).GetField("_trafficsToCreate", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();	// the traffic queue, as at a fresh start
		((System.Collections.IList)typeof(Wire).GetField("free_meshses", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();	// no wire meshes pooled by an earlier game (they went with its scene)
		((System.Collections.IDictionary)typeof(ResourceLoading).GetField("itemsMap", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();	// no loads of an earlier game (its ResourceLoading went with its scene)
	}

	void Keep(string text, LogType type)
	{
		if (type == LogType.Exception)
			errors.Add(text);
	}

	public void Dispose()
	{
		Debug.Logged -= Keep;
		EngineLoop.Reset();
		NetworkTransport.Shutdown();
	}

	// The start as the host makes it: scene 0 (FirstScene) opens and loads "Misc", which the host lays; the
	// game then shows its Esc menu. Returns the main object.
	internal static Nuligine Boot()
	{
		HostScenes.Open();
		for (int i = 0; i < 20 && !MenuEsc.me; i++)
			EngineLoop.Frame();
		// the car pool's cars come from their bundles (Bundles.xml), preloaded one a second of the real clock: loaded at once, as asked for
		ControlArray.byType(ControlArray.Type.Car).controls.ForEach(c => c.LoadControl());
		return Nuligine.me;
	}

	// From the menu to the city: Play, then single play; the city streams in and the player appears at home.
	// The loading screen is skipped as the game's debug builds skip it (its fades run on the real clock).
	internal static PlayerControl Play()
	{
		if (!Nuligine.me)
			Boot();
		Loading.DestoryIfExists();
		HostScenes.Click("Play");
		EngineLoop.Frame();
		HostScenes.Click("Single");
		for (int i = 0; i < 300 && !(PlayerControl.curPlyaer && SceneLoaded.isLoad("City")); i++)
			EngineLoop.Frame();
		EngineLoop.Frames(5);
		return PlayerControl.curPlyaer;
	}

	// Presses the game's menu button of that name (as the host's "click" line).
	internal static void Click(string button) => HostScenes.Click(button);

	// On the open weapon wheel (Mouse1 held), the mouse turns to the item of that name and Mouse1 is let go.
	internal static void PickOnWheel(string name)
	{
		var wheel = GameUI.me.weaponeSelect;
		var item = System.Linq.Enumerable.Single(wheel.GetComponentsInChildren<WeaponeSelectItem>(), i => i.name == name);
		var to = item.rect.anchoredPosition.normalized;
		Input.SetAxis("Mouse X", to.x);
		Input.SetAxis("Mouse Y", to.y);
		for (int i = 0; i < 100 && wheel.lastSelectImage != item.NearImg; i++)
			EngineLoop.Frame();
		Input.SetAxis("Mouse X", 0);
		Input.SetAxis("Mouse Y", 0);
		Input.SetKey(KeyCode.Mouse1, false);
		EngineLoop.Frames(3);
	}

	// Frames until the condition holds (at most that many); true if it holds.
	internal static bool Until(System.Func<bool> done, int frames = 300)
	{
		for (int i = 0; i < frames && !done(); i++)
			EngineLoop.Frame();
		return done();
	}

	// Frames until the condition holds, for at most some seconds of the real clock (nTime.Ms: the game's fades and deliveries run on it).
	internal static bool UntilReal(System.Func<bool> done, int ms = 5000)
	{
		var watch = System.Diagnostics.Stopwatch.StartNew();
		while (!done() && watch.ElapsedMilliseconds < ms)
		{
			EngineLoop.Frame();
			System.Threading.Thread.Sleep(1);
		}
		return done();
	}

	// Walks the player (W held) towards a point, the mouse turning the camera to it, until the condition holds.
	internal static bool WalkTo(PlayerControl player, Vector3 to, System.Func<bool> done)
	{
		Input.SetKey(KeyCode.W, true);
		bool ok = Until(() =>
		{
			Vector3 ahead = player.cur_cam_dir * Vector3.forward, way = to - player.body_pos;
			ahead.y = way.y = 0;
			Input.SetAxis("Mouse X", Mathf.Clamp(Vector3.SignedAngle(ahead, way, Vector3.up) * 0.2f, -5, 5));
			return done();
		}, 1000);
		Input.SetAxis("Mouse X", 0);
		Input.SetKey(KeyCode.W, false);
		EngineLoop.Frame();
		return ok;
	}

	// The mouse turns the camera towards the point (yaw and pitch); true once it looks there.
	internal static bool Turn(Vector3 at)
	{
		var cam = Cam.me.unityCam.transform;
		var to = at - cam.position;
		var f = cam.forward;
		float yaw = Vector3.SignedAngle(new Vector3(f.x, 0, f.z), new Vector3(to.x, 0, to.z), Vector3.up);
		float pitch = (float)(Math.Atan2(to.y, new Vector2(to.x, to.z).magnitude) - Math.Asin(f.y)) * Mathf.Rad2Deg;
		Input.SetAxis("Mouse X", Mathf.Clamp(yaw * 0.2f, -1, 1));
		Input.SetAxis("Mouse Y", Mathf.Clamp(pitch * 0.2f, -1, 1));
		return Mathf.Abs(yaw) < 0.2f && Mathf.Abs(pitch) < 0.2f;
	}

	// Aims the gun in hand with the mouse at that point (or that far above it) and, once the aim holds, fires one shot
	// (Mouse0 until the magazine drops).
	internal static void ShootAt(Transform at, float up = 0)
	{
		var gun = PlayerControl.curPlyaer.selectWeapone;
		int mag = gun.bulletsInMagazin, still = 0;
		for (int i = 0; i < 300 && gun.bulletsInMagazin == mag; i++)
		{
			still = Turn(at.position + Vector3.up * up) ? still + 1 : 0;
			Input.SetKey(KeyCode.Mouse0, still > 3);
			EngineLoop.Frame();
		}
		Input.SetKey(KeyCode.Mouse0, false);
		Input.SetAxis("Mouse X", 0);
		Input.SetAxis("Mouse Y", 0);
		EngineLoop.Frames(10);
	}

	// The menu's gun shop (Escape, But_Gun): Take on the gun of that name, as the user reads the list.
	internal static void Take(string gun)
	{
		Hold(KeyCode.Escape, 1);
		Click("But_Gun");
		EngineLoop.Frame();
		var takes = UnityEngine.Object.FindObjectsOfType<MenuPress>().Where(b => b.name == "Take").ToList();
		Click("Take#" + (takes.FindIndex(b => b.GetComponentInParent<GunShop_Item>().car_name.text == gun) + 1));
		EngineLoop.Frame();
	}

	// The gun bought in the gun shop with the user's diamonds (saved from earlier play): in hand, full.
	internal static Weapone Buy(string gun)
	{
		var info = Nuligine.me.weapones.humanWeapones.Single(w => w.name == gun);
		Diamonds.Add(info.cost, "test");
		Take(gun);
		Assert.Equal(info.type, PlayerControl.curPlyaer.selectWeapone.type);
		return PlayerControl.curPlyaer.selectWeapone;
	}

	// Holds a key down for some frames, then lets it go (as the host's "key" lines).
	internal static void Hold(KeyCode key, int frames)
	{
		Input.SetKey(key, true);
		EngineLoop.Frames(frames);
		Input.SetKey(key, false);
		EngineLoop.Frame();
	}
}
