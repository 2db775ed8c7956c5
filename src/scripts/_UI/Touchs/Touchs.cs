/*
 * Singleton that runs the on-screen touch controls. Awake hides the object until Init activates
 * it. Init gathers items, buttons and d-pad, fills the button lookup, prepares the layout editor,
 * picks an inch profile and loads the default and then the saved layout. Each Update watches for
 * the triple tap that toggles the editor, reapplies positions on resize, hides the controls while
 * play is blocked, and otherwise feeds the buttons, the d-pad and two camera-rotation trackers.
 * The camera then calls UpCamPitchAndYaw. Defaults come from prefsFile per inch profile, and
 * custom layouts are XML stored under the PlayerPrefs key "Touchs".
 */
using System;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Singleton
/// </summary>
public class Touchs : MonoBehaviour
{
	public static Touchs me;
	public static bool wasTached = false;

	/// <summary>
	/// One tracker takes drags that start outside the buttons, the other drags that start on
	/// buttons allowing camera rotation; their velocities add up.
	/// </summary>
	readonly Touchs_CamRot _CamRotOnlyOverButtons = new Touchs_CamRot(true);
	internal readonly Touchs_CamRot _CamRot = new Touchs_CamRot(false);
	internal Vector2 camRotVelocity { get { return _CamRot.velocity + _CamRotOnlyOverButtons.velocity; } }
	internal bool isCamRotUsed { get { return _CamRot.fingerId != -1 || _CamRotOnlyOverButtons.fingerId != -1; } }

	public Text[] text;
	internal TouchItem[] items;
	internal TouchBut[] buts;
	bool isButDisabled;
	internal TouchDpad dPad;
	Vector2 oldResolution = new Vector2();

	void Awake ()
	{
		_CamRotOnlyOverButtons.touchs = _CamRot.touchs = this;
		dPad = GetComponentInChildren<TouchDpad>();
		gameObject.SetActive(false);
		me = this;
	}

	public static int instanceCount;

	internal void Init()
	{
		instanceCount++;
		gameObject.SetActive(true);
		text = GetComponentsInChildren<Text>();
		items = GetComponentsInChildren<TouchItem>();
		foreach (TouchItem item in items) {
			item.touchs = this;
		}
		buts = GetComponentsInChildren<TouchBut>();
		for (int i = 0; i < butByIndex.Length; i++) {
			butByIndex[i] = Get((InputBut.But)i);
		}
		dPad.Init(GameUI.me.rectUI);
		GetComponentInChildren<TouchsEdit>(true).Init(this);
		// Inside the Unity editor, the inch profile stays as set in the inspector unless
		// editorAutoInches is on.
		if (!Application.isEditor ||editorAutoInches) {
			curInches = GetCurInches();
		}
		Update();
		Canvas canvas = GetComponentInParent<Canvas>();
		nHelp.ResetLocal(canvas.transform);
		nHelp.FillFull(canvas.GetComponent<RectTransform>());

		LoadDef();
		LoadCustom();
	}

	public enum Inches
	{
		inc5, 
		inc7, 
		inc10, 
		inc12, 
	}

	internal Inches GetCurInches()
	{
		// An Inches setting of 7 gives inc7, 9 gives inc10, and exactly 11 still gives inc10.
		float set = SettingsResolution.Inches;
		if (set > 11)
			return Inches.inc12;
		if (set > 8.5f)
			return Inches.inc10;
		if (set > 6.1f)
			return Inches.inc7;
		return Inches.inc5;
	}

	void OnDestroy()
	{
		instanceCount--;
		if (GameUI.me && GameUI.me.touchs == this) GameUI.me.touchs = null;	// (GameUI may go first when all is torn down)
		if (me == this) me = null;
	}

	void OnDisable()
	{
		Debug.Log("Touches was disabled " + nTime.Ms);
	}

