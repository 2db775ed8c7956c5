/*
 * Shows one row of the network players list: nickname in the player's color, list position, ping,
 * a marker for the local user, a platform icon and the player's current event. NetUI_PlayersList
 * clones a template row, calls Set once with the player's NetInputControl, then calls SetIndex
 * each time it rebuilds the order. Update keeps the ping and event text current every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class NetUI_PlayerListItem : MonoBehaviour {
	public Text       index;
	public Text       nikName;
	public Text       ping;
	
	         /// <summary>
	         /// Cached last shown index; -1 never matches a real position because rows are numbered
	         /// from 1, so the first SetIndex always writes the text.
	         /// </summary>
	         int               lastSetIndex = -1;
	internal NetInputControl   netInput;
	public   Image             ourPlayer;
	internal bool              markToDelete;
	public   GameObject        inCar;
	public RawImage            platform_ios;
	public RawImage            platform_android;
	public RawImage            platform_steam_linux;
	public RawImage            platform_steam_windows;
	public RawImage            platform_steam_macos;
	public	 Text              whereEvent;
	
	         /// <summary>
	         /// Starts at -1 so the first Update writes the ping unless the player's rtt is itself
	         /// -1.
	         /// </summary>
	         int               lastRtt = -1;

	internal void Set(NetInputControl setNetInput) {
		// A null input gives a placeholder row with a random name color and leaves netInput unset.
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
		
		// The in-car marker starts hidden; NetUI_PlayersList.UpdateInCar sets it every frame.
		inCar.SetActive(false);

		// At most one platform icon is shown; any other platform leaves all five hidden.
		platform_ios.enabled             = setNetInput.platform == RuntimePlatform.IPhonePlayer;
		platform_android.enabled         = setNetInput.platform == RuntimePlatform.Android;
		platform_steam_linux.enabled     = setNetInput.platform == RuntimePlatform.LinuxPlayer;
		platform_steam_macos.enabled     = setNetInput.platform == RuntimePlatform.OSXPlayer;
		platform_steam_windows.enabled   = setNetInput.platform == RuntimePlatform.WindowsPlayer;
		
		whereEvent.text = string.Empty;
	}

	internal void SetIndex(int setIndex) {
		if (lastSetIndex == setIndex)
			return;

		lastSetIndex = setIndex;

		index.text = setIndex.ToString();
	}

	public void Pressed() {
		Debug.Log("pressed on " + nikName);
	}

	void Update() {
		// Ping text is rewritten only when rtt changes, not every frame.
		if (netInput && lastRtt!=netInput.rtt) {
			lastRtt = netInput.rtt;
			ping.text = netInput.rtt.ToString();	
		}

		Net_BaseEvent be = netInput.curEvent;
		if (be) {
			nTime.HourMinSec hms = new nTime.HourMinSec();
			hms.SetNetworkTime(be.startSpawnTime);

			// Rebuilt every frame while the player has a current event, and cleared when there is
			// none.
			whereEvent.text = $"#{be.index} {be.tipName} {hms.GetText()}";
			
		}	else
			whereEvent.text = string.Empty;
	}
}
