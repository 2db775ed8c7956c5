/*
 * Spawns police, on foot or in cars depending on type, by queuing items in AI_TrafficCreator on a
 * timer whose interval comes from SpawnFrequencyCurve, and picks car names, policeman skins and
 * weapons from the PoliceManager star level. Update runs only in single mode, checks the per-type
 * and total police caps, counts queued items as already present, and only then advances the timer.
 * Start must run before the name helpers, since they read the arrays it fills.
 */
using UnityEngine;
using WebSocketSharp;

public class PoliceSpawner : TrafficSpawner
{
    #region properties
    internal string[] carNames;
    internal string[] humanSkins;
    public float CurSpawnTime
    {
        get;
        private set;
    }
    /// <summary>
    /// The default curve maps 0 to 120 seconds onto intervals of 0 to 15 seconds.
    /// </summary>
    public AnimationCurve SpawnFrequencyCurve = AnimationCurve.Linear(0f, 0f, 120f, 15f);
    private float _lastValueTimeCurve;
    int _lastIndexCarSpawned;
    int _lastPoliceCarTrafficIndex;

    internal string[] carTrafficSkins;
    internal string[] humanTrafficSkins;

    private int MaxPolicemenToSpawn
    {
        get
        {
            return Mathf.RoundToInt(PoliceManager.me.Stars);
        }
    }
    private int MaxPoliceCarsToSpawn
    {
        get
        {
            return PoliceManager.me.Stars;
        }
    }
    #endregion

    #region Unity methods
    protected override void Start()
    {
        base.Start();
        carNames = PoliceManager.me.PoliceCarSkins;
        humanSkins = PoliceManager.me.PolicemanSkins;
        // Assumes at least two police car skins and one policeman skin; the first two car names
        // also serve as traffic cars at zero stars.
        carTrafficSkins = new string[] { carNames[0], carNames[1] };
        humanTrafficSkins = new string[] { humanSkins[0] };
        SpawnTime = SpawnFrequencyCurve.Evaluate(0f);
        _lastIndexCarSpawned = 0;
        if (SpawnFrequencyCurve.keys.Length != 0)
        {
            // The time of the last key becomes the period that UpUpdateTime wraps by.
            _lastValueTimeCurve = SpawnFrequencyCurve.keys[SpawnFrequencyCurve.keys.Length - 1].time;
        }
    }

    /// <summary>
    /// A non-negative MaxCount overrides; otherwise the cap equals the star count but never drops
    /// below 1, so 0 stars still allow one unit and 3 stars allow three.
    /// </summary>
    public override int useMaxCount
    {
        get
        {
            if (MaxCount >= 0)
                return MaxCount;
            if (type == ControlArray.Type.Policeman)
                return Mathf.Clamp(MaxPolicemenToSpawn, 1, MaxPolicemenToSpawn);
            if (type == ControlArray.Type.PoliceCar)
                return Mathf.Clamp(MaxPoliceCarsToSpawn, 1, MaxPoliceCarsToSpawn);
            return 0;
        }
    }

    /// <summary>
    /// Total cap over both kinds: without MaxCount it is twice the star count with a floor of 1, so
    /// 3 stars allow 6.
    /// </summary>
    private int MaxCountPolices()
    {
        if (MaxCount >= 0)
            return MaxCount + Mathf.Clamp(PoliceManager.me.Stars, 1, PoliceManager.me.Stars);
        return Mathf.Clamp(PoliceManager.me.Stars, 1, PoliceManager.me.Stars) * 2;
    }
    internal override void Update()
    {
        if (!NetManager.isSingleMode)
            return;
        Transform tr = transform.parent;
        if (((tr && !tr.gameObject.activeSelf) || !gameObject.activeSelf || !enabled)) return;
        if (!CanSpawnPolice())
            return;
        // Returning here also pauses CurSpawnTime, so the timer resumes where it stopped once a
        // slot frees.
        if (PoliceManager.me.GetCountPolices() >= MaxCountPolices())
            return;
        if (CurSpawnTime < SpawnTime)
        {
            CurSpawnTime += Time.deltaTime;
            return;
        }
        CurSpawnTime = 0;
        //  create police logic
        UpCreate();
    }
    #endregion

