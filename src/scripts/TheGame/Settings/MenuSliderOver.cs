/*
 * Menu item that shows a float value clamped to min..max and opens a MenuSliderPanel to edit it. A
 * mouse-click activation, or activating the item again while it is focused, toggles a panel
 * instantiated from the panelSlider prefab next to the item. While that panel exists, Update
 * copies its value back here every frame. Losing selection destroys the panel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MenuSliderOver : MenuButton {
	private UnityEngine.UI.Graphic panel;
	public Image icon;
	public Text text;
	public Text value;
	public MenuSliderPanel panelSlider;
	internal Color panelColor;
	internal Color textColor;
	/// <summary>
	/// Far-off start value, so the first value in range counts as a change.
	/// </summary>
	private float cur = -999999; 
	public float max = 1;
	public float min = 0;
	public string showText;
	private MenuSliderPanel Created;
	internal void Awake(){
		panel = GetComponent<Graphic>(); 
		panelColor = panel.color;
		textColor = value.color;
		SetContentActive(false);
	}
	internal float GetCur(){
		return cur;
	}
	public void SetCur(float set){
		set = Mathf.Clamp(set, min, max);
		if(Mathf.Abs(cur - set) > Mathf.Epsilon)
			SetValue(set.ToString());
	}
	internal override string GetValue(){
		// Returns the full float string, not the shortened label.
		return cur.ToString();
	}
	internal override void SetValue(string setValue){
		float newVal = Mathf.Clamp(setValue.ToFloatSafe(0), min, max);
		// Changes smaller than float epsilon are ignored.
		if(Mathf.Abs(cur - newVal) > Mathf.Epsilon){
			cur = newVal;
			string curStr = cur.ToString();
			int pointIndex = curStr.IndexOf(".");
			// Cuts the text to one digit after the point without rounding, so 0.375 shows as 0.3.
			// Text with no "." is left as it is.
			if(pointIndex != -1 && pointIndex + 2 < curStr.Length){
				curStr = curStr.Substring(0, pointIndex + 2);
			}
			value.text = curStr;
		}
	}
	protected override void Update(){
		base.Update();
		if(Created){
			SetValue(Created.GetCur().ToString());
		}
	}
	internal override void MakeActive(bool isMouseKlick){
		if(focusManger.curActive != this){
			base.MakeActive(isMouseKlick);
			SetSelectPanelVisible(isMouseKlick);
		} else {
			SetSelectPanelVisible(!Created);
		}
	}
	private void SetSelectPanelVisible(bool set){
		if(set) {
			if(!Created){
				Created = (MenuSliderPanel)Instantiate(panelSlider);
				Created.transform.SetParent(transform.parent);
				Created.transform.SetGlobalTr(transform.GetGlobalTr());
				Localize setLoc = text ? text.GetComponent<Localize>() : null;
				// The panel title comes from the Localize component on text when there is one,
				// otherwise from showText.
				Created.Init(setLoc ? setLoc.text : showText, cur, min, max);
				RectTransform trCreat = Created.GetComponent<RectTransform>();
				RectTransform tr = GetComponent<RectTransform>();
				// Shifts the panel by this item's width and height from the copied transform.
				trCreat.anchoredPosition = new Vector2(trCreat.anchoredPosition.x + tr.sizeDelta.x, trCreat.anchoredPosition.y + tr.sizeDelta.y);
			}
		} else {
			if(Created){
				Destroy(Created.gameObject);
				Created = null;
			}
		}
	}
	internal override void SetContentActive(bool set){
		if(Application.isPlaying){
			panel.color = isSelected ? textColor : panelColor;
			value.color = isSelected ? panelColor : textColor;
			if (text)
				text.color = value.color;
			if(!isSelected){
                SetSelectPanelVisible(false);
				panel.color = new Color(0,0,0,0);
            }
			UpPanelColor(panel, text);
		}
	}
}
