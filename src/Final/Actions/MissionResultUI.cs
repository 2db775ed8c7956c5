/*
 * The result window for a finished mission. Show fills in the money, decides whether a next
 * mission can be offered and plays the complete or fail animation, whose callback then reveals
 * MainWin. On completion it also records the funnel step and adds the money. Each button logs an
 * analytics "Mission" event before the window destroys itself, and Restart and Next also ask
 * EventsData to start an event. MissionBase checks me so that it does not open a second window.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

/// <summary>
/// Показывает окно результата миссии (победа или провал)
/// после завершения миссии вызывается Show с суммой выигрыша
/// </summary>
public class MissionResultUI : MonoBehaviour {
    /// <summary>
    /// Set in OnEnable and cleared only by the same instance, so one window's disable never nulls
    /// another window's reference.
    /// </summary>
    internal static MissionResultUI me;
    public RaceAnim raceAnim;
    public Mis_Anim misComplite;
    public Mis_Anim misFail;
    public GameObject MainWin;

    public MenuButton nextEventButton;
    public Text money;
    public GameObject moneyRoot;
    public GameObject complite_txt;
    public GameObject can_next;

    EventDataItem curEvent;
    void OnEnable() {
        me = this;
    }
    void OnDisable() {
        if (me == this)
            me = null;
    }
    void OnDestroy() {
        // Runs the same clearing again, and the equality check makes a second run do nothing.
        OnDisable();
    }


    public void Pressed_CloseWin() {
        var eventName = "Mission";
        Dictionary<string, object> eventData = new Dictionary<string, object>();
        eventData.Add("press_close_win", curEvent.LevelName);
        UnityEngine.Analytics.Analytics.CustomEvent(eventName, eventData);

        // Shows an ad from the Mis_Close source before the window is destroyed.
        AdsByEvent.Show(AdsByEvent.From.Mis_Close);
        Destroy(gameObject);
    }
    public void Pressed_Restart() {
        EventsData.me.NeedStartEvent(curEvent, true);

        var eventName = "Mission";
        Dictionary<string, object> eventData = new Dictionary<string, object>();
        eventData.Add("press_restart", curEvent.LevelName);
        UnityEngine.Analytics.Analytics.CustomEvent(eventName, eventData);

        Destroy(gameObject);
    }
    public void Pressed_NexMission() {
        EventsData.me.NeedStartEvent(EventsData.me.GetNextAfter(curEvent));

        var eventName = "Mission";
        Dictionary<string, object> eventData = new Dictionary<string, object>();
        // Unlike the other handlers, this logs the value 1 instead of the level name.
        eventData.Add("press_next", 1);
        UnityEngine.Analytics.Analytics.CustomEvent(eventName, eventData);

        Destroy(gameObject);
    }

    internal void Show(EventDataItem setEvent, ShowType showType, int setMoney) {
        curEvent = setEvent;
        // hString.SeparateByStep splits the digits into groups of three. The money row is hidden
        // when the amount is zero or less.
        money.text = hString.SeparateByStep(setMoney.ToString(), 3u);
        moneyRoot.SetActive(setMoney>0);
        // nextSore is used as a bool. With no next event the button is hidden. If the next event
        // is closed, the button stays visible but disabled. can_next shows only when the button is
        // enabled.
        var nextSore = EventsData.me.GetNextAfter(curEvent);
        nextEventButton.gameObject.SetActive(nextSore);
        nextEventButton.nowButtonDissabe = !nextSore || nextSore.isEventClosed();
        can_next.SetActive(!nextEventButton.nowButtonDissabe);
        // Resets every panel before one animation is turned on, so MainWin appears only through
        // that animation's callback.
        DisableAll();
        complite_txt.SetActive(showType == ShowType.Complite);
        if (showType == ShowType.Complite) {
            Funnels.SetLevelCompliteIDx(curEvent.funnel_idx);
            Money.Add(setMoney, setEvent.LevelName);
            misComplite.gameObject.SetActive(true);
            misComplite.complite_call_back = () => {
                MainWin.gameObject.SetActive(true);
            };
        } else if (showType == ShowType.Fail) {
            misFail.gameObject.SetActive(true);
            misFail.complite_call_back = () => {
                MainWin.gameObject.SetActive(true);
            };
        } else
            throw new Exception("Not implement behavior for compltie type: " + showType);
        var eventName = "Mission";
        Dictionary<string, object> eventData = new Dictionary<string, object>();
        // The key is "name" when the money is positive and "fail" otherwise, so a completion paid
        // 0 is also logged under "fail".
        eventData.Add(setMoney > 0 ? "name" : "fail", setEvent.LevelName);
        UnityEngine.Analytics.Analytics.CustomEvent(eventName, eventData);
        // Activated last, after every field is set.
        gameObject.SetActive(true);
    }

    private void DisableAll() {
        raceAnim.gameObject.SetActive(false);
        misFail.gameObject.SetActive(false);
        misComplite.gameObject.SetActive(false);
        MainWin.gameObject.SetActive(false);
    }

    public enum ShowType {
        Complite, Fail
    }
}
