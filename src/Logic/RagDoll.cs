/*
 * Wraps an instantiated ragdoll. Init records the start time, binds the bone tree to the player's
 * animator, activates the object and seeds bone velocities from the player's pre-ragdoll velocity.
 * Each Update then syncs the bone positions.
 */
using UnityEngine;

public class RagDoll : MonoBehaviour {
  public RagDoll_Bone rootBodyParts;
  internal float time_when_ragdolled;
  bool usePubgSkelectRagdoll;
  internal Rigidbody RootBody() {
    if(!rootBodyParts) return null;
    return rootBodyParts.RootBody();
  }

  internal void Init(PlayerControl setPlayer) {
    time_when_ragdolled = nTime.GameThisFrame;
    rootBodyParts.Init2animator(setPlayer, true);
    gameObject.SetActive(true);
    rootBodyParts.SetBodyesVelocity(setPlayer.ragdoll.velocity_when_ragdolled);
    usePubgSkelectRagdoll = setPlayer.ragdoll.usePubgSkelectRagdoll;
  }

  void Update() {
    rootBodyParts.UpdateBonePos(true, usePubgSkelectRagdoll);
  }
}
