/*
 * Maps numbered rebind-settings slots to input buttons, gives each button its default keyboard key
 * and gamepad button, and sorts slots into menu, vehicle and human groups. GetButBySettingsInex
 * builds a SettingsBut for a slot index. ButToGroup turns that slot index into group flags, and
 * IfNeedSeparate and IfSameGroups compare two slots through those flags. DefKey and DefJoy supply
 * per-button defaults. Vehicle and human buttons reuse the same keys, such as W/A/S/D and Space,
 * because IfSameGroups treats a human slot and a vehicle slot as never sharing a group.
 */
using UnityEngine;
using System.Linq;

public static class InputButHelps {
    /// <summary>
    /// Upper bound for slot indices. Only 0–3, 21–29, 31–32 and 41–50 map to a button; every other
    /// index yields an empty SettingsBut.
    /// </summary>
    public const int MaxCountSettingsIdx = 80;

    /// <summary>
    /// Slot-index thresholds used by ButToGroup: [20, 40) is vehicle and [40, 60) is human.
    /// </summary>
    const int carG = 20, humanG = 40;

    /// <summary>
    /// Set by GetButBySettingsInex before B or G runs, so the SettingsBut they build carries the
    /// index being looked up.
    /// </summary>
    static int lastUseIdx;
    static SettingsBut B(InputBut.But set) => new SettingsBut() { but = set, idx = lastUseIdx };
    static SettingsBut G(string setGroupName) => new SettingsBut() { groupName = setGroupName, idx = lastUseIdx };

    /// <summary>
    /// For example, i = 24 stores 24 in lastUseIdx and returns { but = Car_Right, idx = 24 }.
    /// </summary>
    public static SettingsBut GetButBySettingsInex(int i) {
        lastUseIdx = i;

        switch (i) {
            case 0: return B(InputBut.But.Camera);
            case 1: return B(InputBut.But.EnterToVehice);
            case 2: return B(InputBut.But.Ditonator);
            case 3: return B(InputBut.But.OnlineListPlayers);

            case 21: return B(InputBut.But.Car_Gaz);
            case 22: return B(InputBut.But.Car_Tormoz);

            case 23: return B(InputBut.But.Car_Left);
            case 24: return B(InputBut.But.Car_Right);

            case 25: return B(InputBut.But.Car_Fire);
            case 26: return B(InputBut.But.Car_Weapone);

            case 27: return B(InputBut.But.Car_HandBreak);
            case 28: return B(InputBut.But.Car_Nitro);

            case 29: return B(InputBut.But.Car_Mine);

            case 31: return B(InputBut.But.Car_Respaum);
            case 32: return B(InputBut.But.Car_Horn);

            case 41: return B(InputBut.But.Human_Up);
            case 42: return B(InputBut.But.Human_Down);
            case 43: return B(InputBut.But.Human_Left);
            case 44: return B(InputBut.But.Human_Right);

            case 45: return B(InputBut.But.Human_Fire);
            case 46: return B(InputBut.But.Human_ReloadWeapone);

            case 47: return B(InputBut.But.Human_Weapone);
            case 48: return B(InputBut.But.Human_Jump);
            case 49: return B(InputBut.But.Human_Walk);

            case 50: return B(InputBut.But.LockUnlock);


            // Gaps fall here and return a default struct with idx 0 rather than i, so isNone is
            // true and ButToGroup sees index 0.
            default: return new SettingsBut();
        }
    }

    /// <summary>
    /// Flags, so one slot can be Menu|Vehicle or Menu|Human at once.
    /// </summary>
    [System.Flags]
    public enum ButGroup { None, Menu = 1, Human = 2, Vehicle = 4, }
    public struct SettingsBut {
        public int idx;
        public InputBut.But but;
        public string groupName;
        /// <summary>
        /// True only when but has the enum's zero value and there is no group name; the default
        /// branch of GetButBySettingsInex produces exactly this.
        /// </summary>
        public bool isNone { get => but == 0 && string.IsNullOrEmpty(groupName); }
        /// <summary>
        /// A named group entry counts as Menu only in ButToGroup, whatever its idx is.
        /// </summary>
        public bool isGroup { get => !string.IsNullOrEmpty(groupName); }
    }

    /// <summary>
    /// Every slot gets Menu. A button slot also gets Vehicle or Human from its idx: idx 23 gives
    /// Menu|Vehicle, idx 50 (LockUnlock) gives Menu|Human, and idx 2 gives Menu alone.
    /// </summary>
    static internal ButGroup ButToGroup(SettingsBut b) {
        var ret = ButGroup.Menu;
        if (!b.isGroup) {
            if (b.idx >= carG && b.idx < humanG)
                ret |= ButGroup.Vehicle;
            else if (b.idx >= humanG && b.idx < 60)
                ret |= ButGroup.Human;
        }

        return ret;
    }

    /// <summary>
    /// True when stepping from a slot without Vehicle (or Human) into one that has it. For example,
    /// lastB idx 3 followed by idx 21 returns true, while 21 followed by 22 returns false.
    /// </summary>
    static public bool IfNeedSeparate(SettingsBut lastB, SettingsBut but) {
        var g1 = ButToGroup(lastB);
        var g2 = ButToGroup(but);
        if ((g1 & ButGroup.Vehicle) == 0 && (g2 & ButGroup.Vehicle) != 0)
            return true;
        if ((g1 & ButGroup.Human) == 0 && (g2 & ButGroup.Human) != 0)
            return true;
        return false;
    }

