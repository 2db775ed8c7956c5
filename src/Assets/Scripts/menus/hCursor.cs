using System.Collections.Generic;
using UnityEngine;

// The mouse cursor: shown while a window worked with the mouse is open, hidden for playing (mouse look),
// while a selection wheel reads the mouse motion and while a gamepad drives the menus.
// Each window calls CheckState when it opens or closes.
public static class hCursor
{
	// The GUIs that hold the pointer now (a wheel being chosen from): the camera does not turn, and menu
	// buttons take no presses.
	internal static List<Object> overrideGUI = new List<Object>();

	internal static bool isIgnoreAllPressed
	{
		get { return overrideGUI.Count > 0; }
	}

	internal static void OverrideGUI(Object who, bool isOverride)
	{
		if (isOverride)
		{
			if (!overrideGUI.Contains(who))
				overrideGUI.Add(who);
		}
		else
			overrideGUI.Remove(who);
		CheckState();
	}

	internal static void CheckState()
	{
		overrideGUI.RemoveAll(o => !o);
		bool isWheel = WeaponeSelect.isStartSelect || UI_SitSelect.isStartSelect;
		Cursor.visible = isWindowOpen() && !isWheel && !JoyStick.lastJoy;
	}

	static bool isWindowOpen()
	{
		return CursorRequred.instances.Count > 0
			|| MenuEsc.me
			|| AskBoxUI.createdCount > 0
			|| Mis_Message.createdCount > 0
			|| CarGarageUI.createdCount > 0
			|| TouchsEdit.isOpen
			|| NetUI_PlayersList.me
			|| NetUI_ServerInfo.me;
	}
}
