/*
 * A pop-up seat picker that lets the current player board a vehicle, change seats or get out. The
 * player moves a virtual cursor with mouse, touch drag or right stick. Update places tempCursor
 * from that input, and the nearest usable item within 80 units becomes the selection. SetVisible
 * opens and closes the picker, and the item graphics are only refreshed once 250 ms have passed
 * since opening. Closing fires the selected item's doEvent in OnDisable. If the picker is closed
 * before that delay, UpVisibleBySubType(true) runs an automatic exit or boarding instead.
 * touchFingerId and isStartSelect are static, so every instance shares them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UI_SitSelect : MonoBehaviour {

    /// <summary>
    /// Finger that opened the picker by touch, or -1 for none. While it is set, SetVisible refuses
    /// to close the picker, and UpTouchEnd closes it once the finger lifts.
    /// </summary>
    internal static int touchFingerId = -1;
    float lastTimeChangeSubType;
    public static bool isStartSelect;

    public RectTransform tempCursor;

    List<It> items = new List<It>();

    public Localize txt;
    Canvas canvas;
    InputControl inputOpen;

    It lastSelectImage;
    Vector2 blendedMouseVector;
    float lastTimeUp;
    Vector2 lastTouchPos;
    float openTime;
    bool showAfterTime;

    const string str_stering = "Stering";
    const string str_SelectPoint = "selectPoint";

    public enum Type {
        Sit_f_l,
        Sit_f_r,
        Sit_b_l,
        Sit_b_r,
        Exit_l,
        Exit_r,

        Count,
    }

    /// <summary>
    /// One selectable graphic, bound to a seat or exit of the vehicle passed to UpAcitve. Its state
    /// is rebuilt on each UpAcitve call.
    /// </summary>
    private class It {
        internal Image img;
        internal Type type;
        internal bool plyaerHere;
        Control last_enter_to;
        Image sterring;

        internal RectTransform selectPoint;
        internal Sitdown sit_down;
        internal Control who_sit_here;
        internal bool canUse = true;

        internal It(Image setImg, Type setType) {
            img = setImg;
            type = setType;
            var selPoint = setImg.transform.Find(str_SelectPoint);
            // The optional child "selectPoint" marks where the cursor must aim. Without that
            // child, the image's own RectTransform serves as the aim point.
            selectPoint = (selPoint ? selPoint : img.transform).GetComponent<RectTransform>();
            if (selPoint) selectPoint.GetComponent<Image>().enabled = false;

            var findSterring = setImg.transform.Find(str_stering);
            sterring = findSterring ? findSterring.GetComponent<Image>() : null;
        }

        bool isForward { get { return type == Type.Sit_f_l || type == Type.Sit_f_r; } }

        /// <summary>
        /// Aim position in the picker's space. A mirrored image (negative x scale) flips the
        /// child's offset. Example: image at (100,0) with select point (20,0) gives 120, or 80 when
        /// mirrored.
        /// </summary>
        internal Vector2 GetAncoredPosition() {
            Vector2 r = img.rectTransform.anchoredPosition;
            if (img.transform.localScale.x < 0) {
                r -= selectPoint.anchoredPosition;
            } else {
                r += selectPoint.anchoredPosition;
            }
            return r;
        }

        /// <summary>
        /// Shows the item only if the vehicle has a matching seat, and records that seat and its
        /// occupant. Exit items show for any vehicle. A null vehicle hides the item.
        /// </summary>
        public void UpAcitve(Control enterTo, Control player) {
            last_enter_to = enterTo;
            sit_down = null;
            who_sit_here = null;

            if (!enterTo) {
                img.gameObject.SetActive(false);
                return;
            }

            UpSterringEnable(enterTo);

            bool playerSit = player.parent_control;
            if (type == Type.Exit_l || type == Type.Exit_r) {

                img.gameObject.SetActive(true);
            } else {
                bool playerForward = playerSit && IsSitForward(player);

                // A seated player may only pick seats in their own row. Example: sitting
                // front-left, both back seats get canUse false and are drawn dimmed.
                canUse = true;
                for (int i = 0; i < enterTo.sitdowns.Length; i++) {
                    if (enterTo.sitdowns[i].sitID == Type2SitID(type)) {
                        sit_down = enterTo.sitdowns[i];
                        who_sit_here = sit_down.who_sit_here;
                        plyaerHere = who_sit_here == player;

                        img.gameObject.SetActive(true);
                        canUse = !playerSit || (playerForward == isForward);
                        return;
                    }
                }

                img.gameObject.SetActive(false);
            }
        }

        private void UpSterringEnable(Control enterTo) {
            if (!sterring) return;
            sterring.enabled = false;

            for (int i = 0; i < enterTo.sitdowns.Length; i++) {
                if (enterTo.sitdowns[i].sitID == Type2SitID(type)) {
                    sterring.enabled = enterTo.sitdowns[i].steering_wheel;
                    return;
                }
            }
        }

        /// <summary>
        /// When seated, an exit on the player's own side leaves the vehicle. An exit on the other
        /// side first moves the player to that side's seat in the same row. A seat item switches to
        /// it unless it is the current seat. When not seated, exits do nothing and a seat item
        /// requests boarding.
        /// </summary>
        public void doEvent(InputControl inputControl) {
            PlayerControl playerControl = inputControl.currentPlayer;
            if (playerControl.parent_control) {
                Type curTypePlyaer = GetCurSitType(playerControl);
                if (type == Type.Exit_l) {
                    if (isLeft(curTypePlyaer))
                        playerControl.ExitFromParent();
                    else {
                        playerControl.enterTo.SwithSit(Type2SitID(IsSitForward(playerControl) ? Type.Sit_f_l : Type.Sit_b_l), true);
                    }
                } else if (type == Type.Exit_r) {
                    if (isRight(curTypePlyaer))
                        playerControl.ExitFromParent();
                    else
                        playerControl.enterTo.SwithSit(Type2SitID(IsSitForward(playerControl) ? Type.Sit_f_r : Type.Sit_b_r), true);

                } else if (isCanSwithPos(curTypePlyaer)) {
                    playerControl.enterTo.SwithSit(Type2SitID(type), false);
                }
            } else {
                if (type == Type.Exit_l || type == Type.Exit_r) return;
                PlyaerWaitSitHere(playerControl);
            }
        }

        /// <summary>
        /// If the player stands on the item's side of the vehicle, or in the middle, the seat is
        /// requested directly with an empty second ID. Otherwise the mirrored seat in the same row
        /// is requested, with the chosen seat passed as the second ID.
        /// </summary>
        private void PlyaerWaitSitHere(PlayerControl player) {
            PlayerEnterTo.Side side = player.enterTo.GetSideByCar(last_enter_to);

            if (side == PlayerEnterTo.Side.Middle || isLeft(type) == (side == PlayerEnterTo.Side.Left)) {
                player.enterTo.SetSitTo(last_enter_to, Type2SitID(type), new Sitdown.SitID());
            } else {
                player.enterTo.SetSitTo(last_enter_to, Type2SitID(NegaiveSize(type)), Type2SitID(type));
            }
        }

        /// <summary>
        /// Mirrors left and right within a row. Exit types have no mirror, so they log an error and
        /// come back unchanged.
        /// </summary>
        Type NegaiveSize(Type type1) {
            if (type1 == Type.Sit_f_l) return Type.Sit_f_r;
            else if (type1 == Type.Sit_f_r) return Type.Sit_f_l;
            else if (type1 == Type.Sit_b_l) return Type.Sit_b_r;
            else if (type1 == Type.Sit_b_r) return Type.Sit_b_l;
            Debug.LogError("Unknown negative site for " + type);
            return type1;
        }

        bool isCanSwithPos(Type curTypePlyaer) {
            return type != curTypePlyaer;
        }

        bool IsSitForward(Control player) {
            Type typePlayer = GetCurSitType(player);
            return typePlayer == Type.Sit_f_l || typePlayer == Type.Sit_f_r;
        }

        /// <summary>
        /// Resolves the player's seat by parsing the seat's name into Type. Count is returned when
        /// the name doesn't parse or the player is in no seat, and isRight treats Count as the
        /// right side.
        /// </summary>
        Type GetCurSitType(Control player) {
            var sitdowns = player.parent_control.sitdowns;
            for (int i = 0; i < sitdowns.Length; i++) {
                if (sitdowns[i].who_sit_here == player) {
                    return sitdowns[i].name.ToEnum(Type.Count);
                }
            }

            return Type.Count;
        }

        /// <summary>
        /// Only a free seat qualifies. Middle lets the player take either side, while Left or Right
        /// restricts the choice to seats on that side.
        /// </summary>
        internal bool canEnterHereInOnline(PlayerEnterTo.Side playerSide) {
            if (who_sit_here) return false;

            bool thisItemSideLeft = isLeft(type);

            if (playerSide == PlayerEnterTo.Side.Right && thisItemSideLeft)
                return false;

            if (playerSide == PlayerEnterTo.Side.Left && !thisItemSideLeft)
                return false;

            return true;
        }
    }

    /// <summary>
    /// Front seats map to zIndex 1 and back seats to zIndex 2. Exit types also get 1 and count as
    /// not left.
    /// </summary>
    static Sitdown.SitID Type2SitID(Type t) {
        byte zi = (t == Type.Sit_b_l || t == Type.Sit_b_r) ? (byte)2 : (byte)1;

        return new Sitdown.SitID() { isLeft = isLeft(t), zIndex = zi };
    }

    static bool isLeft(Type t) {
        return t == Type.Sit_f_l || t == Type.Sit_b_l;
    }

    static bool isRight(Type t) {
        return !isLeft(t);
    }

    /// <summary>
    /// Targets the vehicle the player sits in, or else the one they can enter. With no vehicle it
    /// does nothing.
    /// </summary>
    void UpVisibleBySubType(bool is_Auto_Action) {
        lastSelectImage = null;

        var input = inputOpen.currentPlayer;

        var cur = input.parent_control;
        if (!cur) cur = input.enterTo.CanInterTo();
        if (!cur) return;

        for (int i = 0; i < items.Count; i++)
            items[i].UpAcitve(cur, input);

        if (touchFingerId != -1) lastTouchPos = hInput.TouchByFingerId(touchFingerId).position;

        lastTimeUp = nTime.Ms;

        // Quick action for a short press. A seated player exits, but only when the car state is
        // InCar. Otherwise the steering-wheel seat is tried first. Online, if that seat is not
        // allowed from the player's side, the search falls through to the first free seat allowed
        // from that side.
        if (is_Auto_Action) {
            if (input.parent_control) {
                if (input.InCar.carState == PlayerInCar.CarState.InCar)
                    input.ExitFromParent();
                return;
            }

            // Single mode passes Middle, so canEnterHereInOnline only checks whether the seat is
            // free.
            PlayerEnterTo.Side side = NetManager.isSingleMode ? PlayerEnterTo.Side.Middle : input.enterTo.GetSideByCar(cur);

            for (int i = 0; i < items.Count; i++) {
                var item = items[i];
                if (item.sit_down && item.sit_down.steering_wheel) {
                    if (!NetManager.isSingleMode && !item.canEnterHereInOnline(side)) {
                        break;
                    }
                    items[i].doEvent(inputOpen);
                    return;
                }
            }
            for (int i = 0; i < items.Count; i++) {
                var item = items[i];
                if (item.sit_down && item.canEnterHereInOnline(side)) {
                    items[i].doEvent(inputOpen);
                    return;
                }
            }
        }
    }

    private void Awake() {
        canvas = GetComponent<Canvas>();

        var images = GetComponentsInChildren<Image>(true);

        // Items are found among the children by matching the image name to the enum name. A
        // missing image is logged and skipped, so items may hold fewer than Count entries.
        for (int i = 0; i < (int)Type.Count; i++) {
            Type type = (Type)i;
            var img = images.FirstOrDefault(it => it.name == type.ToString());

            if (!img) {
                Debug.LogError("Not found by type " + type);
                continue;
            }

            items.Add(new It(img, type));
        }

        hCursor.CheckState();
        hVR.ApplyNoZTestMat(transform);
        // The picker starts hidden. SetVisible(true) activates it.
        gameObject.SetActive(false);
    }

    void Start() {
        hVR.UpToVr(canvas, false);
    }

    void OnDisable() {
        touchFingerId = -1;
        // The selection is applied on close. UpVisibleBySubType clears lastSelectImage, so an
        // automatic action does not also fire a stale selection.
        if (lastSelectImage != null) lastSelectImage.doEvent(inputOpen);
        hCursor.CheckState();
        Cam.me.ignore_input_rotate.startTime = nTime.GameThisFrame;
        // Sets the camera's ignore-rotate window to 800 ms, starting this frame.
        Cam.me.ignore_input_rotate.timeLengthMs = 800;
    }

    private void OnDestroy() {
        OnDisable();
    }

    private void Update() {
        if (!showAfterTime) {
            // The canvas stays hidden for the first 250 ms after opening. When that time has
            // passed, the items are refreshed without an automatic action.
            if (nTime.Ms - openTime > 250) {
                showAfterTime = true;
                canvas.enabled = true;
                UpVisibleBySubType(false);
            }
        }

        if (!showAfterTime) return;
        canvas.overrideSorting = false;

        Vector2 offset = GetOffset();

        float soffLen = offset.magnitude;
        // Rebuilds the cursor from the offset's length and its angle to up. Offsets of length 1 or
        // less use angle 0.
        float axisY = soffLen > 1 ? nVec2.Angle(offset.normalized, Vector2.up) : 0;
        Vector2 tempPos = nVec2.Rot(Vector2.up, axisY * Mathf.Deg2Rad) * soffLen;

        tempCursor.anchoredPosition = tempPos;
        UpSelectImg();

        UpTouchEnd();
        hVR.UpToVr(canvas, false);
    }

    private void UpTouchEnd() {
        if (touchFingerId == -1) return;
        if (!nHelp.isPressed(hInput.TouchByFingerId(touchFingerId))) {
            touchFingerId = -1;

            SetVisible(false, inputOpen);
        }
    }

    /// <summary>
    /// Recolours every item and picks the closest usable one within 80 units. The selection is
    /// sticky: moving the cursor away from all items keeps the previous choice.
    /// </summary>
    private void UpSelectImg() {
        float minLen = 0;
        It tempSelect = null;
        It item;

        for (int i = 0; i < items.Count; i++) {
            item = items[i];

            float val = item.canUse ? 1f : 0.2f;
            item.img.color = new Color(val, val, val, item.canUse ? 0.95f : 0.8f);

            if (!item.img.gameObject.activeInHierarchy || !item.img.enabled) continue;
            if (!item.canUse) continue;

            float dist = (item.GetAncoredPosition() - tempCursor.anchoredPosition).magnitude;

            if (dist < 80) {
                if (tempSelect == null || minLen > dist) {
                    minLen = dist;
                    tempSelect = item;
                }
            }
        }

        if (tempSelect != null && lastSelectImage != tempSelect) {
            lastSelectImage = tempSelect;

            txt.text = lastSelectImage != null ? lastSelectImage.type.ToString() : string.Empty;
        }

        if (lastSelectImage != null)
            lastSelectImage.img.color = new Color(105f / 255, 1f, 224f / 255);
    }

    /// <summary>
    /// Ignores opening while the escape menu exists, repeated calls with the same state, and
    /// closing while a touch is held. Closing before the items were ever shown runs the automatic
    /// action first.
    /// </summary>
    internal void SetVisible(bool b, InputControl input) {
        if (b && MenuEsc.me) return;

        if (b == isStartSelect) return;

        if (!b && touchFingerId != -1) return;

        if (!b && inputOpen && !showAfterTime) {
            UpVisibleBySubType(true);
        }

        lastTimeUp = nTime.Ms;
        isStartSelect = b;
        hCursor.OverrideGUI(this, isStartSelect);

        enabled = b;
        gameObject.SetActive(b);
        inputOpen = input;
        blendedMouseVector = Vector3.zero;
        openTime = nTime.Ms;

        if (b) {
            canvas.enabled = false;
            showAfterTime = false;
        }

        hCursor.CheckState();
        return;
    }

    /// <summary>
    /// Smooths mouse motion with a decay per 16 ms step. A touch drag replaces the mouse delta,
    /// scaled by 0.1. Example: from zero, a mouse delta of 2 on x over one 16 ms step blends to
    /// 0.03, which gives an x offset of 33. Each right-stick axis then adds up to ±150.
    /// </summary>
    Vector2 GetOffset() {
        Vector2 mouseOffset = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));

        float curTime = nTime.Ms;
        float deltaTime = (curTime - lastTimeUp) / 16f;
        lastTimeUp = curTime;

        if (touchFingerId != -1) {
            Vector2 cur = hInput.TouchByFingerId(touchFingerId).position;
            mouseOffset = (cur - lastTouchPos) * 0.1f;
            lastTouchPos = cur;
        }

        if (deltaTime > Mathf.Epsilon) {
            blendedMouseVector = blendedMouseVector * (1f - 0.15f * deltaTime) + mouseOffset * 0.015f;
        }

        float dV = 1100;

        Vector2 offset = new Vector2(blendedMouseVector.x, blendedMouseVector.y) * dV;

        var joy = inputOpen ? inputOpen.buts.inputFromJoy : null;
        dV = 150;
        offset.x += JoyStick.GetValue(JoyStick.But.R_Stick_X_p, joy) * dV - JoyStick.GetValue(JoyStick.But.R_Stick_X_m, joy) * dV;
        offset.y += JoyStick.GetValue(JoyStick.But.R_Stick_Y_p, joy) * dV - JoyStick.GetValue(JoyStick.But.R_Stick_Y_m, joy) * dV;

        return offset;
    }
}
