/*
 * Sends the configured event to this object's PlayMaker FSM while targetColl stays in the trigger
 * within minDistance on the XZ plane and its Rigidbody, if it has one, is at rest.
 */
using UnityEngine;

[RequireComponent(typeof(PlayMakerFSM))]
public class ReplacePoint : MonoBehaviour
{
    [SerializeField]
    private string Event = "Win";
    [SerializeField]
    private Collider targetColl;

    [SerializeField]
    private float minDistance = 0.4f;

    private PlayMakerFSM fsm;

	void Awake ()
    {
        fsm = GetComponent<PlayMakerFSM>();
	}
	
    void OnTriggerStay(Collider other)
    {
        if(other.GetComponent<Collider>() != targetColl)
            return;

        if(Mathf.Abs((other.transform.position.xz() - transform.position.xz()).magnitude) > minDistance)
            return;
            
        Rigidbody body = other.GetComponent<Rigidbody>();
        if (body)
        {
            // Any speed above float.Epsilon blocks the event, so the body must be effectively
            // motionless. Without a Rigidbody, only distance matters.
            if (body.velocity.magnitude > float.Epsilon)
            {
                return;
            }
        }
            
        fsm.Fsm.Event(Event);
    }
}
