/*
 * Manages the players-list panel that can be toggled open and closed, with one cloned row per
 * networked player. Show creates the panel once, keeps it in me_cached and toggles it. OnEnable
 * rebuilds the rows and reports the view flag to the server. OnDisable reports the flag off and
 * destroys every row, so rows exist only while the panel is open. UpdateListIfEnabled lets other
 * code refresh the rows only while the panel is showing, and Update refreshes the in-car markers
 * every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NetUI_PlayersList : MonoBehaviour {
	/// <summary>
	/// Non-null only while the panel is enabled, because OnDisable clears it; me_cached keeps the
	/// instance across closes.
	/// </summary>
	public static NetUI_PlayersList me;
	public static NetUI_PlayersList me_cached;
	public NetUI_PlayerListItem baseItem;
	List<NetUI_PlayerListItem> items = new List<NetUI_PlayerListItem>();

	void Awake() {
		me = this;
		// The template row stays hidden, and only its clones are shown.
		baseItem.gameObject.SetActive(false);
	}

	void OnEnable() {
		me = this;
		
		UpdateList();
		hCursor.CheckState();
		
		SetView(true);
	}

	void OnDisable() {
		me = null;
		hCursor.CheckState();
		
		SetView(false);
		
		for (int n=0; n < items.Count; n++)
			Destroy(items[n].gameObject);
		
		items.Clear();
	}

	void SetView(bool b) {
		InputControl input = InputControl.GetFirstUser();
		if (!input) return;
		if (!input.netInput) return;
		// Returns early when the flag already matches, so the server command goes out only on a
		// change; the other two view flags are passed through unchanged.
		if (input.netInput.isViewUI_PlayersLists == b) return;
		
		input.netInput.isViewUI_PlayersLists = b;
		input.netInput.Cmd_ChangeViewUI(input.netInput.isViewUI_AllMap, b, input.netInput.isViewUI_ServerInfo);
	}

	public	void ClosePressed() {
		gameObject.SetActive(false);
	}

	public	void PressShowServerInfo() {
		ClosePressed();
		NetUI_ServerInfo.Show();
	}

	
	internal static void UpdateListIfEnabled() {
		if (me)
			me.UpdateList();
	}

	void Update() {
		if (MenuEsc.me) {
			ClosePressed();
		}
		
		UpdateInCar();
	}

	internal void UpdateList() {
		Debug.Log("update list ===================================");
		
		foreach(NetUI_PlayerListItem i in items)
			i.markToDelete = true;
			
		foreach(InputControl i in InputControl.inputs) {
			if (i.netInput) 
				GetOrCreateItem(i).markToDelete = false;
		}

		// Removes rows that no current input claimed; n-- makes the loop recheck the index that
		// the next row shifted into.
		for(int n=0; n<items.Count; n++)
			if (items[n].markToDelete) {
				Destroy(items[n].gameObject);
				items.RemoveAt(n);
				n--;
			}		
		
		// Rows are ordered by the server time at which each player's NetInputControl was created.
		items.Sort((a, b) => a.netInput.serverTimeCreated.CompareTo(b.netInput.serverTimeCreated));

		// refresh item pos		
		float sx, sy;
		Vector2 startLocalPos = baseItem.GetComponent<RectTransform>().anchoredPosition;
		sx = startLocalPos.x;
		sy = startLocalPos.y;

		Vector2 size = baseItem.GetComponent<RectTransform>().sizeDelta;
		for(int n=0; n<items.Count; n++) {
			NetUI_PlayerListItem it = items[n];
			it.SetIndex(n+1);
			it.GetComponent<RectTransform>().anchoredPosition = new Vector2(sx, sy);
			
			// Each row sits its height plus 2 below the previous one; for example, a template at y
			// 0 with height 30 gives rows at 0, -32 and -64.
			sy -= size.y + 2f;
		}	
	}

	NetUI_PlayerListItem GetOrCreateItem(InputControl input) {
		foreach (NetUI_PlayerListItem it in items)
			if (it.netInput==input.netInput)
				return it;
		

		NetUI_PlayerListItem ret = Instantiate(baseItem, baseItem.transform.parent);
		ret.Set(input.netInput);
		items.Add(ret);
		
		return ret;
	}

	internal static void Show(bool isPressed) {
		// Only a press toggles the panel; a release does nothing.
		if (!isPressed)
			return;
	
		// Computed before me is reassigned; because me is null after OnDisable, a closed panel
		// reads as not running and gets opened.
		bool runned = me && me.gameObject.activeSelf;
		
		if (!me_cached)
			me_cached = Instantiate(Nuligine.me.ui.netPalyersList, GameUI.me.rectUI);
		
		me = me_cached;
		
		me.gameObject.SetActive(!runned);	
	}

	void UpdateInCar() {
		NetControl netControlInCar = null;
		InputControl firstInput = InputControl.firstUser;
		if (firstInput) 
			if (firstInput.netInput)
				if (firstInput.netInput.netControl) 
					netControlInCar = firstInput.netInput.netControl.parentNetControl;
	

		for(int n=0; n<items.Count; n++) {
			NetUI_PlayerListItem it = items[n];
			
			// Marks every row whose control has the same parent as the local user's control,
			// including the local user's own row; all markers hide when the user has no parent
			// control.
			bool enable = netControlInCar &&
				it.netInput &&
				it.netInput.netControl &&
				it.netInput.netControl.parentNetControl==netControlInCar;			
			
			it.inCar.gameObject.SetActive(enable);	
		}
	}
}
