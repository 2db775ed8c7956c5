/*
 * Plays a pooled particle effect at the contact point when a collision on this object is stronger
 * than maxImpulce, checking both on collision enter and on every stay frame.
 */
using UnityEngine;

public class CollisionParticles : MonoBehaviour {

    public bool PrintImpulce = false;
    public ParticleSystem Particles;

    Collider ourCollider;
    public float maxImpulce = 40f;

    #region Unity Methods
    void Awake() {
        ourCollider = GetComponent<Collider>();
        // PrintImpulce is cleared whenever the application is playing.
        if (Application.isPlaying)
            PrintImpulce = false;
        // Switched off on a server, or when the command line contains the server argument.
        enabled = (!NetManager.isServer) && (!NetManagerTools.isCommandLineArgHaveServerStr()); ;
    }
    void OnCollisionEnter(Collision col) {
        InCollision(col);
    }

    void OnCollisionStay(Collision col) {
        InCollision(col);
    }
    #endregion

    void InCollision(Collision col) {
        // No effect is played once this object's collider has been disabled.
        if (ourCollider.enabled) {
            var impulce = nHelp.GetMaxImpact(col);

            if (PrintImpulce) Debug.Log("max " + impulce.impulce);
            if (impulce.impulce > maxImpulce) {
                if (Particles != null) {
                    CachParticles.me.PlayAll(impulce.point.point, transform.rotation, Particles.gameObject);
                }
            }
        }
    }
}
