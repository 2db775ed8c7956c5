// Online play within one process (the UNet stand-in is in-process: a game server and the clients of this process meet by
// port; two game processes do not): a player's game joins the server of this process as another process's client
// would (ready, add player), and a joined player's game sends a chat line.
using System;
using UnityEngine;
using UnityEngine.Networking;

static class Online
{
	// A player's game with that nickname joins the game server of this process; a new game has no private ID saved yet
	// (the server gives it one), else it comes back with the one saved.
	internal static NetworkClient Join(string nik, bool newGame = false)
	{
		PlayerPrefs.SetString("OnlineNikName", nik);
		if (newGame)
			PlayerPrefs.DeleteKey(NetConnect.private_id);
		var client = new NetworkClient();
		client.RegisterHandler(MsgType.Connect, m => { ClientScene.Ready(m.conn); ClientScene.AddPlayer(m.conn, 0); });
		client.RegisterHandler(Smooth.MsgType.SmoothSyncFromServerToNonOwners, Smooth.SmoothSync.HandleSyncFromServerToNonOwners);
		client.Connect("127.0.0.1", NetManager.me.networkPort);
		return client;
	}

	// The joined player of that index sends a chat line (its Command, from its game).
	internal static void Say(int index, string text)
	{
		var net = NetManager.netControlsByIndex[index];
		if (net)
			net.Cmd_AddMessage(text);
		else
			Console.WriteLine("host: no player " + index);
	}

	// The players on the server of this process (name, life and place) and the chat: its lines and its input line.
	internal static void Print()
	{
		for (int i = 0; i < NetManager.curCount; i++)
		{
			var net = NetManager.netControlsByIndex[i];
			var player = net ? net.input.currentPlayer : null;
			Console.WriteLine("host: online player " + i + " " + (net ? net.nikName : "none") + (player ? " at " + player.body_pos + ", live " + player.live : ""));
		}
		if (!NetChat.me)
			return;
		foreach (var item in NetChat.me.GetComponentsInChildren<NetUI_ChatItem>())
			Console.WriteLine("host: chat " + item.msg.nikName + ": " + item.msg.message);
		Console.WriteLine("host: chat input " + (NetChat.nowTyping ? "open" : "closed"));
	}
}
