/*
 * Base for pressable menu elements: it follows a single press at a time, from one touch finger id
 * or from the mouse (or Enter/joystick A in VR), and calls MakeActive(true) when the press is
 * released inside the hit rect. A click sound plays when a press starts, and subclasses learn of
 * press and hover changes through the virtual isNowPressedChanget and isUnderMouseChanget hooks.
 * Hits are clipped by an ancestor MenuMaskArea, and a press is dropped when another scroll area is
 * scrolling or, if resetPressWhenPressOutOfRect is set, when the pointer leaves the rect.
 */
using UnityEngine;

public class MenuPress : MonoBehaviour
{
	private RectTransform mainRectTransform;

	/// <summary>
	/// When set, hit tests use this rect instead of the element's own.
	/// </summary>
	public RectTransform customIntersectionRect;

	internal bool lastUnderMouse;

	private bool mouseStart;

	internal bool isNowPressed;

	protected bool resetPressWhenPressOutOfRect;

	internal MenuMaskArea maskArea;

	protected internal Vector2 posWhenPress;

	private MenuButtonSomeEvents someEvents;

	/// <summary>
	/// Makes the first Update after enabling return at once, so input from that frame is not
	/// handled.
	/// </summary>
	private bool isNeedSkipOneFrameAfterEnable;

	protected bool _nowButtonDissabe;

	/// <summary>
	/// The finger id that owns the touch press, or -1 when there is none.
	/// </summary>
	internal int touchID_Start = -1;

	internal bool canChangeColor = true;

	protected RectTransform rectForIntersection
	{
		get
		{
			if (this.customIntersectionRect)
			{
				return this.customIntersectionRect;
			}
			return this.mainRectTransform;
		}
	}

	protected bool isUnderMouse
	{
		get
		{
			// Hover needs a visible cursor or VR mode, an active element, a hit on the rect, no
			// touches, a point inside the mask area, and no slider or colour picker under the
			// pointer.
			return (Cursor.visible || hVR.isVrMode) && this.mainRectTransform && this.mainRectTransform.gameObject.activeInHierarchy && hVR.isMouseOrHeadIntersect(this.rectForIntersection) && Input.touchCount == 0 && this.isIntersectMaskArea(Input.mousePosition) && !MenuSliderPanel.IsUnderMouse(Input.mousePosition) && !MenuColorPicker.IsUnderMouse(Input.mousePosition);
		}
	}

	internal Vector2 pressPos
	{
		get
		{
			// The mouse position is used while a mouse press is active, then the tracked finger's
			// position, and zero when nothing is pressed.
			if (this.mouseStart)
			{
				return nHelp.toXY(Input.mousePosition);
			}
			if (this.touchID_Start != -1)
			{
				return hInput.TouchByFingerId(this.touchID_Start).position;
			}
			return Vector2.zero;
		}
	}

	internal bool nowButtonDissabe
	{
		get
		{
			return this._nowButtonDissabe;
		}
		set
		{
			// Acts only on a real change; re-enabling the button also switches on the
			// whenBecomeActive_ActiveGO object, if any.
			if (value == this._nowButtonDissabe)
			{
				return;
			}
			this._nowButtonDissabe = value;
			this.isUnderMouseChanget();
			if (!this.nowButtonDissabe && this.someEvents && this.someEvents.whenBecomeActive_ActiveGO)
			{
				this.someEvents.whenBecomeActive_ActiveGO.SetActive(true);
			}
		}
	}

	protected virtual void OnEnable()
	{
		this.isNeedSkipOneFrameAfterEnable = true;
		// Looked up only while mainRectTransform is still unset, which is the first enable.
		if (!this.mainRectTransform)
		{
			this.someEvents = base.GetComponent<MenuButtonSomeEvents>();
		}
		this.mainRectTransform = base.GetComponent<RectTransform>();
		if (!this.maskArea)
		{
			this.maskArea = base.GetComponentInParent<MenuMaskArea>();
		}
	}

	public void Pressed()
	{
		MenuEsc.lastMouse = true;
	}

	internal virtual void MakeActive(bool isMouseKlick)
	{
	}

	internal virtual void SetContentActive(bool setAcitve)
	{
	}

	internal virtual bool CanUseForFocusKeyBoard()
	{
		return true;
	}

	protected virtual void Update()
	{
		if (this.isNeedSkipOneFrameAfterEnable)
		{
			this.isNeedSkipOneFrameAfterEnable = false;
			return;
		}
		if (this.rectForIntersection)
		{
			this.UpTouchPress();
			this.UpMousePress();
			// The hooks fire only when pressed state flips; MakeActive from the two updates above
			// has already run by then.
			bool flag = this.touchID_Start != -1 || this.mouseStart;
			if (this.isNowPressed != flag)
			{
				this.isNowPressed = flag;
				this.isNowPressedChanget();
				this.isUnderMouseChanget();
			}
		}
	}

	protected virtual void LateUpdate()
	{
		if (this.lastUnderMouse != this.isUnderMouse)
		{
			this.lastUnderMouse = this.isUnderMouse;
			this.isUnderMouseChanget();
		}
	}

	protected void ResetPress()
	{
		if (this.isNowPressed)
		{
			this.isNowPressed = false;
			this.mouseStart = false;
			this.touchID_Start = -1;
			this.isNowPressedChanget();
		}
	}

	internal virtual void isNowPressedChanget()
	{
	}

	internal virtual void isUnderMouseChanget()
	{
	}

