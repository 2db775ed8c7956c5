// The scenes of the player: the project ships no scene files, so the host lays each scene's root
// objects, the way the Unity player would load them from scene data, then wakes them (Awake, OnEnable).
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

static class HostScenes
{
	// The build's scenes: the first scene, the main scene, the city's streamed parts and the ambient sounds.
	internal static readonly string[] Names = new[] { "First", "Misc" }.Concat(City.Parts).Append(Sounds.Scene).ToArray();

	// The player starts: the build's scenes and physics settings are known, the host lays each scene that the code
	// loads, and scene 0 opens.
	internal static void Open()
	{
		EngineLoop.SceneNames.Clear();
		EngineLoop.SceneNames.AddRange(Names);
		EngineLoop.LayScene = Lay;
		int near = LayerMask.NameToLayer("Triggers");	// the project's layer collision matrix: the controls' near boxes
		for (int layer = 0; layer < 32; layer++)		// (ControlTriggers) meet only each other
			Physics.IgnoreLayerCollision(near, layer, layer != near);
		LayFirst();
	}

	// Scene 0: an object carrying FirstScene and its OBB failure panel.
	internal static void LayFirst()
	{
		var root = Kit.Obj("FirstScene");
		var obbFail = Kit.Child(root, "ObbFail", false);
		Kit.Add<FirstScene>(root, f => f.obbFail = obbFail);
		Wake(SceneManager.GetActiveScene());
	}

	internal static bool Lay(string scene)
	{
		if (scene == "Misc")
			Misc.Lay();
		else if (City.Parts.Contains(scene))
			City.Lay(scene);
		else if (scene == Sounds.Scene)
			Sounds.Lay();
		else
			return false;
		Wake(SceneManager.GetSceneByName(scene));
		return true;
	}

	// The laid roots wake in the order they were laid.
	static void Wake(Scene scene)
	{
		foreach (var go in scene.GetRootGameObjects())
			if (!go.activeSelf)
				go.SetActive(true);
	}

	// Presses the game's menu button of that name, as a click on it would ("Take#3": the third of that name).
	internal static void Click(string name)
	{
		int n = name.Contains('#') ? int.Parse(name.Substring(name.IndexOf('#') + 1)) : 1;
		name = name.Split('#')[0];
		var button = UnityEngine.Object.FindObjectsOfType<MenuPress>().Where(b => b.name == name).Skip(n - 1).FirstOrDefault();
		if (button)
		{
			try { button.MakeActive(true); }
			catch (Exception e) { Debug.LogException(e is System.Reflection.TargetInvocationException ? e.InnerException : e); }	// as the player loop logs a UI callback's exception
		}
		else
			Console.WriteLine("host: no menu button " + name);
	}

	internal static void Print()
	{
		foreach (var scene in SceneManager.GetAllScenes())
		{
			Console.WriteLine("host: scene " + scene.name + (scene.name == SceneManager.GetActiveScene().name ? " (active)" : ""));
			foreach (var go in scene.GetRootGameObjects())
				Console.WriteLine("host:   " + go.name + (go.activeSelf ? "" : " (inactive)") + " [" + string.Join(", ", go.GetComponents<Component>().Select(c => c.GetType().Name)) + "]");
		}
		var player = PlayerControl.curPlyaer;
		Console.WriteLine("host: player " + (player ? player.name + " at " + player.body_pos + ", live " + player.live : "none")
			+ (MenuEsc.me ? ", menu open" + (MenuTopPanel.me && MenuTopPanel.me.cur ? " at " + MenuTopPanel.me.cur.name : "") : "")
			+ ", time scale " + Time.timeScale + ", coins " + Money.Count + ", diamonds " + Diamonds.Count
			+ (WeatherManager.me ? ", weather " + WeatherManager.me.cur.name + (DayNight.isNowDay ? " (day)" : " (night)") : "")
			+ (MiniMap_Icon.globalUserPoint && MiniMap_Icon.globalUserPoint.enabled ? ", map point at " + MiniMap_Icon.globalUserPoint.transform.position : ""));
	}
}
