/*
 * Menu toggle that keeps its state as an int and exposes it as the strings "true" and "false"
 * through GetValue and SetValue. SetValue alone updates the On/Off label and the indicator colour
 * and calls ValChanged. SetBool, a horizontal FailMove and a repeated activation all flip the
 * state through it.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuSettingBool : MenuButton {
	internal Color panelColor;
	private UnityEngine.UI.Graphic panel;
	public Localize text;
	public Localize value;
	public Image OnOff;
	internal Color textColor = new Color(1,1,1,0.8f);
	private Color onColor = new Color(0, 1, 0, 0.7f);
	private Color offColor = new Color(1, 1, 1, 0.4f);
	public string showText;
	/// <summary>
	/// Starts at -1, so the first SetValue, whether "true" or "false", always counts as a change
	/// and paints the label.
	/// </summary>
	private int isOn = -1;
	internal void Awake(){
		panel = GetComponent<UnityEngine.UI.Graphic>();
		panelColor = panel.color;
		if(value)
			textColor = value.ui.color;
		SetContentActive(false);
	}
	internal void SetBool(bool set){
		if (isOn != (set ? 1 : 0))
			SetValue(set ? "true" : "false");
	}
	internal bool GetBool(){
		return isOn == 1;
	}
	internal override string GetValue(){
		return isOn != 1 ? "false" : "true";
	}
	internal override void SetValue(string setValue){
		// Any string other than exactly "true" counts as off.
		int newVal = setValue == "true" ? 1 : 0;
		if (isOn != newVal) {
			isOn = newVal;
			if(value)
				value.text = isOn == 1 ? "On" : "Off";
			if(OnOff)
				OnOff.color = GetBool() ? onColor : offColor;
			ValChanged();
		}
	}
	internal override void FailMove(Vector2 dir){
		if((int)dir.x == 1 || (int)dir.x == -1)
			SetValue(isOn == 1 ? "false" : "true");
	}
	internal override void MakeActive(bool isMouseKlick){
		if(focusManger.curActive != this){
			base.MakeActive(isMouseKlick);
			// A click on an unfocused toggle focuses it and flips it at once. Keyboard focus only
			// selects it.
			if(isMouseKlick)
				SetBool(!GetBool());
		} else {
			SetBool(!GetBool());
		}
	}
    public bool noHideBackGround;
	internal override void SetContentActive(bool set){
		panel.color = isSelected ? textColor : panelColor;
        if (value) {
            value.ui.color = isSelected ? panelColor : textColor;
            if (text)
                text.ui.color = value.ui.color;
        }
        // An unselected panel turns transparent unless noHideBackGround is set.
        if (!isSelected && !noHideBackGround)
			panel.color = new Color(0,0,0,0);
		UpPanelColor(panel);
	}
}
