// The scenes of the player: the project ships no scene files, so the host lays each scene's root
// objects, the way the Unity player would load them from scene data (scripts named by type).
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Scenes
{
	internal static readonly string[] Names = { "First", "Misc" };

	static Type Script(string name)
	{
		return Type.GetType(name + ", Assembly-CSharp", true);
	}

	static Component Add(GameObject go, string script)
	{
		return go.AddComponent(Script(script));
	}

	static void Set(Component c, string field, object value)
	{
		c.GetType().GetField(field).SetValue(c, value);
	}

	// Scene 0: an object carrying FirstScene and its OBB failure panel.
	internal static void LayFirst()
	{
		var root = new GameObject("FirstScene");
		var obbFail = new GameObject("ObbFail");
		obbFail.transform.SetParent(root.transform);
		root.SetActive(false);
		Set(Add(root, "FirstScene"), "obbFail", obbFail);
		root.SetActive(true);
	}

	internal static bool Lay(string scene)
	{
		return false;
	}

	internal static void Click(string name)
	{
		Console.WriteLine("host: no clickable object " + name);
	}

	internal static void Print()
	{
		var scene = SceneManager.GetActiveScene();
		Console.WriteLine("host: scene " + scene.name);
		foreach (var go in scene.GetRootGameObjects())
			Console.WriteLine("host:   " + go.name + (go.activeSelf ? "" : " (inactive)"));
	}
}
