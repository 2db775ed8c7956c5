/*
 * Drives one police officer: every frame _Update lazily initializes the officer, restores a lost
 * InputControl, and handles a dead officer's 20-second corpse timer before running the current
 * PoliceState through DoCurrentState. On foot the officer cycles through MoveToTarget, Shoot,
 * CalculateAttackPoint and GoToAttackPoint. Car states are handed to AI_Police_Car_System, and
 * traffic states are turned on by SwitchTrafficBehavior while PoliceManager.me.Stars is below 1.
 * Most states throttle their work with accumulator fields that add Time.deltaTime and fire once
 * they pass _updateMethodsSec. The officer registers with PoliceManager in Init and removes itself
 * on disable, destroy and death, and it keeps a minimap icon in sync with whether it is in a car.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AI_Police : AI_Core
{
    /// <summary>
    /// Throttle period in seconds shared by most periodic checks; with 0.25 a throttled check fires
    /// about four times per second whatever the frame rate.
    /// </summary>
    [SerializeField] private float _updateMethodsSec = 0.25f;
    /// <summary>
    /// Serialized so a scene can preset it; Init keeps a preset GuardBarricade, but any other value
    /// may be overwritten by the car check or by SwitchTrafficBehavior.
    /// </summary>
    [SerializeField] private PoliceState _currentState;

    private Transform _customTarget;
    private PlayerControl _player;
    /// <summary>
    /// A barricade guard only switches to Shoot when its target is within this many units.
    /// </summary>
    private float _distOfVisibility = 30f;
    private float _targetDist = 10f;

    /// <summary>
    /// _startWeapon is set only by GenerateWeapon; _currentWeapon can temporarily become
    /// Player_Hand, and UpdateWeapon copies _startWeapon back into it.
    /// </summary>
    private Weapone.Type _currentWeapon;
    private Weapone.Type _startWeapon;

    //------------------------------------------

    private AI_Human_Traffic _humanTraffic;
    private AI_Car_Traffic _carTraffic;

    //------------------------------------------

    private Vector3 _randomNearPoint;
    /// <summary>
    /// Path corners toward _randomNearPoint; GoToAttackPointState recomputes them on each throttled
    /// tick and LeftCar clears them.
    /// </summary>
    private Vector3[] _corners;

    //------------------------------------------

    [SerializeField] private AI_Police_Car_System _policeCarSystem;
    /// <summary>
    /// Body and Control are refreshed from Input.currentOrParent every _Update, and IsPoliceInCar
    /// treats a Control that is a CarControl as being in a car.
    /// </summary>
    public Rigidbody Body { get; private set; }
    public Control Control { get; private set; }
    public PlayerControl Player => _player;

    private float _heightPolice = 1.8f;
    /// <summary>
    /// Eye point for the line-of-sight raycast, 1.8 units above BodyPos.
    /// </summary>
    private Vector3 HeadPos => BodyPos + Vector3.up * _heightPolice;
    
    public PoliceState CurrentState
    {
        get => _currentState;
        set => _currentState = value;
    }

    /// <summary>
    /// Takes the absolute value of the z component, so a negative velocity reports the same speed
    /// as a positive one.
    /// </summary>
    public float Speed => Mathf.Abs(Input.currentOrParent.body_linearW.z);

    /// <summary>
    /// Returns null for a dead officer; inside a car it shows the car system's own state instead of
    /// the generic InCar.
    /// </summary>
    public override string TextToDebug
    {
        get
        {
            if (IsDead)
                return null;

            pw = CurrentState == PoliceState.InCar
                ? _policeCarSystem.GetCurrentState().ToString()
                : CurrentState.ToString();
            return pw;
        }
    }

    //--------------Some debug stuff

    private float _curDeadTime;

    private float _dist2Point;

    /// <summary>
    /// Each _lastTime field is an accumulator of Time.deltaTime that is reset to zero when its
    /// check fires, not a timestamp.
    /// </summary>
    private float _lastTimeWaitExit;
    private float _lastTimeMovement;
    private float _lastTimeCalcPoint;
    private float _lastTimeGoAttkPoint;
    private float _lastTimeAttack;
    private float _lastTimeCheckAdditionals;
    private float _lastTimeChasingTargetInCar;
    private float _lastTimeCheckGetOutTarget;
    private float _lastTimeTargetSeen;
    private float _lastTimeCheckInCar;
    private string _currentActionDebug;

    //------------- Base methods

    private bool _isDisabled;
    private bool _likeHumanTraffic;
    /// <summary>
    /// Makes GetInPoliceCarState issue the enter request only once; it is cleared when entry
    /// completes, when enter_to_control becomes null, or when a pull-out of the target starts.
    /// </summary>
    private bool wasCalledGetInCar;

    /// <summary>
    /// Runs once, from the first enabled _Update. Subsystems are created only if absent. The icon
    /// must exist before SetPoliceIcon is called, and the car system must exist before
    /// SwitchTrafficBehavior inspects it.
    /// </summary>
    private void Init()
    {
        Control = Input.currentOrParent;

        if (movementSystem == null)
        {
            movementSystem = new AI_Movement_System();
            movementSystem.Init(this);
        }

        if (attackSystem == null)
            attackSystem = new AI_Attack_System(this);

        // The officer starts out chasing the manager's current target.
        AiTarget = new AI_Target(PoliceManager.me.Target);

        _humanTraffic = GetComponent<AI_Human_Traffic>();
        _carTraffic = GetComponent<AI_Car_Traffic>();
        _mapIcon = gameObject.AddComponent<MiniMap_Icon>();
        
        _mapIcon.posFromInput = Input;
        SetPoliceIcon(false);
        
        // An officer that already controls a car starts in InCar with the car icon and its own car
        // system.
        if (IsPoliceInCar())
        {
            SetPoliceIcon(true);
            CurrentState = PoliceState.InCar;
            _policeCarSystem = new AI_Police_Car_System();
            _policeCarSystem.Init(this);
        }
        PoliceManager.me.AddPoliceToList(this);
        
        // Barricade guards stay out of the traffic switch; other officers become traffic when
        // Stars is below 1 and chase otherwise.
        if(_currentState != PoliceState.GuardBarricade)
            SwitchTrafficBehavior(PoliceManager.me.Stars < 1);
    }

    public override void _Update()
    {
        if (!enabled)
            return;

        // Lazy initialization, so Init sees whatever InputControl is present on the first enabled
        // frame.
        if (!wasInit)
        {
            wasInit = true;
            Init();
        }


        // If Input is lost, it is looked up again on this object; failing that, a new AI
        // InputControl is created around the last known Control, and nothing runs if there is no
        // Control either.
        if (!Input)
        {
            Input = GetComponent<InputControl>();

            if (Input == null)
            {
                if (!Control)
                    return;
                Input = InputControl.Create("Ai traffic pollice t " + (int) nTime.Ms, InputControl.Type.Ai, Control);
                Debug.LogError("Почему-то изчес Input у полицейского");
            }
        }

        base._Update();

        // _player is the officer's own PlayerControl; without one, nothing else runs this frame.
        _player = Input.currentPlayer;

        if (!_player)
            return;

        Body = Input.currentOrParent.body;
        Control = Input.currentOrParent;

        // A dead officer keeps its body for 20 seconds with its target cleared, then hands its
        // player object to TrafficItem.MoveToCache when that component exists; the state machine
        // never runs after death.
        if (IsDead)
        {
            _curDeadTime += Time.deltaTime;
            aiTarget.Trfm = null;

            if (_curDeadTime < 20f)
                return;

            if (!_player)
            {
                Debug.LogError("Не могу отправить труп полицейского в кэш");
                return;
            }

            var dummeyItem = _player.GetComponent<TrafficItem>();
            if (dummeyItem)
                dummeyItem.MoveToCache();

            return;
        }

        DoCurrentState(CurrentState);
    }


    /// <summary>
    /// Besides unregistering, it destroys the nav helper objects held by the movement and car
    /// systems.
    /// </summary>
    public override void OnDestroy()
    {
        base.OnDestroy();
        DisablePolice();

        if (movementSystem != null)
            Destroy(movementSystem.NavMeshObject);

        if (_policeCarSystem != null)
            Destroy(_policeCarSystem.NavAgentObject);
    }

    /// <summary>
    /// Unregisters, lets both subsystems react to the disable, and switches the siren off when the
    /// officer is in a car.
    /// </summary>
    private void OnDisable()
    {

        DisablePolice();
        if (movementSystem != null)
            movementSystem.OnDisable();

        if (_policeCarSystem != null)
            _policeCarSystem.OnDisable();

        if (_policeCarSystem != null && IsPoliceInCar())
            _policeCarSystem.EnableSirena(CarSirena.State.NotActive);
    }

    /// <summary>
    /// On re-enable only the siren is restored: it turns on with stars above zero and the officer's
    /// own player seated in the car, and off with no stars; with stars but the officer not seated,
    /// the siren is left unchanged.
    /// </summary>
    private void OnEnable()
    {
        if (_policeCarSystem == null)
            return;

        if (IsPoliceInCar())
        {
            if (PoliceManager.me.Stars > 0)
            {
                if (_player?.InCar?.carState == PlayerInCar.CarState.InCar)
                    _policeCarSystem.EnableSirena(CarSirena.State.Active);
            }
            else
            {
                _policeCarSystem.EnableSirena(CarSirena.State.NotActive);
            }
        }
    }

    //Основной метод запускающий текущую логику полицейского
    private void DoCurrentState(PoliceState currPoliceState)
    {
        // The icon is checked every frame, before any state runs.
        CheckPoliceIcon();
        // Idle, InCar, IamTraffic and LeftTargetFromCar return early and skip the pull-out check
        // and the throttled car and ragdoll checks; the other states fall through to them, and an
        // unknown state throws.
        switch (currPoliceState)
        {
            case PoliceState.Idle:
                IdleState();
                return;
            case PoliceState.MoveToTarget:
                MovementState();
                break;
            case PoliceState.CalculateAttackPoint:
                CalculateAttackPointState();
                break;
            case PoliceState.InCar:
                _policeCarSystem._Update();
                return;
            case PoliceState.GoToCar:
                GetInPoliceCarState();
                break;
            case PoliceState.GoToAttackPoint:
                GoToAttackPointState();
                break;
            case PoliceState.Shoot:
                ShootState();
                break;
            case PoliceState.IamTraffic:
                IamTrafficState();
                return;
            case PoliceState.LeftTargetFromCar:
                TryingToLeftTargetFromCarState();
                return;
            case PoliceState.GuardBarricade:
                GuardBarricadeState();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }


        // This check runs on its own 3-second timer.
        NeedToGetOutTargetFromCar();

        // CheckGetInCar and CheckRagdolled share one throttle of _updateMethodsSec.
        _lastTimeCheckAdditionals += Time.deltaTime;
        if (_lastTimeCheckAdditionals < _updateMethodsSec)
            return;
        _lastTimeCheckAdditionals = 0;

        CheckGetInCar();
        CheckRagdolled();
    }


    //--------------------------------
    //--------------------------------
    //---------States------------------
    //--------------------------------
    //--------------------------------

    #region States

    private void IamTrafficState()
    {
        // A traffic officer stays passive until Stars reaches 1 and then starts chasing on foot;
        // this method does not touch the traffic components itself.
        if (PoliceManager.me.Stars < 1)
            return;

        _currentState = PoliceState.MoveToTarget;
    }

    /// <summary>
    /// A guard stays in place with walking traffic off, and it switches to Shoot once a target
    /// exists within _distOfVisibility.
    /// </summary>
    private void GuardBarricadeState()
    {
        if(_humanTraffic.enabled)
            _humanTraffic.enabled = false;
        
        movementSystem.StopMovement();

        if (!aiTarget.Trfm)
            return;

        if (aiTarget.GetDistToTarget(BodyPos)> _distOfVisibility)
            return;
        
        _currentState = PoliceState.Shoot;
    }

    private void IdleState()
    {
        attackSystem.StopShooting();
        movementSystem.StopMovement();
    }

    /// <summary>
    /// The timer starts at zero, so the first decision comes once it passes 0.25 s. On each tick
    /// CloseToHitTarget may switch to Shoot, yet StopShooting and MoveToAITarget still run in that
    /// same tick.
    /// </summary>
    private void MovementState()
    {
        if (!AiTarget)
        {
            CurrentState = PoliceState.Idle;
            return;
        }

        if (_lastTimeMovement > _updateMethodsSec)
        {
            _lastTimeMovement = 0;

            CloseToHitTarget(AiTarget);
            if (attackSystem != null)
                attackSystem.StopShooting();

            movementSystem.MoveToAITarget(AiTarget);

        }

        _lastTimeMovement += Time.deltaTime;
    }


    /// <summary>
    /// Every 0.25 s it picks an offset with CalcCoefficients. A null offset means no usable point,
    /// so the officer shoots from where it stands with its start weapon restored.
    /// </summary>
    private void CalculateAttackPointState()
    {
        _lastTimeCalcPoint += Time.deltaTime;

        if (_lastTimeCalcPoint < _updateMethodsSec)
            return;
        _lastTimeCalcPoint = 0;

        var coeff = CalcCoefficients(Dist2Target, 2f);
        if (coeff == null)
        {
            UpdateWeapon();
            CurrentState = PoliceState.Shoot;
            return;
        }

        Vector2 v2 = coeff.Value;

        var targetForward = _player.body.transform;
        // The offset is applied to the officer's own BodyPos along the right and forward axes of
        // _player.body.
        _randomNearPoint = BodyPos + (targetForward.right * v2.x + targetForward.forward * v2.y);
        _corners = movementSystem.GetPathCorners(_randomNearPoint);

        // A path with at least two corners is walkable, so the attack timer is reset and the
        // officer walks there; otherwise it falls back to chasing.
        if (_corners != null && _corners.Length > 1)
        {
            _lastTimeAttack = 0;
            CurrentState = PoliceState.GoToAttackPoint;
        }
        else
        {
            CurrentState = PoliceState.MoveToTarget;
        }
    }

    /// <summary>
    /// The first call asks the officer's player to enter the car's right-hand seat. The seat counts
    /// as taken once GetParentConrol returns a parent, and the state then becomes InCar with the
    /// car icon and a fresh car-system state.
    /// </summary>
    private void GetInPoliceCarState()
    {
        if (!wasCalledGetInCar)
        {
            wasCalledGetInCar = true;
            if (!_policeCarSystem.CarControl)
                return;
            attackSystem.StopShooting();
            InternalGetInPoliceCar(_policeCarSystem.CarControl);
        }

        if (wasCalledGetInCar && _player.enterTo.enter_to_control == null)
            wasCalledGetInCar = false;
        
        if (GetParentConrol())
        {
            wasCalledGetInCar = false;
            SetPoliceIcon(true);
            CurrentState = PoliceState.InCar;
            _policeCarSystem.InitState();
        }
    }

    /// <summary>
    /// The path is recomputed every 0.25 s because the target and obstacles move. If the path is
    /// lost, the officer goes back to chasing.
    /// </summary>
    private void GoToAttackPointState()
    {
        _lastTimeGoAttkPoint += Time.deltaTime;

        if (_lastTimeGoAttkPoint < _updateMethodsSec)
            return;
        _lastTimeGoAttkPoint = 0;

        _corners = movementSystem.GetPathCorners(_randomNearPoint);

        if (_corners == null || _corners.Length < 2)
        {
            CurrentState = PoliceState.MoveToTarget;
            attackSystem.StopShooting();
            return;
        }

        // Uses horizontal distance only, so height differences on slopes or stairs cannot stop
        // arrival; within 0.7 units of the last corner the officer starts shooting.
        if ((BodyPos.xz() - _corners[_corners.Length - 1].xz()).magnitude < 0.7f)
        {
            UpdateWeapon();
            CurrentState = PoliceState.Shoot;
        }
        else
        {
            movementSystem.MoveByCorners(_corners);
        }
    }

    /// <summary>
    /// Once this latch is set by closeness or by the raycast, it lets the officer keep attacking
    /// between visibility checks.
    /// </summary>
    private bool _wasTargetSeen;

    /// <summary>
    /// Attacks while the target counts as seen and is within distToShoot, until _lastTimeAttack
    /// reaches attackSystem.fireTime. For example, with a fireTime of 1.5 the officer fires for
    /// about 1.5 s and then picks a new attack point through CalculateAttackPoint.
    /// </summary>
    private void ShootState()
    {
        CheckParentAndHisState();

        CheckHandAttackDistance();


        if (AiTarget.GetDistToTarget(BodyPos) <= 2f)
            _wasTargetSeen = true; //Чтоб не дергаться когда цель вне видимости за дверью

        if (_wasTargetSeen && AiTarget.GetDistToTarget(BodyPos) <= attackSystem.distToShoot) //Атакуем когда цель еще видна
        {
            if (_lastTimeAttack < attackSystem.fireTime)
            {
                movementSystem.StopMovement();
                attackSystem.AttackTarget();
                _lastTimeAttack += Time.deltaTime;
            }
            else
            {
                CurrentState = PoliceState.CalculateAttackPoint;
                return;
            }
        }


        if (_lastTimeTargetSeen < _updateMethodsSec)
        {
            _lastTimeTargetSeen = 0;

            // The raycast result replaces the latch, and losing sight or range sends the officer
            // back to MoveToTarget.
            _wasTargetSeen = IsRayHitsTargetFromHead();

            if (!_wasTargetSeen || AiTarget.GetDistToTarget(BodyPos) > attackSystem.distToShoot)
            {
                CurrentState = PoliceState.MoveToTarget;
                attackSystem.StopShooting();
            }
        }

        _lastTimeTargetSeen += Time.deltaTime;
    }

    /// <summary>
    /// Waits, without shooting, while the target's car is slower than 15 and within 10 units, so
    /// the pull-out started by attackSystem.GetOutTargetFromCar can proceed. Once the car leaves
    /// those limits, the officer restores its weapon, cancels the enter request and resumes the
    /// chase; with no target control it just waits.
    /// </summary>
    private void TryingToLeftTargetFromCarState()
    {
        if (IsPoliceInCar())
            return;
        if (!AiTarget.HasControl)
            return;

        if (AiTarget.m_control is CarControl && AiTarget.Speed < 15f && AiTarget.GetDistToTarget(BodyPos) < 10f)
        {
            attackSystem.StopShooting();
            return;
        }

        UpdateWeapon();
        _player.enterTo.ResetInterTo();
        CurrentState = PoliceState.MoveToTarget;
    }

    /// <summary>
    /// For a car killer, the first seated child control counts as the culprit. Star points change
    /// only when that culprit is InputControl.firstUser's current player: +1 when Stars is 0, and
    /// -1 when this call leaves the officer dead.
    /// </summary>
    public override void LiveChanged(bool nowDead, WhoKill who)
    {
        if (nowDead)
            IsDead = true;

        Control player;
        var carControl = who.control as CarControl;

        if (carControl && carControl.child_controls.Count > 0)
        {
            player = carControl.child_controls[0];
        }
        else
        {
            player = who.control;
        }

        if ((PoliceManager.me.Stars == 0) && (InputControl.firstUser.currentPlayer == player))
            PoliceManager.me.AddPointsToStar(1f);

        if (IsDead)
        {
            OnDead();

            if (InputControl.firstUser.currentPlayer == player) 
                PoliceManager.me.AddPointsToStar(-1f);
        }
    }

    /// <summary>
    /// Fills any missing traffic references from Input's object. With Stars at 0 or below, it syncs
    /// the state to whichever traffic component is enabled, and car traffic wins because it is
    /// checked last.
    /// </summary>
    public void UpdateTrafficVars()
    {
        if (_humanTraffic == null && Input)
            _humanTraffic = Input.GetComponent<AI_Human_Traffic>();

        if (_carTraffic == null && Input) 
            _carTraffic = Input.GetComponent<AI_Car_Traffic>();
        
        if(PoliceManager.me.Stars > 0) 
            return;

        if (_humanTraffic && _humanTraffic.enabled)
            CurrentState = PoliceState.IamTraffic;

        if (_carTraffic && _carTraffic.enabled)
            CurrentState = PoliceState.InCar;
    }

    //-----------Выкидываем цель из машины sometimes------
    //-----------Вытаскиваем цель тогда когда она стоит или подходит близко-----
    private void NeedToGetOutTargetFromCar()
    {
        // Only officers on foot do this, every 3 s. If the target sits in a car slower than 6
        // within 15 units and no officer is already in LeftTargetFromCar, this one starts pulling
        // it out, so at most one pull-out is started at a time.
        if (IsPoliceInCar())
            return;

        _lastTimeCheckGetOutTarget += Time.deltaTime;

        if (_lastTimeCheckGetOutTarget < 3f)
            return;

        _lastTimeCheckGetOutTarget = 0;

        if (AiTarget.IsCarControl && AiTarget.Speed < 6f && AiTarget.GetDistToTarget(BodyPos) < 15f && !PoliceManager.me.CheckStateInPolices(PoliceState.LeftTargetFromCar))
        {
            CurrentState = PoliceState.LeftTargetFromCar;
            attackSystem.GetOutTargetFromCar(false);
            wasCalledGetInCar = false;
        }
    }

    //Полицейский решает атаковать или двигаться к цели
    private void CloseToHitTarget(AI_Target target)
    {
        // Line of sight from the head decides Shoot versus MoveToTarget; the attack timer is reset
        // either way so the next Shoot gets its full fireTime.
        bool see = IsRayHitsTargetFromHead();
        ResetShootingTime();

        if (see)
        {
            UpdateWeapon();
            CurrentState = PoliceState.Shoot;
        }
        else
        {
            CurrentState = PoliceState.MoveToTarget;
        }
    }


    /// <summary>
    /// While the officer's player has a parent control during Shoot, this timer accumulates; after
    /// more than 4 s the officer is forced into InCar with the car system driving to the target.
    /// Without a parent the timer resets.
    /// </summary>
    private void CheckParentAndHisState()
    {
        if (!_player)
            return;

        if (_player.parent_control)
        {
            _lastTimeCheckInCar += Time.deltaTime;

            if (_lastTimeCheckInCar > 4f)
            {
                _lastTimeCheckInCar = 0;
                Debug.LogError("Ошибка состояния. Есть parent, но состоянии shoot.");
                _currentState = PoliceState.InCar;
                _policeCarSystem.CurrentState = CarState.DriveToTarget;
            }
        }
        else
        {
            _lastTimeCheckInCar = 0;
        }
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so the officer returns to its car when the target drives
    /// faster than 2 or is farther than 20 units. For example, a target on foot 25 units away
    /// triggers GoToCar, while a car moving at speed 1 and 10 units away does not.
    /// </summary>
    private void CheckGetInCar()
    {
        if (CurrentState == PoliceState.InCar)
            return;

        if (_policeCarSystem != null && _policeCarSystem.CarControl)
        {
            //Если цель движется или же далеко то вернуться в машину 
            if (AiTarget.IsCarControl && AiTarget.Speed > 2f || AiTarget.GetDistToTarget(BodyPos) > 20f)
            {
                CurrentState = PoliceState.GoToCar;
            }
        }
    }

    private void ResetShootingTime()
    {
        _lastTimeAttack = 0;
    }

    #endregion

    #region Weapone system

    //Задает стартовое оружие полицейского, если тип не unknown
    public void GenerateWeapon(Weapone.Type type = Weapone.Type.Unknow)
    {
        if (type == Weapone.Type.Unknow)
            return;
        _startWeapon = type;
        _currentWeapon = _startWeapon;
    }

    //Обновление текущей экиперовки полицейского
    internal void UpdateWeapon()
    {
        _currentWeapon = _startWeapon;
        attackSystem.GivePlayerWeapon(_currentWeapon);
    }

    //Включение кулачного боя когда рядом
    private void CheckHandAttackDistance()
    {
        // Within 1.3 units of a target on foot the officer fights with fists, and the weapon is
        // handed over again on every Shoot frame while that holds; moving away brings back the
        // start weapon.
        if (AiTarget.Trfm && AiTarget.GetDistToTarget(BodyPos) < 1.3f && !AiTarget.IsCarControl)
        {
            _currentWeapon = Weapone.Type.Player_Hand;
            attackSystem.GivePlayerWeapon(_currentWeapon);
        }
        else
        {
            if (_currentWeapon == Weapone.Type.Player_Hand)
                UpdateWeapon();
        }
    }

    #endregion

    #region Other

    //Отрендомить место атаки расчитав коэффицент x и y + проверка возможности пройти
    private Vector2? CalcCoefficients(float dist, float maxRadius = 2f)
    {
        // Each retry widens maxRadius by 3, trying 2, 5 and 8; the call at 11 returns null, so
        // there are at most three attempts.
        if (maxRadius > 10f)
            return null;

        // Forward distance grows with the square of how far the officer is from
        // ClosestMovementDistance. For example, a gap of 3 gives 9/15+1 = 1.6, and a gap of 6
        // gives 3.4, which is clamped to 2 at radius 2 but stays 3.4 at radius 5.
        float a = Mathf.Clamp(
            Mathf.Pow(dist - attackSystem.ClosestMovementDistance, 2f) / 15f + 1f,
            1f,
            maxRadius);

        // The sideways part uses the rest of the radius on a random side; in the examples above
        // that is ±0.4, then 0 at radius 2 and ±1.6 at radius 5.
        var randomRangeY = (maxRadius - a) * (mRandom.Range(0f, 1f) < 0.5f ? -1 : 1);
        // When the officer is closer than ClosestMovementDistance, the forward part is negated so
        // the point lies behind along the body's forward axis.
        if (dist < attackSystem.ClosestMovementDistance)
            a *= -1f;

        var v2 = new Vector2(randomRangeY, a);

        Vector3 point = BodyPos +
                        (_player.body.transform.right * v2.x + _player.body.transform.forward * v2.y);

        var bugCheck = movementSystem.GetPathCorners(point);

        // A candidate is rejected when the officer's current head has no line of sight or when the
        // path has fewer than two corners.
        if (!IsRayHitsTargetFromHead() ||
            (bugCheck == null || bugCheck.Length <= 1)
        )
            return CalcCoefficients(dist, maxRadius + 3f);

        return v2;
    }

    private bool IsRayHitsTargetFromHead()
    {
        RaycastHit hit = WhatPoliceSee(aiTarget, attackSystem.distToShoot);
        // A hit counts if the collider belongs to the target's object; a hit on a ragdoll bone
        // replaces that result with whether the bone's player is the target's player.
        bool inHit = (hit.collider && hit.collider.gameObject == aiTarget.GO);

        var ragdollBone = hit.collider?.GetComponent<RagDoll_Bone>();
        if (ragdollBone)
            inHit = ragdollBone.GetPlayerControl() == aiTarget.GetPlayerControl;

        return inHit;
    }

    //Рейкаст чтоб полиция видела цель
    private RaycastHit WhatPoliceSee(AI_Target target, float distance)
    {
        // The ray goes from the head toward the target's AimPosition and is limited to the given
        // distance, with the officer's own body passed to the raycast. On a miss the result is a
        // default RaycastHit whose collider is null.
        Vector3 myPos = HeadPos;

        Vector3 targetPos = target.AimPosition;
        Vector3 direction = (targetPos - myPos).normalized;

        Debug.DrawRay(myPos, direction * distance, Color.yellow);
        var ray = new Ray(myPos, direction);

        var hit = new RaycastHit();
        if (hPhysics.RaycastNoTriggers(ray, ref hit, distance, _player.body))
            return hit;

        return default;
    }

    #endregion

    public bool IsPoliceInCar()
    {
        return (Control as CarControl) != null;
    }

    /// <summary>
    /// True when Control has a first child control that has a parent set.
    /// </summary>
    public bool HasParentControl()
    {
        return Control && Control.child_controls.Count > 0 && Control.child_controls[0].parent_control;
    }

    private void InternalGetInPoliceCar(CarControl car)
    {
        // Asks for the right-hand seat (isLeft false) at zIndex 0. The officer's nav object is
        // handed to the enter logic, which approaches the door at speed 18, and enter_to_control
        // is assigned after the sit data is set.
        var id = new Sitdown.SitID() {isLeft = false, zIndex = 0};

        _player.enterTo.SetUpAgent(movementSystem.NavMeshObject);
        

        _player.enterTo.InitSitDataForControl(new Control.SetParentData()
        {
            control = car,
            sitID = id
        });

        _player.enterTo.moveSpeedToDoor = 18f;
        _player.enterTo.enter_to_control = car;
    }

    private void CheckRagdolled()
    {
        // If the target is ragdolled, its ragdoll is in use and it is within 5 units, the officer
        // idles. Idle returns before the throttled checks, so no second coroutine starts while it
        // waits.
        if (AiTarget.GetPlayerControl && AiTarget.GetPlayerControl.ragdoll.isRagdolled &&
            AiTarget.GetPlayerControl.ragdoll.isUsed() &&
            AiTarget.GetDistToTarget(BodyPos) < 5f)
        {
            _currentState = PoliceState.Idle;
            StartCoroutine(WaitForRagdoll());
        }
    }

    private IEnumerator WaitForRagdoll()
    {
        // Polls once per second and resumes shooting only after the ragdoll ends.
        do
        {
            yield return new WaitForSeconds(1f);
        } while (AiTarget.GetPlayerControl.ragdoll.isRagdolled);

        _currentState = PoliceState.Shoot;
    }

    //Если покинул полицейский машину
    public void LeftCar()
    {
        // After leaving the car the old path is dropped and a new attack point is chosen on foot.
        _corners = null;
        CurrentState = PoliceState.CalculateAttackPoint;

        SetPoliceIcon(false);
    }

    /// <summary>
    /// Returns null when dead, the on-foot corners when outside a car, and the car system's path
    /// when in a car.
    /// </summary>
    public Vector3[] GetMovementPath() //Local
    {
        if (IsDead)
            return null;

        if (CurrentState != PoliceState.InCar)
            return movementSystem.Corners;

        return _policeCarSystem.GetMovementPath();
    }

    public void SwitchTrafficBehavior(bool isTrafficBehavior, Transform target = null)
    {
        // Traffic references are refreshed first because both branches depend on them.
        UpdateTrafficVars();

        // Traffic mode prefers car traffic when a car system with a car exists and the officer is
        // in it, and walking traffic otherwise; with neither component the state is left
        // unchanged.
        if (isTrafficBehavior)
        {
            ResetAttackAndMovement();
            if (_carTraffic && _policeCarSystem != null && _policeCarSystem.CarControl && IsPoliceInCar())
            {
                CurrentState = PoliceState.InCar;
                _policeCarSystem.SetCurrentState(CarState.IamCarTraffic);
                _policeCarSystem.EnableSirena(CarSirena.State.NotActive);
                _carTraffic.enabled = true;
            }
            else if (_humanTraffic)
            {
                CurrentState = PoliceState.IamTraffic;
                _humanTraffic.enabled = true;
            }
        }
        else
        {
            // Chase mode disables both traffic components, optionally retargets, then drives with
            // the siren on if in a car, or chases on foot otherwise.
            if (_carTraffic)
                _carTraffic.enabled = false;
            if (_humanTraffic)
                _humanTraffic.enabled = false;

            if (target != null) AiTarget.SetNewTarget(target);

            if (_policeCarSystem != null && _policeCarSystem.CarControl && IsPoliceInCar())
            {
                CurrentState = PoliceState.InCar;
                _policeCarSystem.SetCurrentState(CarState.DriveToTarget);
                _policeCarSystem.EnableSirena(CarSirena.State.Active);
                _policeCarSystem.InitState();
            }
            else
            {
                CurrentState = PoliceState.MoveToTarget;
            }
        }
    }

    private void ResetAttackAndMovement()
    {
        if (attackSystem != null)
            attackSystem.StopShooting();
        if (movementSystem != null)
            movementSystem.StopMovement();
    }

    public Control GetParentConrol()
    {
        // GetInPoliceCarState uses a non-null result as the sign that entry has finished.
        if (_player && _player.parent_control)
            return _player.parent_control;

        return null;
    }


    //Для миникартой нужно удалять объект
    private void DisablePolice()
    {
        // Called from OnDestroy, OnDisable and OnDead, so the removal can happen more than once
        // for the same officer.
        PoliceManager.me.RemovePolice(this);
    }

    private MiniMap_Icon _mapIcon;

    //Устанавливает специальные иконки для полицейского если тот в машине
    //Добавляет миникарте если до сих пор живы
    public void SetPoliceIcon(bool isPoliceCarIcon, bool enable = true)
    {
        // Writes only changed values, and RestartIcon runs only when the texture actually changes,
        // so calling this every frame costs little.
        if (_mapIcon.enabled != enable)
            _mapIcon.enabled = enable;

        if (isPoliceCarIcon && _mapIcon.spriteTexture != PoliceManager.me.policeCarIcon)
        {
            _mapIcon.spriteTexture = PoliceManager.me.policeCarIcon;
            _mapIcon.RestartIcon();
        }
        else if (!isPoliceCarIcon && _mapIcon.spriteTexture != PoliceManager.me.policemanIcon)
        {
            _mapIcon.spriteTexture = PoliceManager.me.policemanIcon;
            _mapIcon.RestartIcon();
        }
    }

    private void CheckPoliceIcon()
    {
        // The icon is hidden within 15 units of any barricade point and otherwise shown; the car
        // icon is used when HasParentControl is true.
        var barricadePoints = PoliceRoadBarricade.me?.barricadePoints;

        if (barricadePoints is {Count: > 0})
        {
            foreach (var barricadePoint in barricadePoints)
            {
                if ((barricadePoint.transform.position - BodyPos).magnitude < 15f)
                {
                    SetPoliceIcon(HasParentControl(), false);
                    return;
                }
            }
        }

        SetPoliceIcon(HasParentControl());
    }

    //Вызывается когда умер
    public void OnDead()
    {
        // _isDisabled makes the loot drop and cleanup run once, even if LiveChanged reports death
        // again.
        if (_isDisabled)
            return;

        // The loot is placed around the officer's own body position, offset randomly; whether a
        // crate is actually created is up to TryCreateOne.
        LootGlobalData.InitData par = new LootGlobalData.InitData();
        {
            par.lootType = Loot.Type.Aspirine;
            par.setBulletsCount = 6; // Кол-во пачек пуль
            par.isNeedRandomPos = true; //Спавнить ящичек в случайным образом оффсетнувшись возле игрока
            par.ignoreBody = Input.currentPlayer.body; //Какого игрока не спавнить возле
            par.setPos = Input.currentPlayer.body_pos; //К какому игроку начать оффсетится и рассчитывать
            par.InitRandomDropLive();
        }

        LootGlobalData.me.TryCreateOne(par, Input.currentPlayer);

        DisablePolice();
        if (_policeCarSystem != null)
            _policeCarSystem.StopPoliceMovement();

        _mapIcon.enabled = false;
        _isDisabled = true;
    }
}
