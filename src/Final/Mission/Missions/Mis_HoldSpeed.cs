/*
 * The car's speed must stay between MinSpeed and MaxSpeed. After Init creates the speed meter,
 * Update feeds it the speed. While the speed is out of range, it counts down
 * DelayBeforeLoseWhenSpeedIsNormal seconds, shown as a percent. Coming back into range resets the
 * countdown, and reaching zero kills the car and calls Lose. Win or Lose stops further updates.
 */
using UnityEngine;

public class Mis_HoldSpeed : MissionBase
{
    public Mis_Car Car;

    public float MaxSpeed;
    public float MinSpeed;
    public float DelayBeforeLoseWhenSpeedIsNormal;
    public SpeedMeterUI SpeedMeterUi;

    private float _timeToGameOver;
    private bool _activeTimer;
    private bool _loseOrWin;
    private bool _isInited;

    /// <summary>
    /// This empty override skips the weather switch in the base class.
    /// </summary>
    protected override void Awake()
    {

    }

    public void Init()
    {
        SpeedMeterUi = Instantiate(SpeedMeterUi);
        SpeedMeterUi.transform.SetParent(transform);
        SpeedMeterUi.gameObject.SetActive(true);
        SpeedMeterUi.Init(MaxSpeed, MinSpeed, "Speed");
        SpeedMeterUi.IsShowProgress = true;
        _isInited = true;
    }

    void Update()
    {
        if (_loseOrWin || !_isInited)
            return;

        SpeedMeterUi.Change((float)Car.CurrentSpeed);

        if (Car.CurrentSpeed > MaxSpeed || Car.CurrentSpeed < MinSpeed)
        {
            StartTimer();
        }
        else
        {
            StopTimer();
        }

        if (!_activeTimer)
        {
            SpeedMeterUi.ChangeProgressInPercent(100f);
            return;
        }

        // Example: with a 5 s delay and 2000 ms left, 2000*100/5000 gives 40 percent.
        var procentTimeLose = (_timeToGameOver - nTime.GameThisFrame) * 100f / (DelayBeforeLoseWhenSpeedIsNormal * 1000);

        SpeedMeterUi.ChangeProgressInPercent(procentTimeLose);

        if (procentTimeLose <= 0)
        {
            Car.Kill(Vector3.up * 2);
            Lose();
        }
    }

    public void Lose()
    {
        _loseOrWin = true;
        SpeedMeterUi.ChangeProgressInPercent(0);
        SpeedMeterUi.Change(0);
    }

    public void Win()
    {
        _loseOrWin = true;
        SpeedMeterUi.ChangeProgressInPercent(100f);
    }

    private void StartTimer()
    {
        // The deadline is set only on leaving the range, so staying out of range keeps counting
        // toward the same deadline.
        if (!_activeTimer)
            _timeToGameOver = nTime.GameThisFrame + DelayBeforeLoseWhenSpeedIsNormal * 1000;

        _activeTimer = true;
    }

    private void StopTimer()
    {
        _activeTimer = false;
    }
}
