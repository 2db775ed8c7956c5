/*
 * Plays SoundSource on clients at random intervals between minMaxTime.x and minMaxTime.y, in the
 * units of nTime.GameThisFrame, and only while GameObjectSound is active. When PlayNight is off,
 * the static issNight flag deactivates GameObjectSound at night and reactivates it by day; with
 * PlayNight on, its state is left alone. On the server the component disables itself in Awake and
 * again in Update.
 */
using System;
using UnityEngine;

public class TimeSound : MonoBehaviour
{

    float TimeBetweenPlay;
    float lastTimePlay = 0;
    public Vector2 minMaxTime;

    public AudioSource SoundSource;
    public GameObject GameObjectSound;


    internal static bool issNight;


    public bool PlayNight;


    void Awake()
    {
        TimeBetweenPlay = UnityEngine.Random.Range(minMaxTime.x, minMaxTime.y);

        lastTimePlay = nTime.GameThisFrame;
        if (NetManager.isServer) this.enabled = false;

    }

    void Update()
    {
        if (NetManager.isServer)
        {
            this.enabled = false;
            return;
        }

        if( (GameObjectSound.activeSelf) &&   ((nTime.GameThisFrame - lastTimePlay) > TimeBetweenPlay))
        {
            SoundSource.Play();
            lastTimePlay = nTime.GameThisFrame;
            // A new interval is drawn after each play, so the gaps vary.
            TimeBetweenPlay = UnityEngine.Random.Range(minMaxTime.x, minMaxTime.y);
        }

        if (issNight && !PlayNight)
        {
            GameObjectSound.SetActive(false);
        }

        if (!issNight && !PlayNight)
        {
            GameObjectSound.SetActive(true);
        }

    }
}
