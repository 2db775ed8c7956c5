using System;
using System.Collections.Generic;
using System.IO;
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
		// Hooked before Fresh so that exceptions thrown during the reset are kept too.
		Debug.Logged += Keep;
		Fresh();
	}

	// An empty engine and new saved data, as the player's fresh start of the game (a test may start again with it).
	protected static void Fresh()
	{
		EngineLoop.Reset();
		EngineLoop.SceneNames.Clear();
		EngineLoop.LayScene = null;
		NetworkTransport.Shutdown();
		// A new folder for each test, so no test reads another test's saved files.
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Application.persistentDataPath);
		PlayerPrefs.DeleteAll();
		SettingsValues.Render.TrafficDencity.alpha = 0.5f;	// statics of the game's, as at a fresh start (a quality test lowers it,
		Settings.hardLevel = Settings.HardLevel.Normal;		// a settings test may change the difficulty)
		CarSell.alreadyBuy.Clear();		// the cars owned, loaded from the saved data
		MapProLoader.wasLoaded = false;	// the city map not yet read
		WeaponMine.mines.Clear();		// no mines of an earlier game (they went with its scene; Create reuses one from the list)
		((System.Collections.IList)typeof(AI_TrafficCreator).GetField("_trafficsToCreate", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();	// the traffic queue, as at a fresh start
		((System.Collections.IList)typeof(Wire).GetField("free_meshses", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();	// no wire meshes pooled by an earlier game (they went with its scene)
		typeof(Fight_AnimInfo).GetField("_infos", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);	// no blows used in an earlier game (their times are of its clock, which went back to 0)
		((System.Collections.IDictionary)typeof(ResourceLoading).GetField("itemsMap", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();	// no loads of an earlier game (its ResourceLoading went with its scene)
	}

	void Keep(string text, LogType type)
	{
		if (type == LogType.Exception)
			errors.Add(text);
	}

	public void Dispose()
	{
		// Unhooked here so that exceptions from later tests are not added to this instance's list.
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
		// Boot is skipped if a test already booted.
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
		// Single throws if no item, or more than one, has that name.
		var item = System.Linq.Enumerable.Single(wheel.GetComponentsInChildren<WeaponeSelectItem>(), i => i.name == name);
		// Unit direction from the wheel's centre to the item. It is zero for an item at the
		// centre.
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
		// The condition is checked once more after the loop, so the result is the state after the
		// last frame, even when the frame limit ended the loop.
		return done();
	}

	// Frames until the condition holds, for at most some seconds of the real clock (nTime.Ms: the game's fades and deliveries run on it).
	internal static bool UntilReal(System.Func<bool> done, int ms = 5000)
	{
		var watch = System.Diagnostics.Stopwatch.StartNew();
		while (!done() && watch.ElapsedMilliseconds < ms)
		{
			EngineLoop.Frame();
			// The pause lets the real clock move on between frames, so the timers on nTime.Ms
			// advance within the time limit.
			System.Threading.Thread.Sleep(1);
		}
		// Checked again for the same reason: the time limit may have ended the loop.
		return done();
	}

	// Walks the player (W held) towards a point, the mouse turning the camera to it, until the condition holds.
	internal static bool WalkTo(PlayerControl player, Vector3 to, System.Func<bool> done)
	{
		Input.SetKey(KeyCode.W, true);
		bool ok = Until(() =>
		{
			Vector3 ahead = player.cur_cam_dir * Vector3.forward, way = to - player.body_pos;
			// Only the horizontal turn counts. The height difference is dropped, so SignedAngle
			// around up gives the yaw alone.
			ahead.y = way.y = 0;
			// The turn is a fifth of the angle, capped at 5. For example, 30° gives 6, which is
			// capped to 5, and -10° gives -2.
			Input.SetAxis("Mouse X", Mathf.Clamp(Vector3.SignedAngle(ahead, way, Vector3.up) * 0.2f, -5, 5));
			return done();
		}, 1000);
		Input.SetAxis("Mouse X", 0);
		Input.SetKey(KeyCode.W, false);
		EngineLoop.Frame();
		return ok;
	}

	// Holds a key down for some frames, then lets it go (as the host's "key" lines).
	internal static void Hold(KeyCode key, int frames)
	{
		Input.SetKey(key, true);
		EngineLoop.Frames(frames);
		Input.SetKey(key, false);
		// One frame after the release, so the key-up is seen.
		EngineLoop.Frame();
	}
}
