/*
 * Minimap-icon trigger point for a mission or an event. data resolves to the mission found among
 * the parents in Awake, or else to the current event transform. OnTriggerStay passes stays to a
 * callback when one is set and otherwise to the mission's OnTriggerPointStay, and ignores them
 * while a different mission is active. SetCurEvent moves the point onto an event and shows it.
 */
using UnityEngine;

public class EventPoint : MiniMap_Icon
{
    internal delegate void CallBack(EventPoint p, Collider col);

    public bool NotHide_inEditor;
    CallBack triggerCallBack;
    MissionBase mission;
    internal Transform curEvent;

    public GameObject data
    {
        get
        {
            if (mission)
                return mission.gameObject;
            else if (curEvent)
                return curEvent.gameObject;

            Debug.LogError("Fail To find Event.data, name " + name +
                " ev.parnt.name: " + (transform.parent ? transform.parent.name : "null"));
            return null;
        }
    }

    /// <summary>
    /// A null transform only clears the callback; the point keeps its position and visibility.
    /// </summary>
    public void SetCurEvent(Transform ch)
    {
        curEvent = ch;
        if (curEvent)
        {
            transform.position = curEvent.position;
            gameObject.SetActive(true);
            triggerCallBack = GetCallBackTrigger();
        }
        else
        {
            triggerCallBack = null;
        }
    }

    private void Awake()
    {
        mission = GetComponentInParent<MissionBase>();
    }

    /// <summary>
    /// Hides the data object, shows the point and re-reads the mission from data.
    /// </summary>
    protected internal virtual void Init()
    {
        data.gameObject.SetActive(false);
        gameObject.SetActive(true);
        triggerCallBack = GetCallBackTrigger();
        mission = data.GetComponent<MissionBase>();
    }

    /// <summary>
    /// Returns null, so triggerCallBack taken from it stays null and stays go to the mission.
    /// </summary>
    internal CallBack GetCallBackTrigger()
    {
        return null;
    }

    void OnTriggerStay(Collider coll)
    {
        if (MissionBase.me && MissionBase.me != mission) return;

        if (triggerCallBack != null)
            triggerCallBack(this, coll);
        else if (mission)
            mission.OnTriggerPointStay(this, coll);
    }

    /// <summary>
    /// Needs at least two children: child 0 is shown when current, child 1 otherwise, and the
    /// minimap icon is enabled only when current.
    /// </summary>
    internal void SetNowCurrent(bool nowCurrent)
    {
        transform.GetChild(0).gameObject.SetActive(nowCurrent);
        transform.GetChild(1).gameObject.SetActive(!nowCurrent);

        GetComponent<MiniMap_Icon>().enabled = nowCurrent;
    }

    protected void SetVisible(bool b)
    {
        gameObject.SetActive(b);
    }

    protected virtual void OnDrawGizmos()
    {
        if (transform.parent)
            hGizmos.DrawText(transform.parent.name, transform, 5000f, Color.white);
    }
}
