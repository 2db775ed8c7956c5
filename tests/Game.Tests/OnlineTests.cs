using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using Xunit.Abstractions;

public class OnlineTests : World, IDisposable
{
	readonly ITestOutputHelper output;
	readonly HashSet<string> seen = new HashSet<string>();

	public OnlineTests(ITestOutputHelper o)
	{
		output = o;
		Debug.Logged += Log;
		// a fresh game server process: nobody on it yet
		NetManager.curCount = 0;
		Array.Clear(NetManagerTools.colorsUseds, 0, NetManagerTools.colorsUseds.Length);
	}

	void Log(string m, LogType t)
	{
		var lines = m.Split('\n');
		var key = lines[0] + (lines.Length > 1 ? lines[1] : "");
		if (seen.Add(key))
			output.WriteLine(t + " " + (t == LogType.Log ? key : m));
	}

	public new void Dispose()
	{
		Debug.Logged -= Log;
		ServerArg(-1);
		base.Dispose();
	}

	// The process's command line holds bend_GameServer (NetManagerTools reads it once per process).
	static void ServerArg(int has) => typeof(NetManagerTools).GetField("have_arg_server_str", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, has);

	// A dedicated game server: the game started with the server argument, its cars linked (the host's, with the
	// test-drive car "Lexi").
	static NetManager Server()
	{
		ServerArg(1);
		Boot();
		for (int i = 0; i < 100 && !(NetManager.isServer && UNet_Settings.me && NetChat.me); i++)
			EngineLoop.Frame();
		var ground = new GameObject("Ground");
		ground.layer = LayerMask.NameToLayer("Static");
		ground.AddComponent<BoxCollider>().size = new Vector3(1000, 1, 1000);
		ground.transform.position = new Vector3(0, -0.5f, 0);
		EngineLoop.Frames(2);
		return NetManager.me;
	}

	// A player's game joining the server (another process's client, as its NetManager connects: ready, add player).
	static NetworkClient Join(string nik)
	{
		var client = Online.Join(nik);
		EngineLoop.Frames(5);
		return client;
	}

	// N1: a dedicated server starts from its command line (port, player limit, language) and answers on its lobby port.
	[Fact]
	public void N1_Session_DedicatedServerStartsFromItsCommandLine()
	{
		using (var server = HostProcess.GameServer("-port:7830 -maxConn:3 -lang:ru"))
		{
			string answer = HostProcess.AskLobby(7830);
			output.WriteLine(answer ?? server.log.ToString());
			Assert.Equal("ip:127.0.0.1|port:7830|count:0|conn:0|max:3|lang:ru|", answer);
		}
	}

	class Nothing : MessageBase { }
	const short onClient = MsgType.Highest + 100;

	// Runs on the player's game, in its next frame (as its own loop would): the server pokes the client, whose handler acts.
	static void OnClient(NetworkClient client, NetInputControl player, Action act)
	{
		client.RegisterHandler(onClient, m => act());
		player.connect2player.Send(onClient, new Nothing());
		EngineLoop.Frames(2);
	}

	static NetInputControl Player(int index) => NetManager.netControlsByIndex[index];

	// N3: a player's game joins: the server gives it a GUID (saved), makes its input with its nickname (rich text stripped,
	// also when a second player joins) and a "Male" player that it owns.
	[Fact]
	public void N3_Join_PlayerGetsAGuidItsNameAndAPlayer()
	{
		Server();
		Join("<b>Tester</b>");
		string guid = PlayerPrefs.GetString(NetConnect.private_id);
		Assert.NotEmpty(guid);
		Assert.Equal(1, NetManager.curCount);
		var net = Player(0);
		Assert.Equal("b>Tester/b>", net.nikName);
		Assert.Equal(guid, net.pirvateConnectID);
		Assert.True(net.isConnected);
		Assert.Equal("Male", net.netControl.objName);
		Assert.Same(net.input, net.input.currentPlayer.input);
		Assert.Equal(net.netConnect.conn, net.netControl.netIdentity.clientAuthorityOwner);
		PlayerPrefs.SetString(NetConnect.private_id, "another-player");
		Join("<i>Other</i>");
		Assert.Equal("i>Other/i>", Player(1).nikName);
		Assert.Equal("b>Tester/b>", net.nikName);
	}

