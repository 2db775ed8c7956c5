/*
 * Runs a race mission on the `AI_Trassa` attached to this object. Start resets the static race
 * state, clears cars near the first start pose, creates a loading camera and one racer per start
 * pose (the user on pose 0, AI elsewhere), and blocks their input. Until `time_start_race` is set,
 * Update only pins cars to their poses and waits for loading. It then plays the start sequence,
 * whose callback calls BeginRace to unblock input. After that, each frame ranks racers, updates
 * bounding boxes and destroys the mission once no user racer remains. OnDestroy returns AI racers
 * to traffic and tears down the race UI, tracks and pooled bonus boxes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

class Race : MissionBase
{
    /// <summary>
    /// These statics are shared across the game and reset to zero/false at every Start.
    /// </summary>
    public static bool isFinalLap;
    public static float complite_player_CurLap;
    public static float complite_player;
    public static float time_start_race;
    internal AI_Trassa trassa_select;
    bool need_chit_finish;
    bool isWon;
    InputControl input;
    internal int maxUserLapCount;
    StartPoses startPoses;
    bool have_fire_zone;
    bool wasAllLoaded;
    float createCarstTime;
    GameObject loadCameraGO;
    internal Bonus[] bonuses;
    public List<AI_Trassa> trasses = new List<AI_Trassa>();
    public List<InputControl> racers = new List<InputControl>();
    bool is_start_race = true;

    internal new static Race cur
    {
        get
        {
            return MissionBase.me as Race;
        }
    }

    /// <summary>
    /// Ignores `curCount` and always allows 3.
    /// </summary>
    internal override int GetMaxCarCount(int curCount)
    {
        return 3;
    }

    internal void Start()
    {
        isFinalLap = false;
        time_start_race = complite_player = complite_player_CurLap = 0;
        input = InputControl.firstUser;

        // This must run first, because it sets `trassa_select`, which the StartPoses lookup below
        // reads.
        CloneTrassa();
        startPoses = trassa_select.GetComponent<StartPoses>();
        // Pose 0 is the centre for clearing cars within 50 and the spot for the loading camera.
        StartPoses.Item carIndex0 = startPoses.items[0];

        RemovePlayerCarIfGivedAtuomaticly();

        ControlArray.RemoveCarsNear(carIndex0.pos, 50, false);

        loadCameraGO = CamCurrent.CreateCamForLoad(transform, carIndex0.pos + new Vector3(0, 2, 0), Quaternion.Euler(carIndex0.rot), 0).gameObject;

        CreateCars();

        trassa_select.Init();
        RaceDirection.Init(trassa_select);

        // Null entries are removed with `i--` so the next entry is not skipped. Each remaining
        // racer gets blocked input and an AI race bound to the selected track.
        for (int i = 0; i < racers.Size(); i++)
        {
            if (racers[i] == null)
            {
                racers.RemoveAt(i--);
                continue;
            }

            InputControl input = racers[i];
            input.buts.isInputBlocked = true;
            input.ai.InitAIRace().trassa = trassa_select;
        }

        GameUI.me.race.SetLaps(1, trassa_select.lap_count);

        trassa_select.ShowMeshForMiniMap();

        MusicPlayer.CheckNeedMusic();
        WeatherManager.RandomIfNeed();

        // This is the reference time for the 1500 and 5000 ms thresholds in CheckAllLoaded.
        createCarstTime = nTime.Ms;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (GameUI.me && GameUI.me.race) // (GameUI may go first when all is torn down)
        {
            GameObject.Destroy(GameUI.me.race.gameObject);
            GameUI.me.race = null;
        }

        Debug.Log("EventRace: isWon: " + isWon);
        // AI racers go back to traffic driving and users lose their AI state before the list is
        // cleared.
        for (int i = 0; i < racers.Count; i++)
        {
            DeInitInput(racers[i]);
        }

        for (int i = 0; i < trasses.Count; i++) trasses[i].DestroySelf();

        racers.Clear();
        trasses.Clear();

        if (Nuligine.me) // (as GameUI, the main object that holds the pool may go first)
            CachObj.me.AllByTypeReturnToCach<BonusBox>();

        trassa_select = null;

        MusicPlayer.CheckNeedMusic();
    }

    /// <summary>
    /// Before 1500 ms the cars are only pinned to their poses. Between 1500 and 5000 ms the race
    /// waits for allLoaded, and after 5000 ms it proceeds anyway; for example, at 5001 ms with
    /// ground still loading it starts. `wasAllLoaded` makes the start branch run once.
    /// </summary>
    void CheckAllLoaded()
    {
        if (wasAllLoaded) return;

        float time = nTime.Ms - createCarstTime;

        if (time > 1500)
        {
            if (allLoaded() || time > 5000)
            {
                wasAllLoaded = true;

                loadCameraGO.gameObject.SetActive(false);

                RaceSettings.me.PlayStart(
                    (() => { }),
                    ((control) => { BeginRace(); })
                    );

                FadeUI.me.SetFade(false, 1, 1);

                if (MenuEsc.me)
                {
                    MenuEsc.me.BackToGame();
                }

                AlignCreatedCars(false);
                return;
            }
        }

        AlignCreatedCars(true);
    }

    internal static bool allLoaded()
    {
        bool loaded = true;

        // `!!loaded` is just `loaded`. CamWasMovedFar is called before `isAllLoaded` is read.
        if (GroundLoader.me && !!loaded)
        {
            GroundLoader.me.CamWasMovedFar();
            loaded = GroundLoader.isAllLoaded;
            Debug.Log("UnderCarLoad " + loaded);
        }

        if (loaded && MapProLoader.me)
        {
            loaded = MapProLoader.canControlsLoad();
        }

        // A busy Initializer counts as not loaded, whatever the loaders report.
        if (Initializer.me && Initializer.isBusy)
        {
            loaded = false;
        }

        return loaded;
    }

    /// <summary>
    /// Racer i goes to pose i, up to the shorter of the two lists. With `justSetPos` the car is
    /// teleported each frame; otherwise its forces are reset and it is aligned with 8.
    /// </summary>
    void AlignCreatedCars(bool justSetPos)
    {
        for (int i = 0; i < startPoses.items.Length && i < racers.Count; i++)
        {
            StartPoses.Item newStartPos = startPoses.items[i];

            if (racers[i].currentOrParent as CarControl)
            {
                CarControl cc = racers[i].currentOrParent as CarControl;

                if (justSetPos)
                    cc.SetPosAndRot(newStartPos.pos, Quaternion.Euler(newStartPos.rot));
                else
                {
                    nHelp.ResetForces(cc.body);
                    cc.Align(newStartPos.pos, Quaternion.Euler(newStartPos.rot), 8, true);

                    CarMaterial cm = cc.GetComponent<CarMaterial>();
                    if (cm && input.type == InputControl.Type.Ai)
                    {
                        cm.RandomTextureIfPossible();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pickup bonuses are active only on tracks that have no RaceFireZone.
    /// </summary>
    void CloneTrassa()
    {
        trassa_select = GetComponent<AI_Trassa>();
        trasses.Add(trassa_select);

        have_fire_zone = trassa_select.GetComponentInChildren<RaceFireZone>(true);
        bonuses = GetComponentsInChildren<Bonus>(true);
        foreach (Bonus b in bonuses)
        {
            b.gameObject.SetActive(!have_fire_zone);
        }
    }

    /// <summary>
    /// Pose 0 first tries the user's car. Any pose without one gets an AI pilot plus a car,
    /// preferring engines that pass FilterByEngine and then any car. When no car comes back, the
    /// pilot's TrafficItem is disabled and the pose is skipped, so there can be fewer racers than
    /// poses.
    /// </summary>
    void CreateCars()
    {
        for (int i = 0; i < startPoses.items.Length; i++)
        {
            StartPoses.Item item = startPoses.items[i];
            Control control = null;

            // `in_first_user` is reused below to hold the created AI input.
            InputControl in_first_user = (i == 0) ? InputControl.GetFirstUser() : null;

            if (in_first_user)
            {
                control = GetOrCreateCarForUser(FilterByEngine);
            }

            if (control)
            {
                InitRaceUI(in_first_user);
            }
            else
            {
                TrafficItem itemAiPilot = ControlArray.byType(ControlArray.Type.Human).GetOrCreate(null, false);
                if (!itemAiPilot) continue;

                TrafficItem itemAiCar = ControlArray.byType(ControlArray.Type.Car).GetOrCreate(FilterByEngine, false);
                if (!itemAiCar)
                    itemAiCar = ControlArray.byType(ControlArray.Type.Car).GetOrCreate(null, false);

                if (!itemAiCar || !itemAiCar.control)
                {
                    itemAiPilot.GetComponent<TrafficItem>().enabled = false;
                    continue;
                }

                control = itemAiCar.control;
                itemAiPilot.control.SetParentControl(itemAiCar.control);

                string name = "Input AI. " + control.name;
                in_first_user = InputControl.Create(name, InputControl.Type.Ai, itemAiPilot.control);
            }

            control.SetPosAndRot(item.pos, Quaternion.Euler(item.rot));

            if (in_first_user.isUser())
            {
                Cam.me.ResetRotation(control.body.rotation);
            }

            racers.Add(in_first_user);
        }
    }

    /// <summary>
    /// Detaches the player from a car flagged `wasAddedForRaceAutomaticly`, so
    /// GetOrCreateCarForUser picks a car afresh.
    /// </summary>
    internal static void RemovePlayerCarIfGivedAtuomaticly()
    {
        InputControl firstUser = InputControl.firstUser;
        if (!firstUser) return;

        CarControl cc = firstUser.currentOrParent.ToCar();
        if (cc && cc.wasAddedForRaceAutomaticly)
        {
            firstUser.currentPlayer.SetParentControl(null);
        }
    }

    /// <summary>
    /// Returns the user's current car. A user on foot gets a car from the traffic pool and is
    /// placed in it, and the car is flagged as added automatically. The result is null if there is
    /// no user or no car.
    /// </summary>
    internal static Control GetOrCreateCarForUser(Func<Control, bool> useFilterByEngine = null)
    {
        InputControl in_input = InputControl.GetFirstUser();
        if (in_input)
        {
            if (in_input.currentOrParent.ToCar())
            {
                return in_input.currentOrParent.ToCar();
            }
            else if (in_input.currentOrParent as PlayerControl)
            {
                TrafficItem itemCar = ControlArray.byType(ControlArray.Type.Car).GetOrCreate(useFilterByEngine, false);
                if (!itemCar || !itemCar.control) return null;

                Control control = itemCar.control;
                in_input.currentPlayer.ResetAll();
                in_input.current.SetParentControl(control);

                if (control as CarControl)
                {
                    (control as CarControl).wasAddedForRaceAutomaticly = true;
                }

                return control;
            }
        }

        return null;
    }

    /// <summary>
    /// Only cars with an engine pass: either their engine name is listed in `enginesForRaceNames`
    /// or the `mRandom` roll succeeds.
    /// </summary>
    bool FilterByEngine(Control control)
    {
        CarControl cc = control as CarControl;
        if (
            !cc ||
            !cc.ph_car ||
            !cc.ph_car.engine)
        {
            return false;
        }
        else
        {
            return RaceSettings.me.enginesForRaceNames.Contains(cc.ph_car.engine.name) || mRandom.Range(0, 10) > 9;
        }
    }


    void InitRaceUI(InputControl input)
    {
        RaceUI raceUi = GameUI.me.race = (RaceUI)Instantiate(RaceSettings.me.raceUi);
        raceUi.transform.SetParent(GameUI.me.rectUI);
        raceUi.Init(input);
    }

    /// <summary>
    /// User inputs drop all AI state, and racing AI inputs switch back to car traffic.
    /// </summary>
    void DeInitInput(InputControl input)
    {
        if (input.isUser())
        {
            input.ai.DeInitAll();
        }
        else
        {
            if (input.ai.isAiRacing())
            {
                input.ai.InitAiCarTraffic();
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        // A zero start time means the race has not begun, so only time scale and loading are
        // handled.
        if (time_start_race < Mathf.Epsilon)
        {
            nTime.UpTimeScale();
            CheckAllLoaded();
            return;
        }

        // In a debug build the Q key finishes the race for the first user.
        if (Debug.isDebugBuild && Input.GetKeyDown(KeyCode.Q))
        {
            need_chit_finish = true;
            InputControl firstUser = InputControl.GetFirstUser();
            if (firstUser)
            {
                Finish(firstUser, firstUser.ai.GetAiRacing().pos_index == 1);
            }
        }

        UpdateRacerPoses();

        for (int i = 0; i < Control.controls.Count; i++)
        {
            Control cur = Control.controls[i];
            if (cur.isActiveAndEnabled)
                cur.UpdateBBOX();
        }

        ChackWillDelete();
    }

    /// <summary>
    /// The comparator treats a pair as equal unless both are AI racers. Positions are then handed
    /// out from 0 in sorted order, while the UI shows them from 1. For example, a user sorted
    /// second of three gets `pos_index` 1 and "2 / 3". Non-racing inputs are dropped with `i--`.
    /// </summary>
    private void UpdateRacerPoses()
    {
        if (nHelp.NotEmpty(racers))
        {
            racers.Sort(delegate (InputControl a, InputControl b)
            {
                if ((!(a.ai.isAiRacing() && b.ai.isAiRacing()))) return 0;
                return a.ai.GetAiRacing().SortForRace(b.ai.GetAiRacing());
            });
        }

        int pos = 0;
        for (int i = 0; i < racers.Count; i++)
        {
            InputControl input = racers[i];
            if (input.ai.isAiRacing())
            {
                input.ai.GetAiRacing().pos_index = pos++;
                if (input.isUser())
                {
                    GameUI.me.race.SetPos(pos, racers.Count);
                }
            }
            else
            {
                racers.RemoveAt(i--);
            }
        }
    }

    /// <summary>
    /// The guard makes repeated start callbacks harmless.
    /// </summary>
    public void BeginRace()
    {
        if (time_start_race > Mathf.Epsilon) return;
        time_start_race = nTime.GameThisFrame;
        Debug.Log("Start Race Time " + time_start_race);

        for (int i = 0; i < racers.Count; i++)
        {
            racers[i].buts.isInputBlocked = false;
        }
    }

    /// <summary>
    /// Also destroys the mission when the racer list is empty.
    /// </summary>
    void ChackWillDelete()
    {
        for (int i = 0; i < racers.Count; i++)
        {
            if (racers[i].isUser()) return;
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// Each racer finishes only once. `isWon` stays true after any winning finish and picks between
    /// the complete and fail animations.
    /// </summary>
    internal void Finish(InputControl byInput, bool won)
    {
        AI_Race in_ai = byInput.ai.GetAiRacing();
        if (in_ai.is_finish) return;

        in_ai.is_finish = true;
        isWon = won || isWon;

        if (isWon)
            PlayCompliteAnimation(5 * 1000);
        else
        {
            PlayFail();
        }
    }

    /// <summary>
    /// With 3 laps, the second call makes `maxUserLapCount` 2, and 2 + 1 == 3 marks the final lap.
    /// </summary>
    public void UseLapCountPlusOne()
    {
        maxUserLapCount++;
        isFinalLap = maxUserLapCount + 1 == trassa_select.lap_count;
    }

    public bool isHaveFireZone()
    {
        return have_fire_zone;
    }

    /// <summary>
    /// The respawn button shows only after the race has started and more than 1000 has passed since
    /// its start.
    /// </summary>
    internal override bool canShowRespaumBut()
    {
        return time_start_race > 1 && (nTime.GameThisFrame - time_start_race) > 1 * 1000;
    }
}
