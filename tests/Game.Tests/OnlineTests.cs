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

	// A dedicated game server: the game started with the server argument, its cars linked (the first player's test drive "Lexi").
	static NetManager Server()
	{
		ServerArg(1);
		EngineLoop.SceneNames.Clear();
		EngineLoop.SceneNames.AddRange(HostScenes.Names);
		EngineLoop.LayScene = HostScenes.Lay;
		HostScenes.LayFirst();
		for (int i = 0; i < 100 && !NetManager.isServer; i++)
			EngineLoop.Frame();
		var sedan = Resources.Load<GameObject>("Cars/Sedan").GetComponent<Control>();
		ControlLinks.car.links = new[] { new ControlLinks.Link { name = "Lexi", file = sedan, GUID = "lexi" } };
		ControlArray.InitControlItems();
		EngineLoop.Frames(2);
		return NetManager.me;
	}

	// A player's game joining the server (another process's client, as its NetManager connects: ready, add player).
	static NetworkClient Join(string nik)
	{
		PlayerPrefs.SetString("OnlineNikName", nik);
		var client = new NetworkClient();
		client.RegisterHandler(MsgType.Connect, m => { ClientScene.Ready(m.conn); ClientScene.AddPlayer(m.conn, 0); });
		client.RegisterHandler(Smooth.MsgType.SmoothSyncFromServerToNonOwners, Smooth.SmoothSync.HandleSyncFromServerToNonOwners);
		client.Connect("127.0.0.1", NetManager.me.networkPort);
		EngineLoop.Frames(5);
		return client;
	}

	[Fact]
	public void N3_Join_PlayerGetsAGuidNameAndAPlayerOnTheServer()
	{
		Server();
		Join("Tester");
		var guid = PlayerPrefs.GetString(NetConnect.private_id);
		Assert.NotEmpty(guid);
		Assert.Equal(1, NetManager.curCount);
		var player = NetManager.netControlsByIndex[0];
		output.WriteLine("nik " + player.nikName + " id " + player.pirvateConnectID + " control " + player.input.currentPlayer + " count " + Control.controls.Count);
		EngineLoop.Frames(20);
	}
}
