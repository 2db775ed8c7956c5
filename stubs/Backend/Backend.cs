// Stand-in for the game's backend server: its state (hand shakes, tokens, accounts, hardware, sessions, stats) and the
// answers to each path the client sends, on the project's own server side (RequestUDP_Receiver, ws_MainThread).
// Everything is kept in memory: a restarted backend knows no account, and the client registers again (not_found_user).
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

class Backend
{
	class Account
	{
		internal int id;
		internal string login, pass, nik, devName, devUniq, devLang;
		internal int ab;
	}

	class Session
	{
		internal int hardId;
		internal DateTime begin;
		internal bool afterCrash;
		internal Dictionary<string, int> stats = new Dictionary<string, int>();
	}

	class Token
	{
		internal Account user;
		internal Session session;
	}

	internal readonly RequestUDP_Receiver mirror, main;
	internal readonly GameServers servers;

	readonly HashSet<string> handShakesMirror = new HashSet<string>();
	readonly HashSet<string> handShakesMain = new HashSet<string>();
	readonly Dictionary<string, Token> tokens = new Dictionary<string, Token>();
	readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
	readonly Dictionary<int, bend_Hardware> hardware = new Dictionary<int, bend_Hardware>();
	readonly System.Random random = new System.Random();

	internal Backend(string serversList)
	{
		servers = new GameServers(serversList);
		mirror = Listen(RequestUDP.ip_Mirror.Port);
		main = Listen(RequestUDP.ip_MainServer.Port);

		Add(mirror, "/mirror/hand_shake/", body => HandShake(handShakesMirror));
		Add(mirror, "/main/hand_shake/", body => HandShake(handShakesMain));
		Add(mirror, "/main/get_token/", GetToken);
		Add(mirror, "/main/register/", Register);
		Add(mirror, "/main/login/", Login);
		Add(mirror, "/main/check_state/", CheckState);
		Add(mirror, "/stat/session_begin/", SessionBegin);
		Add(mirror, "/stat/data/", StatData);
		mirror.AddCallBack("/match/list/", (string body) => servers.List(JObject.Parse(body)));
		mirror.AddCallBack("/match/try_connect_to_game_server/", (string body) => servers.TryConnect(body));
		Add(main, "/test/", body => "test ok, " + body.Length + " chars: " + body);
	}

	// the project's receiver binds every address; the stand-in listens on this machine only
	static RequestUDP_Receiver Listen(int port)
	{
		var receiver = new RequestUDP_Receiver(port);
		receiver.net.Stop();
		receiver.net.Start(IPAddress.Loopback, IPAddress.IPv6Loopback, port);
		return receiver;
	}

	// each answer is made on the main thread (ws_MainThread), where the state lives
	static void Add(RequestUDP_Receiver receiver, string path, Func<string, string> answer)
	{
		receiver.AddCallBack(path, async (string body) =>
		{
			string result = null;
			await ws_MainThread.Run(async () => { result = answer(body); });
			Console.WriteLine("backend: " + path + " " + OneLine(body) + " -> " + result);
			return result;
		});
	}

	internal void Update()
	{
		mirror.UpdateEvents();
		main.UpdateEvents();
		ws_MainThread.UpdateEvents();
		RequestUDP.UpdateRequests();
	}

	string HandShake(HashSet<string> registry)
	{
		string guid = Guid.NewGuid().ToString();
		registry.Add(guid);
		return new JObject { ["hand_shake_guid"] = guid }.ToString(Formatting.None);
	}

	string GetToken(string body)
	{
		var req = JsonUtility.FromJson<bend_Token.TokenReq>(body);
		if (req.vProtokol < 2)
			return Error("old_protocol_" + req.vProtokol);
		if (string.IsNullOrEmpty(req.hand_shake_guid) || !handShakesMain.Contains(req.hand_shake_guid))
			return Error("hand_shake_not_found");

		string token = Guid.NewGuid().ToString("N");
		tokens[token] = new Token();
		return new JObject { ["token"] = token }.ToString(Formatting.None);
	}