	private bool isNeedResetPress(Vector2 pos)
	{
		// Reset when a different object is the current scroller, or when out-of-rect reset is
		// enabled and the point leaves the rect or mask.
		return (MenuSroll_Area.nowScrolling && MenuSroll_Area.nowScrolling != this) || (this.resetPressWhenPressOutOfRect && (!nHelp.isMouseIntersect(this.rectForIntersection, pos) || !this.isIntersectMaskArea(pos)));
	}

	private void UpTouchPress()
	{
		// The previous finger id is kept to tell whether a new press began this frame, which
		// triggers the sound.
		int num = this.touchID_Start;
		bool flag = false;
		if (!hCursor.isIgnoreAllPressed)
		{
			for (int i = 0; i < Input.touchCount; i++)
			{
				Touch touch = Input.GetTouch(i);
				// A touch that begins over the rect claims the press and stops any current scroll;
				// a later beginning touch in the same frame replaces it.
				if (touch.phase == TouchPhase.Began && !this._nowButtonDissabe && nHelp.isMouseIntersect(this.rectForIntersection, touch.position) && this.isIntersectMaskArea(touch.position) && !MenuSliderPanel.IsUnderMouse(touch.position) && !MenuColorPicker.IsUnderMouse(touch.position))
				{
					this.touchID_Start = touch.fingerId;
					this.posWhenPress = touch.position;
					MenuSroll_Area.nowScrolling = null;
				}
				if (this.touchID_Start == touch.fingerId)
				{
					flag = true;
					if (this.isNeedResetPress(touch.position))
					{
						this.touchID_Start = -1;
					}
					else
					{
						// A touch that ends inside the rect activates; one ending outside is
						// dropped next frame, when its finger is no longer found.
						if (touch.phase == TouchPhase.Ended && nHelp.isMouseIntersect(this.rectForIntersection, touch.position) && this.isIntersectMaskArea(touch.position))
						{
							this.MakeActive(true);
							this.touchID_Start = -1;
						}
					}
				}
			}
		}
		// The tracked finger has gone, so the press ends.
		if (this.touchID_Start != -1 && !flag)
		{
			this.touchID_Start = -1;
		}
		if (num != this.touchID_Start && this.touchID_Start != -1)
		{
			this.PlayKlickSound();
		}
	}

	protected internal static bool isPressDown()
	{
		// Left mouse counts unless all presses are ignored; in VR, Enter, keypad Enter and
		// joystick A count as well.
		return Input.GetKeyDown(KeyCode.Mouse0) && !hCursor.isIgnoreAllPressed || (hVR.isVrMode && (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter) || JoyStick.GetKeyDown(JoyStick.But.A, null)));
	}

	protected internal static bool isPressUp()
	{
		return Input.GetKeyUp(KeyCode.Mouse0) && !hCursor.isIgnoreAllPressed || (hVR.isVrMode && (Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter) || JoyStick.GetKeyUp(JoyStick.But.A, null)));
	}

	protected internal static bool isStillPresses()
	{
		return Input.GetKey(KeyCode.Mouse0) && !hCursor.isIgnoreAllPressed || (hVR.isVrMode && (Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.KeypadEnter) || JoyStick.GetKey(JoyStick.But.A, null)));
	}

	private void UpMousePress()
	{
		// Mouse input is ignored while any touch is present, so touch and mouse presses do not
		// overlap.
		if (Input.touchCount > 0)
		{
			return;
		}
		Vector2 vector = nHelp.toXY(Input.mousePosition);
		bool flag = this.mouseStart;
		// A mouse press can start only on the press-down frame while over the rect and the mask.
		if (!this.mouseStart && Input.touchCount == 0 && !this._nowButtonDissabe && MenuPress.isPressDown() && hVR.isMouseOrHeadIntersect(this.rectForIntersection) && this.isIntersectMaskArea(vector) && !MenuSliderPanel.IsUnderMouse(vector) && !MenuColorPicker.IsUnderMouse(vector))
		{
			this.mouseStart = true;
			this.posWhenPress = nHelp.toXY(Input.mousePosition);
			MenuSroll_Area.nowScrolling = null;
		}
		if (this.mouseStart)
		{
			// Releasing inside activates, and the check below then ends the press in the same
			// frame because the button is no longer held.
			if (MenuPress.isPressUp() && hVR.isMouseOrHeadIntersect(this.rectForIntersection) && this.isIntersectMaskArea(Input.mousePosition))
			{
				this.MakeActive(true);
			}
			if (!MenuPress.isStillPresses() || this.isNeedResetPress(nHelp.toXY(Input.mousePosition)))
			{
				this.mouseStart = false;
			}
		}
		if (flag != this.mouseStart && this.mouseStart)
		{
			this.PlayKlickSound();
		}
	}

	private void PlayKlickSound()
	{
		if (Mis_Data.me.mis_sound.ButtonClickSound)
		{
			// The click sound object goes to CachParticles.PlayAll at the origin, and the object
			// itself is then deactivated.
			CachParticles.me.PlayAll(Vector3.zero, Quaternion.identity, Mis_Data.me.mis_sound.ButtonClickSound);
			Mis_Data.me.mis_sound.ButtonClickSound.SetActive(false);
		}
	}

	internal bool isIntersectMaskArea(Vector2 pos)
	{
		// With no mask area, every point passes.
		return !this.maskArea || this.maskArea.isIntersect(pos);
	}
}
