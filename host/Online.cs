// Online play within one process (the UNet stand-in is in-process: a game server and the clients of this process meet by
// port; two game processes do not): a player's game joins the server of this process as another process's client
// would (ready, add player), and a joined player's game sends its Commands (chat, lobby, race, car, bomb).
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

	// The joined player of that index acts in its game, which sends the server its Command: "accept" or "cancel" in the lobby of the
	// event open (Net_BaseEventLobbiUI.PressClientAcpect, PressCancel), "team" (the lobby's button of the other team,
	// Net_CS_LobbiUi.PressChangeCommand), "finish" in its race (its finish time, NetRace.PlayerFinished_CallBack), "car" (its
	// phone's delivery of the car of that name, App_DeliveryCar), "bomb" (its magnet bomb thrown at its feet), "blow" (the
	// detonator); or "rejoin": its link drops and its game joins again with the ID it saved.
	internal static void Act(string what, int index, string arg)
	{
		try
		{
			var net = NetManager.netControlsByIndex[index];
			var ev = Net_BaseEvent.instances.Find(e => e.state == Net_BaseEvent.CurState.Lobbi);
			var player = net ? net.input.currentPlayer : null;
			var cs = ev ? ev.GetPlayerByInput(net) as Net_CS.CsBasePlayer : null;
			if (!net)
				Console.WriteLine("host: no player " + index);
			else if (what == "finish" && net.curEvent is NetRace && net.curEvent.state == Net_BaseEvent.CurState.Race)
				net.baseLobby_cmds.Cmd_Finish(net.curEvent.gameObject, NetworkTime.ServerTime);
			else if (what == "accept" && ev)
				net.baseLobby_cmds.Cmd_AddMeToEvent(ev.gameObject, "");
			else if (what == "cancel" && ev)
				net.baseLobby_cmds.Cmd_RemoveMeFromEvent(ev.gameObject);
			else if (what == "team" && cs != null)
				net.baseLobby_cmds.Cmd_CS_TryChangeCommand(ev.gameObject, cs.data.commandID == Net_CS.commandID_cops ? Net_CS.commandID_terror : Net_CS.commandID_cops);
			else if (what == "car")
				net.Cmd_DeliveryCar(arg, CarSaveLoad.GetXmlForCar(arg), false);
			else if (what == "bomb")
				net.Cmd_DropBomb(player.body_pos, Quaternion.identity, Vector3.zero);
			else if (what == "blow")
				net.Cmd_BombActivate();
			else if (what == "rejoin")
			{
				net.connect2player.Disconnect();
				PlayerPrefs.SetString(NetConnect.private_id, net.pirvateConnectID);
				Join(net.nikName);
			}
			else
				Console.WriteLine("host: " + net.nikName + (what == "finish" ? " is in no race running" : what == "team" ? " is in no team" : ": no lobby open"));
		}
		catch (Exception e) { Debug.LogException(e); }	// as the server logs a Command's exception
	}

	// The players on the server of this process (name, a lost link, place, life and the car each is in, the event each is in: its
	// state, the racer's place, the team and money in cops vs bandits), the players list's rows if it is open, and the chat: its
	// lines and its input line.
	internal static void Print()
	{
		for (int i = 0; i < NetManager.curCount; i++)
		{
			var net = NetManager.netControlsByIndex[i];
			var player = net ? net.input.currentPlayer : null;
			var ev = net ? Net_BaseEvent.instances.Find(e => e.GetPlayerByInput(net) != null) : null;
			var racer = ev ? ev.GetPlayerByInput(net) as NetRace.Racer : null;
			var cs = ev ? ev.GetPlayerByInput(net) as Net_CS.CsBasePlayer : null;
			Console.WriteLine("host: online player " + i + " " + (net ? net.nikName + (net.isConnected ? "" : " (link lost)") : "none")
				+ (player ? " at " + player.body_pos + ", live " + player.live + (player.parent_control ? ", in " + player.parent_control.name : "") : "")
				+ (ev ? ", " + ev.tipName + " #" + ev.index + " " + ev.state : "") + (racer != null && racer.positionIndex >= 0 ? ", place " + (racer.positionIndex + 1) : "")
				+ (cs != null ? ", " + (cs.data.commandID == Net_CS.commandID_cops ? "cops" : "bandits") + ", money " + cs.money : ""));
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
