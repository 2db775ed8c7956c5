using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The resource file of a car or character ("Cars/name", "Characters/name" in Resources): a prefab whose LinkResource children hold
/// its meshes and materials by GUID. One file per name, shared: LoadFile adds a user, Unload takes one away and
/// RemoveUnusedResources frees the files nobody uses.
/// </summary>
public class LinkResourceFile
{
	static Dictionary<string, LinkResourceFile> files = new Dictionary<string, LinkResourceFile>();

	string path;
	int refCount;
	GameObject root;
	LinkResource[] links = new LinkResource[0];

	internal static void LoadFile(string path, Action<LinkResourceFile> loaded)
	{
		LinkResourceFile file;
		// A missing prefab is still cached, so the error is logged once per path and the file has
		// no links.
		if (!files.TryGetValue(path, out file))
		{
			file = new LinkResourceFile();
			file.path = path;
			file.root = Resources.Load<GameObject>(path);
			if (file.root)
				file.links = file.root.GetComponentsInChildren<LinkResource>(true);
			else
				Debug.LogError("LinkResourceFile not found: " + path);
			files.Add(path, file);
		}
		// Each LoadFile must be matched by one Unload. The callback below runs before LoadFile
		// returns.
		file.refCount++;
		loaded?.Invoke(file);
	}

	internal static void Unload(string path)
	{
		LinkResourceFile file;
		// Unknown paths and counts already at zero are ignored, so the count never goes negative.
		if (files.TryGetValue(path, out file) && file.refCount > 0)
			file.refCount--;
	}

	internal static void RemoveUnusedResources()
	{
		// Collected first because removing from files while iterating its values throws.
		var unused = new List<LinkResourceFile>();
		foreach (var file in files.Values)
		{
			if (file.refCount <= 0)
				unused.Add(file);
		}
		foreach (var file in unused)
		{
			files.Remove(file.path);
			foreach (var link in file.links)
				CarDamageMesh.CachedVertexes.ClearVBForMesh(link);
			if (file.root)
			{
				file.root = null;
				file.links = new LinkResource[0];
			}
		}
	}

	internal LinkResource GetMesh(string guid, string meshName)
	{
		for (int i = 0; i < links.Length; i++)
		{
			var link = links[i];
			// An empty meshName matches any name. Links without mf are skipped.
			if (link.guid == guid && link.mf && (string.IsNullOrEmpty(meshName) || link.name == meshName))
				return link;
		}
		return null;
	}

	internal T GetResource<T>(string guid) where T : UnityEngine.Object
	{
		for (int i = 0; i < links.Length; i++)
		{
			var res = links[i].resource as T;
			if (res && links[i].guid == guid)
				return res;
		}
		return null;
	}
}
