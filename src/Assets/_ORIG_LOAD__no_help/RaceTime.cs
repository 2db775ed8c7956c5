/*
 * Runs a checkpoint race against a time limit. Start puts the user's car at the first StartPoses
 * item, chains the RaceDirection children so they report back through TakePoint, and blocks input
 * behind a loading camera. CheckAllLoaded holds the car at the start until the world is loaded,
 * then plays the start sequence; its callback unblocks input and sets timeStart. Update then
 * counts the time down, each checkpoint adds time, and the last checkpoint or a timeout ends the
 * race through Finish.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/* Соревнования с лимитом времени
 * 
 */
public class RaceTime : MissionBase
{
    internal RaceDirection[] points;

    public List<CarControl> canUseCars = new List<CarControl>();

    RaceTimeUI ui;
    InputControl input;
    int curPoint = 0;
    float timeStart = 0;
    float timeElapse = 0;
    bool wasAllLoaded = false;
    float timeHave = 10;
    float initTime;
    StartPoses.Item loadPos;
    GameObject loadCameraGO;
    [SerializeField]
    int maxWinMoney;

    /// <summary>
    /// Once every point is taken, this keeps returning the last point's position instead of
    /// indexing past the array.
    /// </summary>
    public Vector3 curPointPos
    {
        get
        {
            if (curPoint < points.Length) return points[curPoint].transform.position;
            return points.Last().transform.position;
        }
    }

    internal override int GetMaxCarCount(int curCount) => 3;

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (ui) Destroy(ui.gameObject);
        ui = null;