	void Update()
	{
		UpTabs();
		CheckResolution();
		if (TouchsEdit.isOpen) return;

		InputControl input = InputControl.GetFirstUser();
		Control control = input ? input.currentOrParent : null;
		// This local shadows the field. The field keeps the last applied value, so the controls
		// are toggled only when it changes.
		bool isButDisabled = MenuEsc.me != null || CarGarageUI.me != null || !control || control.isDead || WeaponeSelect.isStartSelect || Ads.isNeedHideTouches || FadeUI.fadeState == FadeUI.FadeState.Faded || DisableGameUI.CountCreated > 0 || FlyCamera.me || CPC_CameraPath.me;
		if (this.isButDisabled != isButDisabled) {
			this.isButDisabled = isButDisabled;
			dPad.gameObject.SetActive(!this.isButDisabled);
			for (int iBut = 0; iBut < buts.Length; iBut++) {
				buts[iBut].gameObject.SetActive(!this.isButDisabled);
			}

			// Clears the d-pad value so the last direction is not left in the input while the
			// controls are hidden.
			if (this.isButDisabled && input && input.buts) input.buts.dPadValue = Vector2.zero;
		}
		if (isButDisabled) return;
		// Buttons act only when this user is the input the control takes commands from.
		bool unlocked = control && input == control.GetHandleInput();

		for (int iBut = 0; iBut < buts.Length; iBut++) {
			buts[iBut].Up(input, unlocked, control, _CamRot.fingerId, _CamRotOnlyOverButtons.fingerId);
		}
		dPad.Up(control, _CamRot.fingerId, _CamRotOnlyOverButtons.fingerId);
		_CamRot.UpCamRotFingerId();
		_CamRotOnlyOverButtons.UpCamRotFingerId();

		if (!Application.isEditor || editorAutoInches)
		{
			if (curInches != GetCurInches())
			{
				curInches = GetCurInches();
				// A change of inch profile reloads the defaults and deletes the saved custom
				// layout.
				LoadDef(true);
			}
		}

		if (!isButDisabled) input.buts.dPadValue = dPad.value;	
	}

	private void CheckResolution()
	{
		if (oldResolution != GameUI.me.rectUI.rect.size) {
			oldResolution = GameUI.me.rectUI.rect.size;
			foreach (TouchItem item in items) {
				item.ApplyPos();
			}
		}
	}

	float timeTabs;

	private void UpTabs()
	{
		const float time_over = 500;
		// For 500 after a toggle, taps are ignored so one triple tap cannot toggle twice.
		if (timeTabs > 0 && nTime.Ms - timeTabs < time_over) return;
		timeTabs = 0;
		if (MenuEsc.me) return;
		int count = Input.touchCount;
		// Once set, wasTached is read by TouchsEdit when the editor closes.
		if (count > 0) wasTached = true;
		for (int i = 0; i < count; i++) {

			Touch touch = Input.GetTouch(i);
			// A triple tap that ends inside x 0.3 to 0.7 and y 0.7 to 1 of the rect, as returned
			// by nHelp.MouseToLocal, and not on any item toggles the editor. Closing it this way
			// discards edits through Cansel.
			if (touch.phase == TouchPhase.Ended && touch.tapCount >= 3) {
				Vector2 pos = nHelp.MouseToLocal(GameUI.me.rectUI, touch.position, false);
				if (pos.x >= 0.3f && pos.x <= 0.7f && pos.y >= 0.7f && pos.y <= 1f)
					{
						for (int j = 0; j < items.Length; j++) {
							if (items[j].isIntersect(touch.position)) {
								return;
							}
						}
						TouchsEdit edit = GetComponentInChildren<TouchsEdit>(true);
						if (edit.gameObject.activeSelf) {
							edit.Cansel();
						} else {
							edit.gameObject.SetActive(true);
						}
						timeTabs = nTime.Ms;
						return;
					}
				}
			}
		
	}

	internal void StartEdit()
	{
		GetComponentInChildren<TouchsEdit>(true).gameObject.SetActive(true);
	}

	#region hit
	/// <summary>
	/// Indexed by the integer value of InputBut.But. Init fills each slot with the first button of
	/// that kind, or null if there is none.
	/// </summary>
	TouchBut[] butByIndex = new TouchBut[31];
	private TouchBut Get(InputBut.But but)
	{
		for (int iBut = 0; iBut < buts.Length; iBut++) {
			TouchBut b = buts[iBut];
			if (b.but == but) {
				return b;
			}
		}
		return null;
	}

	public float GetPressedValue(InputBut.But but)
	{
		// These buttons always read 0, and Ditonator reads 0 only in single mode. A pressed
		// duplicate child counts as fully pressed.
		if (but == InputBut.But.CarShop) return 0;
		if (but == InputBut.But.Ditonator && NetManager.isSingleMode) return 0;
		if (but == InputBut.But.OnlineListPlayers) return 0;
		TouchBut tb = butByIndex[(int)but];
		if (tb == null) return 0;
		if (tb.dublicate_button_child && tb.dublicate_button_child.isPressed) return 1;
		return tb.GetPressedValue();
	}

	#endregion

	internal static void GetVelicityInches(Vector2 vel_pixels, ref Vector2 setVal)
	{
		float w = Screen.width;
		float h = Screen.height;
		float aspect = w / h;

		float val_in_inch = SettingsResolution.Inches;
		// On a 1920 by 1080 screen with 6 inches, a 96 pixel horizontal move gives 0.05 * 6 * 15 *
		// 1.78, about 8. A 54 pixel vertical move gives 0.05 * 6 * 6 = 1.8.
		setVal.x = vel_pixels.x / w * val_in_inch * 15 * aspect;
		setVal.y = vel_pixels.y / h * val_in_inch * 6;
	}

