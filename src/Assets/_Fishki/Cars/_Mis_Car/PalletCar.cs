/*
 * Sends the FSM "Collision" event for hits on this car, but ignores hits from colliders a user
 * player controls, from colliders of the listed objects, and hits whose folded contact point is
 * too low.
 */
using UnityEngine;
using System.Linq;

public class PalletCar: Mis_Car
{
	[SerializeField]	private GameObject[] gameObjects = null;

  protected override void OnCollisionEvent(Collision coll, bool isEnter, Transform carTransform)
  {
    InputControl icontrol = hPhysics.TryGetHandleInput_FromUser(coll.collider);
    if (icontrol && icontrol.current as PlayerControl) return;

		if (gameObjects.Any(gObject => gObject.GetComponents<Collider>().Any(x => x == coll.collider)))
			return;

    ContactPoint[] contacts = coll.contacts;
    Vector3 point = contacts[0].point;
    point = contacts.Aggregate(point, (current, t) => nHelp.midPoint(current, t.point));

    // The code ignores hits whose point lies more than 0.15 below the car's origin. For example, a
    // point at y 0.8 against a car at y 1.0 gives -0.2, so the method returns.
    if (point.y - carTransform.position.y < -0.15f) return;
    fsm.Fsm.Event("Collision");
  }
}
