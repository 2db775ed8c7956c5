/*
 * Numeric menu slider whose value is kept as a string and read against min and max. SetValue
 * refreshes the label, adding a % sign when isPrecents is set, stretches the child fill bar to the
 * fraction from GetAlpha, and calls ValChanged. A horizontal FailMove steps the value by a tenth
 * of the range and clamps it. A click on an already focused slider sets the value from the pointer
 * position.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuSettingSlider : MenuButton {
	private Color panelColor;
	internal Color textColor;
	private UnityEngine.UI.Graphic panel;
	private UnityEngine.UI.Graphic sliderRoot, slider;
	public Text text;
	public Text value;
	public Color sliderRootSelect, sliderSelect;
	public Color sliderRootC, sliderC;
	public int min;
	public int max = 100;
	public bool isPrecents;
	private string curValue;
	internal void Awake(){
		panel = GetComponent<UnityEngine.UI.Graphic>();
		sliderRoot = transform.Find("SliderRoot").GetComponent<Graphic>();
		slider = sliderRoot.transform.GetChild(0).GetComponent<Graphic>();
		panelColor = panel.color;
		textColor = text.color;
		sliderRootC = sliderRoot.color;
		sliderC = slider.color;
		SetContentActive(false);
	}
	internal override string GetValue(){
		return curValue;
	}
	internal float GetAlpha(){
		// Fraction of the range. With min 0, max 100 and value "25" this gives 0.25, and a
		// non-numeric value reads as 0.
		return (curValue.ToFloatSafe(0f) - min) / (max - min);
	}
	internal override void SetValue(string setValue){
		if(curValue == setValue)
			return;
		curValue = setValue;
		value.text = isPrecents ? (setValue + "%") : setValue;
		// The fill width is the root width times that fraction, and the fill keeps its own height.
		slider.rectTransform.sizeDelta = new Vector2(sliderRoot.rectTransform.sizeDelta.x * GetAlpha(), slider.rectTransform.sizeDelta.y);
		ValChanged();
	}
	internal override void FailMove(Vector2 dir){
		if((int)dir.x == 1 || (int)dir.x == -1){
			int sign = (int)dir.x;
			int curVal = GetValue().ToIntFafe(0);
			if(sign == -1 && curVal < max){
				// Integer division: a range of 0 to 100 moves by 10, while a range under 10 moves
				// by 0.
				curVal += (max - min) / 10;
				if(curVal > max)
					curVal = max;
			} else if(sign == 1 && curVal > min){
				curVal -= (max - min) / 10;
				if(curVal < min)
					curVal = min;
			}
			SetValue(curVal.ToString());
		}
	}
	internal override void MakeActive(bool isMouseKlick){
		if(focusManger.curActive != this){
			base.MakeActive(isMouseKlick);
		} else {
			if(isMouseKlick)
				UpColorByMousePos();
		}
	}
	private void UpColorByMousePos(){
		Vector2 LocalPos = Vector2.zero;
		// Local x values between -0.3 and 1.3 are accepted and clamped to 0..1 before mapping.
		// With a range of 0 to 100, a local x of 0.456 gives 45, because the cast truncates.
		if(sliderRoot.rectTransform.MouseOrHead_LocalPos(ref LocalPos) && LocalPos.x > -0.3 && LocalPos.x < 1.3f){
			float alpha = Mathf.Clamp01(LocalPos.x);
			int val = min + (int)(alpha * (max - min));
			SetValue(val.ToString());
		}
	}
	internal override void SetContentActive(bool set){
		if(Application.isPlaying){
			panel.color = isSelected ? textColor : panelColor;
			value.color = text.color = isSelected ? panelColor : textColor;
			sliderRoot.color = sliderRootC;
			slider.color = sliderC;
			if(!isSelected){
				panel.color = new Color(0,0,0,0);
			} else {
				sliderRoot.color = sliderRootSelect;
				slider.color = sliderSelect;
			}
			UpPanelColor(panel);
		}
	}
}