    /// <summary>
    /// Default keyboard binding. Vehicle and human entries deliberately share keys, and Car_Respaum
    /// and Human_ReloadWeapone both use R. Buttons without a case return KeyCode.None.
    /// </summary>
    public static KeyCode DefKey(InputBut.But b) {
        switch (b) {
            case InputBut.But.Camera: return KeyCode.C;
            case InputBut.But.EnterToVehice: return KeyCode.E;
            case InputBut.But.Ditonator: return KeyCode.Q;
            case InputBut.But.OnlineListPlayers: return KeyCode.Tab;


            case InputBut.But.Car_Gaz: return KeyCode.W;
            case InputBut.But.Car_Tormoz: return KeyCode.S;
            case InputBut.But.Car_Left: return KeyCode.A;
            case InputBut.But.Car_Right: return KeyCode.D;

            case InputBut.But.Car_Fire: return KeyCode.Mouse0;
            case InputBut.But.Car_Weapone: return KeyCode.Mouse1;

            case InputBut.But.Car_HandBreak: return KeyCode.Space;
            case InputBut.But.Car_Nitro: return KeyCode.LeftShift;

            case InputBut.But.Car_Mine: return KeyCode.LeftControl;

            case InputBut.But.Car_Horn: return KeyCode.H;
            case InputBut.But.Car_Respaum: return KeyCode.R;


            case InputBut.But.Human_Up: return KeyCode.W;
            case InputBut.But.Human_Down: return KeyCode.S;
            case InputBut.But.Human_Left: return KeyCode.A;
            case InputBut.But.Human_Right: return KeyCode.D;

            case InputBut.But.Human_Fire: return KeyCode.Mouse0;
            case InputBut.But.Human_Weapone: return KeyCode.Mouse1;
            case InputBut.But.Human_Walk: return KeyCode.LeftShift;

            case InputBut.But.Human_Jump: return KeyCode.Space;
            case InputBut.But.Human_ReloadWeapone: return KeyCode.R;

            case InputBut.But.LockUnlock: return KeyCode.L;

            default: return KeyCode.None;
        }
    }

    /// <summary>
    /// Default gamepad binding chosen from the button alone. Buttons without a case return
    /// JoyStick.But.Unknown.
    /// </summary>
    public static JoyStick.But DefJoy(InputBut.But b, int player = 0) {
        switch (b) {
            case InputBut.But.Camera: return JoyStick.But.R_Stick;
            case InputBut.But.EnterToVehice: return JoyStick.But.Y;
            case InputBut.But.Ditonator: return JoyStick.But.Left;
            case InputBut.But.OnlineListPlayers: return JoyStick.But.Up;


            case InputBut.But.Car_Gaz: return JoyStick.But.R_Trigger;
            case InputBut.But.Car_Tormoz: return JoyStick.But.L_Trigger;
            case InputBut.But.Car_Left: return JoyStick.But.L_Stick_X_m;
            case InputBut.But.Car_Right: return JoyStick.But.L_Stick_X_p;

            case InputBut.But.Car_Fire: return JoyStick.But.X;
            case InputBut.But.Car_Weapone: return JoyStick.But.L_Button;

            case InputBut.But.Car_HandBreak: return JoyStick.But.B;
            case InputBut.But.Car_Nitro: return JoyStick.But.A;

            case InputBut.But.Car_Mine: return JoyStick.But.Down;

            case InputBut.But.Car_Horn: return JoyStick.But.R_Button;
            case InputBut.But.Car_Respaum: return JoyStick.But.Right;

            case InputBut.But.Human_Up: return JoyStick.But.L_Stick_Y_p;
            case InputBut.But.Human_Down: return JoyStick.But.L_Stick_Y_m;
            case InputBut.But.Human_Left: return JoyStick.But.L_Stick_X_m;
            case InputBut.But.Human_Right: return JoyStick.But.L_Stick_X_p;

            case InputBut.But.Human_Fire: return JoyStick.But.R_Trigger;
            case InputBut.But.Human_Weapone: return JoyStick.But.L_Button;

            case InputBut.But.Human_Walk: return JoyStick.But.A;
            case InputBut.But.Human_Jump: return JoyStick.But.B;
            case InputBut.But.Human_ReloadWeapone: return JoyStick.But.Right;

            case InputBut.But.LockUnlock: return JoyStick.But.Down;

            default: return JoyStick.But.Unknown;
        }
    }

    /// <summary>
    /// LockUnlock returns true before the general test. Otherwise any value above Unknown
    /// qualifies, except the five values excluded by name.
    /// </summary>
    public static bool isButForKeyboard(InputBut.But b) {
        if (b == InputBut.But.LockUnlock)
            return true;
        return b > InputBut.But.Unknown && b != InputBut.But.VehicleBegin
        && b != InputBut.But.HumanBegin && b != InputBut.But.HumanEnd
        && b != InputBut.But.CarShop && b != InputBut.But.Count;
    }

    /// <summary>
    /// Gamepad eligibility uses exactly the keyboard rule.
    /// </summary>
    public static bool isButForJoyStick(InputBut.But b) => isButForKeyboard(b);

    /// <summary>
    /// A Human slot and a Vehicle slot never share a group, in either order. Otherwise the result
    /// is true if any ButGroup value has bits in both flag sets.
    /// </summary>
    public static bool IfSameGroups(SettingsBut but, SettingsBut but1) {
        var g1 = ButToGroup(but);
        var g2 = ButToGroup(but1);
        if ((g1 & ButGroup.Human) != 0 && (g2 & ButGroup.Vehicle) != 0)
            return false;
        if ((g2 & ButGroup.Human) != 0 && (g1 & ButGroup.Vehicle) != 0)
            return false;
        // Since ButToGroup always sets Menu, two slots that pass the checks above share Menu. For
        // example, idx 1 and idx 23 return true, while idx 23 and idx 45 return false.
        return hEnum.GetValues<ButGroup>().Any(v => (g1 & v) != 0 && (g2 & v) != 0);
    }
}
