/*
 * Shows one row of the server list: ip, port, players, connection state, language flag,
 * description and whether joining is allowed. NetUI_ClinetChoiseServer sets sortIdx, then calls
 * SetIPAndPort and SetData, and orders the rows by sortIdx. SetIPAndPort and SetLang can overwrite
 * that sortIdx. Pressing the row asks that parent to connect using serverGUID, and shows waitInfo
 * until the request finishes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Threading.Tasks;
using System.Net.NetworkInformation;

public class NetUI_ServerItem : MonoBehaviour
{
	private static bool developTest_connectToLocalHost;

	/// <summary>
	/// Only in debug builds: any argument containing "connectToLocalHost" raises the flag and
	/// forces the online menu to show. The flag is cleared the first time a localhost row becomes
	/// connectable.
	/// </summary>
	public static void CheckDevelopConnectToServer()
	{
		if (!Debug.isDebugBuild)
			return;

		developTest_connectToLocalHost =
			System.Environment.GetCommandLineArgs().Any(t => t.IndexOf("connectToLocalHost") != -1);

		if (developTest_connectToLocalHost)
			MenuEsc.me.ResetAllShowAs().needShowOnline = true;
	}

	public string ip_address;
	public int port;

	public Text txt_index;
	public Localize txt_player_count;
	public Localize txt_conn_count;
	public Localize txt_ip;

	public Localize txt_ping;

	public Localize txt_desk;

	public Image waitInfo;

	public GameObject canReConnect;
	public GameObject alredyConnected;

	public Text lang;
	public Image lang_ru;
	public Image lang_en;
	public Image lang_ch;

	bool isCanConnect;


	void SetCanConnect(bool setCan)
	{
		var textColor = setCan ? new Color(0f, 1f, 0f, 0.85f) : new Color(0.3f, 0.3f, 0.3f, 85);

		txt_index.color = textColor;
		txt_desk.ui.color = textColor;
		txt_player_count.ui.color = textColor;
		txt_ping.ui.color = textColor;
		txt_ip.ui.color = textColor;

		isCanConnect = setCan;

		if (isCanConnect && isLocalHost &&
			developTest_connectToLocalHost)
		{
			developTest_connectToLocalHost = false;
		}
	}


	void Awake()
	{
		isLocalHost = ip_address == "127.0.0.1";
		waitInfo.enabled = false;
		// Starting at -1 means the first SetIPAndPort call writes the port text unless it also
		// passes -1.
		port = -1;
		txt_ip.text = "";
		SetCanConnect(false);
		txt_player_count.text = "(-/-)";
		SetLang("");
		txt_desk.text = string.Empty;
	}

	void OnEnable()
	{
		SetData();
	}

	internal int sortIdx;

	public void SetIPAndPort(string strIp, int setPort, int setIndex)
	{
		txt_index.text = setIndex.ToString();
		ip_address = strIp;

		if(strIp == "127.0.0.1")
		{
			// Puts localhost first, though a SetLang call that enables a language flag replaces
			// this value.
			sortIdx = 0;
		}

		if (port != setPort)
		{
			port = setPort;
			txt_ip.text = port.ToString();
		}
	}
	internal RectTransform r;

	bool isLocalHost;

	async Task PressedAsync()
	{
		// In the editor, rows that cannot be connected to still accept presses.
		if (!isCanConnect && !Application.isEditor)
			return;

		var menu = GetComponentInParent<NetUI_ClinetChoiseServer>();

		waitInfo.enabled = true;
		await menu.Async_ConnectToServer(serverGUID);
		waitInfo.enabled = false;
	}

	public void UIPressed()
	{
		Debug.Log("Pressed on server " + ip_address);
		PressedAsync();
	}

	public bool markAsUnused;
	internal string serverGUID;

	public void SetData(int count = 0, int connCount = 0, int max = 0, int connState = 0, string set_lang = "", string set_desk = "", bool setCanConnect = false)
	{
		txt_player_count.text = "(" + count + "/" + max + ")";
		txt_conn_count.text = "" + connCount;

		// connState 1 always offers reconnect; connState 2 offers reconnect when offline and shows
		// "already connected" when online.
		canReConnect.SetActive(connState == 1 || (connState == 2 && !NetManager.isOnlineClient));
		alredyConnected.SetActive(connState == 2 && NetManager.isOnlineClient);

		// Example: count 3, connCount 4, max 10 and setCanConnect true gives 4 < 10, then 3 < 10,
		// so the row is connectable. A full count is still connectable when connState is nonzero.
		// A connCount at or above max, or a false flag, blocks it.
		if (connCount >= max || !setCanConnect)
			SetCanConnect(false);
		else
			SetCanConnect(count < max || connState != 0);

		SetLang(set_lang);

		txt_desk.text = set_desk;
	}


	void SetLang(string set_lang)
	{
		// The flags refresh only when the code changes, but sortIdx is reapplied on every call.
		// Matching the system language gives ch 1, ru 2, en 3; other languages get 101 to 103,
		// which places them after the matching group.
		if (lang.text != set_lang)
		{
			lang.text = set_lang;
			lang_ru.enabled = set_lang == "ru";
			lang_en.enabled = set_lang == "en";
			lang_ch.enabled = set_lang == "ch";

		}

		if(lang_ch.enabled)
			sortIdx = isLang_CH ? 1 : 101;

		if(lang_ru.enabled)
			sortIdx = isLang_RU ? 2 : 102;

		if (lang_en.enabled)
			sortIdx = isLang_EN ? 3 : 103;
	}

	bool isLang_CH { get {

			return (Application.systemLanguage == SystemLanguage.Chinese
				|| Application.systemLanguage == SystemLanguage.ChineseSimplified
				|| Application.systemLanguage == SystemLanguage.ChineseTraditional);
		} }
		
		bool isLang_RU { get {

			return (Application.systemLanguage == SystemLanguage.Russian
				|| Application.systemLanguage == SystemLanguage.Belarusian
				|| Application.systemLanguage == SystemLanguage.Ukrainian);
		} }

		bool isLang_EN { get {

			return (Application.systemLanguage == SystemLanguage.English
				|| Application.systemLanguage == SystemLanguage.Dutch
				|| Application.systemLanguage == SystemLanguage.French
				|| Application.systemLanguage == SystemLanguage.German
				|| Application.systemLanguage == SystemLanguage.Italian
				);
		} }



}
