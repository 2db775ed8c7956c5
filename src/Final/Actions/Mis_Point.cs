/*
 * A trigger zone that reports a user arriving. When hPhysics.TryGetHandleInput_FromUser finds a
 * user input on the collider, it sends call_event to a PlayMakerFSM on this object or a parent and
 * invokes userEnter. Optional gizmos draw a sphere or a cube for editor placement.
 */
using UnityEngine;
using UnityEngine.Events;



public class Mis_Point : MonoBehaviour {
    public string call_event = "UserEnter";
    /// <summary>
    /// The sign picks the trigger path. A negative value uses OnTriggerEnter. A positive value uses
    /// OnTriggerStay and is passed as the speed threshold. At exactly zero, neither handler calls
    /// Col.
    /// </summary>
    public float min_velocity = -1;
    public bool requared_car = false;
    public UnityEvent userEnter;

    public Color Color = Color.magenta;
    public bool ShowGizmos;
    public Type ViewType;

    void OnEnable() {

    }
	private void OnTriggerEnter(Collider coll) {
		if (min_velocity >= 0 ) return;
		Col(coll);
	}
	private void OnTriggerStay(Collider coll) {
		if (min_velocity <= 0) return;
		Col(coll);
	}
	private void Col(Collider coll) {
		InputControl ic = hPhysics.TryGetHandleInput_FromUser(coll, min_velocity);
		if ( ic ) {
			// When requared_car is set, only inputs whose currentOrParent is a CarControl count.
			if (requared_car && !(ic.currentOrParent is CarControl)) return;
			PlayMakerFSM fsm = GetComponent<PlayMakerFSM>();
			if (!fsm) fsm = GetComponentInParent<PlayMakerFSM>();
			if (fsm) fsm.Fsm.Event(call_event);
            userEnter.Invoke();
		}
	}
    public enum Type
    {
        Sphere,
        Cube,
    }


    private void OnDrawGizmos()
    {
        if (ShowGizmos)
        {
            Gizmos.color = Color;
            switch (ViewType)
            {
                case Type.Sphere:
                    Gizmos.DrawSphere(transform.position, 1f);
                    break;
                case Type.Cube:
                    Gizmos.DrawCube(transform.position, new Vector3(1,1,1));
                    // A second cube, half size and one unit ahead, marks the forward direction.
                    Gizmos.DrawCube(transform.position + transform.forward, new Vector3(1,1,1) / 2);
                    break;
            }
        }
    }
}
