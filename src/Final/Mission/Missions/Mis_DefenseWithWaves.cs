/*
 * A wave-based defence mission that clones bots at random spawn points. Spawn or BotDead arm a
 * pending spawn with a start time and a pause. Update waits out the pause, then creates one bot or
 * a random batch within the wave's CountCreate. When a wave's kills reach CountCreate, BotDead
 * moves to the next wave with a popup and an extra delay, and it sends WinEvent once the last wave
 * is cleared with every created bot dead. After Fail, BotDead arms no more spawns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class Mis_DefenseWithWaves : MissionBase
{
    [Serializable]
    public class Wave
    {
        public int CountCreate;

        /// <summary>
        /// Bounds of a batch, both inclusive, because the upper bound gets +1 in the integer
        /// Random.Range.
        /// </summary>
        [Header("After how much create - change wave")] public int MinCreateForOneTime = 1;
        [Header("After how much create - change wave")] public int MaxCreateForOneTime;

        [Range(0, 100)] public int ChanceCreateNotOneTargetInOneTime;

        /// <summary>
        /// Runtime counters kept on the serialized wave objects.
        /// </summary>
        public int Killed;
        public int Created;
        /// <summary>
        /// An optional template for this wave. When it is empty, the mission's Target is cloned.
        /// </summary>
        public GameObject Target;
    }

    public List<GameObject> SpawnPoints;
    public GameObject Target;
    public List<Wave> Waves;
    [Tooltip("IN SEC")] public float DelayBetweenWaves;
    [Header("Pause between bot disappearance and bot appearance")]
    public float DelayBetweenSpawnFrom = 1f;
    public float DelayBetweenSpawnTo = 2f;
    public string MessageBetweenWaves;
    public string WinEvent;

    public int Created;
    public int Killed;

    private Wave _currentWave;
    private bool _missianFailed;
    private Coroutine _curSpawnCouruntine;

    float _timeRequredToSpawn = 0;
    float _pauseBetweenSpawn = 0;
    bool _needSpawn;
    GameObject _currentTarget;

    protected override void Awake()
    {
        // Starts on the first wave, and an empty Waves list throws here.
        _currentWave = Waves.First();
        Created = 0;
        Killed = 0;
        _missianFailed = false;
        base.Awake();
    }

    /// <summary>
    ///Not static!
    /// </summary>
    public void Spawn()
    {
        _needSpawn = true;
        // Update compares this time in milliseconds against a pause given in seconds.
        _timeRequredToSpawn = nTime.Game;
        _pauseBetweenSpawn = 0f;
    }
    /// <summary>
    /// Убийства ботов осуществляются в разном месте и отличаются по смыслу. Нужна единая точка 
    /// отсчета для принятия решения.
    /// </summary>
    public void BotDead()
    {
        // Counters still rise after Fail.
        _currentWave.Killed ++;
        Killed++;

        if (_missianFailed)
            return;

        // Each kill sets a new random pause in seconds, such as 1.4 within the default range of 1
        // to 2.
        _pauseBetweenSpawn = Random.Range(DelayBetweenSpawnFrom, DelayBetweenSpawnTo);

        if (_currentWave.Killed >= _currentWave.CountCreate)
        {
            // On the last wave no further spawn is armed. The win fires only when every bot
            // created in all waves is dead.
            if (_currentWave == Waves.Last())
            {
                if (Killed == Created)
                {
                    GetComponent<PlayMakerFSM>().SendEvent(WinEvent);
                }
                return;
            }

            // Shows the message and the finished wave over the total for 3 seconds, so wave 2 of 5
            // appears as 2\5.
            GameUI.me.ShowPopup(string.Format("#[{2}]\n\r{0}\\{1}", Waves.IndexOf(_currentWave) + 1, Waves.Count, MessageBetweenWaves), t: 3);

            _currentWave = Waves[Waves.IndexOf(_currentWave) + 1];

            // Example: a 1.5 s kill pause plus a DelayBetweenWaves of 10 means the next wave's
            // first spawn waits 11.5 s.
            _pauseBetweenSpawn += DelayBetweenWaves;
            _timeRequredToSpawn = nTime.Game;
        }

        // Restarts the clock only when no spawn is pending. A pending spawn keeps its start time
        // but uses the new pause.
        if (!_needSpawn)
        {
            _needSpawn = true;
            _timeRequredToSpawn = nTime.Game;
        }
    }

    public void Fail()
    {
        _missianFailed = true;
    }

    void Update()
    {
        if (!_needSpawn)
            return;
        // Example: a pause of 1.5 s needs 1500 ms to pass since _timeRequredToSpawn.
        if (nTime.GameThisFrame - _timeRequredToSpawn < _pauseBetweenSpawn * 1000)
            return;
        _needSpawn = false;


        int creates = 1;

        // The chance is compared with an integer roll from 0 to 100 (chance >= roll). 100 always
        // makes a batch, and 0 still makes one when the roll is 0.
        if (_currentWave.ChanceCreateNotOneTargetInOneTime >= Random.Range(0, 101))
        {
            creates = Random.Range(_currentWave.MinCreateForOneTime, _currentWave.MaxCreateForOneTime + 1);
        }

        _currentTarget = _currentWave.Target ? _currentWave.Target : Target;
        // Stops once the wave has created CountCreate bots, so a batch never goes past it.
        for (int i = 0; i < creates && _currentWave.Created < _currentWave.CountCreate; i++)
        {
            var ind = Random.Range(0, SpawnPoints.Count);

            var candidate = Instantiate(_currentTarget, _currentTarget.transform.parent);
            candidate.name = "Target " + Created++;
            _currentWave.Created++;
            candidate.SetActive(true);
            // Each bot draws its own spawn point and is offset i units on x and z from it.
            candidate.transform.position = SpawnPoints[ind].transform.position + new Vector3(i, 0, i);
            candidate.transform.rotation = SpawnPoints[ind].transform.rotation;
        }

        _curSpawnCouruntine = null;
    }
}
