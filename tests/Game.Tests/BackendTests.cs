using System;
using System.IO;
using System.Threading;
using UnityEngine;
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
		foreach (var path in new[] { "/mirror/hand_shake/", "/main/hand_shake/", "/main/get_token/", "/main/register/", "/main/login/",
			"/stat/session_begin/", "/stat/data/", "/match/list/", "/match/try_connect_to_game_server/" })
			RequestUDP.ResetRequestTime(RequestUDP.ip_Mirror, path);
	}

	void Log(string m, LogType t)
	{
		output.WriteLine(t + " " + m);
	}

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
		was = Console.Out;
		Console.SetOut(log);
		return log;
	}
	TextWriter was;

	// B1: the client hand-shakes, takes a token, registers (the account is saved), logs in, opens a session with its
	// hardware (saved) and then sends the where-reports and events it queued.
	[Fact]
	public void B1_Bend_RegistersLogsInOpensASessionAndSendsStats()
	{
		var log = BackendLog();
		backend = new Backend(null);
		bend_Client.SendWhereOrCache(new bend_SessionWhere { name = "garage", sec = 5 });
		var client = new GameObject("bend_Client").AddComponent<bend_Client>();
		Assert.True(Run(() => bend_Session.sessionOpenState == bend_Session.SessionState.OpenOk));
		var user = client.token.user;
		Assert.True(user.ID > 0);
		Assert.Equal("Player" + user.ID, user.nik);
		Assert.Equal(user.login, PlayerPrefs.GetString("auth_l"));
		Assert.Equal(user.password, PlayerPrefs.GetString("auth_p"));
		Assert.Contains("\"h_id\"", PlayerPrefs.GetString("hard_json"));
		bend_Client.SendEvent("Ads", "fail", "no_fill");
		Assert.True(Run(() => log.ToString().Contains("\"saved\":\"stat_")));
	}

	// B1: credentials that the backend does not know (a backend that lost its accounts): login answers not_found_user,
	// the client registers anew, saves the new account and logs in with it.
	[Fact]
	public void B1_Bend_UnknownSavedAccountRegistersAgain()
	{
		PlayerPrefs.SetString("auth_l", "user77");
		PlayerPrefs.SetString("auth_p", "lost");
		backend = new Backend(null);
		var client = new GameObject("bend_Client").AddComponent<bend_Client>();
		// (the login after registering waits until the game has run 5 s: ResetRequestTime marks it as asked at 0 ms)
		Assert.True(Run(() => bend_Session.sessionOpenState == bend_Session.SessionState.OpenOk, 8000));
		Assert.Equal(1, client.token.user.ID);
		Assert.Equal("user1", PlayerPrefs.GetString("auth_l"));
		Assert.NotEqual("lost", PlayerPrefs.GetString("auth_p"));
	}
}
