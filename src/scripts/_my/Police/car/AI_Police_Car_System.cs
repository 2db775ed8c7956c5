/*
 * Drives a police car through a per-frame state machine that issues its commands as external
 * input-button values. _Update first reconciles the car state with the policeman's own state, then
 * keeps a helper NavMeshAgent object just ahead of the car, then dispatches on CurrentState.
 * DriveToTarget picks a chase point around the target, with box overlap checks at each candidate,
 * plans a NavMesh path and steers to its next corner, braking on sharp turns. After both driving
 * states, a shared branch checks for a front blocker that forces DriveBack, and for a slow, near
 * target that starts GettingOut. Init must run before _Update, because it creates the agent object
 * and the gizmo helper that later steps use.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

//Класс движения для патрульных в машине
[Serializable]
public class AI_Police_Car_System
{
    //Машина

    public CarControl CarControl;
    /// <summary>
    /// Backing field for CurrentState; serialized so the state can be watched and set in the
    /// inspector.
    /// </summary>
    [SerializeField] private CarState _currentState;
    private NavMeshAgent _agent;
    public GameObject NavAgentObject;
    private AI_Police _aiPolice;
    private Vector3[] _corners;
    private Vector3[] _driveSidePoints;
    /// <summary>
    /// Interval between DriveToTargetState recomputations; at 0.2 s and 60 fps that is about one
    /// pass every 12 frames.
    /// </summary>
    [FormerlySerializedAs("UpdateMethodsSec")] [SerializeField] private float _updateMethodsSec = 0.2f;
    /// <summary>
    /// Half extents of the boxes probed in front of and behind the car, and at the target's front
    /// and back chase points; the gizmo draws them doubled to full size.
    /// </summary>
    private Vector3 frontBackBoxOverplap = new Vector3(0.8f, 0.4f, 0.4f);
    /// <summary>
    /// Half extents of the box probed at each side chase point, rotated with the target's body.
    /// </summary>
    private Vector3 sidesBoxOverlap = new Vector3(0.75f, 0.5f, 2.5f);
    private MyDrawGizmo _myDrawGizmo;
    /// <summary>
    /// Written by DriveToPoint on each call; the serialized fields let the last brake and throttle
    /// values be seen in the inspector.
    /// </summary>
    [SerializeField] float tormoz;
    [SerializeField] float gaz=1;
    /// <summary>
    /// Accumulates while a front blocker is found and the car is slower than 1; CheckFaceObstacle
    /// uses it to switch to DriveBack.
    /// </summary>
    private float _lastTimeObstacle;
    private float _targetSpeed;
    private float _lastTimeToExit;
    private float _lastTimeDriveBack;
    private float _lastTimeTargetStop;
    /// <summary>
    /// A target slower than this may trigger GettingOut, and a target faster than this sends
    /// GettingOut back to DriveToTarget.
    /// </summary>
    float _minTargetSpeedToGetOut = 3f;
    /// <summary>
    /// Distance under which a slow target triggers GettingOut.
    /// </summary>
    float _minDistToStartTormoz = 15f;

    private float _lastTimeGetOutFromCar;
    private float _lastTimeDriveToTarget;
    private float _lastTimeCaclChasePos;
    /// <summary>
    /// Time since the exit request in GetOutOfCar; after 4 s the request is allowed again.
    /// </summary>
    private float _lastTimeGettingOut;
    
    public CarState CurrentState
    {
        get => _currentState;
        set => _currentState = value;
    }
    private float _lastTimeCheckFaceObstacle;
    /// <summary>
    /// Set true when backing up because the target is behind, false when backing up from a blocker
    /// or when DriveBack ends.
    /// </summary>
    private bool _needRazvorot;
    /// <summary>
    /// Keeps ExitFromParent to one call per attempt; DriveToTargetState clears it on each pass.
    /// </summary>
    private bool isCalledExitFromCar;
    private Vector3 _chasingPosition;
    /// <summary>
    /// Size of the car body mesh bounds, read in Init; it stays zero without a MeshCollider, which
    /// puts the front and back probes at the body position. With a z of 4.5, the probes sit 2.5
    /// from the body position.
    /// </summary>
    private Vector3 carSize;
    
    float Dist2Target => _aiPolice.AiTarget.GetDistToTarget(_aiPolice.BodyPos);
    Vector3 DirToTarget => (_aiPolice.AiTarget.Position - _aiPolice.BodyPos).normalized;

    private Collider[] _forwardObstacles = new Collider[10];


    /// <summary>
    /// Reverse throttle as a function of the time spent in DriveBack; taken from PoliceManager in
    /// Init.
    /// </summary>
    private AnimationCurve _carSpeedDriveBackCurve;
    /// <summary>
    /// CreateNavMeshObject must run before the gizmo setup, because it creates _myDrawGizmo and
    /// also assigns CarControl, which the size lookup below reads.
    /// </summary>
    public void Init(AI_Police police)
    {
        _aiPolice = police;
        Transform body = _aiPolice?.Input?.currentOrParent?.body?.transform;
        CreateNavMeshObject(body);
        _myDrawGizmo.police = _aiPolice;
        _myDrawGizmo.boxOverlap = frontBackBoxOverplap;
        _carSpeedDriveBackCurve = PoliceManager.me?.carSpeedDriveBackCurve;
        if (CarControl != null && CarControl.body)
        {
            MeshCollider bodyMeshCollider = CarControl.body.GetComponent<MeshCollider>();
            if (bodyMeshCollider)
            {
                carSize = bodyMeshCollider.sharedMesh.bounds.size;
            }
        }

        _myDrawGizmo.carSize = carSize;
        // Starting state depends on the wanted stars; see InitState.
        InitState();
    }

    /// <summary>
    /// Destroys the helper agent object, which is parented beside the car and would otherwise
    /// outlive this system.
    /// </summary>
    public void OnDisable()
    {
        if (NavAgentObject)
        {
            UnityEngine.Object.Destroy(NavAgentObject);
        }
    }

    public void _Update()
    {
        CheckSomeStates();
        if (CurrentState == CarState.OutOfCar)
        {
            return;
        }
        // Places the agent 2 units ahead and 0.5 up from the body each frame, so path queries
        // start from the front of the car.
        NavAgentObject.transform.localPosition =_aiPolice.BodyPos + _aiPolice.Body.transform.forward*2+ Vector3.up*0.5f;
        DoCurrentState();
    }

    /// <summary>
    /// Handles a car marked OutOfCar while the policeman is still InCar: driving resumes if he
    /// still has a parent control, otherwise he switches to shooting.
    /// </summary>
    void CheckSomeStates()
    {
        if (CurrentState == CarState.OutOfCar && _aiPolice.CurrentState == PoliceState.InCar)
        {
            if (_aiPolice.HasParentControl())
            {
                CurrentState = CarState.DriveToTarget;
            }
            else
            {
                _aiPolice.CurrentState = PoliceState.Shoot;
            }
        }
    }
    //Выполняем код для текущего состояния
    private void DoCurrentState()
    {
        // DriveToTarget and DriveBack jump into the OutOfCar case, so the obstacle and stop checks
        // run after them. _Update returns before reaching here in OutOfCar, so that case is only
        // entered through these jumps.
        switch (CurrentState)
        {
            case CarState.Idle:
                IdleState();
                break;
            case CarState.DriveToTarget:
                DriveToTargetState();
                goto case CarState.OutOfCar;
            case CarState.DriveBack:
                DriveBackState();
                goto case CarState.OutOfCar;
            case CarState.GettingOut:
                GettingOutState();
                break;
            case CarState.IamCarTraffic:
                IamCarTrafficState();
                break;
            case CarState.OutOfCar:
                CheckFaceObstacle();
                if (!PoliceManager.me.isAlwaysPoliceInCar)
                {
                    CheckNearTargetToStop();
                }
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Releases point following and the throttle, leaving the car to coast.
    /// </summary>
    private void IdleState()
    {
        _aiPolice.Input.buts.SetMoveToPoint(false, Vector3.zero,0);
        _aiPolice.Input.buts.SetValExternal(InputBut.But.Car_Gaz, 0f);
    }

    /// <summary>
    /// A car acting as traffic keeps its siren off.
    /// </summary>
    private void IamCarTrafficState()
    {
        EnableSirena(CarSirena.State.NotActive);
    }

    /// <summary>
    /// Runs only once every _updateMethodsSec of accumulated frame time. It then turns the target
    /// car when the chase point is within 1.5 and the target lies 30–60° off the heading; backs up
    /// when the target is more than 135° behind; otherwise follows the NavMesh path.
    /// </summary>
    private void DriveToTargetState()
    {
        _lastTimeDriveToTarget += Time.deltaTime;
        if (_lastTimeDriveToTarget < _updateMethodsSec)
        {
            return;
        }

        _lastTimeDriveToTarget = 0;
        isCalledExitFromCar = false;
        CheckHavePolicemanState();

        Vector3 targetPos = GetTargetPosition();
        if (_aiPolice?.Player?.InCar?.carState == PlayerInCar.CarState.InCar)
        {
            EnableSirena(CarSirena.State.Active);
        }
        // Zero means GetTargetPosition found no target and has already switched to Idle.
        if (targetPos == Vector3.zero)
        {
            return;
        }

        Vector3 forward = _aiPolice.Input.currentOrParent.body.transform.forward;
        var dirToPoint = (targetPos - _aiPolice.BodyPos);

        // The angle is taken to the target itself, while the distance is taken to the chase point.
        float angle = Vector3.Angle(forward, DirToTarget);
        // The sign of this cross product gives the side the target is on; TryToTurnTargetCar picks
        // the steering from it.
        float cross = nHelp.Cross(DirToTarget.xz(), forward.xz());
        float distance2P = dirToPoint.magnitude;
        if (angle > 30 && angle < 60 && distance2P < 1.5f)
        {
            TryToTurnTargetCar(cross);
        }
        else
        {
            // For example, a target straight behind gives about 180°, which is above 135, so the
            // car starts reversing.
            if (Mathf.Abs(Vector3.SignedAngle(DirToTarget, CarControl.body.transform.forward, Vector3.up)) > 135)
            {
                Transform bodyTransform = _aiPolice.Body.transform;
                Vector3 backDir = -bodyTransform.forward;
                // Probes behind the car at the same offset used for the front probe; if it is
                // occupied the state is left unchanged and the check repeats on the next pass.
                Vector3 point = _aiPolice.BodyPos + backDir * carSize.z/1.8f + Vector3.up * .3f;
                bool hasFrontBlocker = IsCollisionAtPoint(point,frontBackBoxOverplap,bodyTransform.localRotation);
                if (hasFrontBlocker)
                {
                    return;
                }
                CurrentState = CarState.DriveBack;
                _needRazvorot = true;
                return;
            }

            DriveToPointByNavMesh(targetPos);
        }
    }
    /// <summary>
    /// Recreates the agent when it is missing. The path's first corner is its start, so the car
    /// steers to _corners[1], the next turn.
    /// </summary>
    private void DriveToPointByNavMesh(Vector3 targetPos)
    {
        if (_agent == null || NavAgentObject == null)
        {
            Transform body = _aiPolice?.Input?.currentOrParent?.body?.transform;
            CreateNavMeshObject(body);
        }
        //Если можем добраться до точки, то едем
        if (AI_NavMesh.me.CanDriveToNavMeshPoint(targetPos, _agent, ref _corners))
        {
            DriveToPoint(_corners[1]);
        }
    }
    private void DriveBackState()
    {
        // The curve is sampled at the time already spent backing up, which is reset to 0 whenever
        // the state goes back to DriveToTarget.
        float carSpeedDriveBack = _carSpeedDriveBackCurve.Evaluate(_lastTimeDriveBack);
        _aiPolice.Input.buts.SetMoveToPoint(false, Vector3.zero, 0);
        
        // Positive when the target lies to the car's right; with a positive curve value that gives
        // Car_Left 1, otherwise -1.
        float speedMultiplierBasedOnAngle = Vector3.Dot(_aiPolice.Body.transform.right, DirToTarget);
        _aiPolice.Input.buts.SetValExternal(InputBut.But.Car_Gaz, -carSpeedDriveBack);
        // While the heading is more than 50° off the target, keep reversing and steering. Within
        // 50°, brake if faster than 2, and resume driving once slower than 1 with a curve value
        // under 0.3.
        if (Mathf.Abs(Vector3.SignedAngle(DirToTarget, CarControl.body.transform.forward, Vector3.up)) > 50)
        {
            _aiPolice.Input.buts.SetValExternal(InputBut.But.Car_Left, carSpeedDriveBack * speedMultiplierBasedOnAngle > 0 ? 1 : -1);
        }
        else
        {
            if (_aiPolice.Speed > 2)
            {
                _aiPolice.Input.buts.SetValExternal(InputBut.But.Car_HandBreak, 1f);
                _aiPolice.Input.buts.SetValExternal(InputBut.But.Car_HandBreak, .5f);
                _aiPolice.Input.buts.SetValExternal(InputBut.But.Car_Gaz,0);
            }

            if (_aiPolice.Speed < 1 && carSpeedDriveBack<.3f)
            {
                CurrentState = CarState.DriveToTarget;
                _lastTimeDriveBack = 0;
                _needRazvorot = false;
            }
        }

        // A second exit: once the curve value falls under 0.2 and the car is nearly still in
        // either direction, backing up ends even if the heading is still off.
        if (carSpeedDriveBack < .2f && Mathf.Abs(_aiPolice.Speed) < .5f)
        {
            CurrentState = CarState.DriveToTarget;
            _lastTimeDriveBack = 0;
            _needRazvorot = false;
        }

        _lastTimeDriveBack += Time.deltaTime;
    }

    /// <summary>
    /// Full brake within 8 of the target, or within 10 when faster than 10. For example, at
    /// distance 9 and speed 12 the gas is 0 and the brakes are 1. The values set after DriveToPoint
    /// override the ones it wrote.
    /// </summary>
    private void GettingOutState()
    {
        float tormoz = 0;
        if (Dist2Target < 10 && _aiPolice.Speed > 10 || Dist2Target < 8)
        {
            tormoz = 1;
        }
        Vector3 targetPos = GetTargetPosition();
        DriveToPoint(targetPos);
        _aiPolice.Input.buts.SetValExternal(InputBut.But.Car_Gaz, 1 - tormoz);
        _aiPolice.Input.buts.SetValExternal(InputBut.But.Car_Tormoz, tormoz);
        _aiPolice.Input.buts.SetValExternal(InputBut.But.Car_HandBreak,tormoz);
        if (_aiPolice.Speed < 0.3f)
        {
            GetOutOfCar();
        }

        if (_aiPolice.AiTarget.Speed > _minTargetSpeedToGetOut)
        {
            CurrentState = CarState.DriveToTarget;
        }
    }

    /// <summary>
    /// Creates the helper object as a sibling of the body, 1.4 ahead of it. The agent is added only
    /// if a NavMesh point is found within 40; the enable toggle re-places an agent that is not on
    /// the mesh. CarControl and the gizmo are set whether or not the agent was added.
    /// </summary>
    private void CreateNavMeshObject(Transform body)
    {
        if (body == null)
        {
            return;
        }
        NavAgentObject =new GameObject(){name = "NavAgentCar"};
        var t = NavAgentObject.transform;
        t.parent = body.parent;
        t.position = body.position + body.forward * 1.4f;
        UnityEngine.AI.NavMeshHit hit;
        if (UnityEngine.AI.NavMesh.SamplePosition(t.position, out hit,40f,1))
        {
            t.position = hit.position;
            _agent = NavAgentObject.AddComponent<NavMeshAgent>();
            _agent.radius = 1f;
            if (_agent.isOnNavMesh == false)
            {
                _agent.enabled = false;
                _agent.enabled = true;
                Debug.LogError("Создали агента не на навмеше!");
            }
        }
        CarControl = _aiPolice.Input.currentOrParent as CarControl;
        _myDrawGizmo = NavAgentObject.AddComponent<MyDrawGizmo>();
    }

    //Проверяем, не заменил ли полицейский робота
    private void CheckHavePolicemanState()
    {
        // If the policeman is controlled through a PlayerControl, the car goes OutOfCar; if that
        // control also has no parent, the policeman switches to Shoot.
        if (!_aiPolice)
        {
            return;
        }
        PlayerControl playerPoliceControl = _aiPolice.Control as PlayerControl;
        if (!playerPoliceControl)
        {
            return;
        }
        if (!playerPoliceControl.parent_control)
        {
            _aiPolice.CurrentState = PoliceState.Shoot;
        }
        CurrentState = CarState.OutOfCar;
    }

    //Собираем все возможные точки сбоку и выбираем ближайшую к машине полицейского, если робот уже приблизился к цели
    private Vector3? GetNearestPossiblePointFromList(Vector3[] points, float[] disPoints)
    {
        // Arrays of different length give null. Each pass takes the current smallest distance and
        // returns its point if the box there is free; otherwise it sets that distance to MaxValue
        // so the next pass tries the next nearest. For distances {5, 3}, index 1 is tried first,
        // then index 0. The distance array is changed in place.
        if (points.Length != disPoints.Length)
        {
            return null;
        }
        for (int i = 0; i < disPoints.Length; i++)
        {
            int index = Array.IndexOf(disPoints, Enumerable.Min(disPoints));
            if (!IsCollisionAtPoint(points[index], sidesBoxOverlap,_aiPolice.AiTarget.Body.rotation))
            {
                return points[index];
            }
            else
            {
                disPoints[index] = float.MaxValue;
            }
        }

        return null;
    }
    private bool IsCollisionAtPoint(Vector3 point, Vector3 halfExtents, Quaternion rot)
    {
        // True if any collider overlaps the box, with the layer mask given as the bitwise
        // complement of the constant.
        return Physics.CheckBox(point, halfExtents, rot, ~131072);
    }
    //Разворачиваем машину цели
    private void TryToTurnTargetCar(float cross)
    {
        // Drops point following and drives at full gas with 0.8 steering, its direction chosen by
        // the sign of cross.
        _aiPolice.Input.buts.SetMoveToPoint(false, Vector3.zero, 0);
        _aiPolice.Input.buts.SetValExternal(InputBut.But.Car_Left, cross < 0 ? 0.8f : -0.8f);
        _aiPolice.Input.buts.SetValExternal(InputBut.But.Car_Gaz, 1);
    }
    
    //Включаем/Выключаем сирену на трафик машине
    public void EnableSirena(CarSirena.State setState)
    {
        // Does nothing when the car has no siren.
        CarSirena sirena = CarControl?.sound?.sirena;
        if (!sirena)
        {
            return;
        }
        sirena.SetState(setState);
    }

    //Вычисляем ближайшую к нам определённую точку относительно цели
    private void CalcChasingPosition(Vector3 who)
    {
        // Writes its result to _chasingPosition and reuses the shared point and distance arrays.
        // GetNearPoints gives the front point at index 0, the back point at 1, and the two side
        // points at 2 and 3. With no points, the target's body position is used.
        nearTargetPoints = _aiPolice.AiTarget.GetNearPoints();

        if (nearTargetPoints == null || nearTargetPoints.Length < 1)
        {
            _chasingPosition = _aiPolice.AiTarget.Body.position;
            return;
        }

        // список ближайших точек
        nearForwBackPoints[0] = nearTargetPoints[0];
        nearForwBackPoints[1] = nearTargetPoints[1];
        nearSidePoints[0] = nearTargetPoints[2];
        nearSidePoints[1] = nearTargetPoints[3];
        float distComp03 = (nearSidePoints[0] - who).magnitude;// сравниваемая дистанция 0--->3 точка
        float distComp05 = (nearSidePoints[1] - who).magnitude;// сравниваемая дистанция 0--->5 точка
        distanceNearPoints[0] = distComp03;
        distanceNearPoints[1] = distComp05;

        //--------------Если робот сзади и нет блокирующего объекта спереди цели, то выбираем переднюю позицию
        if (Vector3.Dot(_aiPolice.AiTarget.Body.transform.forward, _aiPolice.Dir2Target) < 0 &&
            !IsCollisionAtPoint(nearForwBackPoints[0], frontBackBoxOverplap,_aiPolice.AiTarget.Body.rotation))
        {
            _chasingPosition = nearForwBackPoints[0];
            return;
        }
        //--------------------Если нет блокирующего попутного объекта, то выбираем боковую точку
        Vector3? possiblePoint = GetNearestPossiblePointFromList(nearSidePoints, distanceNearPoints);
        if (possiblePoint != null)
        {
            _chasingPosition = (Vector3) possiblePoint;
            return;
        }
        //--------------------Если нет блокирующего попутного объекта, то выбираем переднебоковую точку
        distanceForwBackPoints[0] = (nearForwBackPoints[0] - who).magnitude;
        distanceForwBackPoints[1] = (nearForwBackPoints[1] - who).magnitude;
        possiblePoint = GetNearestPossiblePointFromList(nearForwBackPoints, distanceForwBackPoints);
        if (possiblePoint != null)
        {
            _chasingPosition = (Vector3) possiblePoint;
            return;
        }
        

        _chasingPosition =_aiPolice.AiTarget.Body.position;
    }

    /// <summary>
    /// A car target gets a chase point around it; any other target gets its raw position. With no
    /// target transform the state becomes Idle and zero is returned, which callers treat as no
    /// target.
    /// </summary>
    private Vector3 GetTargetPosition()
    {
        if (_aiPolice && _aiPolice.AiTarget.Trfm != null)
        {
            if (_aiPolice.AiTarget.IsCarControl)
            {
                CalcChasingPosition(_aiPolice.Body.position);
                return _chasingPosition;
            }

            return _aiPolice.AiTarget.Position;
        }
        CurrentState = CarState.Idle;
        return Vector3.zero;
    }

    /// <summary>
    /// Buffers reused on each CalcChasingPosition call; nearTargetPoints is replaced by the array
    /// that GetNearPoints returns.
    /// </summary>
    private Vector3[] nearTargetPoints = new Vector3[4];
    private Vector3[] nearForwBackPoints = new Vector3[2];
    private float[] distanceForwBackPoints = new float[2];
    private Vector3[] nearSidePoints = new Vector3[2];
    private float[] distanceNearPoints = new float[2];


    //Находим препятствие впереди, тормозим и выбираем позицию и сбрасываемся на дефолтную позицию, 
    //если скорость меньше 1 и таймер пройдет необходимое время
    private void CheckFaceObstacle()
    {
        // Skipped while backing up and sampled every 0.25 s. A blocker while slower than 1 adds
        // only the current frame's delta per sample, so at 60 fps about 8 blocked samples (about 2
        // s) pass 0.125. The counter is not reset when the blocker disappears.
        if (CurrentState == CarState.DriveBack)
        {
            return;
        }
        float updateSec = 0.25f;
        _lastTimeCheckFaceObstacle += Time.deltaTime;
        if (_lastTimeCheckFaceObstacle < updateSec)
        {
            return;
        }
        _lastTimeCheckFaceObstacle = 0;
        Transform bodyTransform = _aiPolice.Body.transform;
        Vector3 frontDir = bodyTransform.forward;
        Vector3 point = _aiPolice.BodyPos + frontDir * carSize.z/1.8f + Vector3.up * .3f;
        bool hasFrontBlocker = IsCollisionAtPoint(point,frontBackBoxOverplap,bodyTransform.localRotation);
        if (!hasFrontBlocker)
        {
            return;
        }
        
        float blockUpdateSec = 0.5f * updateSec;
        if (_aiPolice.Speed < 1)
        {
            if (_lastTimeObstacle >blockUpdateSec)
            {
                _lastTimeObstacle = 0;
                CurrentState = CarState.DriveBack;
                _needRazvorot = false;
            }
            _lastTimeObstacle += Time.deltaTime;
        }
        else
        {
            _lastTimeObstacle = 0;
        }
    }

    /// <summary>
    /// A distance of zero or less is ignored. A target under 3 speed and within 15 for more than
    /// 0.1 s switches to GettingOut; the timer resets whenever either condition fails.
    /// </summary>
    private void CheckNearTargetToStop()
    {
        if (Dist2Target <= 0)
        {
            return;
        }
        if (_aiPolice.AiTarget.Speed < _minTargetSpeedToGetOut 
            && Dist2Target < _minDistToStartTormoz)
        {
            if (_lastTimeTargetStop > 0.1f)
            {
                CurrentState = CarState.GettingOut;
            }
            _lastTimeTargetStop += Time.deltaTime;
        }
        else
        {
            _lastTimeTargetStop = 0;
        }
    }
    /// <summary>
    /// Throttle starts at 1 and is reduced by the brake value worked out from the last NavMesh path
    /// in _corners, not from point. A brake of 0.5 gives a gas of 0.5, and a brake of 1 is clamped
    /// to a gas of 0.1.
    /// </summary>
    private void DriveToPoint(Vector3 point)
    {
        gaz = 1;
        DrivingRegulator(_corners, ref gaz, ref tormoz);
        _aiPolice.Input.buts.SetMoveToPoint(true, point, 0);
        SetInputVals(0,0,0, gaz, tormoz);
    }

    /// <summary>
    /// Sets all five car buttons together, so steering is cleared whenever this is called.
    /// </summary>
    private void SetInputVals(float handBreak,float left, float right, float gaz, float tormoz)
    {
        if (!_aiPolice)
        {
            return;
        }
        if (!_aiPolice.Input)
        {
            return;
        }
        _aiPolice.Input.buts.SetValExternal(InputBut.But.Car_HandBreak, handBreak);
        _aiPolice.Input.buts.SetValExternal(InputBut.But.Car_Left, left);
        _aiPolice.Input.buts.SetValExternal(InputBut.But.Car_Right, right);
        _aiPolice.Input.buts.SetValExternal(InputBut.But.Car_Gaz, gaz);
        _aiPolice.Input.buts.SetValExternal(InputBut.But.Car_Tormoz, tormoz);
    }

    /// <summary>
    /// Leaves a half handbrake with steering, gas and brake released.
    /// </summary>
    public void StopPoliceMovement()
    {
        SetInputVals(.5f,0f,0f,0f,0f);
    }
    /// <summary>
    /// No braking within 7 of the target. On a two-corner path, brake 0.5 if the velocity is more
    /// than 30° off the first segment, the speed is over 10 and the segment is shorter than 7. On
    /// longer paths, the turn at each inner corner is folded into 0–90 and summed.
    /// </summary>
    private float GetTormozValueOnTurns(Vector3[] corners)
    {
        if (Dist2Target < 7)
        {
            return 0;
        }
        if (corners!=null && corners.Length < 3)
        {
            float d = (corners[0] - corners[1]).magnitude;
            if (Vector3.Angle(_aiPolice.Body.velocity.xYz(), corners[1] - corners[0]) > 30
                && _aiPolice.Speed > 10 && d < 7)
                {
                return .5f;
            }
            return 0;
        }

        if (corners == null)
        {
            return 0;
        }

        float torVal = 0f;
        float cornersAngleVal = 0f;
        for (int i = 0; i < corners.Length - 2; i++)
        {
            Vector3 dir03 = corners[i] - corners[i+1];
            Vector3 dir05 = corners[i + 2] - corners[i + 1];
            float angl0305 = Vector3.Angle(dir03, dir05);
            if (angl0305 > 90)
            {
                angl0305 = 180 - angl0305;
            }

            cornersAngleVal += angl0305;
        }
        float dist = (corners[0] - corners[1]).magnitude;

        if (_aiPolice.Speed> 4 && cornersAngleVal>30 && dist<20)
        {
            // Grows with the square of speed: at speed 12 it is 144/350, about 0.41, and it
            // reaches 1 at about 18.7.
            torVal =Mathf.Clamp01(_aiPolice.Speed* _aiPolice.Speed/350);
        }
        return torVal;
    }

    private void DrivingRegulator(Vector3[] corners, ref float gaz, ref float tormoz)
    {
        tormoz = GetTormozValueOnTurns(corners);
        gaz = Mathf.Clamp(gaz - tormoz, 0.1f, 1f);
    }

    /// <summary>
    /// The first call asks the player to leave its parent and returns while a parent control
    /// remains. After 4 s the request may be sent again. Once no parent control is left, the car
    /// goes OutOfCar and the policeman is told he left.
    /// </summary>
    private void GetOutOfCar()
    {
        if (!isCalledExitFromCar)
        {
            isCalledExitFromCar = true;
            _aiPolice.Input.currentPlayer.ExitFromParent();
            if (_aiPolice.Control.parent_control)
            {
                return;
            }
            EnableSirena(CarSirena.State.ActiveNoSound);
        }
        if (isCalledExitFromCar)
        {
            _lastTimeGettingOut += Time.deltaTime;
            if (_lastTimeGettingOut > 4)
            {
                _lastTimeGettingOut = 0;
                isCalledExitFromCar = false;
            }
        }
        if (_aiPolice && !_aiPolice.GetParentConrol())
        {
            isCalledExitFromCar = false;
            CurrentState = CarState.OutOfCar;
            _aiPolice.LeftCar();
        }
    }
    
    public void SetCurrentState(CarState state)
    {
        CurrentState = state;
    }
    public CarState GetCurrentState()
    {
        return CurrentState;
    }

    /// <summary>
    /// With any wanted stars the car chases; otherwise it acts as a traffic car.
    /// </summary>
    public void InitState()
    {
        CurrentState = PoliceManager.me.Stars > 0 ? CarState.DriveToTarget : CarState.IamCarTraffic;
    }

    /// <summary>
    /// Corners of the last NavMesh query; null until a path has been found.
    /// </summary>
    public Vector3[] GetMovementPath()
    {
        return _corners;
    }
}

/// <summary>
/// Draws the front and back probe boxes when AI debug is on, doubling the half extents to full
/// size.
/// </summary>
internal class MyDrawGizmo: MonoBehaviour
{
    public AI_Police police;
    public Vector3 boxOverlap;
    public Vector3 carSize;
    private void OnDrawGizmos()
    {
        if (AI_Manager.me.debugState == DebugState.Off)
        {
            return;
        }
        Gizmos.color = Color.black;
        if (!police || !police.Body)
        {
            return;
        }
        Transform bodyTransform = police.Body.transform;
        hGizmos.DrawCube(police.BodyPos + bodyTransform.forward * carSize.z/1.8f + Vector3.up*.3f, police.Body.rotation, boxOverlap*2);
        hGizmos.DrawCube(police.BodyPos - bodyTransform.forward * carSize.z/1.8f + Vector3.up*.3f, police.Body.rotation, boxOverlap*2);
    }
}