	string Register(string body)
	{
		var req = JsonUtility.FromJson<bend_User.Register>(body);
		if (!tokens.ContainsKey(req.token ?? ""))
			return TokenFail();
		if (req.reg_token != bend_User.def_reg_key)
			return Error("wrong_reg_token");

		int id = accounts.Count + 1;
		var account = new Account
		{
			id = id, login = "user" + id, pass = RandomPass(), nik = "Player" + id, ab = id % 2,
			devName = req.dev_name, devUniq = req.dev_uniq, devLang = req.dev_lang,
		};
		accounts[account.login] = account;
		return new JObject { ["login"] = account.login, ["pass"] = account.pass }.ToString(Formatting.None);
	}

	string Login(string body)
	{
		var req = JsonUtility.FromJson<bend_User.Login>(body);
		if (!tokens.TryGetValue(req.token ?? "", out Token token))
			return TokenFail();
		if (req.login == null || !accounts.TryGetValue(req.login, out Account account))
			return new JObject { ["not_found_user"] = 1 }.ToString(Formatting.None);
		if (account.pass != req.pass)
			return Error("wrong_password");

		token.user = account;
		return new JObject { ["ID"] = account.id, ["nik"] = account.nik, ["ab"] = account.ab, ["settings"] = new JObject() }.ToString(Formatting.None);
	}

	string CheckState(string body)
	{
		if (!TryGetToken(body, out Token token, out _))
			return TokenFail();
		if (token.user == null)
			return Error("not_logged_in");

		var answer = new JObject { ["ID"] = token.user.id, ["nik"] = token.user.nik, ["session_open"] = token.session != null };
		if (token.session != null)
			answer["session_sec"] = (int)(DateTime.Now - token.session.begin).TotalSeconds;
		return answer.ToString(Formatting.None);
	}

	string SessionBegin(string body)
	{
		if (!TryGetToken(body, out Token token, out JObject req))
			return TokenFail();
		if (token.user == null)
			return Error("not_logged_in");

		bend_Hardware hard;
		if (req.ContainsKey("hard_id"))
		{
			if (!hardware.TryGetValue((int)req["hard_id"], out hard) || hard.uid != (string)req["hard_uid"])
				return new JObject { ["re_send_hard"] = 1 }.ToString(Formatting.None);
		}
		else
		{
			hard = new bend_Hardware();
			hard.Read(req);
			hard.ID = hardware.Count + 1;
			hard.uid = Guid.NewGuid().ToString("N");
			hard.user_create = token.user.id;
			hard.created = DateTime.Now;
			hardware[hard.ID] = hard;
		}

		token.session = new Session { hardId = hard.ID, begin = DateTime.Now, afterCrash = req.ContainsKey(bend_Session.localMsg_isRunAfterCrash) };
		return new JObject { ["hard_id"] = hard.ID, ["hard_uid"] = hard.uid }.ToString(Formatting.None);
	}

	string StatData(string body)
	{
		if (!TryGetToken(body, out Token token, out JObject req))
			return TokenFail();
		if (token.session == null)
			return Error("session_not_found");

		string type = (string)req["t"] ?? "";
		token.session.stats.TryGetValue(type, out int count);
		token.session.stats[type] = ++count;
		return new JObject { ["saved"] = type, ["count"] = count }.ToString(Formatting.None);
	}

	bool TryGetToken(string body, out Token token, out JObject req)
	{
		req = JObject.Parse(body);
		return tokens.TryGetValue((string)req["token"] ?? "", out token);
	}

	string RandomPass()
	{
		var bytes = new byte[8];
		random.NextBytes(bytes);
		return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
	}

	internal static string OneLine(string json) => json.Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace("  ", "");

	static string Error(string error) => new JObject { ["error"] = error }.ToString(Formatting.None);

	static string TokenFail() => new JObject { ["token_fail"] = 1 }.ToString(Formatting.None);
}
