/*
 * Walks a spawned Mis_Bot along a chain of WayPoints by steering its camera direction toward a
 * moving target point and setting its move speed. The target (_currentPos) advances along the
 * current segment only while the bot is within 1.5 units of it, so the bot follows a point that
 * stays just ahead. When a segment is finished, the next point comes from GetValidConnectTo. When
 * the chain runs out, MOVED_TO_TARGET is sent once to the bot's FSM, provided the bot is still
 * alive.
 */
using System;
using System.Linq;
using UnityEngine;

public class Mis_Bot_MoveToTarget : MonoBehaviour
{
    public float SpeedFrom = 4f;
    public float SpeedTo = 5f;
    private readonly float _stopOrChangePointDistance = 1.5f;
    private float _searchFirstPointDelay = 1f;


    [SerializeField] private float _CurrentSpeed;
    private Mis_Bot _bot;
    private float _alpha;
    private Vector3 _currentPos;

    public WayPoint FirstPoint;
    public WayPoint SecondPoint;
    public bool IgnoreY;
    private bool _isSendedMsg;
    private bool _isNeedMove;
    private float _lastSearchFirstPointTime;

    void Start()
    {
        if (!FirstPoint)
        {
            SearchFirstPoint();
        }

        if (FirstPoint)
        {
            SecondPoint = FirstPoint.GetValidConnectTo();
        }

        _bot = GetComponent<Mis_Bot>();
        _currentPos = FirstPoint.GetPosW();

        // Random.Range with ints excludes the upper bound, so SpeedFrom 4 and SpeedTo 5 give 4 or
        // 5 and never a fraction.
        _CurrentSpeed = UnityEngine.Random.Range((int)SpeedFrom, (int)SpeedTo + 1);
        _lastSearchFirstPointTime = nTime.Game;
    }

    /// <summary>
    /// Picks the WayPoint nearest this object from all WayPoints under the owning MissionBase,
    /// inactive ones included. Ties go to the first in hierarchy order, and an empty set makes Min
    /// throw. It also resets the target to this object's position.
    /// </summary>
    private void SearchFirstPoint()
    {
        var arrayPoints = GetComponentInParent<MissionBase>().GetComponentsInChildren<WayPoint>(true);
        _currentPos = transform.position;
        var minMagnitude = arrayPoints.Min(x => (x.transform.position - _currentPos).sqrMagnitude);
        FirstPoint = arrayPoints.FirstOrDefault(p => Math.Abs((p.transform.position - _currentPos).sqrMagnitude - minMagnitude) < float.Epsilon);
    }

    void Update()
    {
        // Does nothing until the bot has spawned and its control has an input to drive.
        if (!_bot || !_bot.item || !_bot.item.control || !_bot.item.control.input)
        {
            return;
        }

        // While no point is set, retries the nearest-point search at most once per
        // _searchFirstPointDelay of game time.
        if (!FirstPoint)
        {
            if (nTime.GameThisFrame - _lastSearchFirstPointTime >= _searchFirstPointDelay)
            {
                _lastSearchFirstPointTime = nTime.GameThisFrame;
                SearchFirstPoint();
            }
        }


        float distance = 0f;
        if (IgnoreY)
        {
            distance = (nHelp.xz(_bot.item.control.body_pos) - nHelp.xz(_currentPos)).magnitude;
        }
        else
        {
            distance = (_bot.item.control.body_pos - _currentPos).magnitude;
        }

        if (distance < _stopOrChangePointDistance)
        {
            if (SecondPoint)
            {
                // _alpha is shared by approach and segment progress. Each frame adds
                // deltaTimeAlpha × 0.03, so at 1 per frame about 33 frames pass before it exceeds
                // 0.99.
                _alpha = Mathf.Clamp01(_alpha + nTime.deltaTimeAlpha * 0.03f);
                _currentPos = Vector3.Lerp(FirstPoint.GetPosW(), SecondPoint.GetPosW(), _alpha);
                _bot.item.control.SetCamDirByWorldPoint(_currentPos);
                _isNeedMove = true;
            }

            // Segment done: the end point becomes the start, and _alpha restarts for the next
            // segment.
            if (_alpha > 0.99f)
            {
                _alpha = 0;
                FirstPoint = SecondPoint;
                if (FirstPoint)
                {
                    SecondPoint = FirstPoint.GetValidConnectTo();
                }

                if (!FirstPoint)
                {
                    SecondPoint = null;
                    if (!_isSendedMsg)
                    {
                        if (_bot.item && _bot.item.control.live > 0)
                        {
                            _bot.Fsm.SendEvent("MOVED_TO_TARGET");
                            _isSendedMsg = true;
                        }
                    }
                }
            }

            if (!SecondPoint)
            {
                _isNeedMove = false;
            }
        }
        else
        {
            // Far from the target, the target is eased toward FirstPoint instead, which draws it
            // back onto the path's start point.
            if (distance > _stopOrChangePointDistance)
            {
                if (FirstPoint)
                {
                    _alpha = Mathf.Clamp01(_alpha + nTime.deltaTimeAlpha * 0.03f);
                    _currentPos = Vector3.Lerp(_currentPos, FirstPoint.GetPosW(), _alpha);
                    _bot.item.control.SetCamDirByWorldPoint(_currentPos);
                    _isNeedMove = true;
                }
            }
        }

        // Speed is zero whenever no segment is left to follow.
        _bot.item.control.input.buts.SetMoveSpeed(_isNeedMove ? _CurrentSpeed : 0);
    }

    /// <summary>
    /// Clearing FirstPoint makes Update search again after re-enabling, since Start does not run
    /// twice.
    /// </summary>
    private void OnDisable()
    {
        FirstPoint = null;
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawCube(_currentPos, Vector3.one);
    }
}
