using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using Xunit.Abstractions;

public class OnlineTests : World, IDisposable
{
	readonly ITestOutputHelper output;

	public OnlineTests(ITestOutputHelper o) => output = o;

	// A dedicated game server started from its command line, as the host takes it, with input lines sent to it (its log goes
	// to the test's output).
	HostProcess server;

	void Server(string args, params string[] lines)
	{
		// The server runs 100 frames instead of GameServer's default of 100000, and the lines
		// below go to its input at once.
		server = HostProcess.GameServer(args, 100);
		server.Input(lines);
	}

	public new void Dispose()
	{
		// The server's log goes to the test output before the process is killed, so a failing test
		// still shows what the host printed.
		if (server != null)
			output.WriteLine(server.Text);
		server?.Dispose();
		// World's Dispose is hidden by new and runs last, after the server process has been
		// stopped.
		base.Dispose();
	}

	// The lines that the host printed for the online player of that index ("players"), in order.
	string[] Prints(int index) => Regex.Matches(server.Text, "online player " + index + " (.*)").Select(m => m.Groups[1].Value.TrimEnd()).ToArray();

	// N1: a dedicated server starts from its command line (port, player limit, language) and answers on its lobby port.
	[Fact]
	public void N1_Session_DedicatedServerStartsFromItsCommandLine()
	{
		server = HostProcess.GameServer("-port:7830 -maxConn:3 -lang:ru");	// its frames run on without input
		// No player has joined, so count and conn are both 0. max and lang repeat the command
		// line.
		Assert.Equal("ip:127.0.0.1|port:7830|count:0|conn:0|max:3|lang:ru|", HostProcess.AskLobby(7830));
	}

	// N2: the client's clock sync (its NetManager asks the server's time every 100 ms; no input, and a client's game does not
	// join a server of another process) takes the answers until it has more than 10: its server time is then ready, offset
	// by their mean.
	[Fact]
	public void N2_ClockSync_ReadyAfterMoreThan10Samples()
	{
		NetworkTime.Reset();
		// The loop adds eleven samples. The clock must not be ready before any of them, and only
		// the eleventh makes more than 10.
		for (int i = 0; i < 11; i++)
		{
			Assert.False(NetworkTime.isReadyToUse);
			// The server is 5000 + 2i ms ahead for i = 0..10. The mean of 2i is 10, so the offset
			// is 5010 and falls inside 5005-5015.
			NetworkTime.SetSynkTime(nTime.Ms + 5000 + i * 2, nTime.Ms);
		}
		Assert.True(NetworkTime.isReadyToUse);
		Assert.InRange(NetworkTime.offset, 5005, 5015);
		// NetworkTime is static, so other tests in the same process would see this state
		// otherwise.
		NetworkTime.Reset();	// as a fresh start has it
	}

	// N3: players' games join (each a "Male" at the spawn point, its name without rich text); one whose link drops comes back
	// with its saved ID to its own input; a new player over the server's limit is turned away.
	[Fact]
	public void N3_Join_NamesReconnectAndAFullServer()
	{
		Server("-port:7831 -maxConn:2", "join <b>Tester</b>", "wait 5", "join <i>Other</i>", "wait 5", "rejoin 0", "wait 5", "join Third", "wait 5");
		// The joins run in order, so a print for player 1 means both accepted players are in.
		Assert.True(server.RunUntil("online player 1", 20));
		// The '<' of each rich-text tag is dropped, which leaves "b>" and "/b>" in the name.
		Assert.Equal("b>Tester/b> at (0.0, 0.1, -110.0), live 100", Prints(0)[0]);
		Assert.Equal("i>Other/i> at (0.0, 0.1, -110.0), live 100", Prints(1)[0]);
		// "Third" would be a third player over -maxConn:2, so nothing is printed for index 2.
		Assert.Empty(Prints(2));
		var guids = Regex.Matches(server.Text, "Player: b>Tester/b> guid: (\\S+)");
		Assert.Equal(2, guids.Count);
		// The first join and the rejoin each log Tester's guid, and both must carry the same ID.
		Assert.Equal(guids[0].Groups[1].Value, guids[1].Groups[1].Value);
	}

	// N4: a joined player's phone delivers a car: the server makes it by name, a networked car with its radio; the first
	// player is given the test-drive Lexi.
	[Fact]
	public void N4_Replication_TheServerMakesTheCarsThatPlayersGet()
	{
		Server("-port:7832", "join A", "wait 5", "join B", "wait 5");
		Assert.True(server.RunUntil("INIT all objects sedan", 20));	// the pool's bundles load one a second
		// Player 1 orders a Sedan, which only exists once the pool's bundles have loaded.
		server.Input("car 1 Sedan", "wait 5");
		Assert.True(server.RunUntil("NetControl.CreateByName, objName: Sedan", 20));
		string log = server.Text;
		Assert.Contains("NetControl.CreateByName, objName: Lexi", log);
		Assert.DoesNotContain("Exception", log);
	}

