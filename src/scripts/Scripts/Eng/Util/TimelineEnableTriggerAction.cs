/*
 * Invokes the assigned UnityEvent every time this component becomes enabled.
 */
using UnityEngine;
using UnityEngine.Events;

public class TimelineEnableTriggerAction : MonoBehaviour
{
    public UnityEvent Event;

    void OnEnable()
    {
        Event.Invoke();
    }
}
