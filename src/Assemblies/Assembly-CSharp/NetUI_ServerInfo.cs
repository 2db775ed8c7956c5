/*
 * Shows the server-info panel: server-wide transport statistics with per-second rates, plus one
 * row per networked player with that player's connection statistics. Server-wide samples arrive
 * through SetInfoData and per-player samples through SetInfoPlayerData; both are dropped while the
 * panel is closed, because me is null then. Rates are recomputed only when at least a second of
 * server time has passed since the stored base sample, while the totals on screen follow every
 * sample. Show creates the panel once and toggles it. OnEnable reconciles the rows and reports the
 * view flag to the server through SetView.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class NetUI_ServerInfo : MonoBehaviour {
	/// <summary>
	/// Snapshot of server-wide counters; Init fills it from the transport layer, and GetPerSecDiff
	/// turns two snapshots into rates.
	/// </summary>
	public struct InfoData {
		public ushort fps;
		public uint serverTime;

		public int OutgoingMessageCount;
		public int OutgoingFullBytesCount;
		public int	OutgoingMessageQueueSize_WaitSend;
		public int IncomingPacketCount;

		public int totalConnectCount;
		public int logSize;

		
		internal void Init() {
			// Truncated to uint; SetInfoDataThis treats it as milliseconds when it divides the gap
			// by 1000.
			serverTime								 = (uint)NetworkTime.ServerTime;
			fps                                      = (ushort)AnaliticsFps.fps;
			OutgoingMessageCount                     = NetworkTransport.GetOutgoingMessageCount();
			OutgoingFullBytesCount                   = NetworkTransport.GetOutgoingFullBytesCount();
			byte err;
			OutgoingMessageQueueSize_WaitSend        = NetworkTransport.GetOutgoingMessageQueueSize(NetworkServer.serverHostId, out err);
			IncomingPacketCount                      = NetworkTransport.GetIncomingPacketCountForAllHosts();
			totalConnectCount						 = NetConnect.totalConnectCount;
			logSize                                  = NetManagerTools.logValidateLinesCount;
		}

	
		/// <summary>
		/// Subtracts an older snapshot v and divides by alpha, the seconds between the two. Only
		/// the four transport counters are filled, so fps, serverTime, totalConnectCount and
		/// logSize come back as zero. Example: 5000 outgoing messages now and 2000 before, with
		/// alpha 1.5, gives 2000 per second.
		/// </summary>
		internal InfoData GetPerSecDiff(InfoData v, float alpha) {
			return new InfoData() {
				OutgoingMessageCount = (int)((float)(OutgoingMessageCount-v.OutgoingMessageCount)/alpha),
				OutgoingFullBytesCount = (int)((float)(OutgoingFullBytesCount-v.OutgoingFullBytesCount)/alpha),
				OutgoingMessageQueueSize_WaitSend = (int)((float)(OutgoingMessageQueueSize_WaitSend-v.OutgoingMessageQueueSize_WaitSend)/alpha),
				IncomingPacketCount = (int)((float)(IncomingPacketCount-v.IncomingPacketCount)/alpha),
			}; // alpha-per second
		}
	}
   
	
	public static NetUI_ServerInfo me;
	public static NetUI_ServerInfo me_cached;
	public NetUI_ServerInfoPlayerItem baseItem;
	
	public RectTransform serverInfoRoot;
	internal InfoData infoData;
	public Text serverWorkTime;	
	public Text fps;
	public Text logSize;
	public Text totalConnectCount;
	public Text OutgoingMessageCount;
	public Text OutgoingFullBytesCount;
	public Text OutgoingMessageQueueSize_WaitSend;
	public Text IncomingPacketCount;
	public Text conn_state;
	public Text Local_IncomingPacketCount;
	public GameObject enableDebug;
	public GameObject disableDebugButton;
	
	/// <summary>
	/// Base snapshot for rates; it starts at default values, so the first sample at 1000 or more
	/// measures its rates from time zero.
	/// </summary>
	InfoData lastUpdate;
	/// <summary>
	/// Rates shown between recomputations; they hold their last values until the next recompute.
	/// </summary>
	InfoData perSec;
	
	List<NetUI_ServerInfoPlayerItem> items = new List<NetUI_ServerInfoPlayerItem>();

	void Awake() {
		me = this;
		baseItem.gameObject.SetActive(false);
	}

	void OnEnable() {
		me = this;
		
		UpdateList();
		hCursor.CheckState();
		
		SetView(true);
	}

	/// <summary>
	/// Rows are kept on close and are reconciled by UpdateList the next time the panel opens.
	/// </summary>
	void OnDisable() {
		me = null;
		hCursor.CheckState();
		
		SetView(false);
	}

	void SetView(bool b) {
		InputControl input = InputControl.GetFirstUser();
		if (!input) return;
		if (!input.netInput) return;
		if (input.netInput.isViewUI_ServerInfo == b) return;
		
		input.netInput.isViewUI_ServerInfo = b;
		input.netInput.Cmd_ChangeViewUI(input.netInput.isViewUI_AllMap, input.netInput.isViewUI_PlayersLists, b);
	}

	public	void ClosePressed() {
		gameObject.SetActive(false);
	}

	public	void PressShowServerInfo() {
		ClosePressed();
	}

	
	internal static void UpdateListIfEnabled() {
		if (me)
			me.UpdateList();
	}

	void Update() {
		// While the escape menu exists, the panel closes itself and skips the refresh.
		if (MenuEsc.me) {
			ClosePressed();
			return;
		}
		
		nTime.HourMinSec hms = new nTime.HourMinSec();
		hms.SetNetworkTime(0);
		serverWorkTime.text = hms.GetText(true, true, true, true);

		conn_state.text = " isClient: "+NetManager.isOnlineClient;
		
		// Exactly one of the two debug buttons is visible, chosen by the current flag.
		enableDebug.SetActive(!NetManager.me.useDebugViewForControls);
		disableDebugButton.SetActive(NetManager.me.useDebugViewForControls);

		
		// Read straight from the local transport every frame, not from the server samples.
		int totalIncomingPacketCount = NetworkTransport.GetIncomingPacketCountForAllHosts();
		Local_IncomingPacketCount.text   = totalIncomingPacketCount.ToString();
	}

	internal void UpdateList() {
		Debug.Log("update list ===================================");
		
		foreach(NetUI_ServerInfoPlayerItem i in items)
			i.markToDelete = true;
			
		foreach(InputControl i in InputControl.inputs) {
			if (i.netInput) 
				GetOrCreateItem(i).markToDelete = false;
		}

		for(int n=0; n<items.Count; n++)
			if (items[n].markToDelete) {
				Destroy(items[n].gameObject);
				items.RemoveAt(n);
				n--;
			}		
		
		items.Sort((a, b) => a.netInput.serverTimeCreated.CompareTo(b.netInput.serverTimeCreated));

		// refresh item pos		
		float sx, sy;
		Vector2 startLocalPos = baseItem.GetComponent<RectTransform>().anchoredPosition;
		sx = startLocalPos.x;
		sy = startLocalPos.y;

		Vector2 size = baseItem.GetComponent<RectTransform>().sizeDelta;
		for(int n=0; n<items.Count; n++) {
			NetUI_ServerInfoPlayerItem it = items[n];
			// Rows are numbered from 1 in sorted order.
			it.index.text = (n+1).ToString();
			it.GetComponent<RectTransform>().anchoredPosition = new Vector2(sx, sy);
			
			sy -= size.y + 2f;
		}	
	}

	NetUI_ServerInfoPlayerItem GetOrCreateItem(InputControl input) {
		foreach (NetUI_ServerInfoPlayerItem it in items)
			if (it.netInput==input.netInput)
				return it;
		

		NetUI_ServerInfoPlayerItem ret = Instantiate(baseItem, baseItem.transform.parent);
		ret.Set(input.netInput);
		items.Add(ret);
		
		return ret;
	}

	internal static void Show() {
		// Toggles: closes the panel if it is open, otherwise creates it on first use and opens it.
		bool runned = me && me.gameObject.activeSelf;
		
		if (!me_cached)
			me_cached = Instantiate(Nuligine.me.ui.netUiServerInfo, GameUI.me.rectUI);
		
		me = me_cached;
		
		me.gameObject.SetActive(!runned);	
	}

	internal static void SetInfoPlayerData(NetInputControl netInput, NetUI_ServerInfoPlayerItem.InfoData data) {
		if (!me)
			return;
			
		for(int n=0; n<me.items.Count; n++) {
			NetUI_ServerInfoPlayerItem it = me.items[n];
			// Only the first row for this input receives the sample; no row is created when none
			// exists.
			if (it && it.netInput==netInput) {
				it.AddDataInfo(data);
				return;
			}
		}
	}

	internal static void SetInfoData(InfoData setData) {
		if (me)
			me.SetInfoDataThis(setData);
	}
	
	void SetInfoDataThis(InfoData setData)  {
		// Rates refresh only once the gap reaches 1000 ms. For example, after a stored sample at
		// 5000, a sample at 5600 only updates the totals, and one at 6200 recomputes the rates
		// over 1.2 s.
		if (setData.serverTime-lastUpdate.serverTime >= 1000) {
			float timeFromLast = (setData.serverTime-lastUpdate.serverTime)/1000f;
			
			perSec = setData.GetPerSecDiff(lastUpdate, timeFromLast);
			
			lastUpdate = setData;
		}
		
		totalConnectCount.text        = hString.SeparateByStep(setData.totalConnectCount.ToString(), 3u, " ", true);
		fps.text                                      = setData.fps.ToString();
		logSize.text                                  = hString.SeparateByStep(setData.logSize.ToString(), 3u, " ", true);
		OutgoingMessageQueueSize_WaitSend.text        = setData.OutgoingMessageQueueSize_WaitSend.ToString();
		
		float f1;
		// Outgoing bytes per second, divided by 1024 to show kilobytes.
		f1 = (float)perSec.OutgoingFullBytesCount / 1024f;
		// Totals are shown in thousands by integer division; for example, 123456 messages show as
		// 123 k.
		OutgoingMessageCount.text                     = hString.SeparateByStep(perSec.OutgoingMessageCount.ToString(), 3u, " ", true) + "\t\ttotal "+hString.SeparateByStep((setData.OutgoingMessageCount/(1000)).ToString(), 3u, " ", true)+" k";
		
		float f2;
		// Total bytes go to whole kilobytes first by integer division, then to megabytes; for
		// example, 5000000 bytes give 4882 KB and about 4.77 MB.
		f2 = (float)((uint)setData.OutgoingFullBytesCount/1024) / 1024f;
		OutgoingFullBytesCount.text                   = hString.TrimAfterDot(f1.ToString())+" Kb\t\ttotal "+hString.TrimAfterDot(((float)f2).ToString())+" Mb";
		
		IncomingPacketCount.text                      = hString.SeparateByStep(perSec.IncomingPacketCount.ToString(), 3u, " ", true) + "\t\ttotal "+hString.SeparateByStep((setData.IncomingPacketCount/(1000)).ToString(), 3u, " ", true) + " k";
	}
	
	public void EnableDisableDebug() {
		// Flips the flag that Update reads to decide which debug button to show.
		NetManager.me.useDebugViewForControls = !NetManager.me.useDebugViewForControls;	
	}
}
