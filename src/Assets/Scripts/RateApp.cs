/*
 * Shows a one-time request to rate the app after 15 minutes of focused play, and only when the
 * moment is calm. Start turns the component off if the app was already rated. Update checks about
 * every 100 frames and skips the prompt during missions, races, menus, motion, online play, low
 * frame rate or low memory on Android. A yes answer stores WasRated and opens the app's web site.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class RateApp : MonoBehaviour
{
    float start_time;
    int skip_up;

    // Start is called before the first frame update
    void Start()
    {
        if (PlayerPrefs.HasKey("WasRated"))
        {
            enabled = false;
            return;
        }
        start_time = nTime.Ms;
    }

    void Update()
    {
        // The checks run only when the countdown reaches zero, then it restarts at 100 frames.
        if (--skip_up > 0)
            return;

        skip_up = 100;
        const float minute = 1000f * 60; // in ms;
        // 15 * 60000 = 900000 ms since start or since focus was last regained.
        float afterStart = 15 * minute; //15 minutes  
        if (nTime.Ms - start_time > afterStart)
        {
            var input = InputControl.GetFirstUser();
            if (!input)
                return;

            if (Time.timeScale < 0.1f)
                return;

            if (MissionBase.me || Net_BaseEvent.curUserInRaceInst)
                return;

            // Skipped while the current control is moving faster than 4.
            if (input.current && input.current.body_linearW.magnitude > 4f)
                return;

            if (AskBoxUI.createdCount > 0)
                return;

            if (!NetManager.isSingleMode)
                return;

            if (MenuEsc.me)
                return;

            if (AnaliticsFps.avarageFps < 27)
                return;

            if (Platform.isAndroid() && SystemInfo.systemMemorySize < 2500)
                return;

            if (DisableGameUI.isNeedDisable)
                return;

            // Disabled before showing, so the prompt appears at most once per session; a no answer
            // stores nothing, so it can appear again on a later launch.
            enabled = false;
            AskBoxUI.Show("rate_txt", (AskBoxUI ui) =>
            {
                Analytics.CustomEvent("RateApp", new Dictionary<string, object> { { "ans", ui.isYes } });
                if (ui.isYes)
                {
                    PlayerPrefs.SetInt("WasRated", 1);
                    PlayerPrefs.Save();
                    GameType.openApplicationWebSite();
                }
            });
        }
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        // Regaining focus restarts the 15-minute count.
        if(hasFocus)
            start_time = nTime.Ms;
    }
}
