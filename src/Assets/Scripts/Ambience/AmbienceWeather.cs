/*
 * Client-side scheduler for ambient sounds. Start gathers AmbienceItem components from the loaded
 * "Sound" scene and deactivates them. Every updateSoundsSec, each inactive item is started if it
 * passes four tests: it is within its PlayRadius of the camera, it matches the static weather
 * flags that Weather writes, it has a clip, and its timing allows it. All timing is in
 * milliseconds of nTime.GameThisFrame. There is a global gap between any two starts, plus a
 * per-frequency gap and the clip length since that item last played. Each start rerolls these
 * gaps.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using WebSocketSharp;

public class AmbienceWeather : MonoBehaviour
{
    public List<AmbienceItem> ambienceSounds = new List<AmbienceItem>();
    /// <summary>
    /// Milliseconds, although updateSoundsSec is in seconds; after each play it is rerolled to
    /// somewhere between 5000 and 15000.
    /// </summary>
    public float minTimeBetweenSounds = 2000f;
    public float updateSoundsSec = 0.5f;
    private float _timeBetweenPlayTrain;
    /// <summary>
    /// Gaps per frequency class in ms, shared by every item of that class. They stay zero until a
    /// sound of that class first plays, so the first play waits only the clip length.
    /// </summary>
    private float _smallTimeBetween;
    private float _mediumTimeBetween;
    private float _largeTimeBetween;
    private float _lastTimePlaySound = 0;
    private float _lastTimeUpdateSounds = 0f;
    private bool keepPlaying = true;

    /// <summary>
    /// Written by Weather.UpWheters and read by IsMatchTheWeather; more than one may be true at
    /// once.
    /// </summary>
    internal static bool isNight;
    internal static bool isRain;
    internal static bool isDay;

    private void Start()
    {
        if (NetManager.isServer)
        {
            gameObject.SetActive(false);
        }

        Scene scene = SceneManager.GetSceneByName("Sound");

        // GetSceneByName returns an invalid Scene with no name when no loaded scene has that name,
        // so an empty name means not found.
        if (scene.name.IsNullOrEmpty())
        {
            Debug.LogError("Не получилось найти сцену со звуками");
            return;
        }

        GameObject[] rootGameObjects = scene.GetRootGameObjects();

        if (rootGameObjects == null)
        {
            return;
        }
        
        foreach (var obj in rootGameObjects)
        {
            // A childless root is itself a candidate sound. Otherwise only its direct children are
            // checked, not the root itself or deeper descendants.
            if (obj.transform.childCount < 1)
            {
                AmbienceItem source = obj.GetComponent<AmbienceItem>();

                if (!source)
                {
                    continue;
                }

                ambienceSounds.Add(source);

                obj.gameObject.SetActive(false);

                continue;
            }

            for (int i = 0; i < obj.transform.childCount; i++)
            {
                Transform child = obj.transform.GetChild(i);

                AmbienceItem source = child.GetComponent<AmbienceItem>();

                if(!source)
                {
                    continue;
                }

                ambienceSounds.Add(source);

                child.gameObject.SetActive(false);
            }
        }
    }


    private void Update()
    {
        if (NetManager.isServer)
        {
            gameObject.SetActive(false);
            return;
        }

        HandleAmbienceSounds();
    }

    private void HandleAmbienceSounds()
    {
        _lastTimeUpdateSounds += Time.deltaTime;
        // Throttles the scan; the timer resets only once the interval has passed.
        if (_lastTimeUpdateSounds < updateSoundsSec)
        {
            return;
        }

        _lastTimeUpdateSounds = 0f;

        foreach (var item in ambienceSounds)
        {
            // Active items are skipped, since they are still playing or have not yet switched
            // themselves off.
            if (!item.source || item.isActiveGO || !CanPlaySound(item))
            {
                continue;
            }

            // The GameObject is activated before Play because a disabled AudioSource does not
            // play.
            item.SetActive(true);

            AudioSource source = item.source;
            if (!source)
            {
                continue;
            }

            // Timestamps are recorded before Play, so the next scan measures gaps from this start.
            SetFrequencyBetweenSounds(item);

            source.Play();

        }
    }

    private bool CanPlaySound(AmbienceItem item)
    {
        //все проверки соответствия звуков

        Vector3 pos = item.startPosition;

        if (hCamera.GetMinDist(ref pos) > item.PlayRadius)
        {
            return false;
        }

        if (!IsMatchTheWeather(item.weatherType))
        {
            return false;
        }

        if (!item.source.clip)
        {
            return false;
        }

        if (!IsReadyTimeToPlay(item))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Builds a mask of the current state, with bit 2 for night, 4 for rain and 8 for day. The item
    /// matches if any of its flag bits overlaps that mask. Example: an item value of 6 on a dry day
    /// gives a mask of 8, and 8 &amp; 6 = 0, so it does not match. At night in rain the mask is 6,
    /// so it matches.
    /// </summary>
    public static bool IsMatchTheWeather(WeatherType item)
    {
        if (item == WeatherType.Everything)
        {
            return true;
        }
        int weatherType = 0;

        if (isNight)
        {
            weatherType += 2;
        }
        if (isRain)
        {
            weatherType += 4;
        }

        if (isDay)
        {
            weatherType += 8;
        }

        if ((weatherType & (int) item) != 0)
        {
            return true;
        }

        return false;
    }

    private bool IsReadyTimeToPlay(AmbienceItem item)
    {
        FrequencyType frequency = item.frequency;
        float timeBetweenWaves;
        switch (frequency)
        {
            case FrequencyType.Often:
                timeBetweenWaves = _smallTimeBetween;
                break;
            case FrequencyType.Sometimes:
                timeBetweenWaves = _mediumTimeBetween;
                break;
            case FrequencyType.Rarely:
                timeBetweenWaves = _largeTimeBetween;
                break;
            case FrequencyType.None:
                // None never plays. The default branch does the same after logging.
                timeBetweenWaves = -1;
                break;
            case FrequencyType.Always:
                // Always adds no extra gap, so only the clip length and the global gap hold it
                // back.
                timeBetweenWaves = 0;
                break;
            default:
                Debug.LogError("Передан неправильный тип частоты звука");
                timeBetweenWaves = -1;
                break;
        }

        if (timeBetweenWaves < 0)
        {
            return false;
        }

        // Example: an Often gap of 25000 plus a 3 s clip means 28000 ms must pass since this
        // item's last start.
        timeBetweenWaves += item.source.clip.length * 1000f;

        float time = nTime.GameThisFrame;

        // Global spacing across all items, so two ambient sounds never start closer together than
        // this.
        if (time - _lastTimePlaySound < minTimeBetweenSounds)
        {
            return false;
        }

        if (time - item.lastTimePlayed < timeBetweenWaves)
        {
            return false;
        }

        return true;
    }

    private void SetFrequencyBetweenSounds(AmbienceItem item)
    {
        float time = nTime.GameThisFrame;
        
        item.lastTimePlayed = time;
        _lastTimePlaySound = time;

        // The global gap is rerolled from mRandom.Range(5f, 15f) and scaled to milliseconds.
        minTimeBetweenSounds = mRandom.Range(5f, 15f) * 1000f;

        switch (item.frequency)
        {
            case FrequencyType.Often:
                // The integer Random.Range excludes its maximum, giving 20000–29999 ms. Only the
                // class of the sound just played is rerolled; Always and None keep their fixed
                // values.
                _smallTimeBetween = Random.Range(20000, 30000);
                break;
            case FrequencyType.Sometimes:
                _mediumTimeBetween = Random.Range(35000, 45000);
                break;
            case FrequencyType.Rarely:
                _largeTimeBetween = Random.Range(50000, 70000);
                break;
        }
    }
}