	// N3: a player whose link dropped comes back with its GUID to its own input (not a second one); a new player over
	// the server's limit is turned away.
	[Fact]
	public void N3_Join_ReconnectTakesBackTheSameInputAndAFullServerRefuses()
	{
		Server();
		var first = Join("Tester");
		var net = Player(0);
		first.Disconnect();
		EngineLoop.Frames(3);
		Assert.False(net.isConnected);
		Join("Tester");
		Assert.Equal(1, NetManager.curCount);
		Assert.Same(net, Player(0));
		Assert.Equal(2, net.connectionCreateCount);
		Assert.True(net.isConnected);

		NetManager.maxPlayersAllowed = 1;
		PlayerPrefs.SetString(NetConnect.private_id, "another-player");
		var other = Join("Other");
		Assert.Equal(1, NetManager.curCount);
		Assert.False(other.isConnected);
	}

	// N2: the client's clock sync asks the server's time (every 100 ms) until it has more than 10 samples, then its
	// server time is ready to use.
	[Fact]
	public void N2_ClockSync_ReadyAfterMoreThan10Samples()
	{
		Server();
		var client = Join("Tester");
		var net = Player(0);
		NetworkTime.Reset();
		for (int i = 0; i < 11; i++)
		{
			Assert.False(NetworkTime.isReadyToUse);
			OnClient(client, net, NetworkTime.UpdateSend);
			EngineLoop.Frames(4);
		}
		Assert.True(NetworkTime.isReadyToUse);
		Assert.InRange(NetworkTime.ServerTime - nTime.Ms, -100, 100);
	}

	// N4: a player's request to sit in a car is carried out by the server: the player sits at the wheel and its connection
	// takes over the car.
	[Fact]
	public void N4_Replication_EnteringACarSeatsThePlayerAndHandsItTheCar()
	{
		Server();
		var client = Join("Tester");
		var net = Player(0);
		var player = net.input.currentPlayer;
		net.DeliveryCar("Lexi", "", true);
		var car = NetControl.netControls.Find(c => c.objName == "Lexi");
		Assert.Null(car.netIdentity.clientAuthorityOwner);
		OnClient(client, net, () => player.net_control.Send2Server_TrySetParent(Control.SetParentData.Def(car.control, default, PlayerEnterTo.CarExitType.Def)));
		Assert.Same(car.control, player.parent_control);
		Assert.Same(car, player.net_control.parentNetControl);
		Assert.Equal(net.netConnect.conn, car.netIdentity.clientAuthorityOwner);
	}

	// N4: every 2 s the server removes a car that nobody uses when every player is over 100 m from it; a car near a player stays.
	[Fact]
	public void N4_Replication_ServerRemovesAnUnusedCarFarFromEveryone()
	{
		Server();
		Join("Tester");
		Player(0).DeliveryCar("Lexi", "", true);
		EngineLoop.Frames(2);
		var far = NetControl.netControls.Find(c => c.objName == "Lexi");
		Player(0).DeliveryCar("Lexi", "", true);
		var near = NetControl.netControls.FindLast(c => c.objName == "Lexi");
		far.control.SetPosAndRot(Player(0).input.currentPlayer.body_pos + new Vector3(150, 0, 0), Quaternion.identity);
		EngineLoop.Frames(110);
		Assert.False(far);
		Assert.True(near);
	}

	static string Text(Transform parent, string name) => parent.Find(name).GetComponent<TMPro.TextMeshProUGUI>().text;

	// N5: a dead player is spawned again 2.6 s after death, alive, at the spawn zone's point (the city's NetPos), held
	// there until its game has loaded the ground under it.
	[Fact]
	public void N5_Respawn_DeadPlayerComesBackAfter2600ms()
	{
		Server();
		var client = Join("Tester");
		var net = Player(0);
		var player = net.input.currentPlayer;
		OnClient(client, net, () => net.spawn.Cmd_GroundUnderSpawnLoadedCanRemoveHold());
		Assert.False(net.spawn.nowRespawn);
		player.SetPosAndRot(new Vector3(30, 0, 30), Quaternion.identity);
		player.SetLive(0);
		EngineLoop.Frames(120);
		Assert.True(player.isDead);
		EngineLoop.Frames(15);
		Assert.Equal(100, player.live);
		Assert.True(net.spawn.nowRespawn);
		Assert.True((player.body_pos - new Vector3(0, 0.1f, -110)).magnitude < 1);
		OnClient(client, net, () => net.spawn.Cmd_GroundUnderSpawnLoadedCanRemoveHold());
		Assert.False(net.spawn.nowRespawn);
	}

