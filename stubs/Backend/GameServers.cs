// Stand-in for the backend's match making: the game servers it knows (a list in AlwaysOnline.defServer's form, each port
// with its mode group in brackets: "127.0.0.1:7800(FreeRoam),7802(Race)"), asked for their players over their lobby port
// (game port + 1, answered by NetManagerTools.UpLobbyServer) at each request, through the project's SimpleUDP.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;

class GameServers
{
	class Server
	{
		internal string ip;
		internal int port;
		internal string modeGroup;
		internal bend_MatchMaking.AnsverItem info;
	}

	const int askTimeoutMs = 300;
	readonly List<Server> servers = new List<Server>();

	internal GameServers(string list)
	{
		AlwaysOnline.Read();
		if (string.IsNullOrEmpty(list))
			list = AlwaysOnline.defServer;

		foreach (string one in list.Split('+'))
		{
			int dd = one.IndexOf(':');
			if (dd == -1)
				continue;
			string ip = one.Substring(0, dd);
			foreach (string portStr in one.Substring(dd + 1).Split(','))
			{
				int b = portStr.IndexOf('(');
				string mode = b == -1 ? NetUI_OnlineModeGroup.ModeGroup.FreeRoam.ToString() : portStr.Substring(b + 1).TrimEnd(')');
				if (int.TryParse(b == -1 ? portStr : portStr.Substring(0, b), out int port))
					servers.Add(new Server { ip = ip, port = port, modeGroup = mode });
			}
		}
	}

	internal string Describe() => string.Join(", ", servers.Select(s => s.ip + ":" + s.port + " " + s.modeGroup));

	// /match/list/: the servers of the client's online version, with their players now and whether this user is on one
	internal async Task<string> List(JObject req)
	{
		var items = new List<bend_MatchMaking.AnsverItem>();
		if ((int?)req["online_protocol_version"] == AlwaysOnline.onlineVersion)
		{
			await Ask((string)req["userNetGuid"]);
			items.AddRange(servers.Select(s => s.info));
		}

		string answer = JsonHelper.ToJson(items.ToArray());
		Console.WriteLine("backend: /match/list/ " + req.ToString(Newtonsoft.Json.Formatting.None) + " -> " + answer);
		return answer;
	}

	// /match/try_connect_to_game_server/: the asked server, or ("auto") the one of the mode group with room, in the user's
	// language first and then the fullest; "fail_because_busy" when there is none
	internal async Task<string> TryConnect(string body)
	{
		var req = JsonUtility.FromJson<bend_MatchMaking.ConnectToGameServer>(body);
		Server pick = null;
		if (req.online_protocol_version == AlwaysOnline.onlineVersion)
		{
			await Ask(req.userNetGuid);
			var free = servers.Where(s => s.info.isCanConnect);
			pick = req.serverGUID == "auto"
				? free.Where(s => s.modeGroup == req.selectModeGroup)
					.OrderByDescending(s => s.info.lang == req.lang).ThenByDescending(s => s.info.playerCount).FirstOrDefault()
				: free.FirstOrDefault(s => s.info.serverGUID == req.serverGUID);
		}

		string answer = pick == null ? "fail_because_busy"
			: JsonUtility.ToJson(new bend_MatchMaking.ConnectToGameServerAnswer { ip = pick.ip, port = pick.port });
		Console.WriteLine("backend: /match/try_connect_to_game_server/ " + Backend.OneLine(body) + " -> " + answer);
		return answer;
	}

	// asks every server's lobby port; a server that does not answer in time is listed as one that can't be joined
	async Task Ask(string privateID)
	{
		var udp = new SimpleUDP(0, false);
		foreach (var s in servers)
		{
			s.info = new bend_MatchMaking.AnsverItem
			{
				ip = s.ip, port = s.port, serverGUID = s.ip + ":" + s.port, playModeGroup = s.modeGroup,
				playModeDesc = UNet_Settings.GetDescByMode(ModeOf(s.modeGroup)), lang = "",
			};
			string msg = "ip:" + s.ip + "|port:" + s.port + "|";
			if (!string.IsNullOrEmpty(privateID))
				msg += "privateID:" + privateID + "|";
			udp.SendString(msg, s.ip, s.port + 1);
		}

		int answered = 0;
		var start = DateTime.Now;
		while (answered < servers.Count && (DateTime.Now - start).TotalMilliseconds < askTimeoutMs)
		{
			await Task.Delay(10);
			var messages = udp.GetNewMessages();
			if (messages == null)
				continue;

			foreach (var mess in messages)
			{
				int port = mess.GetValByKey("port").ToIntFafe();
				var s = servers.FirstOrDefault(x => x.ip == mess.GetValByKey("ip") && x.port == port);
				if (s == null)
					continue;
				answered++;
				s.info.playerCount = mess.GetValByKey("count").ToIntFafe();
				s.info.connectsCount = mess.GetValByKey("conn", false).ToIntFafe();
				s.info.playersMaxCount = mess.GetValByKey("max").ToIntFafe();
				s.info.lang = mess.GetValByKey("lang", false) ?? "";
				s.info.connState = mess.GetValByKey("connState", false).ToIntFafe();
				s.info.isCanConnect = s.info.playerCount < s.info.playersMaxCount;
			}
		}
		udp.Destroy(false);
	}

	static UNet_Settings.Mode ModeOf(string modeGroup)
	{
		return Enum.TryParse(modeGroup, out UNet_Settings.Mode mode) ? mode : UNet_Settings.Mode.None;
	}
}
