using System;
using System.IO;
using System.Threading;
using UnityEngine;
using System.Threading.Tasks;
using Xunit;
using Xunit.Abstractions;

public class BackendTests : World, IDisposable
{
	readonly ITestOutputHelper output;
	Backend backend;

	public BackendTests(ITestOutputHelper o)
	{
		output = o;
		Debug.Logged += Log;
		// a fresh start of the game: no session, no request made lately
		bend_Session.sessionOpenState = bend_Session.SessionState.NotConnected;
		// Each path's last request time is static too. Reset here, no path still counts as in
		// request from an earlier test, and throttled requests start from the same zero.
		foreach (var path in new[] { "/mirror/hand_shake/", "/main/hand_shake/", "/main/get_token/", "/main/register/", "/main/login/",
			"/stat/session_begin/", "/stat/data/", "/match/list/", "/match/try_connect_to_game_server/" })
			RequestUDP.ResetRequestTime(RequestUDP.ip_Mirror, path);
	}

	void Log(string m, LogType t)
	{
		output.WriteLine(t + " " + m);
	}

	/// <summary>
	/// Restoring Console.Out matters because BackendLog redirects it for the whole process. Left
	/// set, later tests would write into this test's dead writer.
	/// </summary>
	public new void Dispose()
	{
		Debug.Logged -= Log;
		if (was != null)
			Console.SetOut(was);
		backend?.mirror.Destroy();
		backend?.main.Destroy();
		base.Dispose();
	}

	// Runs frames (and the backend's loop) until done, for at most a few seconds.
	bool Run(Func<bool> done, int ms = 5000)
	{
		var time = System.Diagnostics.Stopwatch.StartNew();
		while (!done() && time.ElapsedMilliseconds < ms)
		{
			EngineLoop.Frame();
			backend?.Update();
			Thread.Sleep(1);
		}
		return done();
	}

	// The backend's own log of what it answered (it prints each request and its answer).
	StringWriter BackendLog()
	{
		var log = new StringWriter();
		// Call this at most once per test, because Dispose restores whatever writer this saved.
		was = Console.Out;
		Console.SetOut(log);
		return log;
	}
	TextWriter was;

	// B1: the game's client (the host's bend_Client of "Misc") hand-shakes, takes a token, registers (the account is saved),
	// logs in, opens a session with its hardware (saved) and then sends the game's where-reports (every 5 s: at first the
	// loading screen's).
	[Fact]
	public void B1_Bend_RegistersLogsInOpensASessionAndSendsStats()
	{
		var log = BackendLog();
		backend = new Backend(null);
		Boot();
		Assert.True(Run(() => bend_Session.sessionOpenState == bend_Session.SessionState.OpenOk));
		var user = UnityEngine.Object.FindObjectOfType<bend_Client>().token.user;
		Assert.True(user.ID > 0);
		Assert.Equal("Player" + user.ID, user.nik);
		Assert.Equal(user.login, PlayerPrefs.GetString("auth_l"));
		Assert.Equal(user.password, PlayerPrefs.GetString("auth_p"));
		Assert.Contains("\"h_id\"", PlayerPrefs.GetString("hard_json"));
		// This waits 8000 ms, not the default 5000, because where-reports go every 5 s. The first
		// report can come close to 5 s after the session opens.
		Assert.True(Run(() => log.ToString().Contains("\"saved\":\"stat_where\""), 8000));
	}

	// B1: credentials that the backend does not know (a backend that lost its accounts): login answers not_found_user,
	// the client registers anew, saves the new account and logs in with it.
	[Fact]
	public void B1_Bend_UnknownSavedAccountRegistersAgain()
	{
		PlayerPrefs.SetString("auth_l", "user77");
		PlayerPrefs.SetString("auth_p", "lost");
		backend = new Backend(null);
		Boot();
		// (the login after registering waits until the game has run 5 s: ResetRequestTime marks it as asked at 0 ms)
		Assert.True(Run(() => bend_Session.sessionOpenState == bend_Session.SessionState.OpenOk, 8000));
		// The registration made anew is the fresh backend's first account, so it gets ID 1 and the
		// login user1.
		Assert.Equal(1, UnityEngine.Object.FindObjectOfType<bend_Client>().token.user.ID);
		Assert.Equal("user1", PlayerPrefs.GetString("auth_l"));
		Assert.NotEqual("lost", PlayerPrefs.GetString("auth_p"));
	}