        MusicPlayer.CheckNeedMusic();
        enabled = false;
        input = null;
    }

    void Start()
    {
        var poses = GetComponent<StartPoses>();
        loadPos = poses.items[0];

        /* Удаляем игроцка, если он автомтически был создан на месте спавна */
        Race.RemovePlayerCarIfGivedAtuomaticly();

        /* Удаляем все машины рядом в с0вним 0позиции */
        ControlArray.RemoveCarsNear(loadPos.pos, 50f, false);

        /* Выбор машины для юзера */
        var useCar = nHelp.isEmpty(canUseCars) ? null : canUseCars.GetRandom();
        Race.GetOrCreateCarForUser(control => useCar == null || (control == useCar));

        points = GetComponentsInChildren<RaceDirection>(true);

        input = InputControl.firstUser;

        ui = Instantiate(RaceSettings.me.raceTimeUI);
        ui.transform.SetParent(GameUI.me.rectUI);

        ui.gameObject.SetActive(false);

        for (int i = 0; i < points.Length; i++)
        {
            var point = points[i];
            point.takeCallBack = TakePoint;
            if (i + 1 < points.Length) point.SetNext(points[i + 1]);
            else point.transform.rotation = points[i - 1].transform.rotation;
            point.gameObject.SetActive(false);
        }
        points[0].gameObject.SetActive(true);

        input.buts.isInputBlocked = true;
        MusicPlayer.CheckNeedMusic();
        WeatherManager.RandomIfNeed();

        // The 10 s base is scaled by the engine's raceTimeMultiply of the car just assigned.
        timeHave *= GetMul();
        initTime = nTime.Ms;

        loadCameraGO = CamCurrent.CreateCamForLoad(transform, loadPos.pos + new Vector3(0, 2f, 0), Quaternion.Euler(loadPos.rot), 0).gameObject;

        EventsList.UpdateNowInSomeEventOrMission();
    }

    float GetMul()
    {
        // Falls back to 1 when there is no input, when the controlled object is not a CarControl,
        // or when the car has no physics or engine.
        if (!input || !(input.currentOrParent is CarControl)) return 1f;

        var carControl = (CarControl)input.currentOrParent;
        CarPh ph_car = carControl.ph_car;

        return ph_car && ph_car.engine ? ph_car.engine.raceTimeMultiply : 1f;
    }

    internal RaceDirection lastSpawnPoint;

    void TakePoint(RaceDirection dir)
    {
        lastSpawnPoint = dir;
        if (curPoint + 1 < points.Length)
        {
            var next = points[curPoint + 1];
            float distOfNext = (input.currentOrParent.body_pos - next.transform.position).magnitude;
            float yDiff = next.transform.position.y - input.currentOrParent.body_pos.y;
            // Height factor for the climb to the next point: 30 units up gives 1.3, a drop of 100
            // or more is clamped to 0.5, and level ground gives 1.
            float yDiffResult = Mathf.Clamp(yDiff * 0.01f, -0.5f, 0.5f);
            if (yDiffResult < 0) yDiffResult = 1f - Mathf.Abs(yDiffResult);
            else yDiffResult++;

            Debug.Log("yDiff " + yDiff + " yDiffResult " + yDiffResult);

            float mul = 0.3f;
            if (Settings.hardLevel == Settings.HardLevel.Easy) mul *= 1.2f;
            else if (Settings.hardLevel == Settings.HardLevel.Hard) mul *= 0.7f;

            // For example, 200 units on level ground, at a level other than Easy or Hard and a
            // multiplier of 1, adds 200 × 0.3 × 0.13 = 7.8 s.
            timeHave += distOfNext * mul * 0.13f * GetMul() * yDiffResult;
            curPoint++;

            GameUI.me.ShowBonus(new Color(0.7f, 1, 1));
        }
        else Finish();
    }

    void Finish()
    {
        // A win keeps between 1 and 5 spare seconds, and the prize is whole seconds times 1000. So
        // 3.7 s gives 3000, and 0.4 s is raised to 1 and gives 1000. The prize is capped by
        // maxWinMoney when that is positive.
        if (timeElapse > 0) timeElapse = Mathf.Clamp(timeElapse, 1, 5);

        bool isWin = timeElapse > 0;
        int winMoney = isWin ? ((int)(timeElapse * 10)) / 10 * 1000 : 0;
        if (maxWinMoney > 0 && winMoney > maxWinMoney) winMoney = maxWinMoney;

        if (isWin) PlayCompliteAnimation(winMoney);
        else PlayFail();
    }

    void Update()
    {
        CheckAllLoaded();

        // Timing waits for timeStart, which only the start callback sets, and stops once all
        // points are taken.
        if (curPoint < points.Length && timeStart > 1)
        {
            timeElapse = timeHave - (nTime.Game - timeStart) / 1000;
            if (timeElapse < 0)
            {
                Finish();
            }
            else ui.SetTime(timeElapse);
        }
    }

    void CheckAllLoaded()
    {
        if (wasAllLoaded) return;

        // Until loading ends, the car is put back on the start pose every frame. After 1.5 s it
        // waits for Race.allLoaded, and it stops waiting at 5 s.
        float msFromInit = nTime.Ms - initTime;
        var cc = input.currentOrParent as CarControl;

        cc.SetPosAndRot(loadPos.pos, Quaternion.Euler(loadPos.rot));

        if (msFromInit > 1500)
        {
            if (Race.allLoaded() || msFromInit > 5000)
            {
                wasAllLoaded = true;
                loadCameraGO.SetActive(false);

                RaceSettings.me.PlayStart(() => { }, control =>
                {
                    input.buts.isInputBlocked = false;
                    timeStart = nTime.Game;
                    ui.gameObject.SetActive(true);
                });

                FadeUI.me.SetFade(false, 1, 1);
                cc.Align(loadPos.pos, Quaternion.Euler(loadPos.rot), 8f, true);
                nHelp.ResetForces(cc.body);

                if (MenuEsc.me) MenuEsc.me.BackToGame();
            }
        }
    }

    internal override bool canShowRespaumBut()
    {
        // Respawn is offered only after the race has started and more than a second has passed.
        return timeStart > 1 && (nTime.GameThisFrame - timeStart) > 1000;
    }
}
