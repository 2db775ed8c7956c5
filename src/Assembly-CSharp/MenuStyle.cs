/*
 * Colour sets for a menu button's states, where each state can inherit from a parentStyle. Init
 * must run before Apply: it links each ColorItem to its owning style and to the parent's matching
 * item, and it initialises styleForText. Apply picks the press, mouse-over or normal colour, then
 * lays the disabled colour over it if the button is disabled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MenuStyle : MonoBehaviour
{
	[Serializable]
	public class ColorItem
	{
		public Color color;

		public bool ovverideParrent;

		internal MenuStyle style;

		internal ColorItem parentItem;

		public void Apply(Graphic img)
		{
			// With a parent style, the colour comes from the parent's item unless ovverideParrent
			// is set. This can pass up several levels.
			if (style.parentStyle)
			{
				if (ovverideParrent)
				{
					img.color = color;
				}
				else
				{
					parentItem.Apply(img);
				}
			}
			else
			{
				img.color = color;
			}
		}
	}

	public string info;

	public MenuStyle parentStyle;

	public ColorItem normal;

	public ColorItem select;

	public ColorItem mouseOver;

	public ColorItem press;

	public ColorItem disabled;

	public MenuStyle styleForText;

	internal void Init()
	{
		normal.style = this;
		normal.parentItem = ((!parentStyle) ? null : parentStyle.normal);
		select.style = this;
		select.parentItem = ((!parentStyle) ? null : parentStyle.select);
		mouseOver.style = this;
		mouseOver.parentItem = ((!parentStyle) ? null : parentStyle.mouseOver);
		press.style = this;
		press.parentItem = ((!parentStyle) ? null : parentStyle.press);
		disabled.style = this;
		disabled.parentItem = ((!parentStyle) ? null : parentStyle.disabled);
		if (styleForText)
		{
			styleForText.Init();
		}
	}

	public void Apply(Graphic panel, MenuButton but)
	{
		if (!panel)
		{
			return;
		}
		if (but.isNowPressed && but.lastUnderMouse)
		{
			press.Apply(panel);
		}
		else if (but.lastUnderMouse)
		{
			mouseOver.Apply(panel);
		}
		else
		{
			normal.Apply(panel);
		}
		// This comes after the state colour so the disabled colour wins.
		if (but.nowButtonDissabe)
		{
			disabled.Apply(panel);
		}
	}
}