	// The wall clock moves on (the server's network time, nTime.Ms, is the time since the process started).
	static void Wait(float ms)
	{
		var start = typeof(nTime).GetField("initMs", BindingFlags.NonPublic | BindingFlags.Static);
		start.SetValue(null, (long)start.GetValue(null) - (long)(ms * 10000));
		EngineLoop.Frames(3);
	}

	// A race server (-Mode Race): its online race starts at once, its cars are raced by engine (the car registry of "Misc").
	NetRace RaceServer(params string[] players) => EventServer<NetRace>(UNet_Settings.Mode.Race, players);

	// A game server of an event mode (its -Mode argument) with the players on it; the server opens the mode's event at once.
	T EventServer<T>(UNet_Settings.Mode mode, params string[] players) where T : Net_BaseEvent
	{
		foreach (var list in new[] { "engines", "enginesForRace" })
			((List<CarEngine>)typeof(CarEngine).GetField(list, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
		Server();
		UNet_Settings.me.lockMode = mode;
		Net_EventStartManager.lastTimeStartEvent = -100000;
		foreach (var nik in players)
		{
			PlayerPrefs.SetString(NetConnect.private_id, nik + "-id");
			clients.Add(Join(nik));
		}
		EngineLoop.Frames(2);
		return (T)Net_BaseEvent.instances.Find(e => e is T);
	}
	readonly List<NetworkClient> clients = new List<NetworkClient>();

	// Each player's game asks to join the event's lobby (the lobby's accept button).
	void JoinLobby(Net_BaseEvent ev)
	{
		for (int i = 0; i < clients.Count; i++)
		{
			var net = Player(i);
			OnClient(clients[i], net, () => net.baseLobby_cmds.Cmd_AddMeToEvent(ev.gameObject, ""));
		}
	}

	// Each player's game has loaded the ground where it was spawned.
	void GroundLoaded()
	{
		for (int i = 0; i < clients.Count; i++)
		{
			var net = Player(i);
			OnClient(clients[i], net, () => net.spawn.Cmd_GroundUnderSpawnLoadedCanRemoveHold());
		}
	}

	// N6: the server opens the online event of its mode; players join its lobby; 30 s after it opened the lobby closes, the
	// players are spawned in their cars at the start places and held; once all are down the event begins, 4 s later it runs.
	[Fact]
	public void N6_Lobby_CountsDownSpawnsAndStartsTheEvent()
	{
		var race = RaceServer("A", "B");
		Assert.Equal(Net_BaseEvent.CurState.Lobbi, race.state);
		Assert.Equal(4, race.maxPlayersCount);
		JoinLobby(race);
		Assert.Equal(2, race.players.Count);
		Wait(27000);
		Assert.Equal(Net_BaseEvent.CurState.Lobbi, race.state);
		Wait(3500);
		Assert.Equal(Net_BaseEvent.CurState.Spawn_AfterLobby, race.state);
		var car = Player(0).input.currentPlayer.parent_control;
		Assert.True(car is CarControl);
		Assert.True((car.body_pos - new Vector3(0, 0, 20)).magnitude < 3);
		Assert.Same(race, Player(1).curEvent);
		GroundLoaded();
		Wait(1600);
		Assert.Equal(Net_BaseEvent.CurState.BeginRace, race.state);
		Wait(4100);
		Assert.Equal(Net_BaseEvent.CurState.Race, race.state);
	}

	// N6: a player may leave the lobby while it is open; an event nobody is in when its lobby closes is removed.
	[Fact]
	public void N6_Lobby_LeavingEmptiesItAndAnEmptyEventIsRemoved()
	{
		var race = RaceServer("A");
		JoinLobby(race);
		var net = Player(0);
		OnClient(clients[0], net, () => net.baseLobby_cmds.Cmd_RemoveMeFromEvent(race.gameObject));
		Assert.Empty(race.players);
		Wait(30500);
		Assert.False(race);
	}

	// N7: the racers' distances to the finish rank them; at the finish each gets the money of its place (2 racers: the
	// winner 1000, the second nothing), paid when the finish animation ends.
	[Fact]
	public void N7_Race_RanksByDistanceAndPaysByPlace()
	{
		var race = RaceServer("A", "B");
		if (!RaceSettings.me)
		{
			// the race settings of "Misc": the finish animation (its last frame calls RaceAnim.Finish)
			var settings = Kit.Obj("RaceSettings");
			Kit.Add<RaceSettings>(settings, r => r.finishRace = Kit.Prefab<Animator>("FinishRace", (go, _) => Kit.Add<RaceAnim>(go, anim =>
			{
				anim.winText = Kit.Add<Localize>(Kit.UI<UnityEngine.UI.Text>(go, "Win").gameObject);
				anim.loseText = Kit.Add<Localize>(Kit.UI<UnityEngine.UI.Text>(go, "Lose").gameObject);
			})));
			settings.SetActive(true);
		}
		JoinLobby(race);
		Wait(30500);
		GroundLoaded();
		Wait(1600);
		Wait(4100);
		var a = Player(0);
		var b = Player(1);
		OnClient(clients[0], a, () => a.baseLobby_cmds.Cmd_SetPlayerDist2Finish(race.gameObject, 300));
		OnClient(clients[1], b, () => b.baseLobby_cmds.Cmd_SetPlayerDist2Finish(race.gameObject, 100));
		Assert.Equal(0, ((NetRace.Racer)race.GetPlayerByInput(b)).positionIndex);
		Assert.Equal(1, ((NetRace.Racer)race.GetPlayerByInput(a)).positionIndex);

		int money = Money.Count;
		OnClient(clients[1], b, () => b.baseLobby_cmds.Cmd_Finish(race.gameObject, NetworkTime.ServerTime));
		Wait(500);
		OnClient(clients[0], a, () => a.baseLobby_cmds.Cmd_Finish(race.gameObject, NetworkTime.ServerTime));
		Wait(900);
		Wait(900);
		var anims = UnityEngine.Object.FindObjectsOfType<RaceAnim>();
		Assert.Equal(2, anims.Length);
		foreach (var anim in anims)
			anim.Finish();
		Assert.Equal(money + 1000, Money.Count);
	}

	// N8: cops vs bandits: the lobby deals the players into the two teams by balance; when the lobby closes each is
	// spawned at its team's side with the start money; a team change that would break the balance is refused.
	[Fact]
	public void N8_CopsVsBandits_TeamsStartPlacesAndMoney()
	{
		var cs = EventServer<Net_CS>(UNet_Settings.Mode.CS, "A", "B");
		Assert.Equal(Net_BaseEvent.CurState.Lobbi, cs.state);
		JoinLobby(cs);
		var a = (Net_CS.CsBasePlayer)cs.GetPlayerByInput(Player(0));
		var b = (Net_CS.CsBasePlayer)cs.GetPlayerByInput(Player(1));
		Assert.Equal(Net_CS.commandID_cops, a.data.commandID);
		Assert.Equal(Net_CS.commandID_terror, b.data.commandID);
		Wait(30500);
		Assert.Equal(Net_BaseEvent.CurState.Spawn_AfterLobby, cs.state);
		Assert.True((Player(0).input.currentPlayer.body_pos - new Vector3(-20, 0, 0)).magnitude < 1);
		Assert.True((Player(1).input.currentPlayer.body_pos - new Vector3(20, 0, 0)).magnitude < 1);
		Assert.Equal(800, a.money);
		Assert.Equal(800, b.money);
		EngineLoop.Frames(80);
		var net = Player(0);
		OnClient(clients[0], net, () => net.baseLobby_cmds.Cmd_CS_TryChangeCommand(cs.gameObject, Net_CS.commandID_terror));
		Assert.Equal(Net_CS.commandID_cops, a.data.commandID);
	}

	// N9: the server's menu is closed, so Enter opens the chat line, and a blank line is refused; a chat message goes to
	// everyone: a chat line with the sender's name, and a bubble over the sender's name tag; the players list shows each
	// player with its index.
	[Fact]
	public void N9_Hud_ChatLineNameTagBubbleAndPlayersList()
	{
		Server();
		var client = Join("Tester");
		var net = Player(0);
		if (FlyCamera.me)
			UnityEngine.Object.Destroy(FlyCamera.me.gameObject);	// the server's own fly camera over its only player (NetConnect.InitInputControl), not the client's screen
		for (int i = 0; i < 500 && !NetChat.canVisibleOnGUI(); i++)
			EngineLoop.Frame();	// the loading screen's fades on the real clock
		Assert.False(MenuEsc.me);
		Assert.Equal(1, Time.timeScale);
		Hold(KeyCode.Return, 1);
		Assert.True(NetChat.nowTyping);
		Assert.True(NetChat.me.inputLine.gameObject.activeSelf);
		NetChat.me.inputLine.text = "  ";
		Hold(KeyCode.Return, 1);
		Assert.False(NetChat.nowTyping);
		EngineLoop.Frames(2);
		Assert.DoesNotContain(NetChat.me.GetComponentsInChildren<NetUI_ChatItem>(), i => i.gameObject.activeSelf);
		OnClient(client, net, () => net.Cmd_AddMessage("hello"));
		var line = Array.Find(NetChat.me.GetComponentsInChildren<NetUI_ChatItem>(), i => i.msg.message == "hello");
		Assert.NotNull(line);
		Assert.Equal("Tester", Text(line.transform, "NikPro"));
		Assert.Equal("hello", Text(line.transform, "TextPro"));
		var tag = net.ui.GetOrCreatePlayerUI();
		Assert.True(tag.chat_message_root.gameObject.activeSelf);
		Assert.Equal("hello", Text(tag.chat_message_root.transform, "TextPro"));

		NetUI_PlayersList.Show(true);
		var rows = NetUI_PlayersList.me.GetComponentsInChildren<NetUI_PlayerListItem>();
		Assert.Single(rows);
		Assert.Equal("Tester", rows[0].nikName.text);
		Assert.Equal("1", rows[0].index.text);
	}
}

// The game in its own process, started with its command line (a dedicated game server's, or a player's with -vrmode).
// Stopped by Dispose.
sealed class HostProcess : IDisposable
{
	readonly System.Diagnostics.Process process;
	internal readonly System.Text.StringBuilder log = new System.Text.StringBuilder();

	internal static HostProcess GameServer(string args) => new HostProcess("bend_GameServer " + args + " --frames 100000");

	internal HostProcess(string args)
	{
		string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		System.IO.Directory.CreateDirectory(dir);
		string dotnet = Environment.ProcessPath ?? "dotnet";
		if (!System.IO.Path.GetFileNameWithoutExtension(dotnet).StartsWith("dotnet"))
			dotnet = "dotnet";
		var info = new System.Diagnostics.ProcessStartInfo(dotnet, "\"" + System.IO.Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\" " + args)
		{
			WorkingDirectory = dir,
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
			UseShellExecute = false,
		};
		process = System.Diagnostics.Process.Start(info);
		process.OutputDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
		process.ErrorDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
		process.BeginOutputReadLine();
		process.BeginErrorReadLine();
	}

	// Asks the server's lobby port (game port + 1) as the backend and the browser do; null if it does not answer in time.
	internal static string AskLobby(int port, int ms = 5000)
	{
		var udp = new SimpleUDP(0, false);
		try
		{
			var time = System.Diagnostics.Stopwatch.StartNew();
			while (time.ElapsedMilliseconds < ms)
			{
				udp.SendString("ip:127.0.0.1|port:" + port + "|", "127.0.0.1", port + 1);
				System.Threading.Thread.Sleep(50);
				var answer = udp.GetNewMessages();
				if (answer != null)
					return answer[0].text;
			}
			return null;
		}
		finally { udp.Destroy(false); }
	}

	// The host's input lines, then its log once it stops (or the time is out).
	internal string Input(params string[] lines)
	{
		foreach (var line in lines)
			process.StandardInput.WriteLine(line);
		process.StandardInput.Close();
		if (process.WaitForExit(60000))
			process.WaitForExit();	// its output read to the end
		lock (log) return log.ToString();
	}

	public void Dispose()
	{
		try { process.Kill(true); process.WaitForExit(2000); }
		catch (InvalidOperationException) { }
		process.Dispose();
	}
}