	private void SaveItems(XmlElement xml_item)
	{
		nHelp.NowSave(xml_item, true);
		foreach (TouchItem item in items) {
			item.SaveLoad(nHelp.Get(xml_item, item.GetXmlType()), false);
		}
	}

	private void LoadItems(XmlElement xml_item, bool isLoadDefoult)
	{
		nHelp.NowSave(xml_item, false);
		foreach (TouchItem item in items) {
			item.SaveLoad(nHelp.Get(xml_item, item.GetXmlType()), isLoadDefoult);
			item.ApplyPos();
		}
	}


	private void LoadCustom()
	{
		// Without a saved layout the defaults stay. A parse failure is only logged, and loading
		// then goes on with the document as it is.
		if (!PlayerPrefs.HasKey("Touchs")) return;
		XmlDocument doc = new XmlDocument();
		try {
			doc.LoadXml(PlayerPrefs.GetString("Touchs"));
		} catch (Exception e) {
			Debug.LogError("Touchs.LoadCustomXml fail: " + e);
		}
		LoadItems(nHelp.Get(doc, "items"), false);
	}

	internal void SaveCustom()
	{
		XmlDocument doc = new XmlDocument();
		SaveItems(nHelp.Get(doc, "items"));

		PlayerPrefs.SetString("Touchs", doc.InnerXml);
		PlayerPrefs.Save();
	}

	public TextAsset prefsFile;
	public bool editorAutoInches;
	public Inches curInches;

	internal void LoadDef(bool removeCustom = false)
	{
		if(removeCustom) PlayerPrefs.DeleteKey("Touchs");
		// Defaults come from the section named after the current profile, for example root/inc7.
		LoadItems(nHelp.Get(nHelp.Get(DefXML(), "root"), curInches.ToString()), true);
	}

	private XmlDocument DefXML()
	{
		XmlDocument doc = new XmlDocument();
		try {
			doc.LoadXml(prefsFile.text);
		} catch (Exception e) {
			Debug.LogError("Touchs.LoadDefXML fail: " + e);
		} 
		
		return doc;
	}

	#region Cam
	internal float _camPitchWhenPress;
	internal float _camYawWhenPress;

	public AnimationCurve RotateCamSpeed;

	internal bool UpCamPitchAndYaw(Cam cam)
	{
		// Only one tracker drives the camera, and _CamRot wins when both are active.
		if (_CamRot.fingerId == -1 && _CamRotOnlyOverButtons.fingerId == -1) 
			return false;
		Vector2 offset = Vector2.zero;
		if (_CamRot.fingerId != -1) {
			offset = _CamRot.TotalPressOffset;
		}
		else if (_CamRotOnlyOverButtons.fingerId != -1) {
			offset += _CamRotOnlyOverButtons.TotalPressOffset;
		}
		// Dividing by DPI turns pixels into inches, and the curve receives ten times that length,
		// so a 0.1 inch drag evaluates it at 1.
		offset.x /= SettingsResolution.actualDpi;
		offset.y /= SettingsResolution.actualDpi;
		float offsetMag = offset.magnitude * 10;
		//нормализованное касание
		
		var t = RotateCamSpeed.Evaluate(offsetMag);

		Vector2 calcOffset = offset * 60 * t * SettingsValues.User.MouseSenc.curAlpha;
		cam.SetPitch(_camPitchWhenPress + calcOffset.y);
		// The pitch and yaw baselines move to the new angles and pressPos moves to lastPos, so
		// each call applies only the drag since the previous call. A 0.1 inch sideways drag with a
		// curve value of 1 and sensitivity 1 turns yaw by 6.
		_camPitchWhenPress = cam.last_pitch;
		_CamRot.pressPos = _CamRot.lastPos;
		_CamRotOnlyOverButtons.pressPos = _CamRotOnlyOverButtons.lastPos;
		_camYawWhenPress = _camYawWhenPress - calcOffset.x;

		cam.root_node.SetRot(Quaternion.Euler(0, _camYawWhenPress, 0));

		// Drags longer than 0.1 inch record the touch time and clear the joystick time.
		if (offsetMag > 1) {
			cam.last_time_touch = nTime.GameThisFrame;cam.last_time_joy = 0;
		}
		return true;
	}

	internal void StartCamRot(Touchs_CamRot touchsCamRot)
	{
		// If the other tracker is already active, a second tracker starting keeps the existing
		// baselines.
		if (touchsCamRot == _CamRot && _CamRotOnlyOverButtons.fingerId != -1) return;
		if (touchsCamRot == _CamRotOnlyOverButtons && _CamRot.fingerId != -1) return;

		_camPitchWhenPress = Cam.me.last_pitch;
		
		_camYawWhenPress = Cam.me.root_node.GetRot().eulerAngles.y;
	}
	#endregion
}


