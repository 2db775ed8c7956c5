/*
 * Breaks an object apart when it is hit hard enough: it plays a pooled particle effect, spawns a
 * wreck prefab in its place and destroys the original. Hits come either through the Impact
 * override or through collisions. Collisions below the threshold instead let a non-user car that
 * runs head-on into this object destroy it, or make a non-user player jump. DestractIt takes
 * effect only once, because it disables and then forgets the collider that every later call
 * checks.
 */
using UnityEngine;

public class Destruction : ImpactHandler {

    public bool PrintImpulce = false;
    public ParticleSystem Particles;
    public GameObject DestroedObject;

    Collider ourCollider;
    public float maxImpulce = 40f;

    /// <summary>
    /// Handles the impact itself, so the caller is told not to push this body; above maxImpulce,
    /// every Rigidbody of the wreck is pushed using data.explosionRad and data.pos.
    /// </summary>
    internal override void Impact(ref ImpactHandler.Data data) {
        data.needBodyImpulce = false;
        if (data.impVal > maxImpulce) {
            var go = DestractIt(transform.position);
            if (go) {
                foreach (var body in go.GetComponentsInChildren<Rigidbody>())
                    hPhysics.BodyImp(body, data.explosionRad, data.pos, data.explosionRad);
            }
        }
    }

    #region Unity Methods
    void Awake() {
        ourCollider = GetComponent<Collider>();
        // Impulse logging stays possible only in debug builds.
        if (!Debug.isDebugBuild)
            PrintImpulce = false;
        if (NetManager.isServer)
            enabled = false;
    }
    void OnCollisionEnter(Collision col) {
        InCollision(col);
    }

    void OnCollisionStay(Collision col) {
        InCollision(col);
    }
    #endregion

    /// <summary>
    /// Starts at infinity so that the first low-impact check runs at once.
    /// </summary>
    float _lastTimeUpdateCheck = float.PositiveInfinity;

    void InCollision(Collision col) {
        if (ourCollider && ourCollider.enabled) {

            var impulce = nHelp.GetMaxImpact(col);

            if (PrintImpulce) Debug.Log("max " + impulce.impulce);
            if (impulce.impulce > maxImpulce) {

                // If the other collider belongs to a car, its velocity and angular velocity are
                // set to body_linearW and body_angularW before the object is destroyed.
                var c = hPhysics.tryFindControl(impulce.point.otherCollider) as CarControl;
                if (c) {
                    c.body.velocity = c.body_linearW;
                    c.body.angularVelocity = c.body_angularW;
                }
                DestractIt(impulce.point.point);

            }
            else
                CheckTrafficJumpOrDestroy(col);
        }
    }
    /// <summary>
    /// Returns null when the object is already destroyed. Otherwise it disables the collider, plays
    /// the particles at pos, and instantiates the wreck at this object's position and rotation,
    /// with no parent in a real game and under Created.me.destructed otherwise, adding a
    /// DeleteAfterDist component. It then destroys this object and activates the wreck.
    /// </summary>
    internal GameObject DestractIt(Vector3 pos) {
        if (!ourCollider) return null;
        ourCollider.enabled = false;
        if (Particles != null) {
            CachParticles.me.PlayAll(pos, transform.rotation, Particles.gameObject);
        }
        GameObject go = null;
        if (DestroedObject != null) {
            go = GameObject.Instantiate<GameObject>(DestroedObject, Nuligine.RealGame ? null : Created.me.destructed);
            go.transform.SetPositionAndRotation( transform.position, transform.rotation);
            go.gameObject.AddComponent<DeleteAfterDist>();
        }
        GameObject.Destroy(gameObject); ourCollider = null;

        if (go)
            go.SetActive(true);
        return go;
    }

    void CheckTrafficJumpOrDestroy(Collision col) {
        if (col == null) return;
        // Time is summed only over calls of this method, that is, over low-impact collision
        // frames; once 0.5 s of them accumulate, the check runs and the sum restarts at 0.
        _lastTimeUpdateCheck += Time.deltaTime;
        if (_lastTimeUpdateCheck < 0.5f) return;
        _lastTimeUpdateCheck = 0;

        ControlLink link = col.transform.GetComponent<ControlLink>();
        if (link == null) return;
        Control control = link.control;
        if (control == null) return;

        InputControl input = control.input;
        if (input == null) return;

        // Only non-user controls are handled.
        if (input.isUser()) return;

            Vector3 srp, pc;
            Impact maxImpact = nHelp.GetMaxImpact(col);
            srp = maxImpact.point.point;
            pc = control.body_pos;
            // For a car, the reference point moves forward along body_dir by a third of its bounds
            // length, e.g. 1.5 units for a car 4.5 units long.
            if (control is CarControl)
                pc += ((CarControl)control).body_dir * ((CarControl)control).bounds.size.z / 3;
            // Contacts more than 60 degrees off the control's forward direction are ignored, since
            // cos 60° is 0.5.
            if (Vector3.Dot((srp - pc).normalized, control.body_dir) < 0.5f) return;

            if (control is CarControl) {
                DestractIt(srp);
                return;
            }

        {
            // A control that is neither a car nor a player causes nothing.
            PlayerControl player = control as PlayerControl;
            if (player == null) return;
            player.player_Jump.TryDoJump();
        }


    }










    void DrawRay(Vector3 startPos, Vector3 dir, Color col, float dis = 2) {
        Debug.DrawRay(startPos, dir * dis, col);
    }

    /// <summary>
    /// Deletes a spawned wreck once it is more than 80 units from the nearest camera, checking once
    /// per 100 Update calls; the first Update checks immediately because skipCount starts at 0.
    /// </summary>
    class DeleteAfterDist : MonoBehaviour {
        Transform tr;
        int skipCount;
        private void Awake() {
            tr = transform;
        }
        private void Update() {
            if (--skipCount > 0) return;
            skipCount = 100;
            var pos = tr.position;
            var d = hCamera.GetMinDist(ref pos);
            if (d > 80) {
                Destroy(gameObject);
            }
        }
    }
}