	// B2: a request over UDP gets the answer of its path from the server side (RequestUDP_Receiver, ws_MainThread).
	static T Done<T>(Task<T> task) => task.IsCompleted ? task.Result : default;

	[Fact]
	public void B2_RequestUDP_GetsTheAnswerOfItsPath()
	{
		backend = new Backend(null);
		EngineLoop.Frame();
		var req = RequestUDP.AsyncRequestString(RequestUDP.ip_MainServer, "/test/", "hello");
		Assert.True(Run(() => req.IsCompleted));
		Assert.Equal(0, Done(req).isError);
		Assert.Equal("test ok, 5 chars: hello", Done(req).result);
	}

	// B2: a path the server does not have answers 404 (no JSON); the same path is "in request" while it waits and
	// for a while after; a server that is not there times the request out.
	[Fact]
	public void B2_RequestUDP_UnknownPathIs404AndNoServerTimesOut()
	{
		backend = new Backend(null);
		EngineLoop.Frame();
		var req = RequestUDP.AsyncRequestString(RequestUDP.ip_MainServer, "/no_such/", "{}");
		Assert.True(RequestUDP.isInRequest(RequestUDP.ip_MainServer, "/no_such/"));
		Assert.True(Run(() => req.IsCompleted));
		Assert.Equal((int)RequestUDP.ErrorCodes.PageNotFound, Done(req).isError);
		Assert.Null(Done(req).ConvertAnsverToJson());
		// The last argument is a window in ms. With 5000 the path that was just answered still
		// counts as in request, and with -1 it does not.
		Assert.True(RequestUDP.isInRequest(RequestUDP.ip_MainServer, "/no_such/", 5000));
		Assert.False(RequestUDP.isInRequest(RequestUDP.ip_MainServer, "/no_such/", -1));

		var nobody = new System.Net.IPEndPoint(RequestUDP.ip_MainServer.Address, 20499);
		var lost = RequestUDP.AsyncRequestString(nobody, "/test/", "hello", 1);
		Assert.True(Run(() => lost.IsCompleted, 3000));
		Assert.Equal((int)RequestUDP.ErrorCodes.TimeOut, Done(lost).isError);
	}

	// B4: the test tools of "Misc", switched on in their inspector: the TCP test server greets each client that the client
	// tool opens (on this machine), and the request flood sends its /test/ requests to the main server, which answers each.
	[Fact]
	public void B4_TestTools_TcpGreetingAndRequestFlood()
	{
		var log = new System.Collections.Generic.List<string>();
		Action<string, LogType> keep = (m, t) => { lock (log) log.Add(m); };
		Debug.Logged += keep;
		backend = new Backend(null);
		Boot();
		var tools = UnityEngine.Object.FindObjectOfType<bend_TestManyREQ>().gameObject;
		Assert.Equal("127.0.0.1", tools.GetComponent<bend_TestManyREQ>().remoteIP);
		tools.transform.Find("TestTCP").gameObject.SetActive(true);
		var listeners = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties();
		// The active listeners are read again on each check. Clients are added only once port 8070
		// listens, so none tries to connect before the server is up.
		Assert.True(Run(() => Array.Exists(listeners.GetActiveTcpListeners(), e => e.Port == 8070), 2000));
		var clients = tools.GetComponent<bend_TestClientsTCP>();
		clients.addCount = 2;
		clients.addNewList = true;
		var flood = tools.GetComponent<bend_TestManyREQ>();
		flood.addCount = 3;
		flood.addNewList = true;
		// The check reads the list under the same lock that the handler adds under.
		bool Logged(string s) { lock (log) return log.Contains(s); }
		// With addCount 3 the flood's answers are numbered 0 to 2, so "res 2" is the last one
		// awaited. The two clients' greetings are numbered 0 and 1.
		Assert.True(Run(() => Logged("res 2 ands: test ok, 20 chars: str_data GIP GIP URA")));
		Assert.True(Logged("Received : Привет мир, 0") && Logged("Received : Привет мир, 1"));
		Assert.True(Logged("res 0 ands: test ok, 20 chars: str_data GIP GIP URA"));
		Debug.Logged -= keep;
	}

