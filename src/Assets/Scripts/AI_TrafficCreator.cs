/*
 * Queues traffic spawn requests and builds them only in single-player mode, one step per frame,
 * charging the time spent to the Initializer budget. AddTrafficToCreate appends an Item to a
 * static queue and enables the component. Update then works only on the head item: it finds the
 * item's spawn spot once through SpawnHelper and ModifySpawnInfoValues, then hands the item to the
 * builder for its type. Each builder moves the item's flags forward by one stage per call and
 * returns, so a car, its driver and their AI input are made across several frames. An item leaves
 * the queue when it is finished or when its pooled object is gone, and after a build step that
 * leaves the queue empty the component disables itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using Debug = UnityEngine.Debug;

public class AI_TrafficCreator : MonoBehaviour
{
    /// <summary>
    /// Set to the instance whose Awake ran last.
    /// </summary>
    public static AI_TrafficCreator me;
    private bool _isCreatingNow;
    private SpawnHelper _spawnHelper;
    /// <summary>
    /// Static so that IsMaking can query it without an instance; only index 0 is worked on, so
    /// requests are built strictly in the order they were added.
    /// </summary>
    private static List<Item> _trafficsToCreate = new List<Item>();

    /// <summary>
    /// One pending spawn request together with its progress; the flags record which stages are done
    /// so that a builder can resume from there on the next call.
    /// </summary>
    public class Item
    {
        internal TrafficSpawner spawner;

        internal ControlArray.Type TypeToSpawn;
        internal SpawnInfo spawnInfo;
        internal TrafficItem car;

        internal bool isCarSpawned;
        internal bool isHumanSpawned;
        internal TrafficItem human;
        internal Weapone.Type weapon;
        internal PoliceState initialState;

        internal bool isLoadedHumanSkin;
        internal bool isLoadedCarSkin;

        /// <summary>
        /// Set the first time the item gets time; after that it keeps being processed even when
        /// Initializer reports no time left.
        /// </summary>
        internal bool wasStarted;
        /// <summary>
        /// Optional list that receives the GameObject of the finished car or man.
        /// </summary>
        internal List<GameObject> listToAddItem;
    }

    private void Awake()
    {
        me = this;
        _spawnHelper = new SpawnHelper();
        // Starts disabled; AddTrafficToCreate turns Update on once there is work.
        enabled = false;
    }

    private void Update()
    {
        // Outside single mode nothing is built, and the queue and the enabled state stay as they
        // are.
        bool isSingle = NetManager.isSingleMode;
        if (!isSingle)
        {
            return;
        }

        CreateTraffic();
    }

    internal void AddTrafficToCreate(Item traffic)
    {
        if (_trafficsToCreate == null) { return; }
        
        // Each Item carries its own progress state, so the same instance is queued at most once.
        if (_trafficsToCreate.Contains(traffic)) { return; }
        
        _trafficsToCreate.Add(traffic);
        enabled = true;
    }

    private void CreateTraffic()
    {
        if (_trafficsToCreate == null || _trafficsToCreate.Count < 1) { return; }

        Item traffic = _trafficsToCreate[0];
        // A request that has not started waits until Initializer has time; one already begun
        // continues regardless of the budget.
        if (traffic == null || (!traffic.wasStarted && !Initializer.isHaveTime)) return;
        
        traffic.wasStarted = true;

        // The build step is timed in milliseconds and charged both to the profiler counter and to
        // Initializer's budget.
        float timeAiTraffic = nTime.Ms;
        Create(traffic);

        timeAiTraffic = nTime.Ms - timeAiTraffic;

        ProfilerFrame.curFrameTime_AiTraffic += timeAiTraffic;
        Initializer.AddTime(timeAiTraffic);
    }

    private void Create(Item traffic)
    {
        // The spawn spot is looked up only once per item; if no spot is found or the ground check
        // fails, the item stays at the head and is retried on the next frame.
        if (traffic.spawnInfo == null)
        {
            SpawnInfo s = _spawnHelper.GetSpawnInfo(traffic.spawner.MinDist, traffic.spawner.MaxDist, traffic.TypeToSpawn);

            if (s == null) { return; }

            bool created = ModifySpawnInfoValues(ref s);
            if (!created) { return; }
            traffic.spawnInfo = s;
        }

        CreateTrafficByTypeAndPos(traffic);
    }

    private void CreateTrafficByTypeAndPos(Item traffic)
    {
        switch (traffic.TypeToSpawn)
        {
            case ControlArray.Type.Human:
                CreateTrafficHuman(traffic);
                break;
            case ControlArray.Type.Car:
                CreateTrafficCar(traffic);
                break;
            case ControlArray.Type.Policeman:
                CreateTrafficPoliceman(traffic);
                break;
            case ControlArray.Type.PoliceCar:
                CreateTrafficPoliceCar(traffic);
                break;
        }
        
        if (_trafficsToCreate.Count < 1)
            enabled = false;
        
        return;
    }
    
    /// <summary>
    /// Builds a police car with a policeman driver, one stage per call: take a car, align and
    /// upgrade it, take a human, then seat the human, load its skin, start its AI and push the car
    /// forward. When no PoliceSpawner is attached, it finishes after the car stages without a
    /// driver.
    /// </summary>
    private void CreateTrafficPoliceCar(Item traffic)
    {
        #region Car
        
        TrafficItem car = null;
        CarControl carControl = null;
        
        // A plain TrafficSpawner, or no spawner, makes this cast give null, which selects the
        // fallback branch below.
        PoliceSpawner spawner = traffic.spawner as PoliceSpawner;
        if (!spawner)
        {
            #region Без основного спавнера мы создаем машину из списка
            if (!traffic.isCarSpawned)
            {
                traffic.isCarSpawned = true;

                traffic.car = CreateOne(traffic, (c) => c.name == "UAZ"); // <- фильтр

                return;
            }
            else
            {
                // The pooled car was destroyed or disabled since the last call, so the request is
                // dropped.
                if (!traffic.car || !traffic.car.enabled)
                {
                    _trafficsToCreate.Remove(traffic);
                    return;
                }
                else
                {
                    // если уже полицейский создан, то работаем с ним
                    car = traffic.car;
                    carControl = car.control.ToCar();
                    if (!carControl)
                    {
                        _trafficsToCreate.Remove(traffic);
                        return;
                    }

                    // Alignment and upgrade run once, on the call after the car is taken; the
                    // return defers the next stage to the following frame.
                    if (!traffic.isLoadedCarSkin && traffic.spawnInfo != null)
                    {
                        carControl.Align(traffic.spawnInfo.position, traffic.spawnInfo.rotation, 8, true);

                        TrafficSpawner.UpgradeCar(carControl);

                        traffic.isLoadedCarSkin = true;
                        return;
                    }

                    if (traffic.listToAddItem != null)
                    {
                        traffic.listToAddItem.Add(car.gameObject);
                    }
                    _trafficsToCreate.Remove(traffic);
                    return;
                }
            }
            #endregion
        }

        #region Создание машины с главного спавнера
        if (!traffic.isCarSpawned)
        {
            traffic.isCarSpawned = true;

            // The spawner picks the car model from the current star level; an empty name falls
            // back to the UAZ model.
            string carName = spawner.GetPoliceCarNameByStars();
            if (!string.IsNullOrEmpty(carName))
            {
                traffic.car = CreateOne(traffic, (c) => c.name == carName); // <- фильтр
            }
            else
            {
                Debug.LogError("Пустое имя при создании машины");
                
                traffic.car = CreateOne(traffic, (c) => c.name == "UAZ");
            }
            return;
        }
        else
        {
            if (!traffic.car || traffic.car.traffic_spawner != spawner)	// gone, or back in the pool (a race start clears the cars near it) and maybe taken again
            {
                _trafficsToCreate.Remove(traffic);
                return;
            }

            // если уже полицейский создан, то работаем с ним
            car = traffic.car;
            carControl = car.control.ToCar();
            if (!carControl)
            {
                _trafficsToCreate.Remove(traffic);
                return;
            }

            if (!traffic.isLoadedCarSkin && traffic.spawnInfo != null)
            {
                carControl.Align(traffic.spawnInfo.position, traffic.spawnInfo.rotation, 8, true);

                TrafficSpawner.UpgradeCar(carControl);

                traffic.isLoadedCarSkin = true;
                return;
            }
        }
        #endregion

        #endregion
        
        #region policeman
        
        TrafficItem human = null;
        if (!traffic.isHumanSpawned)
        {
            traffic.isHumanSpawned = true;

            // The policeman is drawn from the human pool with no filter; its skin and seat are set
            // on the next call.
            traffic.human = ControlArray.byType(ControlArray.Type.Human).GetOrCreate(null);
            return;
        }
        else
        {
            // работаем с созданным полицейским
            human = traffic.human;

            if (!human)
            {
                _trafficsToCreate.Remove(traffic);
                return;
            }

            if (!car)
            {
                human.enabled = false;
                _trafficsToCreate.Remove(traffic);
                return;
            }

            if (human.control)
            {
                // Seats the human in the car by making the car control its parent.
                human.control.SetParentControl(car.control);
            }

            PlayerControl playerControl = human.control as PlayerControl;

            if (!playerControl)
            {
                _trafficsToCreate.Remove(traffic);
                return;
            }

            // The policeman's skin depends on the car model; the weapon below is then chosen from
            // the stars and that skin.
            string skinOfPoliceman = spawner.GetPolicemanSkinByCarName(traffic.car ? traffic.car.name : null);

            PlayerSaveLoad playerSaveLoad = playerControl.GetComponent<PlayerSaveLoad>();
            if (playerSaveLoad && !traffic.isLoadedHumanSkin)
            {
                // With no configured skins the fixed policeman_simple skin is used; either way the
                // skin is loaded only once per item.
                playerSaveLoad.LoadSkinFromResources(spawner.humanSkins.Length > 0 ? skinOfPoliceman : "policeman_simple");

                traffic.isLoadedHumanSkin = true;
            }

            Weapone.Type gun = spawner.GetWeaponByStarsAndSkin(skinOfPoliceman);

            // The AI input is named from the type and the current time, e.g. "Ai traffic PoliceCar
            // t 12345".
            InputControl inputControl = InputControl.Create("Ai traffic " + traffic.TypeToSpawn + " t " + (int)nTime.Ms, InputControl.Type.Ai, human.control);
            if (inputControl && inputControl.ai)
            {
                inputControl.ai.InitAiPoliceTraffic(gun);
                inputControl.ai.InitAiCarTraffic();
            }
            if (!inputControl)
            {
                UnityEngine.Debug.Log("Не создал input для полицейского");
            }

            // Gives the car a starting speed of 10 along its own forward axis; e.g. a car facing
            // +X gets velocity (10, 0, 0).
            carControl.body.velocity = carControl.body.rotation * new Vector3(0, 0, 10);

            _trafficsToCreate.Remove(traffic);

            return;
        }
        
        #endregion
    }

    /// <summary>
    /// Builds a civilian car in two calls: the first takes, upgrades and aligns a car, and the
    /// second adds an AI driver. The item is removed before the driver is made, so any early return
    /// after that point ends the request.
    /// </summary>
    private void CreateTrafficCar(Item traffic)
    {
        if (!traffic.isCarSpawned)
        {
            traffic.isCarSpawned = true;

            TrafficItem tItem = CreateCar(traffic, null, true);
            traffic.car = tItem;
            
            return;
        }
        else
        {
            // A driver already assigned ends the request.
            if (traffic.human)
            {
                _trafficsToCreate.Remove(traffic);
                return;
            }

            _trafficsToCreate.Remove(traffic);

            TrafficItem human = CreateOneByType(ControlArray.Type.Human, null);

            if (!human) { return; }
            // Between frames the car may have been pooled and taken by another spawner; then no
            // driver is seated in it.
            if (!traffic.car || traffic.car.traffic_spawner != traffic.spawner) { return; }

            traffic.human = human;

            human.control.SetParentControl(traffic.car.control);

            InputControl inputControl = InputControl.Create("Ai traffic " + traffic.TypeToSpawn + " t " + (int)nTime.Ms, InputControl.Type.Ai, human.control);

            if (traffic.listToAddItem != null)
            {
                traffic.listToAddItem.Add(traffic.car.gameObject);
            }

            inputControl.ai.InitAiCarTraffic();

            return;
        }
    }

    /// <summary>
    /// Builds a policeman in two calls: the first takes a human, and the second finds a
    /// PoliceSpawner (the item's own, else a matching child spawner), loads a skin, starts police
    /// and human AI, applies the requested state and places the man.
    /// </summary>
    private void CreateTrafficPoliceman(Item traffic)
    {
        if (!traffic.isHumanSpawned)
        {
            traffic.isHumanSpawned = true;

            traffic.human = CreateOne(traffic);
            return;
        }
        else
        {
            var human = traffic.human;

            PoliceSpawner spawner = traffic.spawner as PoliceSpawner;

            if (!human)
            {
                _trafficsToCreate.Remove(traffic);
                return;
            }

            PlayerControl playerControl = human.control as PlayerControl;

            if (!playerControl)
            {
                _trafficsToCreate.Remove(traffic);
                return;
            }

            if (!spawner)
            {
                spawner = GetSpawnerByTypeInChildren(ControlArray.Type.Policeman) as PoliceSpawner;
            }
            if (!spawner)
            {
                _trafficsToCreate.Remove(traffic);
                return;
            }

            PlayerSaveLoad playerSaveLoad = playerControl.GetComponent<PlayerSaveLoad>();
            if (playerSaveLoad&&spawner.humanSkins!=null)
            {
                playerSaveLoad.LoadSkinFromResources(spawner.humanSkins.Length > 0 ? spawner.humanSkins[0] : "policeman_simple");
            }

            // Unknow means no weapon was requested, so the spawner's first weapon is used.
            Weapone.Type gun = traffic.weapon == Weapone.Type.Unknow ? spawner.GetWeaponByIndex(0) : traffic.weapon;

            InputControl inputControl = InputControl.Create("Ai traffic " + traffic.TypeToSpawn + " t " + (int)nTime.Ms+" "+human.name, InputControl.Type.Ai, playerControl);
            if (!inputControl)
            {
                UnityEngine.Debug.Log("Не создал input для полицейского");
            }
            if (!inputControl || !inputControl.ai)
            {
                _trafficsToCreate.Remove(traffic);
                return;
            }

            var ai = inputControl.ai.InitAiPoliceTraffic(gun);
            inputControl.ai.InitAiHumanTraffic();

            // Patrol is left as set by the init calls; any other state needs the traffic vars
            // refreshed before it is forced.
            if (traffic.initialState != PoliceState.Patrol && ai)
            {
                ai.UpdateTrafficVars();
                ai.CurrentState = traffic.initialState;
            }

            if (traffic.spawnInfo != null)
            {
                // lastBack turns the man 180 degrees about Y; e.g. a spot facing +Z makes him face
                // -Z.
                playerControl.SetPosAndRot(traffic.spawnInfo.position, traffic.spawnInfo.rotation * (traffic.spawnInfo.lastBack ? Quaternion.Euler(0, 180, 0) : Quaternion.identity));
            }

            if (traffic.listToAddItem != null)
            {
                traffic.listToAddItem.Add(traffic.human?.gameObject);
            }
            _trafficsToCreate.Remove(traffic);

            return;
        }
    }

    /// <summary>
    /// Moves the spot by the global-to-local offset and casts down from 1 unit above it for 4
    /// units, so ground from 1 above to 3 below is found. It then snaps the spot onto the hit point
    /// and tilts its rotation to the ground normal. On false the spot is already offset, and the
    /// caller discards it.
    /// </summary>
    private bool ModifySpawnInfoValues(ref SpawnInfo spawnInfo)
    {
        spawnInfo.position += OffsetManager.globalToLocalAdd;

        RaycastHit hit = new RaycastHit();
        bool result = hPhysics.RaycastNoTriggers(new Ray(spawnInfo.position + Vector3.up, Vector3.down), ref hit, 4);
        if (!result) { return false; }

        if (!GetRotByNormal(hit.normal, ref spawnInfo.rotation)) { return false; }

        spawnInfo.position = hit.point;

        return true;
    }

    /// <summary>
    /// Finishes in one call: takes a random-looking human, attaches AI input, places it and removes
    /// the item even when no human was obtained. The isHumanSpawned branch only clears a request
    /// that was already handled.
    /// </summary>
    private TrafficItem CreateTrafficHuman(Item traffic)
    {
        if (traffic.isHumanSpawned)
        {
            _trafficsToCreate.Remove(traffic);
            return traffic.human;
        }

        traffic.isHumanSpawned = true;

        TrafficItem tItem = CreateOne(traffic, IgnoreLikePlayer);
        traffic.human = tItem;

        if (tItem)
        {
            InputControl inputControl = InputControl.Create("Ai traffic " + traffic.TypeToSpawn + " t " + (int)nTime.Ms + " " + tItem.name, InputControl.Type.Ai, tItem.control);
            if (inputControl && inputControl.ai)
            {
                inputControl.ai.InitAiHumanTraffic();
            }
            if (traffic.spawnInfo != null)
            {
                tItem.control.SetPosAndRot(traffic.spawnInfo.position, traffic.spawnInfo.rotation * (traffic.spawnInfo.lastBack ? Quaternion.Euler(0, 180, 0) : Quaternion.identity));
            }
            if (traffic.listToAddItem != null)
            {
                traffic.listToAddItem.Add(tItem.gameObject);
            }
        }

        _trafficsToCreate.Remove(traffic);

        return tItem;
    }

    /// <summary>
    /// Takes a car (by model name when one is given), optionally upgrades it, seats the optional
    /// human and aligns the car to traffic.spawnInfo, which must be set when a car control is
    /// found. If no car is obtained, the given human's control is disabled.
    /// </summary>
    private TrafficItem CreateCar(Item traffic, string carName = null, bool needUpgrade = false, TrafficItem human = null)
    {
        PlayerControl playerControl = null;
        if (human)
            playerControl = human.control as PlayerControl;

        TrafficItem tItem;
        if (!string.IsNullOrEmpty(carName))
        {
            tItem = CreateOne(traffic, (c) => c.name == carName);
        }
        else
        {
            tItem = CreateOne(traffic);
        }

        if (needUpgrade && tItem)
        {
            TrafficSpawner.UpgradeCar(tItem.control as CarControl);
        }

        if (tItem)
        {
            playerControl?.SetParentControl(tItem.control);

            CarControl carControl = tItem.control?.ToCar();
            if (carControl)
            {
                carControl.Align(traffic.spawnInfo.position, traffic.spawnInfo.rotation, 8, true);
            }
        }
        else if (playerControl)
        {
            playerControl.enabled = false;
        }

        return tItem;
    }

    private bool IgnoreLikePlayer(Control cur)
    {
        return cur.name == "Male";
    }

    /// <summary>
    /// Tags the item with the request's spawner and raises that spawner's count; nothing is counted
    /// when no item is obtained or no spawner is set.
    /// </summary>
    internal TrafficItem CreateOne(Item traffic, Func<Control, bool> filter = null, SpawnHuman spawnHuman = null)
    {
        if (traffic == null) return null;

        TrafficItem trafficItem = CreateOneByType(traffic.TypeToSpawn, filter, spawnHuman);
        if (trafficItem && traffic.spawner)
        {
            trafficItem.traffic_spawner = traffic.spawner;

            traffic.spawner.count++;
        }

        return trafficItem;
    }

    /// <summary>
    /// Human and Policeman requests draw from the human pool, and Car and PoliceCar requests from
    /// the car pool. The Human case uses spawnHuman and ignores filter, and any other type gives
    /// null.
    /// </summary>
    private TrafficItem CreateOneByType(ControlArray.Type type, Func<Control, bool> filter = null, SpawnHuman spawnHuman = null)
    {
        TrafficItem tItem = null;

        switch (type)
        {
            case ControlArray.Type.Human:
                tItem = ControlArray.byType(ControlArray.Type.Human).GetRandomViewHuman(spawnHuman);
                break;
            case ControlArray.Type.Policeman:
                tItem = ControlArray.byType(ControlArray.Type.Human).GetOrCreate(filter);
                break;
            case ControlArray.Type.Car:
                tItem = ControlArray.byType(ControlArray.Type.Car).GetOrCreate(filter);
                break;
            case ControlArray.Type.PoliceCar:
                tItem = ControlArray.byType(ControlArray.Type.Car).GetOrCreate(filter, true);
                break;
        }

        return tItem;
    }

    /// <summary>
    /// Keeps the spawn heading but tilts it onto the ground. Forward is flattened to XZ and
    /// normalized, right is normal × forward, and the rotation is built from right, normal and
    /// forward. E.g. heading +Z on flat ground with normal (0,1,0) gives right (1,0,0) and the
    /// identity rotation.
    /// </summary>
    private bool GetRotByNormal(Vector3 normal, ref Quaternion createRot)
    {

        Vector3 fwd = nHelp.Mul(createRot * Vector3.forward, new Vector3(1, 0, 1));

        // A heading pointing straight up or down has no horizontal part, so no rotation can be
        // made and the method reports failure.
        if (Mathf.Abs(fwd.x) + Mathf.Abs(fwd.z) > Mathf.Epsilon)
        {
            fwd = fwd.normalized;
            normal = normal.normalized;

            Vector3 right = Vector3.Cross(normal, fwd);

            createRot = nQuat.FromAxes(right, normal, fwd).normalized;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Searches this object and its children and returns the first spawner of the given type, or
    /// null.
    /// </summary>
    public TrafficSpawner GetSpawnerByTypeInChildren(ControlArray.Type type)
    {
        var needSpawner = GetComponentsInChildren<TrafficSpawner>();
        foreach (var spawner in needSpawner)
        {
            if (spawner.type == type)
            {
                return spawner;
            }
        }
        return null;
    }

    // A car or man taken from the pool for an item still in the queue: not placed yet, it stands where it was pooled.
    internal static bool IsMaking(TrafficItem item)
    {
        return _trafficsToCreate.Exists(t => t.car == item || t.human == item);
    }

    /// <summary>
    /// The count includes the head item that is currently being built.
    /// </summary>
    public int GetCountInQueueByType(ControlArray.Type type)
    {
        int count = 0;

        for (int i = 0; i < _trafficsToCreate.Count; i++)
        {
            if (_trafficsToCreate[i].TypeToSpawn == type)
            {
                count++;
            }
        }
        return count;
    }
}
