/*
 * Keeps a static list of enabled instances, added without duplicates on enable and removed on
 * disable, and after each change calls hFPS.me.CheckOnVisible when hFPS.me exists.
 */
using System.Collections.Generic;
using UnityEngine;

public class FPS_must_be_visible : MonoBehaviour {
    public static List<FPS_must_be_visible> arr = new List<FPS_must_be_visible>();

    private void OnEnable() {
        nHelp.AddIfNotExits(arr, this);
        if (hFPS.me)
            hFPS.me.CheckOnVisible();
    }

    private void OnDisable() {
        arr.Remove(this);
        if (hFPS.me)
            hFPS.me.CheckOnVisible();
    }
}
