/*
 * Keeps a static list of enabled instances, added once on enable and removed on disable, and after
 * each change asks the TargetFPS user setting to re-check its state.
 */
using System.Collections.Generic;
using UnityEngine;

public class FPS_ignore_limit : MonoBehaviour {

    public static List<FPS_ignore_limit> arr = new List<FPS_ignore_limit>();

    void OnEnable() {
        nHelp.AddIfNotExits(arr, this);
        SettingsValues.User.TargetFPS.CheckState();
    }

    void OnDisable() {
        arr.Remove(this);
        SettingsValues.User.TargetFPS.CheckState();
    }
}