	// N5: a player killed by his own magnet bomb is spawned again 2.6 s after his death (in game time), alive at the spawn
	// point; the server's ragdoll at the death keeps the bones its clients have (RemoveUnusedBonesOnServer).
	[Fact]
	public void N5_Respawn_DeadPlayerComesBackAfter2600ms()
	{
		Server("-port:7833", "join Tester", "wait 5", "bomb 0", "wait 5", "blow 0", "wait 120", "players", "wait 15", "players");
		Assert.True(server.RunUntil("live 100", 20));
		Assert.Equal("Tester at (0.0, 0.1, -110.0), live 0", Prints(0)[0]);
		Assert.Equal("Tester at (0.0, 0.1, -110.0), live 100", Prints(0)[1]);
		Assert.DoesNotContain("Exception", server.Text);
	}

	// N6, N7: a race server opens its race once its car pool has loaded; two joined players accept its lobby (the second
	// cancels once, then accepts twice, counted once); when the lobby closes they are raced in the pool's car and reach the
	// finish: the first is paid 1000, the second nothing. (N4: the first player's test-drive car, left over 100 m behind at
	// the spawn point, is removed.)
	[Fact]
	public void N7_Race_RaceServerRunsItsRaceToPlacesAndPayout()
	{
		Server("-port:7834 -Mode:Race", "join A", "wait 10", "join B", "wait 10");
		Assert.True(server.RunUntil("use engine for race", 30));
		server.Input("accept 0", "accept 1");
		Assert.True(server.RunUntil("online player 1 B at (0.0, 0.1, -110.0), live 100, Race #1 Lobbi", 20));
		// The log length is taken before the cancel, so the search below only looks at later
		// output.
		int mark = server.Mark;
		server.Input("cancel 1", "players");
		// The line must end right after "live 100", with no race part. That shows the cancel took
		// B out of the lobby.
		Assert.True(server.RunUntil(l => l.IndexOf("online player 1 B at (0.0, 0.1, -110.0), live 100" + Environment.NewLine, mark) > 0, 5));
		server.Input("accept 1", "accept 1");
		Assert.True(server.RunUntil(", Race #1 Race", 60));
		// Player 1 finishes before player 0, so player 1 takes place 0 and the 1000, and player 0
		// gets 0.
		server.Input("finish 1", "wait 25", "finish 0");
		Assert.True(server.RunUntil("Money {from=NetRace, count=0}", 20));
		string log = server.Text;
		Assert.Contains("car 0 Lexi", log);
		Assert.Matches("DestroyControlByDist: \\S+ name:  Lexi", log);
		Assert.Matches(", in (Sedan|Lexi|UAZ), Race #1 Race", log);	// a car of the pool, drawn at random
		Assert.Contains("You finish pos: 0", log);
		Assert.Contains("Money {from=NetRace, count=1000}", log);
		Assert.DoesNotContain("Exception", log);
	}

	// N8: cops vs bandits: the lobby deals the players into the two teams by balance, and refuses a team change that would
	// break it; when the lobby closes each is spawned at its team's side with the start money.
	[Fact]
	public void N8_CopsVsBandits_TeamsStartPlacesAndMoney()
	{
		Server("-port:7835 -Mode:CS", "join A", "wait 10", "join B", "wait 10", "accept 0", "accept 1", "wait 5", "team 0", "wait 5", "players");
		// The wait ends once the bandit stands at his team's spawn point after the lobby.
		Assert.True(server.RunUntil("online player 1 B at (20.0, 0.0, 0.0)", 45));
		// The first print is still in the lobby, before the teams spawn.
		Assert.Equal("A at (0.0, 0.1, -110.0), live 100, Fire #1 Lobbi, cops, money 0", Prints(0)[0]);
		Assert.Equal("B at (0.0, 0.1, -110.0), live 100, Fire #1 Lobbi, bandits, money 0", Prints(1)[0]);
		Assert.Contains("A at (-20.0, 0.0, 0.0), live 100, Fire #1 Spawn_AfterLobby, cops, money 800", Prints(0));
		Assert.Contains("B at (20.0, 0.0, 0.0), live 100, Fire #1 Spawn_AfterLobby, bandits, money 800", Prints(1));
	}

