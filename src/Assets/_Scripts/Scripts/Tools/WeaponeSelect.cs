/*
 * Shows a radial selection menu of items, opened and closed through SetVisible, and fires the
 * chosen item's event when it closes. Each frame, Update smooths mouse, touch or right-stick
 * movement into a virtual cursor. It highlights the nearest base image and pairs that image with
 * its nearest active item. Sub-groups split the items into human pages (HumanWeapone, Human, Word)
 * and car pages (Car, CarRadio). The scroll wheel, arrows, joystick or group buttons switch pages,
 * and each switch recomputes which items are visible through UpVisibleBySubType. Static flags
 * share the open state and the touch or mouse-hold origin with other input code.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WeaponeSelect : OnReleaseGameCheck
{

    /// <summary>
    /// Current page of the menu; SetVisible chooses it on open from the kind of control that opened
    /// it, and UpChangeSubType or PressedSubType change it afterwards.
    /// </summary>
    internal SubType subType = SubType.Unknow;

    /// <summary>
    /// Time of the last page switch in nTime.Ms, used to limit page switches to one every 250 ms.
    /// </summary>
    private float lastTimeChangeSubType = 0f;

    /// <summary>
    /// Mirrors whether the menu is open; SetVisible uses it to ignore repeated open or close
    /// requests.
    /// </summary>
    public static bool isStartSelect = false;

    /// <summary>
    /// Walks every child, inactive ones included, and returns false with a logged error on the
    /// first disabled child whose name passes the name test; otherwise returns true.
    /// </summary>
    public override bool CheckOnRelease()
    {
        var trs = GetComponentsInChildren<Transform>(true);
        foreach (var t in trs)
        {
            if (!t.gameObject.activeSelf)
            {
                var tName = t.name;
                if (tName == "base Sphere" || tName == "base Sphere")
                {
                    var s = "Object(" + t.name + ") is disabled " + GetType().Name;
                    if (tName == "Gun" || tName == "Ak47" || tName == "Uzi")
                    {
                        Debug.LogWarning(s, this);
                    }
                    else
                    {
                        Debug.LogError(s, this);
                        return false;
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Runs while the object is still active, so the activeInHierarchy checks in GetNearImage see
    /// the real layout. That is why the near images are set up before the object deactivates itself
    /// at the end.
    /// </summary>
    void Awake()
    {
        cost.text = "";
        items = GetComponentsInChildren<WeaponeSelectItem>();
        foreach (var item in items)
        {
            item.SetNearImg(GetNearImage(item));
        }
        canvas = GetComponent<Canvas>();
        // Adds five page buttons at fixed Y offsets: three shown in human mode and two in car
        // mode.
        AddSubGroup("Base", -60, true, SubType.Human);
        AddSubGroup("Weapone", 100, true, SubType.HumanWeapone);
        AddSubGroup("Word", 20, true, SubType.Word);
        AddSubGroup("Base", 60, false, SubType.Car);
        AddSubGroup("Radio", -60, false, SubType.CarRadio);
        hCursor.CheckState();
        hVR.ApplyNoZTestMat(transform);
        gameObject.SetActive(false);
        rootRect = transform.GetChild(0).GetComponent<RectTransform>();
        parentRect = transform.parent.GetComponent<RectTransform>();
    }

    void Start()
    {
        hVR.UpToVr(canvas, false);
    }

    /// <summary>
    /// Clones the subGroup template for one page. The template is deactivated first so the clone
    /// starts inactive while it is set up, and only the clone is reactivated. The clone is named
    /// after the enum value, and its button reports back to PressedSubType.
    /// </summary>
    void AddSubGroup(string txt, float Y, bool isHuman, SubType setType)
    {
        subGroup.gameObject.SetActive(false);
        var groupGui = Instantiate(subGroup);
        groupGui.name = "" + setType;
        groupGui.GetComponentInChildren<Localize>().text = txt;
        nHelp.SetParentResetLocal(groupGui.transform, subGroup.parent);
        groupGui.anchoredPosition = new Vector2(0, Y);
        groupGui.GetComponentInChildren<MenuButtonEvent>().CallBackEvent = PressedSubType;
        subGroups.Add(new SubGroup() { type = setType, root = groupGui.GetComponent<Image>(), round = groupGui.Find("round").GetComponent<Image>(), isHuman = isHuman });
        groupGui.gameObject.SetActive(true);
    }
    /// <summary>
    /// Id of the finger holding the menu open, or -1 when it was not opened by touch; while it is
    /// set, lifting that finger closes the menu.
    /// </summary>
    internal static int touchFingerId = -1;

    /// <summary>
    /// Clears the shared open-state flags, restores cursor and time scale, and starts an 800 ms
    /// ignore_input_rotate window on the camera. OnDestroy reuses this reset.
    /// </summary>
    private void OnDisable()
    {
        touchFingerId = -1;
        OpenedByMouse0OverTouchs = false;
        isStartSelect = false;
        hCursor.CheckState();
        Cam.me.ignore_input_rotate.startTime = nTime.GameThisFrame;
        Cam.me.ignore_input_rotate.timeLengthMs = 800;
        nTime.UpTimeScale();
        hCursor.CheckState();
    }

    /// <summary>
    /// Returns the active base image closest to the item's anchored position, with no distance
    /// limit; null when no base image is active.
    /// </summary>
    Image GetNearImage(WeaponeSelectItem item)
    {
        float nearLength = 0;
        Image nearImage = null;
        var anchoredPosition = item.GetComponent<RectTransform>().anchoredPosition;
        for (int i = 0; i < baseImages.Length; i++)
        {
            var img = baseImages[i];
            if (img.gameObject.activeInHierarchy)
            {
                var sub = img.rectTransform.anchoredPosition - anchoredPosition;
                var curLength = sub.magnitude;
                if (nearImage == null || nearLength > curLength)
                {
                    nearLength = curLength;
                    nearImage = img;
                }
            }
        }
        return nearImage;
    }

    void OnDestroy()
    {
        OnDisable();
    }

    List<SubGroup> subGroups = new List<SubGroup>();

    public RectTransform tempCursor;
    public Image[] baseImages;
    public Localize txt;
    public Text cost;
    public RectTransform subGroup;
    Canvas canvas;
    WeaponeSelectItem[] items;
    InputControl inputOpen = null;

    internal Image lastSelectImage;

    /// <summary>
    /// An item counts as selected only when the two are each other's nearest: the active item
    /// nearest lastSelectImage must itself have lastSelectImage as its nearest base image.
    /// Otherwise this is null, for example on an image slot with no item beside it.
    /// </summary>
    WeaponeSelectItem selectItem
    {
        get
        {
            var curBut = GetWeaponeItemSelectByCurImage();
            if (curBut && GetNearImage(curBut) == lastSelectImage)
            {
                return curBut;
            }
            return null;
        }
    }

    private void Update()
    {
        canvas.overrideSorting = false; 

        // The cursor is placed from the offset's length and its angle to up, with the angle forced
        // to 0 when the length is 1 or less.
        var offset = GetOffset();
        var lengthOfset = offset.magnitude;
        float offsetAngle = lengthOfset > 1 ? nVec2.Angle(offset.normalized, Vector2.up) : 0;
        Vector2 Out = nVec2.Rot(Vector2.up, offsetAngle * Mathf.Deg2Rad) * lengthOfset;
        tempCursor.anchoredPosition = Out;
        UpSelectImg();
        UpTouchEnd();
        UpChangeSubType();

        hVR.UpToVr(canvas, false);

        if (Touchs.me)
        {
            Touchs.me.dPad.SelectWeaponeTool_ResetSavedStateIfNotPressed();
        }
    }

    /// <summary>
    /// Closes the menu once the opening finger lifts or mouse button 0 is released. The flag is
    /// cleared before SetVisible(false), because SetVisible refuses to close while either hold is
    /// still active.
    /// </summary>
    void UpTouchEnd()
    {
        if (touchFingerId != -1 && !nHelp.isPressed(hInput.TouchByFingerId(touchFingerId)))
        {
            touchFingerId = -1;
            SetVisible(false, inputOpen);
        }
        if (OpenedByMouse0OverTouchs)
        {
            if (!Input.GetKey(KeyCode.Mouse0))
            {
                OpenedByMouse0OverTouchs = false;
                SetVisible(false, inputOpen);
            }
        }
    }
    
    /// <summary>
    /// Every active base image is dimmed to alpha 0.7. The nearest one within 160 units of the
    /// cursor becomes the selection, so images at 100 and 150 pick the one at 100. If none is that
    /// close, the previous selection stays. Text and cost change only when the selection changes; a
    /// cost of 50 shows "50 $", and 0 shows nothing.
    /// </summary>
    void UpSelectImg()
    {
        float nearLength = 0;
        Image nearImage = null;
        for (int i = 0; i < baseImages.Length; i++)
        {
            var img = baseImages[i];
            if (img.gameObject.activeInHierarchy)
            {
                img.color = new Color(1, 1, 1, 0.7f);
                var sub = img.rectTransform.anchoredPosition - tempCursor.anchoredPosition;
                var curLength = sub.magnitude;
                if (curLength < 160)
                {
                    if (nearImage == null || nearLength > curLength)
                    {
                        nearLength = curLength;
                        nearImage = img;
                    }
                }
            }
        }
        if (nearImage && lastSelectImage != nearImage)
        {
            lastSelectImage = nearImage;
            txt.text = selectItem ? selectItem.txt : string.Empty;
            cost.text = selectItem && selectItem.cost > 0 ? selectItem.cost + " $" : string.Empty;
        }

        if (lastSelectImage)
        {
            lastSelectImage.color = new Color(0.41176470588f, 1, 0.87843137255f, 1);
        }
    }

    /// <summary>
    /// Opening is refused while MenuEsc.me exists, and a request for the current state is ignored.
    /// </summary>
    internal void SetVisible(bool b, InputControl input)
    {
        if (b && MenuEsc.me)
        {
            return;
        }
        if (b == isStartSelect)
        {
            return;
        }
        if (!b)
        {
            if (touchFingerId != -1 || OpenedByMouse0OverTouchs)
            {
                return;
            }
        }
        // Read before the deactivation below: once the object is inactive, no item is
        // activeInHierarchy, so selectItem would return null.
        var sels = selectItem;
        isStartSelect = b;
        enabled = b;
        gameObject.SetActive(b);
        if (!b)
        {
            if (sels)
            {
                // Closing fires the chosen item's event with the control that opened the menu.
                sels.doEvent(inputOpen);
            }

            return;
        }
        // Resets the timing and smoothing used by GetOffset, so the cursor starts from rest.
        lastTimeUp = nTime.Ms;
        this.inputOpen = input;
        blendedMouseVector = Vector3.zero;
        nTime.UpTimeScale();
        if (b)
        {
            // A player always opens on the weapon page. A car keeps Car or CarWeapone if that was
            // the last page, and otherwise starts on Car.
            if (input.currentOrParent is PlayerControl)
            {
                subType = SubType.HumanWeapone;
            }
            else if (input.currentOrParent is CarControl)
            {
                if (subType != SubType.Car && subType != SubType.CarWeapone)
                {
                    subType = SubType.Car;
                }
            }
            UpVisibleBySubType();
            // Runs one Update at once so the cursor and highlight are placed before the first
            // drawn frame.
            Update();
        }
        hCursor.CheckState();
        isOpenAsSelectWeapone = false;


        // When the menu was opened by touch while the dPad holds a finger, the root is recentred
        // and the dPad state is saved for restoring after closing.
        if (Touchs.me && Touchs.me.dPad.fingerId != -1 && touchFingerId != -1)
        {
            rootRect.anchoredPosition = new Vector2(0, 0);
            Touchs.me.dPad.SaveStateAndRestoreAfterCloseSelectWeaponeTool();
        }

    }

    /// <summary>
    /// Clears the selection and shows only the items whose needFor accepts the current page and
    /// control. lastTouchPos is reset to the current pointer so the next GetOffset delta does not
    /// jump. The Car, CarWeapone and CarRadio pages count as car mode; every other page counts as
    /// human mode.
    /// </summary>
    void UpVisibleBySubType()
    {
        lastSelectImage = null;
        for (int i = 0; i < items.Length; i++)
        {
            items[i].gameObject.SetActive(items[i].needFor(this, inputOpen));
        }
        if (touchFingerId != -1)
        {
            lastTouchPos = hInput.TouchByFingerId(touchFingerId).position;
        }
        if (OpenedByMouse0OverTouchs)
        {
            lastTouchPos = Input.mousePosition.toXY();
        }
        bool nowHuman = subType != SubType.Car && subType != SubType.CarWeapone && subType != SubType.CarRadio;
        for (int i = 0; i < subGroups.Count; i++)
        {
            subGroups[i].UpVisibleAnsSelect(nowHuman, subType);
        }
        SelectRadioIfNeed();
    }

    /// <summary>
    /// On the radio page, preselects the item named after the car's current radio, or the item
    /// named "Disable" when the car has no radio.
    /// </summary>
    void SelectRadioIfNeed()
    {
        if (subType != SubType.CarRadio || inputOpen == null || inputOpen.currentOrParent == null)
        {
            return;
        }
        var car = inputOpen.currentOrParent.ToCar();
        var name = car ? car.curRadio ? car.curRadio.name : "Disable" : "Disable";
        for (int i = 0; i < items.Length; i++)
        {
            var item = items[i];
            if (item.gameObject.activeSelf && item.name == name)
            {
                SetImgSelectByItem(item);
            }
        }
    }

    /// <summary>
    /// Later inputs override earlier ones: arrow keys beat joystick up and down, and both beat the
    /// wheel. A wheel delta between -0.5 and 0.5, such as 0.3, truncates to 0 and does nothing. A
    /// positive step cycles HumanWeapone→Human→Word→HumanWeapone, and a negative step runs the
    /// cycle the other way. Car pages toggle between Car and CarRadio either way, and CarWeapone is
    /// left unchanged.
    /// </summary>
    void UpChangeSubType()
    {
        float scrollCount = Input.mouseScrollDelta.y;
        if (scrollCount > 0.5f)
        {
            scrollCount = 1;
        }
        else if (scrollCount < -0.5)
        {
            scrollCount = -1;
        }
        if (JoyStick.GetKeyDown(JoyStick.But.Up, null))
        {
            scrollCount = 1;
        }
        else if (JoyStick.GetKeyDown(JoyStick.But.Down, null))
        {
            scrollCount = -1;
        }
        if (Input.GetKey(KeyCode.UpArrow))
        {
            scrollCount = 1;
        }
        else if (Input.GetKey(KeyCode.DownArrow))
        {
            scrollCount = -1;
        }
        int scroll = (int)scrollCount;
        if (scroll == 0 || nTime.Ms - lastTimeChangeSubType < 250)
        {
            return;
        }
        lastTimeChangeSubType = nTime.Ms;
        bool down = 0 < scroll;
        if (subType == SubType.HumanWeapone || subType == SubType.Human || subType == SubType.Word)
        {
            if (down)
            {
                if (subType == SubType.HumanWeapone)
                {
                    subType = SubType.Human;

                }
                else if (subType == SubType.Human)
                {
                    subType = SubType.Word;

                }
                else if (subType == SubType.Word)
                {
                    subType = SubType.HumanWeapone;
                }
            }
            else
            {
                if (subType == SubType.HumanWeapone)
                {
                    subType = SubType.Word;

                }
                else if (subType == SubType.Word)
                {
                    subType = SubType.Human;

                }
                else if (subType == SubType.Human)
                {
                    subType = SubType.HumanWeapone;
                }
            }
        }
        else
        {
            if (down)
            {
                if (subType == SubType.Car)
                {
                    subType = SubType.CarRadio;
                }
                else if (subType == SubType.CarRadio)
                {
                    subType = SubType.Car;
                }
            }
            else
            {
                if (subType == SubType.Car)
                {
                    subType = SubType.CarRadio;
                }
                else if (subType == SubType.CarRadio)
                {
                    subType = SubType.Car;
                }
            }
        }
        UpVisibleBySubType();
    }

    /// <summary>
    /// Returns the active item nearest the selected base image, with no distance limit; null when
    /// nothing is selected.
    /// </summary>
    WeaponeSelectItem GetWeaponeItemSelectByCurImage()
    {
        if (!lastSelectImage) { return null; }
        float nearLength = 0;
        WeaponeSelectItem nearItem = null;
        for (int i = 0; i < items.Length; i++)
        {
            var item = items[i];
            if (item.gameObject.activeInHierarchy)
            {
                var sub = lastSelectImage.rectTransform.anchoredPosition - item.rect.anchoredPosition;
                var curLength = sub.magnitude;
                if (nearItem == null || nearLength > curLength)
                {
                    nearLength = curLength;
                    nearItem = item;
                }
            }
        }
        return nearItem;
    }

    /// <summary>
    /// Selects the active base image closest to the given item, mirroring GetNearImage.
    /// </summary>
    void SetImgSelectByItem(WeaponeSelectItem item)
    {
        float nearLength = 0;
        Image nearImage = null;
        for (int i = 0; i < baseImages.Length; i++)
        {
            var img = baseImages[i];
            if (img.gameObject.activeInHierarchy)
            {
                var sub = img.rectTransform.anchoredPosition - item.rect.anchoredPosition;
                var curLength = sub.magnitude;
                if (nearImage == null || nearLength > curLength)
                {
                    nearLength = curLength;
                    nearImage = img;
                }
            }
        }
        lastSelectImage = nearImage;
    }

    internal enum SubType
    {
        Unknow, Human, HumanWeapone, CarWeapone, Car, CarRadio, Word
    }

    float lastTimeUp;
    Vector2 blendedMouseVector;

    /// <summary>
    /// Smoothing is scaled to elapsed time in 16 ms frames. At one frame (frameLength 1), the
    /// stored vector keeps 85% and adds 0.015 of the raw motion, so a steady motion of 1
    /// contributes 0.015 × 1100 = 16.5 units. When opened by touch or mouse hold, the raw motion is
    /// instead the screen delta of the pointer times 0.1.
    /// </summary>
    Vector2 GetOffset()
    {
        Vector2 mouse = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
        float curTimeMs = nTime.Ms;
        float frameLength = (curTimeMs - lastTimeUp) / 16f;
        lastTimeUp = curTimeMs;

        if (touchFingerId != -1 || OpenedByMouse0OverTouchs)
        {
            var mouseVec = Input.mousePosition.toXY();
            if (touchFingerId != -1)
            {
                mouseVec = hInput.TouchByFingerId(touchFingerId).position;
            }
            mouse = (mouseVec - lastTouchPos) * 0.1f;
            lastTouchPos = mouseVec;
        }
        if (frameLength > Mathf.Epsilon)
        {
            blendedMouseVector = blendedMouseVector * (1 - 0.15f * frameLength) + mouse * 0.015f;
        }
        float visMul = 1100;
        Vector2 Out = new Vector2(blendedMouseVector.x, blendedMouseVector.y) * visMul;


        JoyStick joy = inputOpen ? inputOpen.buts.inputFromJoy : null;


        // The right stick is added without smoothing, up to 150 units per axis in each direction.
        visMul = 150;
        Out.x += JoyStick.GetValue(JoyStick.But.R_Stick_X_p, joy) * visMul - JoyStick.GetValue(JoyStick.But.R_Stick_X_m, joy) * visMul;
        Out.y += JoyStick.GetValue(JoyStick.But.R_Stick_Y_p, joy) * visMul - JoyStick.GetValue(JoyStick.But.R_Stick_Y_m, joy) * visMul;
        return Out;
    }

    /// <summary>
    /// Ignored while the canvas is disabled. Otherwise it switches to the page whose root Image
    /// belongs to the pressed button.
    /// </summary>
    public void PressedSubType(MenuButtonEvent root)
    {
        if (!canvas.enabled)
        {
            return;
        }
        Image img = root.GetComponent<Image>();
        for (int i = 0; i < subGroups.Count; i++)
        {
            if (subGroups[i].root == img)
            {
                subType = subGroups[i].type;
                UpVisibleBySubType();
                return;
            }
        }
    }

    internal static bool OpenedByMouse0OverTouchs = false;
    internal static bool isOpenAsSelectWeapone = false;

    /// <summary>
    /// One page button: shown only when its mode (human or car) matches the current one. The
    /// current page gets alpha 0.6 and its round marker, while the other pages get alpha 0.3.
    /// </summary>
    class SubGroup
    {
        internal SubType type;
        internal Image root;
        internal Image round;
        internal bool isHuman;
        public void UpVisibleAnsSelect(bool nowHuman, SubType sb)
        {
            root.gameObject.SetActive(nowHuman == isHuman);
            root.color = new Color(1, 1, 1, sb == type ? 0.6f : 0.3f);
            round.gameObject.SetActive(sb == type);
        }
    }

    RectTransform rootRect;
    RectTransform parentRect;
    /// <summary>
    /// Last pointer position in screen pixels, used to turn touch or mouse-hold motion into
    /// per-frame deltas.
    /// </summary>
    Vector2 lastTouchPos;
}
