/*
 * Ambient sound emitter that turns itself off. Every half second, while it has an AudioSource, it
 * deactivates its GameObject in three cases: the clip is looping and its start position lies
 * farther than PlayRadius from the camera (by hCamera.GetMinDist), the weather no longer matches
 * its flags, or the clip has stopped playing. A deactivated GameObject gets no Update calls, so it
 * stays off until AmbienceWeather reactivates it, plays it and sets lastTimePlayed.
 */
using System;
using UnityEngine;

public class AmbienceItem : MonoBehaviour
{
    [EnumFlags]
    [SerializeField] public WeatherType weatherType;
    [SerializeField] public AudioSource source;
    [NonSerialized] public bool isActiveGO;
    [NonSerialized] public Vector3 startPosition;
    public float PlayRadius = 450f;
    float _lastTimeUpdate = 0;
    public float lastTimePlayed;
    public FrequencyType frequency;

    private void Awake()
    {
        AudioSource source = GetComponent<AudioSource>();
        // Distance checks here and in AmbienceWeather use this spawn-time position, not the
        // current transform.
        startPosition = transform.position;
        
        if (!source)
        {
            return;
        }

        this.source = source;
    }

    private void Update()
    {
        if (!source)
        {
            return;
        }

        _lastTimeUpdate += Time.deltaTime;
        // Accumulated deltaTime throttles the checks to about two per second.
        if (_lastTimeUpdate < 0.5f)
        {
            return;
        }

        _lastTimeUpdate = 0;

        CheckLoopDistance();

        if (!AmbienceWeather.IsMatchTheWeather(weatherType))
        {
            SetActive(false);
        }

        if (source.isPlaying)
        {
            return;
        }

        SetActive(false);
    }

    private void CheckLoopDistance()
    {
        if (!this.source.loop)
        {
            return;
        }

        Vector3 pos = startPosition;

        if (hCamera.GetMinDist(ref pos) > PlayRadius)
            SetActive(false);
    }

    public void SetActive(bool enable)
    {
        isActiveGO = enable;
        gameObject.SetActive(enable);
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(transform.position, PlayRadius);
    }
}