	// N9: the server's screen flies over its first player; once that is left (Backspace), Enter opens the chat line and
	// closes it; a joined player's chat message is shown with his name; Tab opens the players list, which shows each player
	// with its index, and closes it.
	[Fact]
	public void N9_Hud_ChatLineAndPlayersList()
	{
		Server("-port:7836", "join <b>Tester</b>", "wait 10", "key Backspace", "key Backspace up", "key Return", "key Return up", "players",
			"key Return", "key Return up", "say 0 hello", "wait 2", "key Tab", "key Tab up", "players", "key Tab", "key Tab up", "players");
		// More than three prints means the three scripted "players" inputs and at least one from
		// RunUntil, so prints[3] is closed by a later print.
		Assert.True(server.RunUntil(l => Regex.Matches(l, "online player 0").Count > 3, 20));
		// prints[n] holds the log from the n-th print of player 0 up to the next one.
		var prints = server.Text.Split("host: online player 0");
		Assert.Contains("chat input open", prints[1]);
		Assert.Contains("players list 1 b>Tester/b>, ping 0", prints[2]);
		Assert.Contains("chat b>Tester/b>: hello", prints[2]);
		Assert.Contains("chat input closed", prints[2]);
		Assert.DoesNotContain("players list", prints[3]);
	}
}

// The game in its own process, started with its command line (a dedicated game server's, or a player's with -vrmode).
// Stopped by Dispose.
sealed class HostProcess : IDisposable
{
	readonly System.Diagnostics.Process process;
	internal readonly System.Text.StringBuilder log = new System.Text.StringBuilder();

	internal static HostProcess GameServer(string args, int frames = 100000) => new HostProcess("bend_GameServer " + args + " --frames " + frames);

	internal HostProcess(string args)
	{
		// Each host gets a fresh temporary working directory, so hosts never share files written
		// there.
		string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		System.IO.Directory.CreateDirectory(dir);
		// The test runner's own path is used only when it is a dotnet host. Otherwise "dotnet" is
		// looked up on PATH.
		string dotnet = Environment.ProcessPath ?? "dotnet";
		if (!System.IO.Path.GetFileNameWithoutExtension(dotnet).StartsWith("dotnet"))
			dotnet = "dotnet";
		// The path to Host.dll is quoted, so a base directory containing spaces stays one
		// argument.
		var info = new System.Diagnostics.ProcessStartInfo(dotnet, "\"" + System.IO.Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\" " + args)
		{
			WorkingDirectory = dir,
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
			UseShellExecute = false,
		};
		process = System.Diagnostics.Process.Start(info);
		// These handlers run on other threads, hence the lock. A null Data at the end of a stream
		// adds an empty line.
		process.OutputDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
		process.ErrorDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
		// Asynchronous reading starts only after both handlers are attached, so no line is lost.
		process.BeginOutputReadLine();
		process.BeginErrorReadLine();
	}

	// Input lines to the host, as a user types them (read once its first frames have run).
	internal void Input(params string[] lines)
	{
		foreach (var line in lines)
			process.StandardInput.WriteLine(line);
		// Flushing makes the lines reach the host now rather than when the buffer fills.
		process.StandardInput.Flush();
	}

	// Lets the game run, printing its players, until its log has that text (or is as asked); false if it has not within the
	// time given.
	internal bool RunUntil(string text, int seconds) => RunUntil(l => l.Contains(text), seconds);

	internal bool RunUntil(Func<string, bool> done, int seconds)
	{
		var time = System.Diagnostics.Stopwatch.StartNew();
		while (time.Elapsed.TotalSeconds < seconds)
		{
			lock (log)
				if (done(log.ToString()))
					return true;
			// Each poll makes the host run on and print its players. The number of prints
			// therefore grows with time, and tests must not count on it.
			Input("wait 25", "players");
			System.Threading.Thread.Sleep(500);
		}
		return false;
	}

	// The log so far, and its length (where the lines of the next input begin).
	internal string Text { get { lock (log) return log.ToString(); } }
	internal int Mark { get { lock (log) return log.Length; } }

	// Asks the server's lobby port (game port + 1) as the backend and the browser do; null if it does not answer in time.
	internal static string AskLobby(int port, int ms = 5000)
	{
		var udp = new SimpleUDP(0, false);
		try
		{
			var time = System.Diagnostics.Stopwatch.StartNew();
			while (time.ElapsedMilliseconds < ms)
			{
				// The query is sent again every 50 ms until an answer comes, because a UDP
				// datagram may be lost.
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

	// The host's last input lines, then its log once it stops (or the time is out).
	internal string Stop(params string[] lines)
	{
		foreach (var line in lines)
			process.StandardInput.WriteLine(line);
		// Closing standard input tells the host that no more lines will come.
		process.StandardInput.Close();
		if (process.WaitForExit(60000))
			process.WaitForExit();	// its output read to the end
		lock (log) return log.ToString();
	}

	public void Dispose()
	{
		// Kill(true) ends the whole process tree. An InvalidOperationException is ignored so that
		// process.Dispose still runs.
		try { process.Kill(true); process.WaitForExit(2000); }
		catch (InvalidOperationException) { }
		process.Dispose();
	}
}
