/*
 * Runs a night mission where the player drives a given car into a garage to plant a bomb and then
 * parks it back at its start. Mis_BombOnCar_GarageTrigger writes the shared fields bomb_setuped,
 * fade_state and car_returned_back. Each frame, Mis_BombOnCar uses them to show markers, step the
 * fade sequence and watch the car's health. fade_state runs 0, 1 (fading out), 2 (faded, sound
 * plays), 3 (fading in), 10 (message shown). The mission fails when the countdown ends or the car
 * stays dead.
 */
using UnityEngine;

public class Mis_BombOnCar : MissionBase
{
    public Mis_Car car;
    public GameObject garage;
    public string move_back_msg;
    public AudioSource installBombSound;
    internal bool bomb_setuped;
    internal int fade_state;
    float faded_time;
    public Transform moveBackPoint, pointEnd;
    public TimerUI timer_ui;
    public float timeForTimer_Min;
    MiniMap_Icon carIcon;

    float last_car_live;
    float car_dead_time;
    internal bool car_returned_back;

    bool isUserInterEndPoint;

    bool isBeginAnimationComplite;

    protected override void Awake()
    {        

        carIcon = car.GetComponent<MiniMap_Icon>();
        // The return point copies the car's starting transform and turns 180° about the vertical
        // axis; the return trigger accepts either heading within 15°.
        nHelp.SetGlobalTr(moveBackPoint, car.transform);
        moveBackPoint.Rotate(new Vector3(0, 1), 180);

        // Replaces the prefab reference with a hidden instance under the game UI; StartTimer shows
        // it.
        timer_ui = Instantiate<TimerUI>(timer_ui);
        timer_ui.transform.SetParent(GameUI.me.rectUI);
        timer_ui.gameObject.SetActive(false);
        FindObjectOfType<WeatherManager>().MakeCurrentByName("Night");

        base.Awake();
    }

    public void DayWeather()
    {
        FindObjectOfType<WeatherManager>().MakeCurrentByName("Day");
    }

    void OnDisable()
    {
        timer_ui.gameObject.SetActive(false);
    }

    public void StartTimer()
    {
        timer_ui.isBackTimer = true;
        // Minutes to milliseconds: 2 minutes gives 120000.
        timer_ui.timeForTimer = timeForTimer_Min * 60f * 1000f;
        timer_ui.StartTimer();
        timer_ui.gameObject.SetActive(true);
    }

    public void BeginAnimatoonComplite()
    {
        isBeginAnimationComplite = true;
    }

    void Update()
    {
        var input = InputControl.GetFirstUser();
        if (!input || !input.current)
            return;

        UpMiniMapIconsEnable(input.currentPlayer);
        UpFade();
        UpCarLive(input.currentPlayer);

        // Hiding the timer makes this fail check fire only once.
        if (timer_ui.isTimeElapse() && timer_ui.gameObject.activeSelf)
        {
            timer_ui.gameObject.SetActive(false);
            PlayFail();            
        }
    }

    void UpCarLive(Control curPlayer)
    {
        if (!car.item || !car.item.control)
            return;

        float carLive = car.item.control.live;
        if (bomb_setuped)
        {
            // Once the bomb is set, a health drop larger than a random threshold between 5 and 10
            // since the last frame kills the car; for example 100 to 92 with a threshold of 7.
            if (last_car_live - carLive > mRandom.Range(5, 10))
                car.Kill();
        }
        last_car_live = carLive;
        // car_dead_time is 0 until death, then the death time, then -1 after handling. The mission
        // fails 500 time units after death unless the player is already dead.
        if (car.item.control.isDead && car_dead_time > -0.5f && car_dead_time < Mathf.Epsilon)
            car_dead_time = nTime.GameThisFrame;
        if (car_dead_time > Mathf.Epsilon && nTime.GameThisFrame - car_dead_time > 500)
        {
            car_dead_time = -1;
            if (!curPlayer.isDead)
                PlayFail();
        }
    }

    void UpFade()
    {
        // Each step waits for FadeUI to reach the next state, so the sequence cannot skip ahead.
        if (fade_state == 1 && FadeUI.fadeState == FadeUI.FadeState.Faded)
        {
            fade_state = 2;
            faded_time = nTime.GameThisFrame;
            installBombSound.Play();
        }
        if (fade_state == 2 && nTime.GameThisFrame - faded_time > 500)
        {
            fade_state = 3;            
            FadeUI.me.SetFade(false);
        }
        if (fade_state == 3 && FadeUI.fadeState == FadeUI.FadeState.Unfaded)
        {
            fade_state = 10;
            Mis_Message.Show(move_back_msg);
        }
    }

    void UpMiniMapIconsEnable(Control curPlayer)
    {
        bool operator_me = false;
        if (car.item && car.item.control == curPlayer.parent_control)
            operator_me = true;

        // The car icon hides while the player drives that car, after the return, and before the
        // opening animation finishes.
        carIcon.enabled = !operator_me && !car_returned_back && isBeginAnimationComplite;

        garage.gameObject.SetActive(!bomb_setuped && operator_me);
        moveBackPoint.gameObject.SetActive(operator_me && fade_state == 10 && !car_returned_back);

        pointEnd.gameObject.SetActive(car_returned_back && !isUserInterEndPoint);
    }

    /// <summary>
    /// Runs Update at once so the end point hides before the RunAway event reaches the state
    /// machine.
    /// </summary>
    public void UserEnterToEndPoint()
    {

        isUserInterEndPoint = true;
        Update();

        GetComponent<PlayMakerFSM>().SendEvent("RunAway");
    }
}

public class Mis_BombOnCar_GarageTrigger : MonoBehaviour
{
    public Mis_BombOnCar mis;
    public bool isReturnBackTrigger;

    void OnTriggerEnter(Collider coll) { Col(coll); }
    void OnTriggerStay(Collider coll) { Col(coll); }

    /// <summary>
    /// Called on both enter and stay, so a car that is not yet aligned is checked again every
    /// physics step while inside.
    /// </summary>
    void Col(Collider coll)
    {
        if (isReturnBackTrigger)
        {
            if (mis.car_returned_back)
                return;

            var input = hPhysics.TryGetHandleInput_FromUser(coll);
            if (!input)
                return;

            var car = input.currentOrParent as CarControl;
            if (!car)
                return;

            float dist = (car.body_pos - transform.position).magnitude;
            // Example: an angle of 170° gives 180-170 = 10, so a car facing the opposite way is
            // also accepted.
            float angle = Quaternion.Angle(car.body_rot, transform.rotation);

            if (dist > 1f)
                return;
            if (angle > 15f && 180f - angle > 15f)
                return;

            if (car && mis.car.item && mis.car.item.control == car)
            {
                mis.car_returned_back = true;
                // The car is locked and the player is put out of it, which ends the drive.
                car.isLocked = true;
                input.currentPlayer.ExitFromParent();
            }
        }
        else
        {
            if (mis.bomb_setuped)
                return;

            var input = hPhysics.TryGetHandleInput_FromUser(coll);
            if (!input)
                return;

            var car = input.currentOrParent as CarControl;
            if (car && mis.car.item && mis.car.item.control == car)
            {
                Debug.Log("Mis - Bomb Setuped");
                mis.bomb_setuped = true;
                mis.fade_state = 1;
                // Starting the fade sets state 1; UpFade continues from there, and the car is
                // repaired meanwhile.
                FadeUI.me.SetFade(true);
                mis.car.item.control.FixIt(true);
            }
        }        
    }
}
