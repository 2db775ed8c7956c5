/*
 * Drives a car's siren through three states: off, lights with sound, and lights only. The horn
 * cycles through the states. Update dims the lens flares with camera distance, and when no control
 * in the car is alive for more than 30000 units of game time, it steps the state down one level.
 * Every state change goes through CheckState, which switches the audio and animation and restarts
 * the idle timer, so each step down needs another full idle period.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

public class CarSirena : MonoBehaviour
{
    public CarControl car;
    public AudioSource sound;
    public PlayableDirector anim;
    /// <summary>
    /// Count is not a state; it marks where the horn cycle wraps back to NotActive.
    /// </summary>
    public enum State
    {
        NotActive,
        Active,
        ActiveNoSound,
        Count
    }
    State curState = State.NotActive;
    float timeWasChanget = 0;
    float lastUpDist2Cam;
    public LensFlare[] flares;

    internal State GetCurrentState()
    {
        return curState;
    }

    void Update()
    {
        // Brightness falls linearly from 1 at the camera to 0 at 50 units or more, e.g. distToCam
        // 10 gives 0.8.
        var dist = 1 - Mathf.Clamp(car.distToCam, 0, 50) / 50;

        foreach (LensFlare lf in flares)
        {
            lf.brightness = dist;
        }

        if (curState != State.NotActive)
        {
            bool someAlive = false;
            foreach (Control control in car.child_controls)
            {
                if (control.isAlive)
                {
                    someAlive = true;
                    break;
                }
            }

            if (someAlive)
                timeWasChanget = nTime.GameThisFrame;
            else
            if (nTime.GameThisFrame - timeWasChanget > 30000)
            {
                if (curState == State.Active)
                {
                    SetState(State.ActiveNoSound);
                }
                else if (curState == State.ActiveNoSound)
                {
                    SetState(State.NotActive);
                }
            }
        }
    }

    void OnEnable()
    {
        car.sound.sirena = this;
        CheckState();
    }

    void OnDisable()
    {
        if (car.sound.sirena)
            car.sound.sirena = null;
    }

    internal void PlayerPressHorn(bool isHornPressed)
    {
        if (!isHornPressed)
            return;

        int i = (int)curState + 1;
        if (i >= (int)State.Count)
            i = (int)State.NotActive;
        curState = (State)i;
        timeWasChanget = nTime.GameThisFrame;
        CheckState();
    }

    internal void DisableSirena()
    {
        SetState(State.NotActive);
    }

    internal void SetState(State state)
    {
        if (state == curState)
            return;

        curState = state;
        CheckState();
    }

    void CheckState()
    {
        // Sound runs only in Active, while the animation runs in both active states and is stopped
        // when off.
        sound.enabled = (curState == State.Active);
        if (sound.enabled && !sound.isPlaying)
            sound.Play();
        anim.enabled = (curState != State.NotActive);
        if (!anim.enabled)
            anim.Stop();

        timeWasChanget = nTime.GameThisFrame;
    }
}
