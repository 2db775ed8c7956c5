/*
 * Drives a five-button quality picker. On enable it rebuilds the button array and tints each
 * button's "Current" child image to mark the active SettingsQuality level. Pressing a button sends
 * the matching level name to the quality setting's SetValue, which cascades to the render
 * settings. It then re-highlights, saves, and calls Start again on every button in the parent
 * MenuGroup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SettingsQualityPanel : MonoBehaviour
{
	public MenuButton fastest;
	public MenuButton fast;
	public MenuButton good;
	public MenuButton buteffull;
	public MenuButton fantastic;
    
    public MenuButton[] buttons;

    MenuButton curButton;

    public Color curColor;
    public Color notCur;

    private void OnEnable()
    {
        buttons = new MenuButton[] { fastest, fast, good, buteffull, fantastic };
        UpCurr();
    }

    void UpCurr()
    {
        SettingsQuality.Types type = SettingsQuality.type;

        if (type == SettingsQuality.Types.Fastest) curButton = fastest;
        if (type == SettingsQuality.Types.Fast) curButton = fast;
        if (type == SettingsQuality.Types.Good) curButton = good;
        if (type == SettingsQuality.Types.Beautiful) curButton = buteffull;
        if (type == SettingsQuality.Types.Fantastic) curButton = fantastic;
		// Unknown has no button of its own, so it is shown on the Fast button.
		if (type == SettingsQuality.Types.Unknown) curButton = fast;

        foreach(MenuButton m in buttons)
        {
            // Each button needs a child named "Current" carrying an Image, or this lookup fails.
            m.transform.Find("Current").GetComponent<Image>().color = m == curButton ? curColor : notCur;
        }
    }

    public void Pressed(MenuButton button)
    {
        curButton = button;

        if (curButton == fastest) SettingsValues.me.render.quality.SetValue(SettingsQuality.Types.Fastest.ToString());
        if (curButton == fast) SettingsValues.me.render.quality.SetValue(SettingsQuality.Types.Fast.ToString());
        if (curButton == good) SettingsValues.me.render.quality.SetValue(SettingsQuality.Types.Good.ToString());
        if (curButton == buteffull) SettingsValues.me.render.quality.SetValue(SettingsQuality.Types.Beautiful.ToString());
        if (curButton == fantastic) SettingsValues.me.render.quality.SetValue(SettingsQuality.Types.Fantastic.ToString());

        UpCurr();

        SettingsValues.me.Save();

        // This local list shadows the buttons field. It holds every button of the enclosing
        // MenuGroup, not just the five quality buttons.
        List<MenuButton> buttons = GetComponentInParent<MenuGroup>().buttons;
        for (int i = 0; i < buttons.Count; i++)
            buttons[i].Start();
    }
}
