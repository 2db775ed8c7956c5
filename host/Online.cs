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

	// The joined player of that index presses Accept in the lobby of the event open (Net_BaseEventLobbiUI.PressClientAcpect,
	// from its game), or, in its race, reaches the finish (its game sends its finish time, NetRace.PlayerFinished_CallBack).
	internal static void Event(int index, bool finish)
	{
		try
		{
			var net = NetManager.netControlsByIndex[index];
			var ev = Net_BaseEvent.instances.Find(e => e.state == Net_BaseEvent.CurState.Lobbi);
			if (!net)
				Console.WriteLine("host: no player " + index);
			else if (finish && net.curEvent is NetRace && net.curEvent.state == Net_BaseEvent.CurState.Race)
				net.baseLobby_cmds.Cmd_Finish(net.curEvent.gameObject, NetworkTime.ServerTime);
			else if (!finish && ev)
				net.baseLobby_cmds.Cmd_AddMeToEvent(ev.gameObject, "");
			else
				Console.WriteLine("host: " + net.nikName + (finish ? " is in no race running" : ": no lobby open"));
		}
		catch (Exception e) { Debug.LogException(e); }	// as the server logs a Command's exception
	}

	// The players on the server of this process (name, place and life, the event each is in: its state and the racer's place),
	// the players list's rows if it is open, and the chat: its lines and its input line.
	internal static void Print()
	{
		for (int i = 0; i < NetManager.curCount; i++)
		{
			var net = NetManager.netControlsByIndex[i];
			var player = net ? net.input.currentPlayer : null;
			var ev = net ? Net_BaseEvent.instances.Find(e => e.GetPlayerByInput(net) != null) : null;
			var racer = ev ? ev.GetPlayerByInput(net) as NetRace.Racer : null;
			Console.WriteLine("host: online player " + i + " " + (net ? net.nikName : "none") + (player ? " at " + player.body_pos + ", live " + player.live : "")
				+ (ev ? ", " + ev.tipName + " #" + ev.index + " " + ev.state : "") + (racer != null && racer.positionIndex >= 0 ? ", place " + (racer.positionIndex + 1) : ""));
		}
		if (NetUI_PlayersList.me)
			foreach (var row in NetUI_PlayersList.me.GetComponentsInChildren<NetUI_PlayerListItem>())
				Console.WriteLine("host: players list " + row.index.text + " " + row.nikName.text + ", ping " + row.ping.text + (row.whereEvent.text != "" ? ", " + row.whereEvent.text : ""));
		if (!NetChat.me)
			return;
		foreach (var item in NetChat.me.GetComponentsInChildren<NetUI_ChatItem>())
			Console.WriteLine("host: chat " + item.msg.nikName + ": " + item.msg.message);
		Console.WriteLine("host: chat input " + (NetChat.nowTyping ? "open" : "closed"));
	}
}
