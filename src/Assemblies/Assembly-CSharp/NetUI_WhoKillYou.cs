/*
 * Keeps per-opponent kill tallies for the local user and briefly shows a "kill you" banner. Show
 * passes each kill event to ShowMe, which finds or creates the opponent's record. Being killed
 * bumps killCount and opens the banner; killing them bumps deadCount and places a death icon on
 * their control. Update hides the banner once more than 2500 units of nTime.GameThisFrame have
 * passed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NetUI_WhoKillYou : MonoBehaviour {
	public static NetUI_WhoKillYou me;
	public Text text;
	public Text killCount;
	float ShowTime;
	
	/// <summary>
	/// killCount counts the times this player killed us, and deadCount the times we killed them.
	/// </summary>
	class KillAndDeadCount {
		public NetInputControl netInput;
		public int killCount;
		public int deadCount;
		public bool lastTimeHeKillUs;
	}

	List<KillAndDeadCount> killDeadArr = new List<KillAndDeadCount>();

	void Awake() {
		me = this;
		// me is set before the panel hides, so the static calls still reach it while it is
		// inactive.
		gameObject.SetActive(false);
	}

	public static void ResetCounters() {
		if (me)
			me.killDeadArr.Clear();
	}

	public static void Show(NetInputControl who, bool killUs, NetControl weKillControl=null) {
		if (me) me.ShowMe(who, killUs, weKillControl);
		else
			Debug.LogError("NetUI_WhoKillYou not found me, me == null");
	}

	void ShowMe(NetInputControl who, bool killUs, NetControl weKillControl=null) {
		if(!who || !InputControl.firstUser) return;
		KillAndDeadCount killDeadCount = GetUser(who);
		
		if (killUs) {
			killDeadCount.lastTimeHeKillUs = true;
			killDeadCount.killCount++;
		} else {
			killDeadCount.lastTimeHeKillUs = false;
			killDeadCount.deadCount++;
			// The icon text puts our kills of them over their kills of us.
			if (weKillControl)
				UI_EventIcon_Dead.CreateForNetControl(weKillControl, killDeadCount.deadCount+"/"+killDeadCount.killCount);
		}
		
	
		if (!killUs) return; // only show for user killer
	
		ShowTime = nTime.GameThisFrame;
		gameObject.SetActive(true);
		string colorHex = ColorUtility.ToHtmlStringRGB(who.color);
		Debug.Log("ColorHex: " + colorHex);
		text.text = "Player <color=#"+colorHex+">"+who.nikName+"</color> kill you!";
		// The banner uses the opposite order: their kills of us over our kills of them.
		killCount.text = killDeadCount.killCount+"/"+killDeadCount.deadCount;
	}

	void Update() {
		if (nTime.GameThisFrame - ShowTime > 2500) {
			gameObject.SetActive(false);
		}
	}

	KillAndDeadCount GetUser(NetInputControl who) {
		for(int n=0; n<killDeadArr.Count; n++) {
			KillAndDeadCount k = killDeadArr[n];
			if (k.netInput==who)
				return k;
		}
		
		KillAndDeadCount ret = new KillAndDeadCount();
		ret.netInput = who;
		killDeadArr.Add(ret);
		
		return ret;
	}

	public static void RemoveIfExists(NetInputControl net) {
		if (!me) return;
		
		for(int n=0; n<me.killDeadArr.Count; n++) {
			// Removes only the first matching record, then stops.
			if (me.killDeadArr[n].netInput == net) {
				me.killDeadArr.RemoveAt(n);
				n--;
				return;
			}
		}
	}
}
