/*
 * Arranges a menu group's MenuButtons: Awake sets the group kind from its GameObject name, clones
 * one input-setting button per settings entry for the Keyboard and JoyGroup groups, and sorts the
 * buttons list top to bottom. LateUpdate then fires any deferred needPressed and re-lays out the
 * visible buttons each frame, in one column or row with a wrap into a second. The ToDef handlers
 * reset a settings block and re-run Start on every button.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MenuGroup : MonoBehaviour
{
	public enum AlignType
	{
		None,
		Hor,
		Ver
	}

	private enum SubType
	{
		None,
		KeyBoard,
		JoyStick
	}

	/// <summary>
	/// Layout mode for LateUpdate; None disables layout entirely.
	/// </summary>
	public MenuGroup.AlignType alighContent = MenuGroup.AlignType.Ver;

	public Vector2 padding;

	public MenuGroup[] disable_manualy;

	internal List<MenuButton> buttons = new List<MenuButton>();

	/// <summary>
	/// Deferred activation: LateUpdate calls MakeActive(false) on it once and then clears it.
	/// </summary>
	internal MenuButton needPressed;

	internal MenuButton BackButton;

	internal MenuButtonGroup CurGroup;

	private MenuGroup.SubType subType;

	private void Awake()
	{
		if (base.name == "Keyboard")
		{
			this.subType = MenuGroup.SubType.KeyBoard;
		}
		else
		{
			if (base.name == "JoyGroup")
			{
				this.subType = MenuGroup.SubType.JoyStick;
			}
		}
		this.InitInputButtons();
		MenuButton[] componentsInChildren = base.GetComponentsInChildren<MenuButton>();
		// Buttons without a fixed position initialise first, the list is sorted, and
		// fixed-position ones initialise after the sort.
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			if (!componentsInChildren[i].isStaickPos)
			{
				componentsInChildren[i].InitParent();
			}
		}
		this.buttons.Sort(delegate(MenuButton a, MenuButton b)
		{
			RectTransform component = a.GetComponent<RectTransform>();
			RectTransform component2 = b.GetComponent<RectTransform>();
			float y = component.anchoredPosition.y;
			float y2 = component2.anchoredPosition.y;
			// Descending anchoredPosition.y, so the topmost button comes first: y 0, -40, -80 sort
			// in that order.
			return y2.CompareTo(y);
		});
		for (int j = 0; j < componentsInChildren.Length; j++)
		{
			if (componentsInChildren[j].isStaickPos)
			{
				componentsInChildren[j].InitParent();
			}
		}
	}

	private void InitAllButtons()
	{
		for (int i = 0; i < this.buttons.Count; i++)
		{
			this.buttons[i].Start();
		}
	}

	private void InitInputButtons()
	{
		if (this.subType == MenuGroup.SubType.JoyStick || this.subType == MenuGroup.SubType.KeyBoard)
		{
			MenuSettingBut componentInChildren = base.GetComponentInChildren<MenuSettingBut>();
			float num = 0f;
			// Probes settings indices 0 to 79 and clones the template for each one that is not
			// None.
			for (int i = 0; i < 80; i++)
			{
				InputButHelps.SettingsBut buttonBySettingsInex = InputButHelps.GetButBySettingsInex(i);
				if (!buttonBySettingsInex.isNone)
				{
					MenuSettingBut menuSettingBut = UnityEngine.Object.Instantiate<MenuSettingBut>(componentInChildren, base.transform);
					nHelp.SetLocalTr(menuSettingBut.transform, componentInChildren.transform);
					// A provisional y of 80 minus the clone count; LateUpdate repositions them
					// whenever alignment is not None.
					menuSettingBut.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 80f - num);
					menuSettingBut.Init(buttonBySettingsInex);
					menuSettingBut.gameObject.SetActive(true);
					num += 1f;
				}
			}
			// The template is hidden so only clones show, and layout runs right away instead of
			// waiting a frame.
			componentInChildren.gameObject.SetActive(false);
			this.LateUpdate();
		}
	}

	internal void LateUpdate()
	{
		if (this.needPressed != null)
		{
			this.needPressed.MakeActive(false);
			this.needPressed = null;
		}
		if (this.alighContent == MenuGroup.AlignType.None)
		{
			return;
		}
		float num = this.padding.x;
		// The layout cursor starts at (padding.x, -padding.y); y grows more negative downward.
		float num2 = -this.padding.y;
		bool flag = this.subType == MenuGroup.SubType.JoyStick || this.subType == MenuGroup.SubType.KeyBoard;
		InputButHelps.SettingsBut lastSettingsBut = default(InputButHelps.SettingsBut);
		for (int i = 0; i < this.buttons.Count; i++)
		{
			MenuButton menuButton = this.buttons[i];
			if (menuButton && !menuButton.isStaickPos)
			{
				RectTransform component = menuButton.GetComponent<RectTransform>();
				// The usable parent area is its size less 60 in height.
				Vector2 parentSize = component.transform.parent.GetComponent<RectTransform>().sizeDelta - new Vector2(0f, 60f);
				if (component && component.gameObject.activeInHierarchy)
				{
					if (flag)
					{
						MenuSettingBut component2 = component.GetComponent<MenuSettingBut>();
						if (component2)
						{
							if (InputButHelps.IfNeedSeparate(lastSettingsBut, component2.sb))
							{
								// Adds a 20-unit gap between settings buttons when IfNeedSeparate
								// reports a new section.
								num2 -= 20f;
							}
							lastSettingsBut = component2.sb;
						}
					}
					if (this.alighContent == MenuGroup.AlignType.Ver)
					{
						// Wraps when the next button would pass the usable height and the parent
						// is over twice the button width. Example: usable height 440, 40-tall
						// button at y -420 gives 460, so it jumps to x = half the parent width, y
						// 0.
						if (Mathf.Abs(num2) + component.sizeDelta.y > parentSize.y && parentSize.x > component.sizeDelta.x * 2f)
						{
							num2 = 0f;
							num = parentSize.x / 2f;
						}
						component.anchoredPosition = new Vector2(num, num2);
						// With more than 15 buttons, each row advances only 0.9 of the button
						// height.
						num2 -= component.sizeDelta.y * ((this.buttons.Count <= 15) ? 1f : 0.9f);
						num2 -= this.padding.y;
					}
					else
					{
						// Horizontal wrap: the cursor moves to x 0 and y = half the parent height.
						if (Mathf.Abs(num) + component.sizeDelta.x > parentSize.x)
						{
							num = 0f;
							num2 = parentSize.y / 2f;
						}
						component.anchoredPosition = new Vector2(num, num2);
						num += component.sizeDelta.x + this.padding.x;
					}
				}
			}
		}
	}

	public List<MenuButton> GetGroups()
	{
		// Returns the live list, so callers' changes affect this group.
		return this.buttons;
	}

	public void AllNotActive()
	{
		for (int i = 0; i < this.buttons.Count; i++)
		{
			this.buttons[i].SetContentActive(false);
		}
		foreach (MenuGroup menuGroup in this.disable_manualy)
		{
			if (menuGroup)
			{
				menuGroup.gameObject.SetActive(false);
			}
		}
	}

	public void ToDef_JoyStick()
	{
		// Each reset handler restores a settings block with ToDef and re-runs Start on every
		// button so they show the new values.
		SettingsValues.me.joystick.ToDef(true);
		this.InitAllButtons();
	}

	public void ToDef_KeyBoard()
	{
		SettingsValues.me.keyboard.ToDef(true);
		this.InitAllButtons();
	}

	public void ToDef_Render()
	{
		SettingsValues.me.render.ToDef(true);
		this.InitAllButtons();
		if (GameUI.me)
		{
			GameUI.me.UpResolution();
		}
	}
}
