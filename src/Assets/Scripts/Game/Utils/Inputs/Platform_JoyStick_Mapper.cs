/*
 * Drives a settings screen that records a mapping for the selected joystick, walking the But
 * layout from L_Trigger to Down. While idle, Update lights the images of buttons held on any
 * joystick. StartMapping begins the recording: Update then blinks the current image, and Capture
 * stores the first new raw button or axis input as a string in JoySticks_Mapping before advancing.
 * Finishing saves the mapping and reloads it into the JoyStick, while skipping or losing menu
 * focus ends without saving.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class JoyStick_Mapper : MonoBehaviour {

    /// <summary>
    /// True from StartMapping until mapping ends; it is only set in SetButtonsVisible.
    /// </summary>
    static public bool isMapping = false;


    public Transform RootButtons;
    public MenuSettingText SelectJoy;
    public MenuButtonEvent startMappingBut;
    public MenuButtonEvent skipMappingBut;
    public RectTransform ResultRoot;
    Image resultImgItem;
    /// <summary>
    /// Each image is found by the child named after its But value, and names without a child stay
    /// null and are skipped later. Empty joystick names are left out of the selector.
    /// </summary>
    void Awake() {
        skipMappingBut.gameObject.SetActive(false);
        for (int i = 0; i < images.Length; i++) {
            images[i] = RootButtons.transform.GetChildByName<Image>(((JoyStick.But)i).ToString());
        }
        List<string> from = new List<string>();
        var jnames = Input.GetJoystickNames();
        for (int i = 0; i < jnames.Length; i++) {
            if (jnames[i].Length > 0) {
                from.Add(jnames[i]);
            }
        }

        SelectJoy.values = from.ToArray();
        SelectJoy.SetValue( from.Count > 0 ? from.First() : "");

        UpResultPanel();
    }

    /// <summary>
    /// But entry being recorded; Unknown means not mapping.
    /// </summary>
    JoyStick.But cur;
    JoyStick mappedJoy;
    /// <summary>
    /// nTime.Ms when mapping started; input is ignored for needWait after it.
    /// </summary>
    float skipTimeStart;
    /// <summary>
    /// Scans from index 19 down and stops at the first input MappedCur accepts. Values use the
    /// format XBox2Unity.UpMapping parses: "7" for a button, and "+3" or "-3" for an axis half past
    /// 0.85 raw.
    /// </summary>
    internal void Capture() {
        if (mappedJoy == null || cur == 0) {
            return;
        }

        if (nTime.Ms - skipTimeStart < needWait) {
            return;
        }

        int pressedBase = 330 + mappedJoy.GetJoyIndexForButtons() * 20;
        for (int i = 19; i >= 0; i--) {
            if (Input.GetKeyDown((KeyCode)pressedBase + i)) {
                if (MappedCur(i.ToString())) {
                    return;
                }
            }
            float axisVal = JoyStick.AxisValRaw(i, mappedJoy);
            if (Mathf.Abs(axisVal) > 0.85F) {
                if (MappedCur((axisVal > 0 ? "+" : "-") + i)) {
                    Debug.Log("val " + Mathf.Abs(axisVal));
                    return;
                }
            }
        }
        // On Android the Back entry also accepts Escape, stored as button 11.
        if (Platform.isAndroid()
            && cur == JoyStick.But.Back
            && Input.GetKeyDown(KeyCode.Escape)
            && MappedCur("11")) {
            return;
        }
        UpStillPressed();
    }

    /// <summary>
    /// One image per But value, Count included.
    /// </summary>
    Image[] images = new Image[(int)JoyStick.But.Count + 1];
    void UpPressedButtons() {
        for (int i = 0; i < images.Length; i++) {
            if (images[i]) {
                images[i].color = JoyStick.GetKey((JoyStick.But)i) ? Color.white : (new Color(0, 0, 0, 0));
            }
        }
    }
    /// <summary>
    /// Clears every child except the template, then clones the template once per But from L_Trigger
    /// to Down, showing the stored string or "..." when this joystick has no mapping. After 12 rows
    /// the second column starts at half the panel width, and the entry being recorded is tinted
    /// green.
    /// </summary>
    void UpResultPanel() {
        ResultRoot.GetComponent<Image>().color = new Color(0, 0, 0, 0);
        if (!resultImgItem) {
            resultImgItem = ResultRoot.GetChild(0).GetComponent<Image>();
        }
        nHelp.RemoveChildsIgnoreIt(ResultRoot.transform, resultImgItem.transform);

        resultImgItem.gameObject.SetActive(true);
        var joy = JoySticks_Mapping.me.GetJoy(SelectJoy.GetValue());
        float curY = 0;
        float curX = 5;
        for (int i = 1; i < images.Length - 1; i++) { //пропустим none и count
            var item = Instantiate(resultImgItem);
            item.transform.SetParent(ResultRoot);
            nHelp.ResetLocal(item.transform);
            item.sprite = images[i].sprite;
            Text t = item.GetComponentInChildren<Text>();
            t.text = joy != null ? joy.mapped[i] : "...";

            t.color = cur == (JoyStick.But)i ? new Color(0, 1, 0, t.color.a) : t.color;
            item.rectTransform.anchoredPosition = new Vector2(curX, curY);
            curY -= item.rectTransform.rect.height;
            if (i == 12) {
                curY = 0;
                curX = ResultRoot.sizeDelta.x / 2;
            }
        }
        resultImgItem.gameObject.SetActive(false);
    }

    /// <summary>
    /// Inputs seen when the last value was taken; MappedCur ignores them until UpStillPressed drops
    /// them.
    /// </summary>
    List<string> stillPressed = new List<string>();

    /// <summary>
    /// Records, in the Capture string format, buttons that went down this frame and axes past 0.85.
    /// </summary>
    void SaveStillPressed() {
        stillPressed.Clear();
        int pressedBase = 330 + mappedJoy.GetJoyIndexForButtons() * 20;
        for (int i = 19; i >= 0; i--) {
            if (Input.GetKeyDown((KeyCode)pressedBase + i)) {
                stillPressed.AddIfNotExits(i.ToString());
            }
            float axisVal = JoyStick.AxisValRaw(i, mappedJoy);
            if (Mathf.Abs(axisVal) > 0.85F) {
                stillPressed.Add((axisVal > 0 ? "+" : "-") + i);
            }
        }
    }

    /// <summary>
    /// Drops buttons not going down this frame, and the axis string of the current sign once that
    /// axis is below 0.85.
    /// </summary>
    void UpStillPressed() {
        int pressedBase = 330 + mappedJoy.GetJoyIndexForButtons() * 20;
        for (int i = 19; i >= 0; i--) {
            if (!Input.GetKeyDown((KeyCode)pressedBase + i)) {
                stillPressed.Remove(i.ToString());
            }
            float axisVal = JoyStick.AxisValRaw(i, mappedJoy);
            if (Mathf.Abs(axisVal) < 0.85F) {
                stillPressed.Remove((axisVal > 0 ? "+" : "-") + i);
            }
        }
    }

    /// <summary>
    /// Accepts a value only if it is not in stillPressed. It then snapshots the held inputs, stores
    /// the value for the selected joystick and current But, and moves on to the next But.
    /// </summary>
    bool MappedCur(string setValue) {
        if (stillPressed.IndexOf(setValue) == -1) {
            SaveStillPressed();
            JoySticks_Mapping.me.Set(
                SelectJoy.GetValue(),
                cur,
                setValue
            );
            SetCur(cur + 1);
            UpResultPanel();

            return true;
        }
        return false;
    }

    const float needWait = 350;
    /// <summary>
    /// Blink brightness is |sin(ms * 0.01)|^0.6, and the image is hidden during the start wait.
    /// Mapping aborts without saving when the focus manager's active item is no longer
    /// startMappingBut.
    /// </summary>
    void Update() {

        if (cur == 0) {
            UpPressedButtons();
            return;
        }
        var mapedImg = images[(int)cur];
        if (!mapedImg) {
            return;
        }

        float blick = Mathf.Pow(Mathf.Abs(Mathf.Sin(nTime.Ms * 0.01F)), 0.6F);
        mapedImg.color = new Color(blick, blick, blick, 1);

        if (nTime.Ms - skipTimeStart < needWait) {
            mapedImg.color = new Color(0, 0, 0, 0);
        }
        Capture();
        if (GetComponentInParent<MenuFocusManager>().curActive != startMappingBut) {
            SkipMapping();
        }
    }

    /// <summary>
    /// The snapshot keeps whatever is held now from becoming the first value.
    /// </summary>
    public void StartMapping() {
        skipTimeStart = nTime.Ms;
        if (SelectJoy.values.Length == 0) {
            return;
        }
        mappedJoy = JoyStick.GetByName(SelectJoy.GetValue(), true);
        if (mappedJoy != null) {
            SaveStillPressed();
            SetCur(JoyStick.But.L_Trigger);
            SetButtonsVisible(false);
        }
    }

    public void SkipMapping() {
        cur = JoyStick.But.Unknown;
        SetButtonsVisible(true, false);
    }
    /// <summary>
    /// Saves and reloads the JoyStick only when an active mapping ends with needSave, because
    /// isMapping is cleared here.
    /// </summary>
    void SetButtonsVisible(bool isVisible, bool needSave = true) {
        if (isMapping && isVisible && needSave) {
            JoySticks_Mapping.me.Save();
            JoyStick.GetByName(SelectJoy.GetValue()).UpMapping();
        }
        isMapping = !isVisible;
        startMappingBut.gameObject.SetActive(isVisible);
        skipMappingBut.gameObject.SetActive(!isVisible);
        UpResultPanel();
    }

    /// <summary>
    /// Lights only the current image; reaching Count finishes mapping with a save.
    /// </summary>
    void SetCur(JoyStick.But set) {
        cur = set;
        for (int i = 0; i < images.Length; i++) {
            if (images[i]) {
                images[i].color = cur == (JoyStick.But)i ? Color.white : (new Color(0, 0, 0, 0));
            }
        }
        if (cur == JoyStick.But.Count) {
            cur = JoyStick.But.Unknown;
            SetButtonsVisible(true);
        }
    }
}
