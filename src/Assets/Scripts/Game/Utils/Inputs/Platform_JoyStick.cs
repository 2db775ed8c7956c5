/*
 * Wraps each attached joystick as a JoyStick instance and turns its raw input, read through
 * Unity's legacy Input API, into per-slot XBox2Unity readers indexed by the But layout. CaptureAll
 * must run once per frame. It keeps the instances in step with Input.GetJoystickNames and then has
 * each instance poll every reader, which updates value, press and release state. Mapping strings
 * from JoySticks_Mapping decide whether a slot reads half of an axis or a joystick button, and
 * game actions (InputBut.But) are aliased onto those slots through MapButton. Static queries
 * either target one joystick or combine all instances, and the shared lastJoy flag tracks whether
 * the joystick or the mouse was used last.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class JoyStick {
    /// <summary>
    /// Controller layout whose values index the buttons array and the mapping strings: Unknown is 0
    /// and Count is 25, the size of buttons. Entries ending in _m and _p are the negative and
    /// positive halves of one stick axis.
    /// </summary>
    public enum But {
        Unknown,

        L_Trigger
        , R_Trigger
        , L_Button
        , R_Button
        , L_Stick
        , L_Stick_X_m
        , L_Stick_X_p
        , L_Stick_Y_m
        , L_Stick_Y_p
        , R_Stick
        , R_Stick_X_m
        , R_Stick_X_p
        , R_Stick_Y_m
        , R_Stick_Y_p

        , Back
        , Start
        , A
        , B
        , Y
        , X
        , Left
        , Right
        , Up
        , Down

        , Count
    }

    #region static
    /// <summary>
    /// Becomes true when any reader's value changes during a capture, and is reset in Capture once
    /// the mouse has moved more than 10 units from the stored position. The setter acts only on a
    /// real change, storing the mouse position for that check and calling hCursor.CheckState.
    /// </summary>
    static internal bool lastJoy {
        get { return _lastJoy; }
        set {
            if (_lastJoy == value) {
                return;
            }
            _lastJoy = value;
            setJoyMousePos = Input.mousePosition;
            hCursor.CheckState();
        }
    }

    static internal List<JoyStick> instances = new List<JoyStick>();
    /// <summary>
    /// nTime.Ms reading at the last device rescan done by CaptureAll.
    /// </summary>
    static float lastCheckJoySticks = 0;
    static bool _lastJoy = false;
    static Vector3 setJoyMousePos;
    /// <summary>
    /// Raw axis magnitudes below this read as zero in AxisVal, and the rest is rescaled so that
    /// full tilt still reaches 1.
    /// </summary>
    const float deadZone = 0.24f;


    /// <summary>
    /// Adds itself to instances first, so GetByName finds it. The device's position in
    /// GetJoystickNames fixes the axis and button numbering. Example: the second device gets axes
    /// J2_Axis_1 to J2_Axis_10, while a name missing from the list gives -1 and therefore J0_
    /// names.
    /// </summary>
    internal JoyStick(string setName) {
        instances.Add(this);
        name = setName;
        _joyIndex = Input.GetJoystickNames().ToList().IndexOf(name);
        for (int i = 0; i < axisNames.Length; i++) {
            axisNames[i] = $"J{_joyIndex + 1}_Axis_{(i + 1)}";
        }
        for (int i = 0; i < buttons.Length; i++) {
            buttons[i] = new XBox2Unity(this, (But)i);
        }

        // Needs every buttons entry built above, since it configures each reader.
        UpMapping();

        // Without SettingsValues.me the input_but slots are never assigned and stay null.
        if (SettingsValues.me != null) {
            SettingsValues.JoyStickS sets = SettingsValues.me.joystick;
            for (int inputButI = 0; inputButI < input_but.Length; inputButI++) {
                InputBut.But but = (InputBut.But)inputButI;
                MapButton(but, sets.GetJoyBut(but));
            }
        }
    }

    /// <summary>
    /// One-based device number, used in the axis names and, multiplied by 20, as the offset of this
    /// joystick's block of button key codes.
    /// </summary>
    internal int GetJoyIndexForButtons() { return _joyIndex + 1; }

    /// <summary>
    /// Devices are rescanned only after nTime.Ms has advanced more than 3000 past the last scan, so
    /// a newly plugged pad appears with up to that delay.
    /// </summary>
    public static void CaptureAll() {
        if (nTime.Ms - lastCheckJoySticks > 3000) {
            lastCheckJoySticks = nTime.Ms;
            CheckAttachedJoySticks();
        }
        for (int i = 0; i < instances.Count; i++) {
            instances[i].Capture();

        }
    }

    /// <summary>
    /// The mouse check runs before the readers, so a joystick change in the same capture sets
    /// lastJoy back to true. paturedCount is raised before polling, making the new value the frame
    /// stamp that GetKeyDown compares against.
    /// </summary>
    void Capture() {
        if (lastJoy) {
            if ((Input.mousePosition - setJoyMousePos).magnitude > 10) {
                lastJoy = false;
            }
        }
        paturedCount++;
        for (int i = 0, len = buttons.Length; i < len; i++) {
            buttons[i].Capture(paturedCount);
        }
    }

    uint paturedCount = 1;

    // ------------- onGui ---------------- 
    public static void OnGUI_All() {
        // Debug overlay. curY is passed by reference, so each joystick's rows start below the
        // previous joystick's rows.
        int curY = 100;
        GUIStyle guiStyle = new GUIStyle() {
            normal = { textColor = new Color(1, 1, 1, 1) }
        };
        for (int i = 0; i < instances.Count; i++) {
            JoyStick joyStick = instances[i];
            GUI.Label(new Rect(30, curY, 100, 100), "---- [" + i + "] " + joyStick.name + " -------", guiStyle);
            curY += 25;
            joyStick.OnGUI(ref curY);
        }
    }

    internal void OnGUI(ref int curY) {
        GUIStyle guiStyle = new GUIStyle() {
            normal = { textColor = new Color(1, 1, 1, 1) }
        };

        // Raw values use their own row counter in a second column. Only the processed axis rows
        // and the pressed-button rows advance the caller's curY.
        int curYCur = curY;


        // Indices 10 to 19 always read 0, because AxisValRaw only covers ten axes.
        for (int i = 0; i < 20; i++) {
            float val = AxisVal(i, this);
            if (Mathf.Abs(val) > 0.01F) {
                string test = " " + i + " val " + val;
                GUI.Label(new Rect(30, curY, 100, 100), test, guiStyle);

                curY += 50;
            }
            val = AxisValRaw(i, this);
            if (Mathf.Abs(val) > 0.01F) {
                string test = " RAW " + i + " val " + val;
                GUI.Label(new Rect(150, curYCur, 100, 100), test, guiStyle);
                curYCur += 50;
            }
        }

        // 330 is KeyCode.JoystickButton0, and each joystick owns the block of 20 key codes after
        // it, the same layout that XBox2Unity.UpMapping uses.
        int pressedBase = 330 + GetJoyIndexForButtons() * 20;
        for (int i = 0; i < 20; i++) {
            KeyCode keyCode = (KeyCode)(pressedBase + i);

            if (Input.GetKey(keyCode)) {
                string test = "index " + GetJoyIndexForButtons() + " key " + keyCode.ToString();
                GUI.Label(new Rect(30, curY, 100, 100), test, guiStyle);

                curY += 50;
            }
        }

    }



    #endregion static

    /// <summary>
    /// Linear search by device name. With createIfNotExits set, the constructor also adds the new
    /// instance to instances.
    /// </summary>
    internal static JoyStick GetByName(string name, bool createIfNotExits = false) {
        for (int i = 0; i < instances.Count; i++) {
            if (instances[i].name == name) {
                return instances[i];
            }
        }

        return createIfNotExits
            ? new JoyStick(name)
            : null;
    }




    /// <summary>
    /// Removes instances whose name is no longer reported, stepping i back after RemoveAt so the
    /// next entry is not skipped. It then creates instances for new non-empty names, and identical
    /// names share one instance because GetByName returns the first match.
    /// </summary>
    internal static void CheckAttachedJoySticks() {
        List<string> devices = Input.GetJoystickNames().ToList();
        for (int i = 0; i < instances.Count; i++) {
            if (devices.IndexOf(instances[i].name) == -1) {
                instances.RemoveAt(i);
                i--;
            }
        }
        for (int i = 0; i < devices.Count; i++) {
            if (devices[i].Length > 0) {
                GetByName(devices[i], true);
            }
        }
    }

    bool GetKeyDownL(But x) {
        return buttons[(int)x].GetKeyDown();
    }
    bool GetKeyUpL(But x) {
        return buttons[(int)x].GetKeyUp();
    }
    bool GetKeyL(But x) {
        return buttons[(int)x].GetKey();
    }
    float GetValueL(But x) {
        return buttons[(int)x].value;
    }

    /// <summary>
    /// Reads the slot that MapButton aliased to a game action. The object is shared with buttons,
    /// so it needs no separate polling.
    /// </summary>
    internal float GetValueL(InputBut.But but) {
        return input_but[(int)but].value;
    }

    /// <summary>
    /// Stores a reference, so the action slot and the But slot share one reader.
    /// </summary>
    internal void MapButton(InputBut.But but, But setFrom) {
        input_but[(int)but] = buttons[(int)setFrom];
    }

    /// <summary>
    /// With no joystick given, the values of all instances are summed, so two pads holding the same
    /// action give 2.
    /// </summary>
    internal static float GetValue(InputBut.But x, JoyStick joy = null) {
        if (joy != null) {
            return joy.GetValueL(x);
        }

        float val = 0;
        for (int i = 0; i < instances.Count; i++) {
            val += instances[i].GetValueL(x);
        }
        return val;
    }

    internal static float GetValue(But x, JoyStick joy = null) {
        if (joy != null) {
            return joy.GetValueL(x);
        }

        float val = 0;
        for (int i = 0; i < instances.Count; i++) {
            val += instances[i].GetValueL(x);
        }
        return val;
    }

    /// <summary>
    /// With no joystick given, this is true if any instance reports the state; GetKeyDown and
    /// GetKeyUp below work the same way.
    /// </summary>
    internal static bool GetKey(But x, JoyStick joy = null) {
        if (joy != null) {
            return joy.GetKeyL(x);
        }
        for (int i = 0; i < instances.Count; i++) {
            if (instances[i].GetKeyL(x)) {
                return true;
            }
        }
        return false;
    }

    internal static bool GetKeyDown(But x, JoyStick joy = null) {
        if (joy != null) {
            return joy.GetKeyDownL(x);
        }
        for (int i = 0; i < instances.Count; i++) {
            if (instances[i].GetKeyDownL(x)) {
                return true;
            }
        }
        return false;
    }

    internal static bool GetKeyUp(But x, JoyStick joy = null) {
        if (joy != null) {
            return joy.GetKeyUpL(x);
        }
        for (int i = 0; i < instances.Count; i++) {
            if (instances[i].GetKeyUpL(x)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Reads one mapped physical input as a 0..1 value and derives press and release edges from it.
    /// </summary>
    private class XBox2Unity {

        JoyStick joy;
        But xCode;
        int index;
        bool isMinus;
        bool isAxis;
        KeyCode fromKeyCode;
        public float value;
        /// <summary>
        /// paturedCount at the capture where the current press began, or 0 while released.
        /// </summary>
        uint pressedInFrame;
        /// <summary>
        /// True only for the capture in which the value dropped below the press threshold.
        /// </summary>
        bool wasUp;

        internal XBox2Unity(JoyStick setJoy, But set) {
            this.joy = setJoy;
            xCode = set;
        }

        /// <summary>
        /// A leading + or - selects the positive or negative half of an axis, and any other
        /// non-empty string names a button number. Example: "-2" reads axis 2 below zero, and "5"
        /// reads JoystickButton0 + GetJoyIndexForButtons() * 20 + 5. A null or empty entry leaves
        /// fromKeyCode at 0 and isAxis false, so the slot always reads 0.
        /// </summary>
        internal void UpMapping(JoySticks_Mapping.Joy mJoy) {

            string s = mJoy.mapped[(int)xCode] ?? "";
            isAxis = s.Length > 0 && (s[0] == '+' || s[0] == '-');
            if (isAxis) {
                isMinus = s[0] == '-';
            }
            index = Mathf.Abs(nHelp.ToIntFafe(s));
            fromKeyCode = 0;
            if (!isAxis && s.Length > 0) {
                fromKeyCode = (KeyCode)((int)KeyCode.JoystickButton0 + joy.GetJoyIndexForButtons() * 20 + index);
            }
        }

        /// <summary>
        /// True only in the capture that began the press, because paturedCount moves on at the next
        /// capture.
        /// </summary>
        internal bool GetKeyDown() {
            return pressedInFrame == joy.paturedCount;
        }
        internal bool GetKeyUp() {
            return wasUp;
        }
        internal bool GetKey() {
            return pressedInFrame != 0;
        }
        /// <summary>
        /// Axis halves are clamped to their own side and the negative half is negated, so both give
        /// 0..1. Example: a processed -0.5 gives 0.5 on the minus slot and 0 on the plus slot.
        /// </summary>
        public void Capture(uint curFrame) {
            float curValue = 0;
            if (fromKeyCode != 0) {
                curValue = Input.GetKey(fromKeyCode) ? 1 : 0;
            } else if (isAxis) {
                curValue = AxisVal(index, joy);
                curValue = Mathf.Clamp(
                    curValue
                    , isMinus ? -1 : 0
                    , isMinus ? 0 : 1);
                if (isMinus) {
                    curValue = -curValue;
                }
            }
            lastJoy = lastJoy || Mathf.Abs(curValue - value) > Mathf.Epsilon;

            value = curValue;
            wasUp = false;
            bool wasDown = pressedInFrame != 0;
            // 0.1 is both the press and release threshold, so a value of exactly 0.1 keeps the
            // current state.
            if (!wasDown && value > 0.1F) {
                pressedInFrame = curFrame;
            } else if (wasDown && value < 0.1F) {
                wasUp = true;
                pressedInFrame = 0;
            }
        }

    }

    /// <summary>
    /// Only axis indices 0 to 9 exist; any other index reads 0.
    /// </summary>
    internal static float AxisValRaw(int index, JoyStick joy) {
        if (index >= 0 && index < 10) {
            return Input.GetAxisRaw(joy.axisNames[index]);
        }

        return (0f);
    }
    /// <summary>
    /// Example: 0.62 becomes (0.62 - 0.24) / 0.76 = 0.5, -0.62 becomes -0.5, and 1 stays 1.
    /// </summary>
    internal static float AxisVal(int index, JoyStick joy) {
        var v = AxisValRaw(index, joy);

        if (Mathf.Abs(v) < deadZone) {
            return 0;
        }
        v -= v > 0 ? deadZone : -deadZone;
        v /= (1 - deadZone);

        return (v);
    }
    #region Seting by joy mapping
    internal string[] axisNames = new string[10];

    /// <summary>
    /// One reader per But value from Unknown to Down.
    /// </summary>
    XBox2Unity[] buttons = new XBox2Unity[25];
    /// <summary>
    /// Game-action slots indexed by InputBut.But, each aliasing an entry of buttons.
    /// </summary>
    XBox2Unity[] input_but = new XBox2Unity[31];


    /// <summary>
    /// Reloads every slot from JoySticks_Mapping by device name. It must run again after the stored
    /// mapping changes.
    /// </summary>
    internal void UpMapping() {
        JoySticks_Mapping.Joy mJoy = JoySticks_Mapping.me.GetJoy(this.name);

        for (int i = 0; i < buttons.Length; i++) {
            buttons[i].UpMapping(mJoy);
        }
    }

    internal string name;

    int _joyIndex;

    #endregion


}
