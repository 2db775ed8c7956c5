/*
 * Forwards each collision entry to a PlayMaker FSM as a "Collision" event, skipping colliders of
 * the listed targets; the FSM is looked up on this object first, then on its parents.
 */
using UnityEngine;
using System.Linq;

public class PalletCollision : MonoBehaviour
{
  private PlayMakerFSM _fsm;
  [SerializeField] GameObject[] _targets;

  void Awake()
  {
    _fsm = GetComponent<PlayMakerFSM>();
    if (!_fsm)
      _fsm = GetComponentInParent<PlayMakerFSM>();
  }

  void OnCollisionEnter(Collision coll)
  {
		if (_targets.Any(gObject => gObject.GetComponents<Collider>().Any(x => x == coll.collider)))
			return;

    if (_fsm)
      _fsm.Fsm.Event("Collision");
  }
}
