/*
 * Registers this component as the static instance when it wakes. It then hands each serialized
 * link's asset to the MapProObjInfo stored under the same GUID in the loader's map, so that info
 * counts as loaded without a Resources or bundle request. Unmatched GUIDs produce warnings only at
 * Medium logging or above, with at most 20 per Awake.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MapProLinks : MonoBehaviour
{
	[Serializable]
	public class Link
	{
		public string name;

		public UnityEngine.Object file;

		public string GUID;
	}

	public static MapProLinks me;

	public Link[] links = new Link[0];

	private void Awake()
	{
		me = this;
		Debug.Log("MapProLinks loaded, files: " + links.Length);
		// MapProLoader.me must already hold its MapPro when this runs, because its objInfos
		// dictionary is read directly.
		IDictionary<string, MapProObjInfo> objInfos = MapProLoader.me.mapPro.objInfos;
		int num = 0;
		Link[] array = links;
		foreach (Link link in array)
		{
			MapProObjInfo value;
			if (objInfos.TryGetValue(link.GUID, out value))
			{
				value.SetLoadedObject(link.file);
			}
			else if (MapPro.loggerLevel >= mLogger.Level.Medium && num < 20)
			{
				num++;
				Debug.LogWarning("MapProLinks fail to find obj by guid in MapPro.ObjInfos, file: " + link.file.name);
			}
		}
	}
}
