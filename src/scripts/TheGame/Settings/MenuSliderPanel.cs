/*
 * Draggable slider popup that holds its own value cur, clamped to min..max. Init sets the range
 * and labels. SetCur passes the value through the optional StepFilter and moveByStep, moves the
 * handle and fires valueChangeEvent. Update drags the handle while the left mouse button stays
 * held after a press on the panel, and every frame nudges the value by arrow keys, keypad keys and
 * joystick input. The static lastCreate tracks the last enabled panel for IsUnderMouse.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MenuSliderPanel : MonoBehaviour {
	private static MenuSliderPanel lastCreate;
	public Image panel;
	public RawImage hRoot;
	public RawImage hPoint;
	public Localize text;
	public Text value;
	public Text L, R;
	public float min;
	private float cur = -999999; 
	public float max = 1;
	internal bool isStartMove;
	internal bool isPanelUnderMouse {get{return panel.rectTransform.isMouseIntersect(Input.mousePosition);}}
	internal JoyStick useJoy;
	public int moveByStep;
    public StepFilterType StepFilter;
	private void OnEnable() {
		// The newest enabled panel wins. Disabling or destroying a panel clears the reference only
		// if it still points to that panel.
		lastCreate = this;
	}
	private void OnDisable(){
		if(lastCreate == this)
			lastCreate= null;
	}
	private void OnDestroy() {
		if(lastCreate == this)
			lastCreate= null;
	}
	internal static bool IsUnderMouse(Vector3 mouseOrTouchPss){
		return lastCreate && lastCreate.panel.rectTransform.isMouseIntersect(mouseOrTouchPss);
	}
	internal void Init(string setText, float f, float min1, float max1){
		cur = f;
		min = min1;
		max = max1;
		text.text = setText;
		L.text = min.ToString();
		R.text = max.ToString();
		UpTr();
	}
	internal float GetCur(){
		return cur;
	}
    public delegate float StepFilterType(float setVal);
    public UnityEngine.Events.UnityEvent valueChangeEvent;
	public void SetCur(float set, bool callEventValueChange = false){
		set = Mathf.Clamp(set, min, max);
        if (StepFilter != null)
            set = StepFilter(set);
        if (moveByStep > 0)
            set = (int)(set * moveByStep) / (float)moveByStep;
        if (Mathf.Abs(cur - set) > Mathf.Epsilon) {
            cur = set;
            UpTr();
            if (valueChangeEvent != null)
                valueChangeEvent.Invoke();
        }
    }
    public void Update(){
		if(Input.GetKey(KeyCode.Mouse0)){
			if(Input.GetKeyDown(KeyCode.Mouse0))
				isStartMove = isPanelUnderMouse;
			if(isStartMove){
				Vector2 LocalPos = Vector2.zero;
				hRoot.rectTransform.MouseOrHead_LocalPos(ref LocalPos);
				SetCur(min + Mathf.Clamp01(LocalPos.x) * (max - min), true);
			}
		}
		UpLeftRight();
	}
	private void UpTr(){
		// The handle's x is the root width times the value's fraction of the range.
		float xProcent = (cur- min)/(max-min);
		hPoint.rectTransform.anchoredPosition = new Vector2(hRoot.rectTransform.rect.width * xProcent, hPoint.rectTransform.anchoredPosition.y);
		string curStr = cur.ToString();
		int pointIndex = curStr.IndexOf(".");
		if(pointIndex != -1 && pointIndex + 2 < curStr.Length){
			curStr = curStr.Substring(0, pointIndex + 2);
		}
		value.text = curStr;
	}
	private void UpLeftRight(){
		float newVal = cur;
		// Fixed step of 0.007 per frame for each held direction, whatever the range.
		float step = 0.007f;
		newVal -= (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.Keypad7) || Input.GetKey(KeyCode.Keypad1)) ? step : 0;
		newVal += (Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.Keypad9) || Input.GetKey(KeyCode.Keypad3)) ? step : 0;
		newVal -= JoyStick.GetKey(JoyStick.But.Left, useJoy) ? step : 0 + JoyStick.GetValue(JoyStick.But.L_Trigger, useJoy) * step * 1.5f;
		newVal += JoyStick.GetKey(JoyStick.But.Right, useJoy) ? step : 0 + JoyStick.GetValue(JoyStick.But.R_Trigger, useJoy) * step * 1.5f;
		// When moving up, the value is rounded up to the next step so the truncation in SetCur
		// does not undo it. With moveByStep 10 and cur 0.5, 0.507 becomes 0.6.
		if (moveByStep > 0 && newVal > cur)
			newVal = Mathf.Ceil(newVal * moveByStep) / moveByStep;
		SetCur(newVal);
	}
}
