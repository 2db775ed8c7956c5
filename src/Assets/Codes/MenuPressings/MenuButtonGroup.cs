using UnityEngine;

// A menu button that opens a group of the menu (its OnClickEvent shows the group); the one opened last is its MenuGroup's CurGroup.
public class MenuButtonGroup : MenuButtonEvent
{
	internal override void MakeActive(bool isMouseKlick)
	{
		base.MakeActive(isMouseKlick);
		MenuGroup group = GetComponentInParent<MenuGroup>();
		if (group)
			group.CurGroup = this;
	}
}
