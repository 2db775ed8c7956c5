/*
 * A finish zone for parking tasks. While a user-driven car stays in the trigger, it shows a hint
 * based on the car's rotation difference and horizontal distance. When angle, distance and speed
 * are all within limits, it sends CallEvent to the parent PlayMaker FSM. Leaving the trigger
 * resets the hint and sends "UserExit".
 */
using UnityEngine;

public class ParkingPoint : MonoBehaviour
{
    public string CallEvent = "UserEnter";
    private float MinAngle = 6.0f;
    private float MinDistance = 0.6f;
    private float MinVelocity = 0.05f;
    private PlayMakerFSM _fsm;
    [SerializeField]
    private Mis_ControlBase _target;
    
    void Awake()
    {
        // Both trigger handlers use this FSM, so one must exist on this object or a parent.
        _fsm = GetComponentInParent<PlayMakerFSM>();
    }

    private void Start()
    {
        GameUI.me.ShowParkingInfo("park_drive_to_the_finish");
        GameUI.me.parkingInfo.IsFinished = false;
    }
    
    private void OnTriggerExit(Collider other)
    {
        GameUI.me.ShowParkingInfo("park_drive_to_the_finish");
        _fsm.Fsm.Event("UserExit");
    }

    private void ShowParkingInfo(float angle, float distBetweenObjs)
    {
        // Quaternion.Angle ranges from 0 to 180. Hint examples: angle 140 gives "turn around", 8
        // gives "turn right", 3 with distance 0.7 gives "closer to the center", and 3 with 0.2
        // gives "stop".
        if(angle > 130.0f)
        {
            GameUI.me.ShowParkingInfo("park_turn_around");
            return;
        }

        if(angle >= MinAngle)
        {
            GameUI.me.ShowParkingInfo("park_turn_right");
            return;
        }

        if(distBetweenObjs >= MinDistance)
        {
            GameUI.me.ShowParkingInfo("park_closer_to_the_center");
            return;
        }

        GameUI.me.ShowParkingInfo("park_stop");
    }

    protected void OnTriggerStay(Collider coll)
    {
        InputControl inputController = hPhysics.TryGetHandleInput_FromUser(coll, -1.0f);
        if(!inputController)
            return;

        CarControl car = (inputController.currentOrParent as CarControl);
        if(!car)
            return;

        float angle = Quaternion.Angle(coll.transform.rotation, transform.rotation);
        float dist = Vector2.Distance(coll.transform.position.xz(), transform.position.xz());
        float vel = car.body.velocity.magnitude;

        // When a mission target with an item is assigned, only that item's car counts.
        if(_target && _target.item && _target.item.control != car)
            return;

        ShowParkingInfo(angle, dist);

        // The event fires only when angle is at most 6°, distance at most 0.6 and speed at most
        // 0.05. The hint is still refreshed every stay either way.
        if(angle > MinAngle || dist > MinDistance || vel > MinVelocity)
            return;

        _fsm.Fsm.Event(CallEvent);
    }
}
