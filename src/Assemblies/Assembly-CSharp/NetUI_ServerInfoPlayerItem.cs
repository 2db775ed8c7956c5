/*
 * Shows one player's row in the server-info panel. Set fills in the name and platform once,
 * AddDataInfo applies connection statistics from each sample, and Update refreshes the ping and
 * the connection times. Each sample is kept in infoData. Per-second rates are recomputed only when
 * more than a second of server time separates a sample from lastUpdate, so the rate text holds its
 * last values in between, while the totals and ping follow every sample.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class NetUI_ServerInfoPlayerItem : MonoBehaviour {
	/// <summary>
	/// Per-connection snapshot; Init reads it from the player's transport connection, and
	/// GetPerSecDiff turns two snapshots into rates.
	/// </summary>
	public struct InfoData {
		internal short rtt;
		public int serverTime;

		internal int IncomingPacketCount;
		

		internal int OutgoingMessageCount;
		internal int GetOutgoingBytes;
		internal int MaxAllowedBandwidth;

		public int serverTimeNetConnectCreated;
		public int connectionCreateCount;

		internal byte fps;
		
		internal void Init(NetInputControl it) {
			// Every transport query below uses this connection's hostId and connectionId.
			NetworkConnection con = it.connect2player;

			serverTime					  = NetworkTime.ServerTime;
			byte error;
			rtt							  = (short)NetworkTransport.GetCurrentRTT  (con.hostId, con.connectionId, out error);
			IncomingPacketCount           = (int)NetworkTransport.GetIncomingPacketCount(con.hostId, con.connectionId, out error);
			OutgoingMessageCount          = (int)NetworkTransport.GetOutgoingMessageCountForConnection(con.hostId, con.connectionId, out error);
			GetOutgoingBytes              = (int)NetworkTransport.GetOutgoingFullBytesCountForConnection(con.hostId, con.connectionId, out error);
			MaxAllowedBandwidth           = (int)NetworkTransport.GetMaxAllowedBandwidth(con.hostId, con.connectionId, out error);
			
			// Zero when the player has no netConnect; Update then shows the row as lost.
			serverTimeNetConnectCreated   =it.netConnect ? it.netConnect.serverTimeCreated : 0;
			connectionCreateCount		  = it.connectionCreateCount;
			fps							  = it.fps;
		}

		internal InfoData GetPerSecDiff(InfoData v, float alpha) {
			InfoData ret = new InfoData();
			// A gap of more than 10 seconds returns all-zero rates.
			if (alpha>10f) return ret;
			
			// Example: 900 messages now and 300 before, with alpha 1.2, gives 500 per second.
			ret.OutgoingMessageCount = (int)((OutgoingMessageCount-v.OutgoingMessageCount)/alpha);
			ret.GetOutgoingBytes = (int)((GetOutgoingBytes-v.GetOutgoingBytes)/alpha);
			ret.IncomingPacketCount = (int)((IncomingPacketCount-v.IncomingPacketCount)/alpha);
			
			return ret;
		}
	}
	
	public Text index;
	public Text nikName;
	public Text time;
	public Text ping;
	
	public Text IncomingPacketCount;
	public Text OutgoingMessageCount;
	public Text GetOutgoingBytes;
	public Text sendTotal;
	public Text MaxAllowedBandwidth;
	public Text connectionCreateCount;
	public Text fps;
	
	public RawImage platform_ios;
	public RawImage platform_android;
	public RawImage platform_steam_linux;
	public RawImage platform_steam_windows;
	public RawImage platform_steam_macos;
	
	int lastRtt = -1;

	internal NetInputControl netInput;
	public Image             ourPlayer;
	internal bool            markToDelete;
	/// <summary>
	/// infoData is the latest sample, lastUpdate is the base of the current rates, and perSec holds
	/// those rates.
	/// </summary>
	InfoData                 infoData, lastUpdate, perSec;

	internal void AddDataInfo(InfoData data) {
		infoData = data;
		
		// The gap must be strictly over 1000 ms, so a gap of exactly 1000 waits for the next
		// sample.
		if (data.serverTime-lastUpdate.serverTime > 1000) {
			float timeFromLast = (data.serverTime-lastUpdate.serverTime)/1000f;
			
			perSec = data.GetPerSecDiff(lastUpdate, timeFromLast);
			lastUpdate = data;
		}
		
		// Stays blank unless the connection was created more than once.
		connectionCreateCount.text	= data.connectionCreateCount>1 ? data.connectionCreateCount.ToString() : "";
		ping.text                   = data.rtt.ToString();
		IncomingPacketCount.text    = perSec.IncomingPacketCount.ToString();
		
		OutgoingMessageCount.text   = perSec.OutgoingMessageCount.ToString();
		
		float f1;
		f1 = perSec.GetOutgoingBytes / 1024f;

		GetOutgoingBytes.text       = hString.TrimAfterDot(f1.ToString());
		MaxAllowedBandwidth.text    = data.MaxAllowedBandwidth.ToString();
		
		
		float f2;
		// Total sent bytes in megabytes; for example, 3145728 bytes show as 3.
		f2 = data.GetOutgoingBytes / 1024f / 1024f;

		sendTotal.text              = hString.TrimAfterDot(f2.ToString());
		
		fps.text                    = data.fps.ToString();
	}

	internal void Set(NetInputControl setNetInput) {
		if (!setNetInput) {
			nikName.text = "some nik name";
			nikName.color = new Color(mRandom.Range01(), mRandom.Range01(), mRandom.Range01());				
			gameObject.SetActive(true);
			return;
		}
		
		netInput = setNetInput;

		nikName.text  = netInput.nikName;
		nikName.color = netInput.color;
		ourPlayer.enabled = setNetInput.input.isUser();
		
		gameObject.SetActive(true);
		
		platform_ios.enabled             = setNetInput.platform == RuntimePlatform.IPhonePlayer;
		platform_android.enabled         = setNetInput.platform == RuntimePlatform.Android;
		platform_steam_linux.enabled     = setNetInput.platform == RuntimePlatform.LinuxPlayer;
		platform_steam_macos.enabled     = setNetInput.platform == RuntimePlatform.OSXPlayer;
		platform_steam_windows.enabled   = setNetInput.platform == RuntimePlatform.WindowsPlayer;
	}

	public void Pressed() {
		Debug.Log("pressed on " + nikName);
	}

	void Update() {
		// Ping is also written from the live rtt whenever it changes, besides the sampled value
		// that AddDataInfo writes.
		if (netInput && lastRtt != netInput.rtt) {
			lastRtt = netInput.rtt;
			ping.text = netInput.rtt.ToString();	
		}
		
		nTime.HourMinSec hms = new nTime.HourMinSec();
		hms.SetNetworkTime(netInput.serverTimeCreated);
		
		string txt = hms.GetText();
		
		// If the latest sample had no netConnect, or no sample has arrived yet, the connection is
		// marked lost.
		if (infoData.serverTimeNetConnectCreated == 0) {
			time.text = txt + "\t- lost";
			
		} else if (infoData.connectionCreateCount == 1) {
			time.text = txt;	
			
		} else {
			// When the connection has been created more than once, the current connection's
			// creation time is added in brackets.
			hms.SetNetworkTime(infoData.serverTimeNetConnectCreated);

			txt += " (" + hms.GetText() + ")";
				
			time.text = txt;
		}
	}
}
