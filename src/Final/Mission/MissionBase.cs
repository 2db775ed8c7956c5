/*
 * The base for missions. The scene copy is a template, and StartMission clones it into the single
 * active instance in me, hands it the EventDataItem and returns from the Esc menu to the game.
 * Subclasses finish through PlayCompliteAnimation or PlayFail, which open a MissionResultUI unless
 * one exists and then disable the mission. OnDestroy marks parking info as finished, clears me and
 * refreshes EventsList.
 */
using System;
using UnityEngine;
using UnityEngine.Analytics;

public class MissionBase : MonoBehaviour { //принадлежит шаблону, не изменяется объектом в бою

    public static MissionBase me;

    public string Weather;
    internal EventDataItem eventDataItem;
    public int CarCount = -1;

    protected virtual void Awake() {
        // Skipped when no weather name is set or no WeatherManager exists.
        if (!string.IsNullOrEmpty(Weather))
            if (WeatherManager.me)
                WeatherManager.me.MakeCurrentByName(Weather);//start early for prev bg sound stop
    }
    protected virtual void OnDestroy() {
        if (GameUI.me && GameUI.me.parkingInfo) // (GameUI may go first when all is torn down)
            GameUI.me.parkingInfo.IsFinished = true;
        if (me == this)
            me = null;
        EventsList.UpdateNowInSomeEventOrMission();    
    }

    internal virtual void OnTriggerPointStay(EventPoint point, Collider coll) {
        throw new Exception("Imp On Trigger Point Stay");
    }

    internal virtual void Mis_PointTriggerStay(Collider coll, Mis_Point misPoint) {
        Debug.LogError("Mission point trgiger stay not implements, but called", misPoint.gameObject);
    }

    public virtual void PlayCompliteAnimation(int add_money = -1) {
        // -1 means pay the event's WinCoins. Any other value, including 0, is paid as given.
        if (add_money == -1)
            add_money = eventDataItem.WinCoins;

        Funnels.SetMisStep(Funnels.StepsMis.st4_Win_Mis0);

        // The funnel step is still recorded when a result window is already open. Only the
        // completion and the new window are skipped.
        if (MissionResultUI.me)
            return;
        EventsData.me.CompliteEvent(eventDataItem);
        Instantiate(Nuligine.me.ui.missionResutUI, GameUI.me.rectUI).Show(eventDataItem, MissionResultUI.ShowType.Complite, add_money);
        enabled = false;
    }

 

    protected internal virtual void PlayFail() {
        if (MissionResultUI.me)
            return;
        Debug.Log("PlayFail mis: " + name, gameObject);
        Instantiate(Nuligine.me.ui.missionResutUI, GameUI.me.rectUI).Show(eventDataItem, MissionResultUI.ShowType.Fail, 0);
        enabled = false;
    }
    /// <summary>
    /// A CarCount of -1 keeps the caller's count, so GetMaxCarCount(4) gives 4. Any other value
    /// replaces the count.
    /// </summary>
    internal virtual int GetMaxCarCount(int curCount) { return CarCount == -1 ? curCount : CarCount; }

    internal virtual bool Validate(UI_Event_Item_Info uiEventItemInfo, InputControl user) {
        return true;
    }

    internal virtual void StartMission(EventDataItem setFromEventDataItem) {
        // Only one mission runs at a time, so a call while me is set does nothing.
        if (me)
            return;
        // Clones with no parent while keeping the world position. The template itself is not
        // started.
        me = Instantiate(this, null, true);
        me.eventDataItem = setFromEventDataItem;
        me.name = "Active Mission: " + me.name + " t" + (int)nTime.Ms;
        me.gameObject.SetActive(true);
        if (MenuEsc.me)
            MenuEsc.me.BackToGame();
    }

    internal virtual bool canShowRespaumBut() { return false; }
}
