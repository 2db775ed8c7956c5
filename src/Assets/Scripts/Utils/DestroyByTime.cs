/*
 * Destroys target, or this object when target is unset, once sec seconds have passed since enable.
 * Time is measured on nTime.Ms when ignoreGamePause is set and on nTime.GameThisFrame otherwise.
 */
using UnityEngine;

public class DestroyByTime : MonoBehaviour
{
    public GameObject target;
    public float sec;
    public bool ignoreGamePause;
    private float enableTime;

    void OnEnable()
    {
        enableTime = ignoreGamePause ? nTime.Ms : nTime.GameThisFrame;
    }

    void Update()
    {
        // Both clocks are compared in milliseconds, so sec 2.5 waits 2500.
        if (((ignoreGamePause ? nTime.Ms : nTime.GameThisFrame) - enableTime) > sec * 1000)
        {
            Destroy(target ? target : gameObject);
        }
    }
}
