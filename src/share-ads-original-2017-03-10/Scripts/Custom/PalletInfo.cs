/*
 * Guides a pallet pickup task and reports success. Trigger callbacks record whether the target
 * collider is inside this trigger, and collision callbacks record physical contact with it. Each
 * collision from a car driven by a user then refreshes the on-screen hint through GameUI. The
 * hints go from pick up, to move closer, to put down, to stop. "Win" is sent to the target's FSM
 * once the target is within _minDistance on the XZ plane, meets the contact or height test, and
 * this body is nearly still. In the car variant, a collision from a car with no user input sends
 * "Collision" to the parent FSM.
 */
using UnityEngine;

public class PalletInfo : MonoBehaviour
{
    [SerializeField]
    private Collider _target;
    [SerializeField]
    private float _minDistance = 0.6f;
    /// <summary>
    /// _isTrigging stays true while the target remains in the trigger, and _collider holds that
    /// target's collider.
    /// </summary>
    private bool _isTrigging;
    private bool _isColliding;
    private Collider _collider;
    private string _event = "Win";
    private string _loseEvent = "Collision";
    [SerializeField]
    private bool _isCar;
    private PlayMakerFSM _fsm;

    private void Start()
    {
        GameUI.me.parkingInfo.IsFinished = false;
        GameUI.me.ShowParkingInfo(_isCar ? "park_pallet_pick_up_car" : "park_pallet_pick_up");
    }

    private void OnEnable()
    {
        GameUI.me.parkingInfo.IsFinished = false;
        GameUI.me.ShowParkingInfo(_isCar ? "park_pallet_pick_up_car" : "park_pallet_pick_up");
    }

    private void ShowParkingInfo(bool wasPickUp)
    {
        if(_isTrigging)
        {
            if(!_collider)
                return;

            if(_collider.gameObject != _target.gameObject)
                return;

            GameUI.me.ShowParkingInfo("park_closer_to_the_center");

            // Only horizontal distance counts. For example, targets 0.8 apart on the XZ plane fail
            // the 0.6 default even at equal heights.
            if(Mathf.Abs((_collider.transform.position.xz() - transform.position.xz()).magnitude) > _minDistance)
                return;

            GameUI.me.ShowParkingInfo(_isCar ? "park_pallet_pick_down_car" : "park_pallet_pick_down");
                
            // The non-car variant needs physical contact with the target. The car variant instead
            // needs this object to be no more than 0.5 units above the target.
            if(!_isCar && !_isColliding)
                return;

            if(_isCar && transform.position.y - _collider.transform.position.y > 0.5f)
                return;

            GameUI.me.ShowParkingInfo("park_stop");

            Rigidbody body = GetComponent<Rigidbody>();
            if (body)
            {
                // Any speed above 0.01 stops the check at the "stop" hint.
                if (body.velocity.magnitude > 0.01f)
                {
                    return;
                }
            }

            PlayMakerFSM fsm = _collider.GetComponent<PlayMakerFSM>();
            // The FSM is looked up on the target collider first, then in its parents.
            if(!fsm)
                fsm = _collider.GetComponentInParent<PlayMakerFSM>();

            if(fsm)
                fsm.Fsm.Event(_event);
        }
        else if(wasPickUp)
        {
            // When the target is not inside the trigger, the hint depends on whether this call
            // came from collision stay (true) or exit (false).
            GameUI.me.ShowParkingInfo(_isCar ? "park_pallet_to_point_car" : "park_pallet_to_point");
        }
        else
        {
            GameUI.me.ShowParkingInfo(_isCar ? "park_pallet_pick_up_car" : "park_pallet_pick_up");
        }
    }

    private void CheckerCollision(bool isStay, Collision coll)
    {
        // The contact flag tracks stay and exit for the target only. The car checks below run for
        // any collider.
        if(coll.collider.gameObject == _target.gameObject)
            _isColliding = isStay;

        if(!coll.transform.parent)
            return;

        // Only colliders whose direct parent has a CarControl go further.
        CarControl car = coll.transform.parent.GetComponent<CarControl>();
        if(!car)
            return;

        InputControl inputController = hPhysics.TryGetHandleInput_FromUser(car.body_collider, -1.0f);

        if(!inputController)
        {
            PlayMakerFSM pallet = GetComponentInParent<PlayMakerFSM>();
            if(pallet && _isCar)
            {
                pallet.Fsm.Event(_loseEvent);
            }

            return;
        }

        // The user's current control must itself be a car.
        if(!(inputController.currentOrParent as CarControl))
            return;

        ShowParkingInfo(isStay);
    }

    private void OnCollisionStay(Collision coll)
    {
        CheckerCollision(true, coll);
    }
    
    private void OnCollisionExit(Collision coll)
    {
        CheckerCollision(false, coll);
    }
    
    protected void OnTriggerStay(Collider coll)
    {
        if(coll.gameObject != _target.gameObject)
            return;

        _collider = coll;

        _isTrigging = true;
    }

    private void OnTriggerExit(Collider coll)
    {
        if(coll.gameObject != _target.gameObject)
            return;

        _isTrigging = false;
    }
}
