using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class MenuSettingText : MenuButton {
	public string[] values;
	private UnityEngine.UI.Graphic panel;
	public Localize text;
	public Localize value;
    public Text L, R;
	internal Color panelColor;
	internal Color textColor;
	private int curIndex  = -1;
	/// <summary>
	/// Empty means clicking cycles through every entry without skipping one.
	/// </summary>
	internal string ignoreValue = "";
	internal void Awake(){
		panel = GetComponent<UnityEngine.UI.Graphic>();
		panelColor = panel.color;
		textColor = text.ui.color;
		SetContentActive(false);
	}
	public int GetCurIndex(){
		return curIndex;
	}
	internal override string GetValue(){
		if(values.Length == 0)
			return "";
		// Before any SetValue, the first entry is reported.
		if(curIndex == -1){
			return values.First();
		} else {
			return values[curIndex];
		}
	}
	internal override void SetValue(string setValue){
		if(values != null){
			// Index found by exact string match; with duplicate entries the first one wins.
			int newVal = values.ToList().IndexOf(setValue);
			if(curIndex != newVal) {
				curIndex = newVal;
				value.text = values[curIndex];
				ValChanged();
				UpTr();
				if(ChangeEvent!=null)
					ChangeEvent.Invoke();
			}
		}
	}
    public bool noHideBackGround;
    public UnityEngine.Events.UnityEvent ChangeEvent;
	internal override void FailMove(Vector2 dir){
		if((int)dir.x == 1 || (int)dir.x == -1)
			if(curIndex != -1){
				int newVal = curIndex + ((int)dir.x == 1 ? -1 :  1);
				if(newVal >= values.Length)
					newVal = 0;
				else if(newVal < 0)
					newVal = values.Length - 1;
				SetValue(values[newVal]);
			}
	}
	private void UpTr(){
		RectTransform trValue = value.ui.rectTransform;
		RectTransform trleft = L.rectTransform;
		// Puts the left arrow just past the value text's preferred width, keeping the same gap the
		// value has from its anchor.
		trleft.anchoredPosition= new Vector2( -(value.ui.preferredWidth + Mathf.Abs(trValue.anchoredPosition.x)), trleft.anchoredPosition.y);
	}
	internal override void MakeActive(bool isMouseKlick){
		if(focusManger.curActive != this){
			base.MakeActive(isMouseKlick);
		} else {
			if(values.Length != 0){
				// A click advances by one with wraparound and skips at most one entry equal to
				// ignoreValue.
				int newVal = curIndex+1 >= values.Length ? 0 : curIndex+1;
				if(ignoreValue.Length > 0 && values[newVal] == ignoreValue){
					newVal = (newVal + 1) >= values.Length ? 0 : (newVal + 1);
				}
				SetValue(values[newVal]);
			}
		}
	}
	internal override void SetContentActive(bool set){
		if(Application.isPlaying){
			panel.color = isSelected ? textColor : panelColor;
			if(!isSelected && !noHideBackGround)
				panel.color = new Color(0,0,0,0);
			value.ui.color = text.ui.color = R.color = L.color = isSelected ? panelColor : textColor;
			L.gameObject.SetActive(isSelected);
			R.gameObject.SetActive(isSelected);
			UpTr();
			UpPanelColor(panel);
		}
	}
}
