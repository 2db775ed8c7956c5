/*
 * Key-binding row for keyboard or joystick controls, chosen by the parent object's name.
 * Activating an already focused row puts it in a listening state held in the static waitBut, so
 * only one row listens at a time. Update then reads the next released key or pressed joystick
 * button, stores its name through SetValue, and Cansel ends listening. Each frame Update also
 * compares the value with the sibling rows of the same MenuGroup and tints the panel red when a
 * row of a matching group shares the binding.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MenuSettingBut : MenuButton {
	/// <summary>
	/// The row now waiting for input, or null when no row is listening.
	/// </summary>
	internal static MenuSettingBut waitBut;
	private UnityEngine.UI.Graphic panel;
	public Localize text;
	public Localize value;
	public Image valueImg;
	public InputBut.But but;
	private string curValue;
	internal Color panelColor;
	internal Color textColor;
	private MenuGroup parentItems;
	/// <summary>
	/// Set to 5 when listening starts. CheckButtons runs only once this drops below zero, which is
	/// the seventh Update after that.
	/// </summary>
	private int needSkipFrames = -1;
	private bool dublicate;
	private LocalizationManager.Lang lastLang;
	/// <summary>
	/// Set when listening starts from a non-mouse activation. Update clears it at the end of every
	/// frame.
	/// </summary>
	private bool isSkipFirstUp;
	internal InputButHelps.SettingsBut sb;
	private void Awake(){
		panel = GetComponent<UnityEngine.UI.Graphic>();
	}
	internal override void InitParent(){
		if(!isInitParent){
			base.InitParent();
			panelColor = panel.color;
			textColor = text.ui.color;
			SetContentActive(false);
		}
	}
	internal void Init(InputButHelps.SettingsBut setSb){
        sb = setSb;
        but = sb.but;
		parentItems = GetComponentInParent<MenuGroup>();
		name = but.ToString();
		text.text = sb.isGroup ? sb.groupName : name;
	}
	private void OnDestroy(){
		Cansel();
	}
	private void OnDisable(){
		Cansel();
	}
	protected override void Update(){
		if(needSkipFrames  < 0)
			CheckButtons();
		needSkipFrames --;
		bool ifDubl = false;
		if(parentItems != null){
			for(int i = 0; i < parentItems.buttons.Count; i++){
				MenuButton bInside = parentItems.buttons[i];
				// Values are compared as strings, and a match counts as a duplicate only when
				// IfSameGroups also agrees.
				if(bInside != this && bInside.GetValue() == GetValue()){
					MenuSettingBut sbInside = (bInside as MenuSettingBut);
					if(sbInside != null && InputButHelps.IfSameGroups(sb, sbInside.sb)){
						ifDubl = true;
					}
				}
			}
		}
		if(dublicate != ifDubl){
			dublicate = ifDubl;
			SetContentActive(isSelected);
		}
		if(LocalizationManager.me != null && lastLang != LocalizationManager.me.curLang){
			lastLang = LocalizationManager.me.curLang;
			SetValueText(GetValue());
		}
		isSkipFirstUp = false;
		base.Update();
	}
	private void CheckButtons(){
		// Escape and BackQuote abort, and Return and KeypadEnter also end listening without a
		// change. Any other released key becomes the binding. Cansel runs in every case, and the
		// loop stops at the first released key.
		if(waitBut == this && isKeyBoard() && !isSkipFirstUp){
			foreach(KeyCode kcIn in hEnum.GetValues<KeyCode>())
				if(Input.GetKeyUp(kcIn)){
					switch(kcIn){
					case KeyCode.Escape:
					case KeyCode.BackQuote:
						break;
					default:
						switch(kcIn){
						case KeyCode.Return:
						case KeyCode.KeypadEnter:
							break;
						default:
							SetValue(kcIn.ToString());
							break;
						}
						break;
					}
					Cansel();
					break;
				}
		}
		if(waitBut == this && isJoyStick() && !isSkipFirstUp){
			if(Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.BackQuote) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)){
				Cansel();
				return;
			}
			if(waitBut == this){
				// Scans JoyStick.But values 0 to 24. Start ends listening without changing the
				// binding.
				for(int i = 0; i < 25; i++){
					JoyStick.But jb = (JoyStick.But)i;
					if(JoyStick.GetKeyDown(jb)){
						if(jb != JoyStick.But.Start)
							SetValue(jb.ToString());
						Cansel();
						break;
					}
				}
			}
		}
	}
	private bool isKeyBoard(){
		return transform.parent.name == "Keyboard";
	}
	private bool isJoyStick(){
		return transform.parent.name == "JoyGroup";
	}
	protected override Values GetSettingValuesFrom(){
		if(isKeyBoard())
			return SettingsValues.me.keyboard;
		if(isJoyStick())
			return SettingsValues.me.joystick;
		throw new Exception("GetSettingValuesFrom fail, it now KeyBoard and now JoyStick");
	}
	internal override string GetValue(){
		return curValue;
	}
	internal override void SetValue(string setValue){
		if(curValue != setValue){
			curValue = setValue;
			SetValueText(curValue);
			ValChanged();
		}
	}
	private void SetValueText(string s){
		value.text = s;
		if(isJoyStick()){
			// Names that do not parse fall back to Unknown. When a sprite is found the text label
			// is hidden, otherwise the text is shown.
			valueImg.sprite = XBoxImges.Get(hEnum.ToEnum<JoyStick.But>(s, JoyStick.But.Unknown));
			valueImg.enabled = valueImg.sprite != null;
			value.gameObject.SetActive(!valueImg.enabled);
		}
	}
	internal override void MakeActive(bool isMouseKlick){
		if(focusManger.curActive != this){
			if(waitBut != null)
				waitBut.Cansel();
			parentItems.AllNotActive();
			base.MakeActive(isMouseKlick);
		} else {
			if(waitBut == null){
				if(!isMouseKlick)
					isSkipFirstUp = true;
				// The label shows a prompt while listening, and Cansel restores the stored value.
				SetValueText("Press Button");
				waitBut = this;
				needSkipFrames = 5;
			} else
				Cansel();
		}
	}
	private void Cansel(){
		if(waitBut == this){
			waitBut = null;
			SetValueText(GetValue());
			Nuligine.me.ui.SkipEsc();
		}
	}
	internal override void SetContentActive(bool set){
		if(Application.isPlaying){
			value.ui.color = text.ui.color = isSelected ? panelColor : textColor;
			panel.color = isSelected ? textColor : panelColor;
			if(!isSelected){
				// When unselected the panel is transparent, or translucent red for a duplicate. A
				// selected duplicate gets a light red panel.
				panel.color = new Color(dublicate ? 1 : 0, 0, 0, dublicate ? 0.7f : 0);
			} else {
				if(dublicate)
					panel.color = new Color(1,0.5f, 0.5f, 1);
			}

			UpPanelColor(panel);
		}
	}
}
