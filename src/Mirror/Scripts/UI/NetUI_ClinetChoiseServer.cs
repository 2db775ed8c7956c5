using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using static bend_MatchMaking;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class NetUI_ClinetChoiseServer : MonoBehaviour
{
	public MenuButton disconnectButton;
	public MenuButton connectButton;
	public GameObject connectingToServer;

	SimpleUDP get_lobby_info_upd;

	public NetUI_ServerItem baseItem;
	public RectTransform contentRect;
	Vector2 contentSize;

	void Awake()
	{
		connectingToServer.gameObject.SetActive(false);

		// modeGroups
		modeGroups = GetComponentsInChildren<NetUI_OnlineModeGroup>(true);
		wasAwake = true;

		contentSize = contentRect.sizeDelta;
		baseItem.gameObject.SetActive(false);

		AlwaysOnline.Read();
		onlineVersion.text = "Online Version: " + AlwaysOnline.onlineVersion;

		SetSelectMode(NetUI_OnlineModeGroup.ModeGroup.FreeRoam);

		OnEnable();
	}

	async Task UpdateServerListReq()
	{
		if (RequestUDP.isInRequest(RequestUDP.ip_Mirror, "/match/list/", 2000))
			return;

		string privateID = NetConnect.GetPrivateID();

		JObject _args = new JObject
		{
			{"online_protocol_version", AlwaysOnline.onlineVersion },
			{"userNetGuid", privateID },
			{"lang", Application.systemLanguage.ToString() },
		};

		if(bend_Client.me)
			bend_Client.me.token?.WriteToken(_args);

		Debug.Log("Start Requ " + nTime.Ms);
		updateList.SetActive(true);
		var req = await RequestUDP.AsyncRequestJson(RequestUDP.ip_Mirror, "/match/list/", _args);
		updateList.SetActive(false);
		Debug.Log("end Req " + nTime.Ms);
		if (req != null && req.isError==0)
		{
			Debug.Log("Result: " + req.result);
			lastData = JsonHelper.FromJson<AnsverItem>(req.result);
			SetServersData(lastData);
		}
	}

	void SetServersData(AnsverItem[] servers)
	{
		foreach (var it in items)
			it.markAsUnused = true;

		foreach (var modeGroup in modeGroups)
			modeGroup.tmpCountPlayers = modeGroup.tmpCountServers = 0;

		int sortOrder = 20;
		int totalIdx = 0;

		int totalPlayers = 0;
		var search_selectMode = selectMode.ToString();


		foreach (var serverInfo in servers)
		{
			if (serverInfo.playModeGroup == search_selectMode)
			{
				var item = GetOrCreatItem(serverInfo.serverGUID);
				item.gameObject.SetActive(true);
				item.sortIdx = ++sortOrder;

				item.serverGUID = serverInfo.serverGUID;
				item.SetIPAndPort(serverInfo.ip, serverInfo.port, ++totalIdx);

				item.SetData(serverInfo.playerCount, serverInfo.connectsCount,
					serverInfo.playersMaxCount, serverInfo.connState, serverInfo.lang, serverInfo.playModeDesc, serverInfo.isCanConnect);
			}


			NetUI_OnlineModeGroup modeGroup = TryGetModeGroup(serverInfo.playModeGroup);
			if(modeGroup!=null)
			{
				modeGroup.tmpCountServers++;
				modeGroup.tmpCountPlayers += serverInfo.playerCount;
			}


			totalPlayers += serverInfo.playerCount;
		}

		totalPlayersTxt.text = hString.SeparateByStep(totalPlayers.ToString(), 3, " ", true);

		foreach (var modeGroup in modeGroups)
			modeGroup.UpPlayersAndServersCount();

		foreach (var it in items)
			it.gameObject.SetActive(!it.markAsUnused);

		UpdateSort();
	}

	NetUI_OnlineModeGroup TryGetModeGroup(string modeStr)
	{
		foreach (var modeGroup in modeGroups)
			if (modeGroup.modeStr == modeStr)
				return modeGroup;
		return null;
	}


	NetUI_ServerItem GetOrCreatItem(string serverGUID)
	{
		foreach (var it in items)
			if (it.markAsUnused && it.serverGUID == serverGUID)
			{
				it.markAsUnused = false;
				return it;
			}

		foreach (var it in items)
			if (it.markAsUnused && !it.gameObject.activeSelf)
			{
				it.markAsUnused = false;
				return it;
			}

		var creat = Instantiate(baseItem, baseItem.transform.parent);
		creat.r = creat.GetComponent<RectTransform>();
		items.Add(creat);
		return creat;
	}




	void UpdateListServers_FromRemoteSettings()
	{
		List<IpAndPort> serversList = GetServersList(GetRemoteSettingsVal(AlwaysOnline.onlineVersion));

		Debug.Log("UpServerList [" + serversList.Count + "] ");

		int totalIdx = 0;
		foreach (var it in items)
			Destroy(it.gameObject);
		items.Clear();

		int sortOrder = 10;
		foreach (var it in serversList)
		{
			var creat = Instantiate(baseItem, baseItem.transform.parent);
			if (Application.isEditor &&  sortOrder==10)
			{
				sortOrder++;
				creat.sortIdx = 0;
			}
			else
			{
				creat.sortIdx = ++sortOrder;
			}

			creat.SetIPAndPort(it.ip, it.port, ++totalIdx);
			creat.r = creat.GetComponent<RectTransform>();
			items.Add(creat);
			creat.gameObject.SetActive(true);
		}

		UpdateSort();
	}

	void UpdateSort()
	{
		items.Sort((a, b) => a.sortIdx.CompareTo(b.sortIdx));
		float h = 0;
		foreach (var it in items)
		{
			if (!it.markAsUnused)
			{
				it.r.anchoredPosition = new Vector2(it.r.anchoredPosition.x, h);
				h -= it.r.sizeDelta.y - 10;
			}
		}
	}

	List<NetUI_ServerItem> items = new List<NetUI_ServerItem>();

	bool hasFocus = true;

	void OnEnable()
	{
		if (wasAwake)
		{
			RemoteSettings.ForceUpdate();
			RequestUDP.ResetRequestTime(RequestUDP.ip_Mirror, "/match/list/");
			UpdateServerListReq();
		}
	}

	void OnDisable()
	{
		if (get_lobby_info_upd != null)
			get_lobby_info_upd.Destroy();
		get_lobby_info_upd = null;
	}

	void OnDestroy()
	{
		OnDisable();
	}


	void Update()
	{
		UpdateServerListReq();

		disconnectButton.gameObject.SetActive(NetManager.isOnlineClient);
		connectButton.gameObject.SetActive(!NetManager.isOnlineClient);

		if (NetManager.isOnlineClient)
		{
			var s = disconnectButton.GetComponent<RectTransform>().sizeDelta;
		}

		if (NetConnect.curConnect && NetConnect.curConnect.disconnectPressTime > 1 &&
			nTime.Ms - NetConnect.curConnect.disconnectPressTime > 2000)
			DropPressed();
	}


	float last_time_ask;

	void upAsk()
	{
		if (nTime.Ms - last_time_ask < 1500 || !hasFocus)
			return;

		last_time_ask = nTime.Ms;

		foreach (var it in items)
		{
			string msg = "ip:" + it.ip_address + "|port:" + it.port + "|";

			if (isNeedAskWeOnServer() && !string.IsNullOrEmpty(NetConnect.GetPrivateID()))
				msg += "privateID:" + NetConnect.GetPrivateID() + "|";

			if (get_lobby_info_upd == null)
			{
				get_lobby_info_upd = new SimpleUDP(0, false);
			}
			get_lobby_info_upd.SendString(msg, it.ip_address, it.port + 1);
		}
	}

	bool isNeedAskWeOnServer()
	{
		return true;
	}

	void UpReciveInfo()
	{
		if (get_lobby_info_upd == null)
			return;

		var messages = get_lobby_info_upd.GetNewMessages();
		if (messages == null)
			return;

		foreach (var mess in messages)
		{
			string _ip = mess.GetValByKey("ip");
			int _port = mess.GetValByKey("port").ToIntFafe();

			NetUI_ServerItem server = items.FirstOrDefault(it => it.ip_address == _ip && it.port == _port);
			if (server)
			{
				int count = mess.GetValByKey("count").ToIntFafe();
				int max = mess.GetValByKey("max").ToIntFafe();
				int conn = mess.GetValByKey("conn", false).ToIntFafe();
				int connState = mess.GetValByKey("connState", false).ToIntFafe();
				string lang = mess.GetValByKey("lang", false);
				string desk = mess.GetValByKey("desk", false);
				server.SetData(count, conn, max, connState, lang, desk);
			}
		}
	}

	private void OnApplicationFocus(bool set_hasFocus)
	{
		hasFocus = set_hasFocus;
		if (get_lobby_info_upd != null)
			get_lobby_info_upd.Destroy();
		get_lobby_info_upd = null;
	}

	public void DisconectPressed()
	{
		Debug.Log("Disconnect Pressed");
		if (NetConnect.curConnect)
		{
			float pressTime = NetConnect.curConnect.disconnectPressTime;

			if (pressTime < 1 || nTime.Ms - pressTime > 1000)
			{
				NetConnect.curConnect.Cmd_DisconnectMe();
				NetConnect.curConnect.disconnectPressTime = nTime.Ms;
			}
		}
		else
		{
			NetManager.me.StopHost();
		}
	}

	public void DropPressed()
	{
		Debug.Log("Drop Pressed");
		if (NetConnect.curConnect)
			NetConnect.curConnect.disconnectPressTime = 0;
		NetManager.me.StopHost();
	}

	public string GetProjectName()
	{
		string[] s = Application.dataPath.Split('/');
		string projectName = s[s.Length - 2];
		Debug.Log("project = " + projectName);
		return projectName;
	}


	#region static variables

	internal static string lastListPorts;

	internal static string GetRemoteSettingsVal(int buildVersion)
	{
		string key = "servers_list";
		key += "_v" + buildVersion;

		var strData = RemoteSettings.GetString(key, "");

		if (string.IsNullOrEmpty(strData) && string.IsNullOrEmpty(lastListPorts))
		{
			AlwaysOnline.Read();
			strData = AlwaysOnline.defServer;
		}

		if (lastListPorts != strData && !string.IsNullOrEmpty(strData))
		{
			lastListPorts = strData;
			Debug.Log("" + key + "=" + strData);
		}

		return strData;
	}

	internal static List<IpAndPort> GetServersList(string val, bool canShowAdditionalItemsForEditor = true)
	{
		if (canShowAdditionalItemsForEditor && Debug.isDebugBuild)
		{
			val = "127.0.0.1:" + NetManager.usePort + "+" + val;
		}

		val = val.Replace("---", "+")
			.Replace("--", "+")
			.Replace("-", "+");
		var strItems = val.Split('+').ToList();

		return FixMultyPorts(strItems);
	}

	internal struct IpAndPort
	{
		internal string ip;
		internal int port;
	}

	static List<IpAndPort> FixMultyPorts(List<string> strItems)
	{
		List<IpAndPort> onlySingle = new List<IpAndPort>();

		foreach (var one in strItems)
		{
			//10.0.0.2:7777,,8777
			int dd = one.IndexOf(":");
			if (dd != -1)
			{
				string ip = one.Substring(0, dd);
				dd++;
				string port_str = one.Substring(dd, one.Length - dd);

				var ports = port_str.Split(',');
				foreach (var port in ports)
				{
					int dd_b = port.IndexOf('(');
					int p;
					if (int.TryParse(dd_b != -1 ? port.Substring(0, dd_b) : port, out p))
						onlySingle.Add(new IpAndPort() { ip = ip, port = p });
				}
			}
		}

		return onlySingle;
	}
	#endregion

	bool wasAwake;

	public Text onlineVersion;
	public GameObject updateList;

	public Text totalPlayersTxt;

	public GameObject modes;

	public NetUI_OnlineModeGroup.ModeGroup selectMode;

	NetUI_OnlineModeGroup[] modeGroups;



#pragma warning disable CS0649
	AnsverItem[] lastData;
#pragma warning restore CS0649

	public void SetSelectMode(NetUI_OnlineModeGroup.ModeGroup mode)
	{
		selectMode = mode;
		foreach (var modeGroup in modeGroups)
			modeGroup.UpdateSelect(selectMode);

		if (lastData != null)
			SetServersData(lastData);
	}

	public void Press_ConnectToServer()
	{
		Async_ConnectToServer();
	}

	internal async Task Async_ConnectToServer(string serverGUID = "auto")
	{
		if (RequestUDP.isInRequest(RequestUDP.ip_Mirror, "/match/try_connect_to_game_server/", 0))
			return;

		connectingToServer.gameObject.SetActive(true);

		float pressTime = nTime.Ms;

		ConnectToGameServer _args = new ConnectToGameServer()
		{
			token = bend_Client.getAcessToken,
			serverGUID = serverGUID,
			userNetGuid = NetConnect.GetPrivateID(),
			selectModeGroup = selectMode.ToString(),
			online_protocol_version = AlwaysOnline.onlineVersion,
			lang = Application.systemLanguage.ToString()
		};

		var req = await RequestUDP.AsyncRequestObj2Json(RequestUDP.ip_Mirror, "/match/try_connect_to_game_server/", _args);

		float executeTime = nTime.Ms - pressTime;
		if(executeTime < 1500)
		{
			await Task.Delay(1500 - (int)executeTime);
		}

		connectingToServer.gameObject.SetActive(false);

		if (req != null && req.result != "fail_because_busy")
		{
			var result = JsonUtility.FromJson<ConnectToGameServerAnswer>(req.result);
			NetManager.me.ConnectTo(result.ip, result.port);
		}
	}

}
