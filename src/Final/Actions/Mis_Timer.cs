/*
 * Drives a cloned TimerUI as a countdown. StartTimer converts minutes to milliseconds, so 1.5
 * becomes 90000. When the time runs out while the timer is running, Update stops it and sends
 * TIME_OUT to the parent PlayMakerFSM.
 */
using UnityEngine;

public class Mis_Timer : MonoBehaviour
{
    public TimerUI TimerUi;

    private bool _isRunning;

    void Awake()
    {
        // Replaces the field with a child copy, so later calls act on that copy.
        TimerUi = Instantiate(TimerUi);
        TimerUi.transform.SetParent(transform);
        TimerUi.isBackTimer = true;
    }

    void Update()
    {
        if (_isRunning && TimerUi.isTimeElapse())
        {
            StopTimer();
            GetComponentInParent<PlayMakerFSM>().Fsm.Event("TIME_OUT");
        }
    }

    public void StartTimer(float timeInMinutes)
    {
        TimerUi.timeForTimer = timeInMinutes * 60 * 1000;
        TimerUi.StartTimer();
        _isRunning = true;
        TimerUi.gameObject.SetActive(true);
    }

    public void PauseTimer()
    {
        TimerUi.PauseTimer();
        _isRunning = false;
    }

    public void StopTimer()
    {
        TimerUi.StopTimer();
        _isRunning = false;
        TimerUi.gameObject.SetActive(false);
    }
}
