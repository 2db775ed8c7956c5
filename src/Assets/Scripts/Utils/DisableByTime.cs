/*
 * Deactivates this object once sec seconds pass after enable, on the clock chosen by
 * ignoreGamePause. OnEnable resets the start time, so each activation restarts the countdown.
 */
using UnityEngine;

public class DisableByTime : MonoBehaviour
{
    public GameObject target;
    public float sec;
    public bool ignoreGamePause;

    float enableTime;

    void OnEnable()
    {
        enableTime = ignoreGamePause ? nTime.Ms : nTime.GameThisFrame;
    }

    void Update()
    {
        if ((ignoreGamePause ? nTime.Ms : nTime.GameThisFrame) -enableTime > sec*1000)
        {
            gameObject.SetActive(false);
        }
    }
}
