// The host's inspector edit (input line "set"): switches an object of the loaded scenes on or off, or sets a field of
// one of its components, as a developer does in the editor's inspector (the test tools' switches).
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Inspector
{
	// "set <root/child path> active <true|false>" or "set <root/child path> <Component>.<field> <value>".
	internal static void Set(string path, string member, string value)
	{
		// Only the first path segment names a root. It is matched against the root objects of
		// every loaded scene, and the first match wins.
		string root = path.Split('/')[0];
		var go = SceneManager.GetAllScenes().SelectMany(s => s.GetRootGameObjects()).FirstOrDefault(g => g.name == root);
		// A bare root name resolves to the root itself. Otherwise the rest is found under it, e.g.
		// "Car/Body/Wheel" looks up "Body/Wheel".
		var tr = go && path.Length > root.Length ? go.transform.Find(path.Substring(root.Length + 1)) : go ? go.transform : null;
		if (!tr)
		{
			Console.WriteLine("host: no object " + path);
			return;
		}
		if (member == "active")
		{
			tr.gameObject.SetActive(bool.Parse(value));
			return;
		}
		var names = member.Split('.');
		var c = names.Length == 2 ? tr.GetComponents<Component>().FirstOrDefault(x => x.GetType().Name == names[0]) : null;
		var f = c ? c.GetType().GetField(names[1], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) : null;
		if (f == null)
			Console.WriteLine("host: no field " + member + " on " + path);
		else
			f.SetValue(c, f.FieldType.IsEnum ? Enum.Parse(f.FieldType, value) : Convert.ChangeType(value, f.FieldType, System.Globalization.CultureInfo.InvariantCulture));
	}
}