/// <summary>
/// Принимает гибкое управление камерой.
/// </summary>
class Touchs_CamRot
{
	/// <summary>
	/// -1 means no finger is tracked.
	/// </summary>
	internal int fingerId;
	internal Vector2 lastPos;
	internal Vector2 pressPos;
	internal Vector2 velocity;
	internal bool wasPressedBy_3DTouch;
	internal bool isPressOverButton;
	internal Touchs touchs;
	private bool _useOnlyOverButtons;
	internal float reset3dTouchTime;

	internal Vector2 TotalPressOffset
	{
		// Runs from the current position to the press position, and drops back to zero each time
		// UpCamPitchAndYaw consumes it.
		get { return pressPos - lastPos; }
	}
	private bool isNeedSkipFirstChangePos = true;



	internal Touchs_CamRot(bool useOnlyOverButtons)
	{
		_useOnlyOverButtons = useOnlyOverButtons;
	}

	internal void UpCamRotFingerId()
	{
		if (fingerId != -1) {
			Touch f = hInput.TouchByFingerId(fingerId);
			if (nHelp.isPressed(f)) {
				Vector2 probablePos = f.position;
				// The first position that differs from the last one becomes the new press point,
				// so the first jump adds no velocity or rotation.
				if (isNeedSkipFirstChangePos && probablePos != lastPos) {
					isNeedSkipFirstChangePos = false;
					lastPos = pressPos = probablePos;
				}
				Touchs.GetVelicityInches(probablePos - lastPos, ref velocity);
				lastPos = probablePos;

				if (_useOnlyOverButtons) velocity *= 1.5f;
				// A hard press, with pressure above 4, marks a 3D touch unless Reset3DTouch was
				// called less than 800 ago.
				if (!wasPressedBy_3DTouch && nTime.GameThisFrame - reset3dTouchTime > 800 && Input.touchPressureSupported && f.pressure > 4) {
					Set3DTouchPressed(true);
				}
				return;
			} else {
				// On release everything resets, and the search below can pick up a new finger in
				// the same frame.
				reset3dTouchTime = 0;
				isNeedSkipFirstChangePos = true;
				fingerId = -1;
				Set3DTouchPressed(false);
				velocity = Vector2.zero;
			}
		}
		int count = Input.touchCount;
		isPressOverButton = false;
		for (int i = 0; i < count; i++) {
			Touch f2 = Input.GetTouch(i);
			if (f2.phase == TouchPhase.Began)
			{
				// The normal tracker refuses any touch owned by a usable item. The over-buttons
				// tracker accepts only touches owned by usable items that allow camera rotation,
				// and any owning item that does not allow it vetoes the touch.
				bool can = !_useOnlyOverButtons;
				for (int iItem = 0; iItem < touchs.items.Length; iItem++) {
					TouchItem item = touchs.items[iItem];

					if (item.fingerId == f2.fingerId && item.isUsable)
					{
						if (!_useOnlyOverButtons) {
							can = false;
							break;
						} else {
							if (!item.isCanRotCam()) {
								can = false;
								break;
							}
							can = true;
							isPressOverButton = true;
						}
					}
				}
				// Touches over the weapon tool UI, or outside the game UI rect, never start a
				// rotation.
				if (can &&WeaponeUI_Tool.isMouseIntersect(f2.position)) {
					can = false;
				}
				if (can && nHelp.isMouseIntersect(GameUI.me.rectUI, f2.position)) {
					fingerId = f2.fingerId;
					lastPos = pressPos = f2.position;
					velocity = Vector2.zero;
					isNeedSkipFirstChangePos = true;
					// StartCamRot records the camera angles that UpCamPitchAndYaw adds to.
					touchs.StartCamRot(this);
					return;
				}
			}
		}
	}

	private void Set3DTouchPressed(bool setPressed)
	{
		// The fire buttons are recolored only when the state changes.
		if (wasPressedBy_3DTouch == setPressed) return;
		wasPressedBy_3DTouch = setPressed;
		foreach (TouchBut tb in touchs.buts) {
			if (tb.but == InputBut.But.Human_Fire || tb.but == InputBut.But.Car_Fire) {
				tb.UpColor();
			}

		}
	}

	public void Reset3DTouch()
	{
		// Starts the 800 window during which pressure cannot mark a new 3D touch.
		reset3dTouchTime = nTime.GameThisFrame;
		if(wasPressedBy_3DTouch) Set3DTouchPressed(false);
	}
}
