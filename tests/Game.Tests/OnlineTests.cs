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

	// N1: a dedicated server starts from its command line (port, player limit, language) and answers on its lobby port.
	[Fact]
	public void N1_Session_DedicatedServerStartsFromItsCommandLine()
	{
		using (var server = new GameServerProcess("-port:7830 -maxConn:3 -lang:ru"))
		{
			string answer = GameServerProcess.AskLobby(7830);
			output.WriteLine(answer ?? server.log.ToString());
			Assert.Equal("ip:127.0.0.1|port:7830|count:0|conn:0|max:3|lang:ru|", answer);
		}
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

// A dedicated game server in its own process: the game started with the server's command line. Stopped by Dispose.
sealed class GameServerProcess : IDisposable
{
	readonly System.Diagnostics.Process process;
	internal readonly System.Text.StringBuilder log = new System.Text.StringBuilder();

	internal GameServerProcess(string args)
	{
		string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		System.IO.Directory.CreateDirectory(dir);
		string dotnet = Environment.ProcessPath ?? "dotnet";
		if (!System.IO.Path.GetFileNameWithoutExtension(dotnet).StartsWith("dotnet"))
			dotnet = "dotnet";
		var info = new System.Diagnostics.ProcessStartInfo(dotnet, "\"" + System.IO.Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\" bend_GameServer " + args + " --frames 100000")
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

	public void Dispose()
	{
		try { process.Kill(true); process.WaitForExit(2000); }
		catch (InvalidOperationException) { }
		process.Dispose();
	}
}
