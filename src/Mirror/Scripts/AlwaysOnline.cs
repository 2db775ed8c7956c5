using System;
using UnityEngine;

// Online settings shared by the client, the game servers and the backend, read once from Resources/AlwaysOnline:
// onlineVersion - the online protocol version (the client sees and joins only servers of its own version, the backend keeps
// a server list per version: RemoteSettings "servers_list_v<version>"), defServer - the game servers used when RemoteSettings
// has no list ("ip:port,port+ip:port"), isTimeScaleZero - an always-online build: its single mode world stands still
// (nTime.UpTimeScale pauses it; online play is never paused).
public static class AlwaysOnline
{
	[Serializable]
	class Data
	{
		public int onlineVersion;
		public string defServer;
		public bool isTimeScaleZero;
	}

	internal static int onlineVersion;
	internal static string defServer = "";
	static bool timeScaleZero;
	static bool wasRead;

	internal static bool isTimeScaleZero { get { Read(); return timeScaleZero; } }

	internal static void Read()
	{
		if (wasRead)
			return;
		wasRead = true;

		TextAsset txt = Resources.Load<TextAsset>("AlwaysOnline");
		if (txt == null)
		{
			Debug.LogError("AlwaysOnline: not found Resources/AlwaysOnline");
			return;
		}

		Data data = JsonUtility.FromJson<Data>(txt.text);
		onlineVersion = data.onlineVersion;
		defServer = data.defServer ?? "";
		timeScaleZero = data.isTimeScaleZero;
	}
}
