/*
 * Spawns a pooled car for file_guid near the camera, aligns it to this object and turns its state
 * into PlayMaker events: CarLoaded, CarDead, Collision, CarGotDamage, UserEnter2Car/UserLeaveCar
 * and CarIsFull. Update spawns while no car is held and none has died, releases a held car beyond
 * 1.1 × distSpawn, then runs the three pollers every frame. The car is tied to this mission only
 * while holdNotBackToCach is set. Once any control sits inside it, the flag is cleared and
 * distance release stops. wasDead makes a destroyed car final.
 */
using System;
using System.Linq;
using UnityEngine;

[ExecuteInEditMode]
public class Mis_Car : Mis_ControlBase
{
    public string file_guid;
    protected CarControl human;
    protected CarControl preview;
    public float distSpawn = 50f;
    protected Transform tr;

    protected PlayMakerFSM fsm;
    protected bool wasEntered;
    protected bool wasDead;
    protected bool _isFull;
    protected float _lastLives;
    /// <summary>
    /// Minimum drop in live between two CarGotDamage events.
    /// </summary>
    public float LiveDeltaForEvent = 1;

    /// <summary>
    /// body_linear magnitude times 3.6, the metres-per-second to kilometres-per-hour factor; 10
    /// gives 36.
    /// </summary>
    public double CurrentSpeed
    {
        get { return (item.control.body_linear.magnitude * 3.6); }
    }

    protected void Awake()
    {
        tr = transform;

        fsm = GetComponent<PlayMakerFSM>();
        if (!fsm)
        {
            fsm = GetComponentInParent<PlayMakerFSM>();
        }
    }

    /// <summary>
    /// Deactivates the car only while the mission still holds it; a car whose hold was cleared by
    /// an occupant is left active.
    /// </summary>
    protected void OnDisable()
    {
        if (item)
        {
            if (item.holdNotBackToCach)
            {
                item.gameObject.SetActive(false);
            }
        }

        item = null;
        DisableIcon();
    }

    public CarControl GetControl()
    {
        return human;
    }

    protected void DisableIcon()
    {
        var tmp_mini_map_icon = GetComponent<MiniMap_Icon>();
        if (tmp_mini_map_icon)
        {
            tmp_mini_map_icon.customTransfrom = null;
        }

        var tmp_pointer = GetComponent<TargetPointer>();
        if (tmp_pointer)
        {
            tmp_pointer.customTarget = null;
            tmp_pointer.enabled = false;
        }
    }

    protected void OnDestroy()
    {
        OnDisable();
    }

    protected void Update()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        var tr_pos = tr.position;
        float minDist = hCamera.GetMinDist(ref tr_pos);
        // A dead car never respawns, because wasDead is never reset here.
        if (!item && !wasDead)
        {
            if (minDist >= distSpawn)
            {
                return;
            }

            // Spawning waits while the loader counter is above 4.
            if (MapProLoader.skipUpdatesAfterCamMove_InstanciateBug > 4)
            {
                return;
            }

            var contrArray = ControlArray.byType(ControlArray.Type.Car);
            if (!contrArray)
            {
                return;
            }

            item = contrArray.GetOrCreateByGUID(file_guid);
            if (item)
            {
                item.holdNotBackToCach = true;
                var created = GetCreatedCar();
                if (fsm)
                {
                    // The collision callback is only hooked when there is an FSM to receive it.
                    created.CollisionEvent = OnCollisionEvent;
                }

                created.Align(tr_pos, tr.rotation, 8);

                var tmp_mini_map_icon = GetComponent<MiniMap_Icon>();
                if (tmp_mini_map_icon)
                {
                    tmp_mini_map_icon.customTransfrom = item.control.body.transform;
                    tmp_mini_map_icon.enabled = true;
                }

                var tmp_pointer = GetComponent<TargetPointer>();
                if (tmp_pointer)
                {
                    tmp_pointer.customTarget = item.control.body.transform;
                    tmp_pointer.enabled = true;
                }

                if (fsm)
                {
                    fsm.Fsm.Event("CarLoaded");
                }
            }
        }
        else
        {
            // Once child_controls is non-empty, the hold flag is cleared, so this branch no longer
            // deactivates the car by distance.
            if (item && item.holdNotBackToCach)
            {
                if (item.control.child_controls.NotEmpty())
                {
                    item.holdNotBackToCach = false;
                }

                // Same hysteresis as Mis_Bot: with distSpawn 50, the car spawns under 50 and is
                // released above 55.
                if (minDist > distSpawn * 1.1f)
                {
                    item.gameObject.SetActive(false);
                    item = null;
                    DisableIcon();
                }
            }
        }

