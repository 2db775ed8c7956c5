/*
 * Runs the on-screen touch controls, which are buttons, a d-pad and a shared base item. The base
 * item turns a normalised position into an anchored position and a scale based on screen height.
 * It treats the item as pressed while it holds a finger, an editor mouse drag, a 3D-touch flag or
 * a block, and shows that through a per-instance shader percent. Each frame, a button first
 * decides from the current Control whether it is visible, then follows its held finger or claims a
 * newly begun touch, and fires its action on release. The d-pad maps its finger onto a unit-disk
 * vector and can save and restore that finger around the weapon-selection tool. The static Init
 * must run before any material call, and Init(RectTransform) before ApplyPos or UpColor.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Xml;

public class TouchBut :TouchItem{

	/// <summary>
	/// Visibility relies on the order of the enum values (ranges such as below CarShop,
	/// Human_Fire..Human_Jump, VehicleBegin..HumanBegin), so reordering InputBut.But changes which
	/// buttons appear.
	/// </summary>
	public InputBut.But but;
    public string cur_type;
    /// <summary>
    /// Updated while the finger is held, so FinishPress can cancel the action when the finger was
    /// dragged off the button before release.
    /// </summary>
    Vector2 lastTouchPos;

    /// <summary>
    /// Feeds isPressed, so a fire button reads as pressed while the camera rotator reports a
    /// 3D-touch press.
    /// </summary>
    internal override bool is3DTouchPressed()
    {
        //стрельба у машины нажата при нажатии 3d toch на камеру. работает аналогично стрельбе бега за счет кнопки
        return (but == InputBut.But.Car_Fire || but == InputBut.But.Human_Fire) && touchs._CamRot.wasPressedBy_3DTouch;
    }

    internal override bool isCanRotCam()
    {
        return 
            but == InputBut.But.Human_Fire 
            || but == InputBut.But.Human_Walk 
            || but == InputBut.But.Human_Jump;
    }

    internal override string GetXmlType()
    {
        // A duplicate (one with a parent) gets a distinct type string, e.g. Car_Gaz becomes
        // Car_Gaz_secBut, so it is not confused with the original.
        return dublicate_button_parent ? but.ToString() + "_secBut" : but.ToString();
    }

	internal override void UpEdit (TouchsEdit edit, bool isPlayer, bool isCar)
	{
        // In edit mode CarShop is always hidden, whatever layout is being edited.
        if (but == InputBut.But.CarShop)
        {
            gameObject.SetActive(false);
            return;
        }

		if (isCar) {
			// The car layout shows everything sorting before CarShop, plus four car extras, and
			// excludes Human_ReloadWeapone even if it sorts before CarShop.
			gameObject.SetActive ( (but < InputBut.But.CarShop 
                || but == InputBut.But.Car_Mine || but == InputBut.But.Car_Respaum 
                || but == InputBut.But.Car_Horn || but == InputBut.But.Car_ForkLiftUp) 
                && but != InputBut.But.Human_ReloadWeapone);
		}
        else if (isPlayer)
        {
            // The player layout shows LockUnlock, or anything outside Human_Fire..Human_Jump or
            // the reload button, except the four car-only extras.
            gameObject.SetActive(but == InputBut.But.LockUnlock ||
                ((but < InputBut.But.Human_Fire
                || but > InputBut.But.Human_Jump
                || but == InputBut.But.Human_ReloadWeapone)
                && but != InputBut.But.Car_Mine
                && but != InputBut.But.Car_Horn
                && but != InputBut.But.Car_Respaum
                && but != InputBut.But.Car_ForkLiftUp));
        }

        // Runs after the mode checks, so OnlineListPlayers is forced visible in every layout; when
        // neither flag is set, other buttons keep their previous active state.
        if (but == InputBut.But.OnlineListPlayers)
        {
            gameObject.SetActive(true);
            return;
        }
    }

	/// <summary>
	/// Claims at most one touch per frame: the first one that began this frame inside
	/// IntersectionRect.
	/// </summary>
	internal void UpPressed(int camRotFingerID, int camRotOnlyOverButFingerID)
    {
        // While the weapon selection is starting, no button takes a new finger.
        if (WeaponeSelect.isStartSelect) return;
		for (int i = 0; i < Input.touchCount; i++) {
			var touch = Input.GetTouch (i);

			if (touch.phase == TouchPhase.Began && nHelp.isMouseIntersect (IntersectionRect, touch.position)) {
				
				// Setting fingerId before UpColor makes isPressed true, so the shader percent goes
				// to 1.
				fingerId = touch.fingerId;
                lastTouchPos = touch.position;
                // The weapon buttons hand their finger to WeaponeSelect so the selection tool can
                // follow the same touch.
                if (but == InputBut.But.Car_Weapone || but == InputBut.But.Human_Weapone)
                {
                    WeaponeSelect.isOpenAsSelectWeapone = true;
                    WeaponeSelect.touchFingerId = fingerId;

                }
                        UpColor();
                // A fresh press clears any block left from an earlier release.
                SetBlocked(false);

                // Lets this press release a block held by a linked item.
                if (resetBlockWhenPress)
                {
                    resetBlockWhenPress.ResetBlock();
                }

                Reset3DToucshIfNeed();

                // Pressing EnterToVehice releases a blocked d-pad.
                if (but == InputBut.But.EnterToVehice)
                    Touchs.me.dPad.ResetBlock();

				return;
			}
		}
	}

    private void Reset3DToucshIfNeed()
    {
        // Runs both when a fire button is first claimed and on every held frame.
        if(but == InputBut.But.Human_Fire || but == InputBut.But.Car_Fire)
        {
            touchs._CamRot.Reset3DTouch();
        }
    }

    /// <summary>
    /// Optional item whose block is cleared whenever this button is pressed.
    /// </summary>
    public TouchItem resetBlockWhenPress;

	public void Up(InputControl input, bool isCanControl, Control curControl, int camRotFingerID, int camRotOnlyOverButFingerID)
    {
		// A hidden button drops its finger without calling FinishPress, so its action does not
		// fire.
		var need =isNeed(input, curControl, isCanControl);
		gameObject.SetActive(need);
		if (!need)
        {
			fingerId = -1;
			return;
		}

		if(fingerId != -1)
        {
			// Follows the held finger, refreshing lastTouchPos and the block-zone indicator each
			// frame.
			var touch = hInput.TouchByFingerId(fingerId);
			if (nHelp.isPressed (touch)) {
                lastTouchPos = touch.position;
                UpdateBlock(lastTouchPos);
                Reset3DToucshIfNeed();

            }
			else
            {
				// On release, the finger is cleared first so UpColor reflects the new state. If
				// the finger ended fully inside the block zone (canBlock), the button stays
				// pressed as blocked, and FinishPress then runs the action.
				fingerId = -1;
                SetBlocked (canBlock);
                UpColor();
				FinishPress();

			}
		}

        // Checked again after a release, so a new touch can claim the button in the same frame.
        if(fingerId == -1)
        {
            UpPressed(camRotFingerID, camRotOnlyOverButFingerID);
        }
	}

    private void FinishPress()
    {
        // Example: a finger pressed on the button and dragged outside before lifting leaves
        // lastTouchPos outside the rect, so nothing happens.
        if (!nHelp.isMouseIntersect(IntersectionRect, lastTouchPos))
            return;

        if(but == InputBut.But.CarShop)
        {
            // Opens the menu preset to show cars, with the back button ignored.
            var menu = MenuEsc.OpenIt().ResetAllShowAs();
            menu.needShowCarsOnStart = true;
            menu.IgnoreBackButton = true;
            return;
        }

        if (but == InputBut.But.Ditonator)
        {
            Bomb.Activate(InputControl.GetFirstUser());
            return;
        }

        if (but == InputBut.But.OnlineListPlayers)
        {
            GamePhone.Show();
        }
    }

	/// <summary>
	/// The order of checks matters. OnlineListPlayers and Ditonator are decided first, then mode
	/// exclusions, then the fire buttons, then car rules, then player rules, and finally a range
	/// fallback.
	/// </summary>
	internal virtual bool isNeed(InputControl input, Control control, bool isCanControl)
    {
        var car = control as CarControl;
        if(but == InputBut.But.OnlineListPlayers)
            return true;

        if (but == InputBut.But.Ditonator)
        {
            return Bomb.isNeedShowDitonatorButUI(input);
        }

        if (car)
        {
            if (but == InputBut.But.Human_Fire)
                return false;
        }
        else
        {
            if(but == InputBut.But.Car_Fire)
                return false;
            if (but == InputBut.But.Car_Respaum)
                return false;
            if (but == InputBut.But.Car_Mine)
                return false;
            if (but == InputBut.But.Car_Horn)
                return false;
            if (but == InputBut.But.Car_ForkLiftUp)
                return false;
        }


        // A null control, no selected weapon, or an unusable one hides Human_Fire.
        if(but == InputBut.But.Human_Fire)
            return control && control.selectWeapone && control.selectWeapone.isUseble ();

        if(but == InputBut.But.Car_Fire)
        {
            // Car_Fire is shown only when some usable weapon is a WeaponeRocket1.
            for(int i=0;i<control.weapones.Count;i++)
            {
                var c = control.weapones [i];
                if (c.isUseble () && c is WeaponeRocket1)
                    return true;
            }
            return false;
        }
            

        if (car)
        {
            // Without control of the car, the driving buttons are hidden.
            if (!isCanControl && but == InputBut.But.Car_Gaz)
                return false;
            if (!isCanControl && but == InputBut.But.Car_Tormoz)
                return false;
            if (!isCanControl && but == InputBut.But.Car_Left)
                return false;
            if (!isCanControl && but == InputBut.But.Car_Right)
                return false;
            if (!isCanControl && but == InputBut.But.Car_HandBreak)
                return false;
            if (!isCanControl && but == InputBut.But.Car_Nitro)
                return false;
            if(but == InputBut.But.Car_Horn)
                return isCanControl;
            // Shown only if the car carries a CarSystem_ForkLift component.
            if (but == InputBut.But.Car_ForkLiftUp)
                return car.GetComponent<CarSystem_ForkLift>() != null;
            if (but == InputBut.But.Car_Mine)
            {
                // Shown only while controlling and some WeaponeMine1 still has bullets; Car_Nitro
                // below follows the same pattern with WeaponeAzot1.
                if(isCanControl)
                    for(int i=0;i<control.weapones.Count;i++)
                    {
                        var c = control.weapones [i];
                        if (c is WeaponeMine1 && c.totalBulletsCount > 0)
                            return true;
                    }
                return false;
            }
                
            if (but == InputBut.But.Car_Nitro)
            {
                if(isCanControl)
                    for(int i=0;i<control.weapones.Count;i++)
                    {
                        var c = control.weapones [i];
                        if (c is WeaponeAzot1 && c.totalBulletsCount > 0)
                            return true;
                    }
                return false;
            }
           if (but == InputBut.But.EnterToVehice)
            {
                // Restores the texture captured in Init, then falls through to the CarShop range
                // check for the answer.
                if (rawImg.texture != rawImgTexture)
                    rawImg.texture = rawImgTexture;
            }


            // Any other car button is visible only if it sorts before CarShop.
            if (but < InputBut.But.CarShop)
                return true;
            if (but == InputBut.But.CarShop)
                return false;

			return false;

		}

        var playerControl = control as PlayerControl;

		if (playerControl)
        {
            if (but == InputBut.But.EnterToVehice)
                return UpEnterToVehicle(playerControl);

            if (but == InputBut.But.CarShop)
                return !copy_tr_from.gameObject.activeSelf;
            if (but > InputBut.But.VehicleBegin && but < InputBut.But.HumanBegin)
                return false;
           }

		// Fallback for non-car controls: values in Human_Fire..Human_Jump inclusive that reach
		// here are hidden, and everything else is shown.
		if (but < InputBut.But.Human_Fire || but > InputBut.But.Human_Jump)
			return true;

		return false;
	}

    /// <summary>
    /// Calls CanEnterToCar at most once per 31 calls and returns the cached answer in between.
    /// Example: the counter starts at 0, the first call drops it to -1 and checks at once, the next
    /// 30 calls count 29..0 on the cache, and the 31st checks again.
    /// </summary>
    private bool UpEnterToVehicle(PlayerControl player)
    {
        lastDoorUp--;
        if(lastDoorUp < 0)
        {
            lastDoorUp = 30;
            doorReady = player.CanEnterToCar();
        }


        return doorReady;
	}
    private int lastDoorUp = 0;
    private bool doorReady = false;

    /// <summary>
    /// Maps isPressed to 1 or 0; subclasses may override it.
    /// </summary>
    internal virtual float GetPressedValue()
    {
        return isPressed ? 1 : 0 ;
    }


}

public class TouchBut_LockUnlock: TouchBut
{
    public Texture lockImg;
    public Texture unlokImg;

    /// <summary>
    /// Shown only for a PlayerControl near a car CanLockCar accepts, with the texture switched to
    /// match that car's lock state.
    /// </summary>
    internal override bool isNeed(InputControl input, Control control, bool isCanControl)
    {
        if (!control)
            return false;

        var p = control as PlayerControl;

        if (!p)
            return false;

        var lockedCar = CanLockCar(control);

        if(lockedCar)
        {
            rawImg.texture = lockedCar.isLocked ? lockImg : unlokImg;
            return true;
        }

        return false;

     }

    /// <summary>
    /// Scans the player's trigger contacts in list order and returns the first CarControl with
    /// FastLen below 6 that the player owns through its input. A car the player does not own is
    /// returned only when it is locked and CarLockedUI.isAnyCarUnlocked is set.
    /// </summary>
    internal static Control CanLockCar(Control player)
    {
        var inside = player.triggers.inside;

        for (int i = 0; i < inside.Count; i++)
        {
            var ac = inside[i];
            if(ac && ac is CarControl && hVec3.FastLen(ref player.body_pos, ref ac.body_pos) < 6)
            {
                if (ac.inputOwner == player.GetHandleInput())
                {
                    return ac;
                }
                else
                {
                    if (ac.isLocked && CarLockedUI.isAnyCarUnlocked)
                    {
                        return ac;
                    }
                }
            }
        }

        return null;
    }
    
}

public class TouchBut_Respaum : TouchBut
{
    public Image showWhenRequred;
    float canRespaumTime;

    void Awake()
    {
        // The hint image starts hidden until isNeed decides to show it.
        showWhenRequred.enabled = false;
    }

    internal override bool isNeed(InputControl input, Control control, bool isCanControl)
    {

        if (!control)
        {
            return false;
        }

        if(!(control is CarControl))
        { 
            return false;
        }

        // Only cars that Race_CarRespaum allows to respawn get the button.
        if (!Race_CarRespaum.CanUseRespaum()) return false;

        showWhenRequred.enabled = Race2.isNeedShowTipForRespaum;
        
        if( showWhenRequred.enabled)
        {
            // Bobs the hint vertically. y = 1.2 + sin(t*0.006)*40, so it swings between about
            // -38.8 and 41.2.
            showWhenRequred.rectTransform.anchoredPosition = new Vector2(0, 1.2f + Mathf.Sin(nTime.GameThisFrame * 0.006f) * 40 );
        }



        return true;
    }
        
    bool lastVisible;



}

public class TouchBut_WeaponeReload : TouchBut
{
    bool wasLowBullets;
    bool wasReloading;
    internal override bool isNeed(InputControl input, Control control, bool isCanControl)
    {
        if (!control)
            return false;
        var w = control.selectWeapone;

        // Hidden when there is no weapon, when the weapon can't reload, or while it is already
        // reloading.
        if (!w || !w.isCanReload() || w.isReloading())
            return false;

        // Low means under 35% of capacity. Example: 10/30 = 0.333 is low, while 11/30 = 0.367 is
        // not. With zero capacity the ratio is infinity or NaN, so it is not low.
        var curLowBullets = ((float)w.bulletsInMagazin / (float)w.maxMagazineCapacity()) < 0.35f;

        // While low, the alpha pulses as |sin(t*0.01)| every frame. On the frame the state flips
        // back, alpha is restored to 1 once.
        if(curLowBullets || (curLowBullets != wasLowBullets))
        {
            wasLowBullets = curLowBullets;
            var c = rawImg.color;
            c.a = curLowBullets ? (Mathf.Abs(Mathf.Sin(nTime.GameThisFrame * 0.01f))) : 1;
            rawImg.color = c;
        }
        
        return true;
    }
}

































public class TouchDpad:TouchItem{

	public RectTransform CursorRoot;
	public RectTransform Cursor;
	/// <summary>
	/// Stick output inside the unit disk. The x component is mirrored relative to the cursor; see
	/// UpdateByLocalPos.
	/// </summary>
	internal Vector2 value;

    Image cursorImage;
    Vector2 pressPos;

    /// <summary>
    /// Holds the d-pad's finger while the weapon-selection tool is open, so the stick can be
    /// re-grabbed afterwards.
    /// </summary>
    SavedState _savedState;

    class SavedState
    {
        internal int fingerId;
        internal Vector2 pos, wasPos, pressPos;
    }

	void Awake(){
        // Rest position that ResetCursorPos snaps the stick back to.
        baseCursorRootPos = CursorRoot.anchoredPosition;
		cursorImage = Cursor.GetComponent<Image> ();
	}

    Vector2 baseCursorRootPos;

    protected override void OnDisable()
    {
        base.OnDisable();
        ResetCursorPos();
    }

    internal override string GetXmlType ()
	{
		return "dPad";
	}

	internal override void UpColorForEdit (bool isSelectInEdit)
	{
		if (cursorImage && editImg) {
			cursorImage.color = isSelectInEdit ? Color.green : new Color (0, 0, 0, 0.5f);
		}
		editImg.enabled = TouchsEdit.isOpen;
	}

	/// <summary>
	/// The d-pad appears in edit mode only for the player layout.
	/// </summary>
	internal override void UpEdit (TouchsEdit edit, bool isPlayer, bool isCar)
	{
			this.gameObject.SetActive (isPlayer);
	}

	void CheckPressed(int camRotFingerID, int camRotOverButFingerId)
	{
        // A saved finger is restored before new touches are considered.
        if (_savedState != null)
            RestoreStateState();

		for (int i = 0; i < Input.touchCount; i++) {
			var touch = Input.GetTouch (i);
            // Skips camera-rotation fingers and fingers owned by buttons. The loop does not break,
            // so the last matching touch wins.
            if (camRotFingerID != touch.fingerId && camRotOverButFingerId != touch.fingerId)
                if (touch.phase == TouchPhase.Began && isIntersect (touch.position) && isFingerIdNotUsed(touch.fingerId))
                {
                    fingerId = touch.fingerId;
                    StartPress(touch.position);
                }
		}
	}

    void StartPress(Vector2 setPressPos)
    {
        // Moves the stick root under the finger, treating the local coordinates as fractions of
        // the rect. Example: local (0.5, 0.5) in a 200x200 rect gives (100, -100), plus the rect's
        // anchoredPosition.
        pressPos = setPressPos;

        var localMouse = nHelp.MouseToLocal(IntersectionRect, pressPos);
        var ourSize = IntersectionRect.sizeDelta;
        var pos = new Vector2(localMouse.x * ourSize.x, -ourSize.y + ourSize.y * localMouse.y);
        pos += IntersectionRect.anchoredPosition;
        CursorRoot.anchoredPosition = pos;

        UpColor();
        SetBlocked(false);
    }

    /// <summary>
    /// A finger held by any visible button makes the d-pad refuse it, except a Human_Fire finger
    /// while the d-pad is not blocked.
    /// </summary>
    bool isFingerIdNotUsed(int id)
    {
        for(int i=0;i< touchs.buts.Length;i++)
        {
            var b = touchs.buts[i];

            if(b.isUsable)
            {
                if (b.fingerId == id)
                {
                    if (b.but != InputBut.But.Human_Fire || isBlocked)
                    {
                        return false;
                    }
                }
            }
        }

        return true;
    }

	/// <summary>
	/// Returns whether the d-pad should stay shown. That means an active finger, an editor drag, or
	/// a block left by release.
	/// </summary>
	internal bool UpPressed(int camRotFingerID, int camRotOverButFingerId)
    {
        if (fingerId == -1 || !editorMousePressed)
			CheckPressed (camRotFingerID, camRotOverButFingerId);
        // Nothing holds the stick, so Up hides it. isIntersect exempts TouchDpad from the
        // visibility check so a hidden d-pad can still catch a new touch.
        if (fingerId == -1 && !editorMousePressed && !isBlocked)
            return false;

        if (editorMousePressed)
        {
            if(Input.GetKey(KeyCode.Mouse0))
            {
                UpdateByLocalPos(Input.mousePosition);
            }
            else
            {
                editorMousePressed = false;
                ApplyPos();
                ResetCursorPos();
                return false;
            }
        }
        else
        {
            var touch = hInput.TouchByFingerId(fingerId);
            if (nHelp.isPressed(touch))
            {
                UpdateByLocalPos(touch.position);
            }
            else
            {
                // On release the value becomes (0, 1), not zero. A release inside the full block
                // zone keeps the d-pad blocked, and therefore visible.
                value = new Vector2(0, 1);
                fingerId = -1;
                ApplyPos();
                SetBlocked(canBlock);
                ResetCursorPos();

                return isBlocked;
            }
        }

       


		return true;
	}

    /// <summary>
    /// Same as a release, but always unblocks.
    /// </summary>
    public void ResetPressed()
    {
        editorMousePressed = false;
        value = new Vector2(0, 1);
        fingerId = -1;
        ApplyPos();
        SetBlocked(false);
        ResetCursorPos();
    }

    void ResetCursorPos()
    {
        CursorRoot.anchoredPosition = baseCursorRootPos;
        Cursor.anchoredPosition = Vector2.zero;
    }



    internal void SaveStateAndRestoreAfterCloseSelectWeaponeTool()
    {
        if (fingerId == -1)
        {
            _savedState = null;
        }
        else
        {
            _savedState = new SavedState();
            _savedState.fingerId = fingerId;
            _savedState.pressPos = pressPos;
            _savedState.pos = pos;
            _savedState.wasPos = wasPos;
        }
    }

    /// <summary>
    /// If the saved finger is still down, it re-centres on the original press point and reclaims
    /// the finger. The saved state is cleared either way.
    /// </summary>
    internal void RestoreStateState()
    {
        Debug.Log("restore dPad state");

        for (int i = 0; i < Input.touchCount; i++)
        {
            var touch = Input.GetTouch(i);
            if (touch.fingerId == _savedState.fingerId)
            {
                StartPress(_savedState.pressPos);
                fingerId = touch.fingerId;
                Debug.Log("restore dPad, fingerId " + fingerId);
                break;
            }
        }
        _savedState = null;
    }

    /// <summary>
    /// Drops the saved finger if it lifted while the tool was open, so nothing is restored later.
    /// </summary>
    internal void SelectWeaponeTool_ResetSavedStateIfNotPressed()
    {
        if (_savedState == null)
            return;

        for (int i = 0; i < Input.touchCount; i++)
        {
            var touch = Input.GetTouch(i);
            if (touch.fingerId == _savedState.fingerId)
                return;
        }

        Debug.Log(" dPad state, reset to null, fingerId " + _savedState.fingerId + " not pressed eny more");
        _savedState = null;
    }

	public bool test_canUpdatePos;

    void UpdateByLocalPos(Vector3 mouseOrTouchPos)
    {
		// When this flag is false, the value and the cursor stay frozen.
		if (!test_canUpdatePos)
			return;
        UpdateBlock(mouseOrTouchPos);
        // Maps local fractions 0..1 to -1..1 and clamps to the unit circle. Example: local (1, 1)
        // becomes (1, 1) with magnitude 1.414, normalised to (0.707, 0.707).
        value = nHelp.MouseToLocal(CursorRoot, mouseOrTouchPos);
		value.x = (value.x - 0.5f) * 2;
		value.y = (value.y - 0.5f) * 2;
		if (value.magnitude > 1) {
			value = value.normalized;
		}
		var cursorMove = CursorRoot.rect.size * 0.5f;
		// The cursor offset is the value times half the root rect size. The x sign is flipped only
		// after the cursor is placed, so the cursor follows the finger while value.x is mirrored.
		Cursor.anchoredPosition = nHelp.Mul( value, cursorMove);
		value.x = -value.x;
	}

    public void Up(Control curControl, int camRotFingerID, int camRotOverButFingerId)
	{
		// Short-circuit: for non-player controls UpPressed is not called, and the value is zeroed.
		if (curControl is PlayerControl 
			&& UpPressed (camRotFingerID, camRotOverButFingerId)
			) {
			gameObject.SetActive (true);
		} else {
			gameObject.SetActive (false);
			value = Vector2.zero;
		}
	}

}



































public class TouchItem : MonoBehaviour{

    [SerializeField]
	internal RectTransform IntersectionRect;
    [SerializeField]
    internal TouchItem dublicate_button_child;
    [SerializeField]
    protected TouchItem dublicate_button_parent;
	/// <summary>
	/// -1 means no finger holds the item.
	/// </summary>
	internal int fingerId = -1;
	protected RectTransform _ourRect;
    protected Graphic editImg;
    protected RawImage rawImg;
    protected Texture rawImgTexture;
    protected Material mat;
	/// <summary>
	/// Normalised layout position: x is a fraction of the main width, y a fraction of the main
	/// height measured downward.
	/// </summary>
	internal Vector2 pos;
	internal Vector2 wasPos;
	protected Vector2 lastSetRectPos;
	internal float wasSize;
	private float lastSetRectSize = 1;
	protected float additionalScale = 1;
	internal float size = 1;
	internal RectTransform mainRect;

    public static int _ColorBase;
    public static int _ColorShadow;
    public static int _Percent;

	protected bool editorMousePressed = false;
	internal bool isPressed{
		get {
			// A blocked item counts as pressed with no finger on it.
			return fingerId != -1 || editorMousePressed || is3DTouchPressed() || isBlocked;
		}
	}

    /// <summary>
    /// Starts at -1 so the first SetPercent always reaches the material.
    /// </summary>
    protected float lastSetPercent = -1;


    /// <summary>
    /// When set, ApplyPos mirrors this item's anchored position and scale instead of using pos.
    /// </summary>
    public TouchItem copy_tr_from;
    public Touchs touchs;
    public Image imgBlock1;
    public Image imgBlock2;
    public RectTransform blockShowZone;

    /// <summary>
    /// canBlock is true while the finger sits fully inside the block zone. isBlocked keeps the item
    /// pressed after release.
    /// </summary>
    protected bool canBlock, isBlocked;

    internal void SetPercent(float alpha)
    {
        // Changes under 0.01 are skipped. Without a material the cached value stays unchanged, so
        // a later call retries.
        if (Mathf.Abs(lastSetPercent - alpha) < 0.01f)
            return;

        if (!mat)
            return;

        lastSetPercent = alpha;
        mat.SetFloat(_Percent, lastSetPercent);
    }

    public static void Init()
    {
        _ColorBase = Shader.PropertyToID("_ColorBase");
        _ColorShadow = Shader.PropertyToID("_ColorShadow");
        _Percent = Shader.PropertyToID("_Percent");
    }

    internal virtual bool is3DTouchPressed()
    {
        return false;
    }

    protected virtual void OnDisable()
    {
        // A disabled item loses its finger, editor drag and block, so it never comes back stuck
        // pressed.
        if (fingerId != -1 || editorMousePressed)
        {
            fingerId = -1;
            editorMousePressed = false;
            UpColor();
        }

        SetBlocked(false);
    }

    internal void Init(RectTransform set)
	{
        mainRect = set;
		_ourRect = GetComponent<RectTransform> ();
        if (!IntersectionRect)
            IntersectionRect = _ourRect;
        editImg = GetComponent<Graphic>();
        rawImg = editImg as RawImage;
        rawImgTexture = rawImg ? rawImg.texture : null;
		// Gives each item its own material copy so its percent and colours don't change other
		// items sharing the original.
		editImg.material = mat = new Material (editImg.material);

		pos.x = _ourRect.anchoredPosition.x / mainRect.sizeDelta.x;
		// Anchored y is negative going down, hence Abs. Example: (400, -110) in a 1000x550 rect
		// gives pos (0.4, 0.2).
		pos.y = Mathf.Abs(_ourRect.anchoredPosition.y) / mainRect.sizeDelta.y;

        UpColor ();
        UpColorStatic(mat, false);

        if (imgBlock1)
        {
            imgBlock1.gameObject.SetActive(false);
            imgBlock2.gameObject.SetActive(false);
        }
	}

	internal void ApplyPos()
	{
		if (copy_tr_from) {
			_ourRect.anchoredPosition = copy_tr_from._ourRect.anchoredPosition;
			_ourRect.localScale = copy_tr_from._ourRect.localScale;
		} else {
			pos.x = Mathf.Clamp01 (pos.x);
			pos.y = Mathf.Clamp01 (pos.y);
			// Keeps items out of the top-left area. Example: (0.1, 0.05) becomes (0.1, 0.2).
			if (pos.x < 0.4f && pos.y < 0.2f) {
				pos.y = 0.20f;
			}

			var mainWidth = mainRect.sizeDelta.x;
			var mainHeight = mainRect.sizeDelta.y;

			var x = mainWidth * pos.x;
			var y = -mainHeight * pos.y;
			_ourRect.anchoredPosition = lastSetRectPos = new Vector2 (x, y);

			// Scale follows screen height against a 550 baseline. Example: height 1100 with size 1
			// gives scale 2.
			var size = this.size * (mainHeight / 550f) * additionalScale;
			_ourRect.localScale = new Vector3 (size, size, 1);
            lastSetRectSize = _ourRect.sizeDelta.x * size;
		}
	}

	internal bool isUsable{
		get {
			return gameObject.activeSelf;
		}
	}

    internal bool isIntersect(Vector2 touchPos)
    {
        // Only TouchDpad may be hit while inactive.
        if (!isUsable && !(this is TouchDpad))
            return false;

        return nHelp.isMouseIntersect(IntersectionRect, touchPos);
    }

    internal virtual void UpEdit(TouchsEdit edit, bool isPlayer, bool isCar)
    {
    }

    internal virtual void UpColorForEdit(bool isSelectInEdit)
	{
        mat.SetColor (_ColorShadow, isSelectInEdit ? Color.green : new Color (0, 0, 0, 0.5f));
	}

    internal virtual void UpColor()
	{
        SetPercent(isPressed ? 1 : 0);
	}

    internal static void UpColorStatic(Material mat, bool pressed)
    {
        // The pressed flag swaps the base colour to black and the shadow to translucent white.
        mat.SetColor (_ColorBase, pressed ? new Color (0, 0, 0, 1) : new Color (1, 1, 1, 1));
        mat.SetColor (_ColorShadow, pressed ? new Color (1, 1, 1, 0.35f) : new Color (0, 0, 0, 0.45f));
    }

    internal virtual void SaveLoad(XmlElement xml, bool isLoadDefoult)
    {
        // Reads or writes each value through nHelp.Float, keeping the current value as the
        // default.
        nHelp.Float (xml, "x", ref pos.x, pos.x);
		nHelp.Float (xml, "y", ref pos.y,  pos.y);
		nHelp.Float (xml, "size", ref size, size);

        // Only when loading defaults on a wide screen: left-half items move right by 0.007, the
        // others left by 0.01.
        if(!nHelp.isNowSave(xml) && SettingsResolution.isWideScreen && isLoadDefoult)
        {
            if (pos.x < 0.5f)
                pos.x +=  0.007f;
            else
                pos.x -= 0.01f;
        }
    }

    internal virtual string GetXmlType()
    {
        return "";
    }

    internal virtual bool isCanRotCam()
    {
        return false;
    }

    protected void UpdateBlock(Vector2 curPos)
    {
        if (!blockShowZone)
            return;

        var mouse = nHelp.MouseToLocal(blockShowZone, curPos);

        // Each axis gives 1 in the middle of the zone and fades at the edges. The smaller axis
        // value wins, and only a value above 0.99 allows blocking.
        float X = GetAlpha(mouse.x, 0.4f);
        float Y = GetAlpha(mouse.y, 0.2f);
       
        var value = System.Math.Min(X, Y);
        
       if(value > 0.01f)
        {
            canBlock = value > 0.99f;

            imgBlock2.gameObject.SetActive(true);
            // The indicator wobbles only when blocking is possible; otherwise it stays upright
            // with partial alpha.
            float z = Mathf.Sin(nTime.GameThisFrame * 0.015f) * 20f;

            imgBlock2.transform.rotation = Quaternion.Euler(0, 0, canBlock ?  z : 0 );

            var c = imgBlock2.color;
            c.a = value;
            imgBlock2.color = c;
        }
        else
        {
            imgBlock2.gameObject.SetActive(false);
            canBlock = false;
        }
    }

    private float GetAlpha(float pos, float min)
    {
        // Distance from the zone centre, inverted and scaled by the margin. Example: x 0.5 gives
        // 1, which exceeds 0.4, so 1. x 0.9 gives 1 - 0.8 = 0.2, so 0.2/0.4 = 0.5. An edge or
        // anything outside the zone gives 0.
        pos = Mathf.Clamp01(pos);
        pos = (pos - 0.5f) * 2;
        pos = System.Math.Abs(pos);
        if (pos > 1)
            return 0;
        pos = 1 - pos;

        if (pos > min)
            return 1;

        return pos / min;
    }
    protected void SetBlocked(bool setBlocked)
    {
        // Items without block images can never block.
        if (!imgBlock1)
            return;

        isBlocked = setBlocked;

        imgBlock1.gameObject.SetActive(isBlocked);
        imgBlock2.gameObject.SetActive(false);

        UpColor();
    }

    internal void ResetBlock()
    {
        SetBlocked(false);
        UpColor();
    }
}