    protected override void UpCreate()
    {
        AI_TrafficCreator.Item item = new AI_TrafficCreator.Item()
        {
            TypeToSpawn = type,
            spawner = this,
        };
        AI_TrafficCreator.me.AddTrafficToCreate(item);

        UpUpdateTime();
        lastBack = !lastBack;
    }

    internal override void UpUpdateTime()
    {
        // With the default curve, Time.time 150 wraps to 30 and gives an interval of 3.75 seconds.
        SpawnTime = SpawnFrequencyCurve.Evaluate(Time.time % _lastValueTimeCurve);
    }

    private bool CanSpawnPolice()
    {
        // Queued items are counted so repeated frames cannot queue past the cap before creation
        // happens.
        int making = AI_TrafficCreator.me.GetCountInQueueByType(type);
        if (type == ControlArray.Type.Policeman)
            return PoliceManager.me.GetCountPolicemen() + making < useMaxCount;
        if (type == ControlArray.Type.PoliceCar)
            return PoliceManager.me.GetCountPolicesWithCar() + making < useMaxCount;
        return false;
    }

    public Weapone.Type GetWeaponByIndex(int index)
    {
        switch (index)
        {
            case 0:
                return Weapone.Type.Player_Pistol;
            case 1:
                return Weapone.Type.Player_Uzi;
            case 2:
                return Weapone.Type.Player_Ak47;
            case 3:
                return Weapone.Type.Player_Famas;
            default:
                return Weapone.Type.Player_Pistol;
        }
    }

    internal string GetPoliceCarNameByStars()
    {
        int stars = PoliceManager.me.Stars;
        int citizenAgr = -1;

        // 1 to 3 stars cycle over the first two car names, more stars over all of them.
        if (stars > 0)
        {
            //  вычисляем диапазон для полицеских машин
            citizenAgr = 1;
            if (stars > 3)
                citizenAgr = carNames.Length - 1;

        }
        else
        if (stars == 0)
        {
            //  гражданские машины
            citizenAgr = carTrafficSkins.Length - 1;
            // Round-robin over carTrafficSkins, with a counter separate from the police one.
            _lastPoliceCarTrafficIndex++;
            if (_lastPoliceCarTrafficIndex > citizenAgr)
                _lastPoliceCarTrafficIndex = 0;
            if (_lastPoliceCarTrafficIndex < 0 || _lastPoliceCarTrafficIndex >= carTrafficSkins.Length)
                _lastPoliceCarTrafficIndex = 0;
            return carTrafficSkins[_lastPoliceCarTrafficIndex];
        }

        // With 2 stars and the counter at 0, the next call returns carNames[1] and the one after
        // wraps to carNames[0]. For negative stars the bound stays -1 and carNames[0] is always
        // returned.
        _lastIndexCarSpawned++;
        if (_lastIndexCarSpawned > citizenAgr)
            _lastIndexCarSpawned = 0;
        if (_lastIndexCarSpawned < 0 || _lastIndexCarSpawned >= carNames.Length)
            _lastIndexCarSpawned = 0;

        return carNames[_lastIndexCarSpawned];
    }

    /// <summary>
    /// carName is expected to be in carNames; the policeman skin at the same index is returned.
    /// </summary>
    internal string GetPolicemanSkinByCarName(string carName)
    {
        if (string.IsNullOrEmpty(carName)) return null;

        int indexCarName = System.Array.IndexOf(carNames, carName);
        return humanSkins[indexCarName];
    }

    internal Weapone.Type GetWeaponByStarsAndSkin(string policeSkinName)
    {
        if (policeSkinName.IsNullOrEmpty()) return Weapone.Type.Unknow;

        int index = 0;  //  pistol
        int starsCount = PoliceManager.me.Stars;

        // index is still 0 here, so this returns Unknow only when humanSkins is empty.
        if (index < 0 || index >= humanSkins.Length)
            return Weapone.Type.Unknow;
        // 2 stars give an Uzi when mRandom.Range01() exceeds 0.9, 3 stars always give one, and 4
        // stars give an AK-47 only to the last skin in humanSkins; every other case keeps the
        // pistol.
        if (starsCount == 2)
        {
            if (mRandom.Range01() > 0.9f)
                index = 1;
        }
        else
        if (starsCount == 3)
            index = 1;
        else
            if (policeSkinName == humanSkins[humanSkins.Length - 1] && PoliceManager.me.Stars == 4)
            index = 2;
        return GetWeaponByIndex(index);
    }
}