        // CarDead is sent once, on the first frame the spawned car reports isDead.
        if (!wasDead && item && item.control.isDead)
        {
            wasDead = true;
            fsm.Fsm.Event("CarDead");
        }

        UpEntered();
        CheckIsFull();
        CheckDamage();
    }

    /// <summary>
    /// Turns a car collision into a Collision event. It skips contacts from a user-handled
    /// PlayerControl and contacts lying well below the car's origin.
    /// </summary>
    protected virtual void OnCollisionEvent(Collision coll, bool isEnter, Transform carTransform)
    {
        var inp = hPhysics.TryGetHandleInput_FromUser(coll.collider, -1);
        if (inp)
        {
            if (inp.current as PlayerControl)
            {
                return;
            }
        }

        // The contact points are folded pairwise with nHelp.midPoint, seeded with the first
        // contact (which is folded in again), and the result's height is compared with the car's.
        var contacts = coll.contacts;
        var avgContract = contacts[0].point;
        avgContract = contacts.Aggregate(avgContract, (current, t) => nHelp.midPoint(current, t.point));

        if ((avgContract.y - carTransform.position.y) < -0.15f) //so low
        {
            return;
        }

        fsm.Fsm.Event("Collision");
    }

    /// <summary>
    /// _lastLives at zero means there is no baseline yet, so the first frame with a car records its
    /// live. After that, CarGotDamage fires whenever the drop reaches LiveDeltaForEvent and the
    /// baseline moves down. For example, baseline 100 with delta 1 fires at 99 but not at 99.5.
    /// </summary>
    protected void CheckDamage()
    {
        if (_lastLives > 0)
        {
            if (item)
            {
                if ((_lastLives - item.control.live) >= LiveDeltaForEvent)
                {
                    _lastLives = item.control.live;
                    fsm.Fsm.Event("CarGotDamage");
                }
            }
        }
        else if (Math.Abs(_lastLives) < float.Epsilon)
        {
            if (item)
            {
                _lastLives = item.control.live;
            }
        }
    }

    /// <summary>
    /// Compares the first user's player's parent_control with this car and sends UserEnter2Car or
    /// UserLeaveCar only when that result changes; with no user, the state is kept.
    /// </summary>
    protected void UpEntered()
    {
        var inp = InputControl.GetFirstUser();
        if (!inp || !inp.current)
        {
            return;
        }

        bool isEntered = item && item.control == inp.currentPlayer.parent_control;
        if (isEntered == wasEntered)
        {
            return;
        }

        wasEntered = isEntered;

        fsm.Fsm.Event(wasEntered ? "UserEnter2Car" : "UserLeaveCar");
    }

    /// <summary>
    /// CarIsFull fires once when every seat has someone and re-arms when any seat empties. A car
    /// with no seats counts as full, since All is true on an empty list.
    /// </summary>
    protected void CheckIsFull()
    {
        if (!_isFull)
        {
            if (item)
            {
                bool isFull = (item.control as CarControl).sitdowns.All(x => x.who_sit_here);
                if (isFull)
                {
                    _isFull = true;
                    if (fsm)
                    {
                        fsm.Fsm.Event("CarIsFull");
                    }
                }
            }
        }
        else
        {
            if (item)
            {
                bool isEmpty = (item.control as CarControl).sitdowns.Any(x => !x.who_sit_here);
                if (isEmpty)
                {
                    _isFull = false;
                }
            }
        }
    }

    public CarControl GetCreatedCar()
    {
        if (item)
        {
            return item.control as CarControl;
        }

        return null;
    }

    /// <summary>
    /// The explosion velocity is given in the car's local axes and rotated by the body's rotation
    /// before being added; then live is set to zero.
    /// </summary>
    public void Kill(Vector3 explosionVelocity)
    {
        item.control.body.velocity += item.control.body.rotation * explosionVelocity;
        Kill();
    }
}