	// The menu's online page, opened from the Online button.
	static NetUI_ClinetChoiseServer Browser()
	{
		Click("Online");
		EngineLoop.Frame();
		return UnityEngine.Object.FindObjectOfType<NetUI_ClinetChoiseServer>();
	}

	static NetUI_ServerItem Row(NetUI_ClinetChoiseServer browser, int port)
	{
		foreach (var row in browser.GetComponentsInChildren<NetUI_ServerItem>())
			if (row.port == port)
				return row;
		return null;
	}

	static string Tab(NetUI_ClinetChoiseServer browser, string mode) => browser.modes.transform.Find(mode).GetComponent<NetUI_OnlineModeGroup>().countTxt.text;

	// B3: the browser lists the servers that the backend knows, as their lobby ports answer (players, limit, language),
	// with each mode tab's count; pressing a row asks the backend for it and connects the game there.
	[Fact]
	public void B3_ServerBrowser_ListsTheLiveServerAndConnectsToIt()
	{
		// The using block ends the server process even when an assert fails.
		using (var server = HostProcess.GameServer("-port:7840 -maxConn:5 -lang:en"))
		{
			Assert.NotNull(HostProcess.AskLobby(7840));
			backend = new Backend("127.0.0.1:7840(FreeRoam),7842(Race)");
			Boot();
			var browser = Browser();
			// Row gives a Unity object or null, and its bool conversion ends the wait once the row
			// exists.
			Assert.True(Run(() => Row(browser, 7840)));
			var row = Row(browser, 7840);
			Assert.Equal("(0/5)", row.txt_player_count.text);
			Assert.Equal("en", row.lang.text);
			// The green tint marks a row whose lobby port answered.
			Assert.Equal(new Color(0f, 1f, 0f, 0.85f), row.txt_index.color);
			Assert.Equal("1 / 0", Tab(browser, "FreeRoam"));
			Assert.Equal("1 / 0", Tab(browser, "Race"));
			row.transform.Find("Join").GetComponent<MenuButton>().MakeActive(true);
			Assert.True(Run(() => NetManager.me.networkPort == 7840));
			Assert.Equal("127.0.0.1", NetManager.me.networkAddress);
		}
	}

	// B3: a server that does not answer its lobby port is listed greyed out; pressing it does nothing, and the automatic
	// connect finds no server with room (fail_because_busy): the game connects nowhere.
	[Fact]
	public void B3_ServerBrowser_DeadServerCannotBeJoined()
	{
		backend = new Backend("127.0.0.1:7850(FreeRoam)");
		Boot();
		var browser = Browser();
		Assert.True(Run(() => Row(browser, 7850)));
		var row = Row(browser, 7850);
		Assert.Equal("(0/0)", row.txt_player_count.text);
		Assert.NotEqual(new Color(0f, 1f, 0f, 0.85f), row.txt_index.color);
		row.UIPressed();
		// Pressing a dead row starts no wait.
		Assert.False(row.waitInfo.enabled);
		Click("Connect");
		Assert.True(browser.connectingToServer.activeSelf);
		// The connecting overlay stays up until the backend answers, then hides.
		Assert.True(Run(() => !browser.connectingToServer.activeSelf));
		Assert.NotEqual(7850, NetManager.me.networkPort);
	}
}
