/*
 * Collects the game's physics queries: explosion damage and forces, plus raycasts that pick the
 * nearest hit after filtering by layer, trigger state, rigidbody and owning control. All queries
 * fill the shared static buffers rayCach and collidersCach. Each result must therefore be read
 * before another query here runs, and hits beyond 256 are not reported. Shot raycasts combine
 * Unity hits with per-control collision meshes and bone checks for players inside a bounding
 * sphere, and return everything in a RayShotResult.
 */
using System;
using UnityEngine;

public static class hPhysics
{
    #region fields
    static RaycastHit[] rayCach = new RaycastHit[256];
    internal static Collider[] collidersCach = new Collider[256];

    internal static int layer_Wheels_Ignore = LayerMask.NameToLayer("Wheels_Ignore");
    internal static int carLayer = LayerMask.NameToLayer("Car");
    internal static int carRespaumLayer = LayerMask.NameToLayer("CarRespaum");
    internal static int layerRayCast = LayerMask.NameToLayer("RayCast");
    internal static int layerIgnoreRayCast = LayerMask.NameToLayer("Ignore Raycast");
    internal static int layerDef = LayerMask.NameToLayer("Default");
    internal static int layerCarDead = LayerMask.NameToLayer("CarDead");
    internal static int layerTriggers = LayerMask.NameToLayer("Triggers");
    public static int layerStatic = LayerMask.NameToLayer("Static");
    public static int ignoreDirectionalLight = LayerMask.NameToLayer("IgnoreDirectionalLight");
    public static int layerNavMesh= LayerMask.NameToLayer("NavMesh");
    /// <summary>
    /// Mask of the layers used by shot and no-trigger raycasts, built once in the static
    /// constructor.
    /// </summary>
    internal static int layersMainObjects = 0;
    #endregion

    /// <summary>
    /// Runs after the layer fields are initialized, so each shift uses the index looked up above.
    /// </summary>
    static hPhysics()
    {
        // layerDef|layerCar|layerRayCast|layerCarDead|layerStatic|layer_Wheels_Ignore
        layersMainObjects = 0;
        layersMainObjects = 1 << hPhysics.layerDef | 1 << hPhysics.carLayer | 1 << hPhysics.layerRayCast | 1 << hPhysics.layerCarDead | 1 << hPhysics.layerStatic | 1 << hPhysics.layer_Wheels_Ignore;        
    }

    #region explosion
    static ImpactHandler.Data data;
    /// <summary>
    /// Shakes the camera, then visits every collider within rad of pos, skipping the Triggers
    /// layer. Colliders with an ImpactHandler get damage scaled by the square of the falloff. With
    /// rad 10 and a collider centre 5 away, attenuation is 0.5 and impVal is 10 × 0.25 × 130 = 325
    /// when mul_impact is 1. Distance is measured to the transform's position, not to the nearest
    /// surface.
    /// </summary>
    public static void Explosion(Vector3 pos, float rad, WhoKill whoDidIt, float mul_impact = 1)
    {
        JorkCams(pos, rad);
        int CountHit = Physics.OverlapSphereNonAlloc(pos, rad, collidersCach);

        data.explosionRad = rad;
        data.pos = pos;
        data.type = ImpactHandler.Type.Mine;
        data.who = whoDidIt;

        for (int u = 0; u < CountHit; ++u)
        {
            Collider col = collidersCach[u];

            if (col.gameObject.layer == layerTriggers) { continue; }

            // Set again for each collider, because Impact receives data by reference and may clear
            // it to suppress the push.
            data.needBodyImpulce = true;

            ImpactHandler ih = col.GetComponent<ImpactHandler>();
            if (ih)
            {
                float attenuation = 1.0f - Mathf.Clamp01((pos - col.transform.position).magnitude / rad);

                
                data.impVal = rad * Mathf.Pow(attenuation, 2) * 130 * mul_impact;
                
                ih.Impact(ref data);
            }

            if (data.needBodyImpulce)
            {
                Rigidbody rb = col.GetComponent<Rigidbody>();

                if (rb && !rb.isKinematic)
                {
                    // The radius doubles as the strength argument.
                    BodyImp(rb, rad, pos, rad);
                }
            }
        }

        // data is a static struct reused between explosions, so Reset is called on its who field
        // once every collider is done.
        data.who.Reset();
    }

    /// <summary>
    /// Camera shake reaches three times the blast radius with cubic falloff. For example, rad 10
    /// gives range 30, and a camera 15 away gets 30 × 0.125 × 0.6 = 2.25.
    /// </summary>
    private static void JorkCams(Vector3 pos, float imp)
    {
        imp *= 3f;
        float attenuation = 1.0f - Mathf.Clamp01((pos - hCamera.firstCamPos).magnitude / imp);
        Cam.me.SetJolt(imp * Mathf.Pow(attenuation, 3) * 0.6f);
    }

    /// <summary>
    /// Checks run in order, so a body over 60 mass uses the mass-scaled force even if it belongs to
    /// a player: mass 100 with imp 10 gives 10 × 50 × 11 = 5500. Otherwise a player body gets 150 ×
    /// imp, bodies over 10 mass get 40 × imp and lighter ones 20 × imp, all with upward modifier
    /// 0.5.
    /// </summary>
    internal static void BodyImp(Rigidbody rb, float imp, Vector3 pos, float rad)
    {
        float rbMass = rb.mass;
        if (rbMass > 60.0f)
        {
            rb.AddExplosionForce(imp * 50f * (1.0f+rbMass * 0.1f), pos, rad, 0.5f);
            return;
        }

        PlayerControl pl = rb.GetComponentInParent<PlayerControl>();
        if (pl != null)
        {
            rb.AddExplosionForce(imp * 150f, pos, rad, 0.5f);
            return;
        }

        if (rbMass > 10f)
        {
            rb.AddExplosionForce(imp * 40f, pos, rad, 0.5f);
            return;
        }

        rb.AddExplosionForce(imp * 20f, pos, rad, 0.5f);
    }
    #endregion explosion

    #region raycast

    /// <summary>
    /// Returns the nearest non-trigger hit within dist that is not on carBody and not in the
    /// RayCast, Wheels_Ignore or CarRespaum layers. While the car itself is on CarRespaum,
    /// Car-layer hits are ignored too. retHit is left untouched when this returns false.
    /// </summary>
    public static bool RaycastWheel(ref Vector3 ray_pos, ref Vector3 rey_dir, ref RaycastHit retHit, float dist, Rigidbody carBody)
    {
        int HitCount = Physics.RaycastNonAlloc(ray_pos, rey_dir, rayCach, dist);

        // Starting one unit past dist lets any reported hit win the first comparison; the other
        // raycasts here use the same start.
        float camRetDist = dist + 1.0f;
        bool retVal = false;

        bool isRespaum = carBody.gameObject.layer == carRespaumLayer;

        for (int u = 0; u < HitCount; ++u)
        {
            RaycastHit ch = rayCach[u];

            int layer = ch.collider.gameObject.layer;

            if (layer == layerRayCast || layer == layer_Wheels_Ignore  || layer == carRespaumLayer) { continue; }
            if (isRespaum && layer == carLayer) { continue; }

            float newHitDst = ch.distance;

            if (camRetDist > newHitDst)
            {
                if (ch.rigidbody != carBody)
                {
                    if (!ch.collider.isTrigger)
                    {
                        camRetDist = newHitDst;
                        retHit = ch;

                        retVal = true;
                    }
                }
            }
        }

        return retVal;
    }

    /// <summary>
    /// Finds what a shot along ray hits within dist. Plain colliders count at their hit distance. A
    /// rigidbody belonging to a control counts only when one of its weapon collision meshes or a
    /// child player's bones report a hit, and the ProcessShot calls write that hit data. Afterwards
    /// each top-level player other than the shooter is checked again through a bounding sphere and
    /// its bones.
    /// </summary>
    public static RayShotResult RaycastShot(Ray ray, float dist, Control ourControl)
    {
        int HitCount = Physics.RaycastNonAlloc(ray, rayCach, dist, layersMainObjects);

        RayShotResult retVal = new RayShotResult();
        // Both distances start one unit past range, so with no hit, point ends up at dist + 1
        // along the ray; haveResult is not set by this method.
        retVal.hitDist = retVal.ragDollDist = (dist + 1.0f);
        retVal.rayCastDirection = ray.direction;
        retVal.whoShoot = ourControl;

        for (int u = 0; u < HitCount; ++u)
        {
            RaycastHit ch = rayCach[u];

            if (ch.collider.isTrigger) { continue; }

            //mesh controls
            { 
                Rigidbody incomingRb = ch.rigidbody;
                float newRayHitDist = (dist + 1.0f);
                PhysicMaterial phMat = ch.collider.sharedMaterial;
                if (incomingRb)
                {
                    ControlLink cl = incomingRb.GetComponent<ControlLink>();//is control
                    if (cl)
                    {
                        Control control = cl.control;

                        // Besides the shooter's own control, non-kinematic control bodies with
                        // mass strictly between 50 and 150 are skipped.
                        if (control == ourControl || (!incomingRb.isKinematic && (incomingRb.mass > 50) && (incomingRb.mass < 150) )) { continue; } //don't self collide || " - fix !geo rigidbodies  destroyed

                        bool wasMeshMeshIntersection = false;

                        for (int m = 0; m <control.weaponeCollisonMeshes.Count; ++m)
                        {
                            // Each mesh may shorten newRayHitDist. When several meshes report
                            // hits, the last one's material is kept.
                            if (control.weaponeCollisonMeshes[m].ProcessShot(ref ray, ref newRayHitDist, ref retVal))
                            {
                                phMat = control.weaponeCollisonMeshes[m].phMat;
                                wasMeshMeshIntersection = true;
                            }   
                        }

                        // A control body that the ray passes without touching its meshes or child
                        // players is dropped, so its plain colliders never block the shot.
                        if (!RayCastChildsControls(control, ref ray, ref retVal, ref newRayHitDist) && !wasMeshMeshIntersection)//rays to childs better first
                        {
                            continue;
                        }
                    }
                    else
                    {
                        newRayHitDist = ch.distance;
                    }
                }
                else
                {
                    newRayHitDist = ch.distance;
                }

                if (newRayHitDist < retVal.hitDist)
                {
                    retVal.triangleIndex = ch.triangleIndex;
                    retVal.phMat = phMat;
                    retVal.hitDist = newRayHitDist;
                    retVal.rigidbody = ch.rigidbody;
                    retVal.collider = ch.collider;
                    retVal.hitNormal = ch.normal;
                    retVal.haveResult = true;
                }
            }
        }

        for (int u = 0; u < Control.controls.Count; ++u)
        {
            PlayerControl player = Control.controls[u] as PlayerControl;
            if (player != null)
            {
                // Players inside another control are skipped here; RayCastChildsControls reaches
                // them through their parent.
                if (player.parent_control != null) { continue; }

                if (ourControl==player) { continue; }

                {
                    float sphereDist = 0;

                    // The sphere has radius 1 and is centred 0.9 units above tr_view's origin in
                    // its local space. Only a sphere entered before the current best hit leads to
                    // the bone test.
                    if (ray.isIntersectSphere(player.tr_view.TransformPoint(new Vector3(0, 0.9f, 0)), 1.0f, ref sphereDist))
                    {
                        if (sphereDist < retVal.hitDist)
                        {
                            if (player.ShotBones)
                            {
                                if (player.ShotBones.ProcessShot(ref ray, ref retVal))
                                {
                                    continue;
                                }
                            }
                        }
                    }
                }
            }
        }

        retVal.point = ray.GetPoint(retVal.hitDist);

        return retVal;
    }


    /// <summary>
    /// Tests the control's child players with curDist as the limit. hitDist is set to curDist so
    /// ProcessShot compares against it, and it is restored when no child reports a hit; curDist
    /// itself is never changed.
    /// </summary>
    private static bool RayCastChildsControls(Control control, ref Ray ray, ref RayShotResult rayShotResult, ref float curDist)
    {
        bool retVal = false;
        float oldDist = rayShotResult.hitDist;
        rayShotResult.hitDist = curDist;
        for (int lk = 0; lk < control.child_controls.Count; ++lk)
        {
            float dist = 0;
            PlayerControl player = control.child_controls[lk] as PlayerControl;

            if (player != null
                && ray.isIntersectSphere(player.tr_view.TransformPoint(new Vector3(0, 0.9f, 0)), 1.0f, ref dist)
                && dist < curDist
                && player.ShotBones
                && player.ShotBones.ProcessShot(ref ray, ref rayShotResult))
            {
                retVal = true;
            }
        }

        if (!retVal) { rayShotResult.hitDist = oldDist; }
        return retVal;
    }

    /// <summary>
    /// Solves the ray–sphere quadratic with Ray's normalized direction. Origin (0,0,0), direction
    /// (0,0,1) and a sphere at (0,0,5) with radius 1 give b = −5, c = 24, discriminant 1 and entry
    /// distance 4. An origin outside the sphere and facing away fails early, and an origin inside
    /// gives 0. dist is written only when true is returned.
    /// </summary>
    internal static bool isIntersectSphere(this Ray ray, Vector3 spherePos, float shereRadius, ref float dist)
    {
        Vector3 rayPos = ray.origin;
        Vector3 rayDir = ray.direction;
        float iSphereRadius = shereRadius;
        Vector3 iSpherePos = spherePos;

        var rayToSphereCenter = rayPos - iSpherePos;
        var rayDotDir = hVec3.Dot(ref rayToSphereCenter, ref rayDir);

        var nums = hVec3.Dot(ref rayToSphereCenter, ref rayToSphereCenter) - (iSphereRadius * iSphereRadius);
        if (nums > 0 && rayDotDir > 0)
            return false;

        var sqrtOfD = (rayDotDir * rayDotDir) - nums;
        if (sqrtOfD < 0)
            return false; //no intersection
        else
        {
            var t0 = -rayDotDir - (float)Math.Sqrt(sqrtOfD);
            if (t0 < 0)
                t0 = 0;

            dist = t0;
            return true;
        }
    }
    #endregion ray cast
    #region additional raycasts
    /// <summary>
    /// Finds the nearest non-trigger hit for a camera ray. It ignores the Wheels_Ignore and RayCast
    /// layers and any hit whose transform or ancestors are ignoreTr or ignoreTrParent, walking each
    /// candidate's parent chain up to the root.
    /// </summary>
    public static bool CamRayCast(Ray ray, ref RaycastHit retHit, float dist, Transform ignoreTr, Transform ignoreTrParent)
    {
        int HitCount = Physics.RaycastNonAlloc(ray, rayCach, dist);

        float camRetDist = dist + 1.0f;
        bool retVal = false;
        for (int u = 0; u < HitCount; ++u)
        {
            RaycastHit ch = rayCach[u];

            int layer = ch.collider.gameObject.layer;
            if (layer == layer_Wheels_Ignore || layer == layerRayCast) { continue; }

            
            if (ch.rigidbody)
            {
                if (ch.rigidbody.transform == ignoreTr) { continue;  }
                if (ch.collider is CapsuleCollider)
                {
                    ControlLink cl = ch.rigidbody.GetComponent<ControlLink>();
                    // A player capsule is skipped when it lies more than 1.3 units before the end
                    // of the ray. With dist 5, a hit at 3 is ignored, but a hit at 4 is kept.
                    if (cl && cl.control is PlayerControl && (dist-ch.distance)>1.3f) { continue; }
                }

            }

            float newHitDst = ch.distance;
            if (camRetDist > newHitDst && !ch.collider.isTrigger)
            {
                Transform goParernt = ch.transform;
                bool ret = false;
                while (goParernt)
                {
                    if (goParernt == ignoreTr || goParernt == ignoreTrParent) { ret = true; break; }
                    goParernt = goParernt.parent;
                }
                if (ret) { continue; }

                camRetDist = newHitDst;
                retHit = ch;

                retVal = true;
            }                          
        }

        return retVal;
    }

    /// <summary>
    /// Nearest non-trigger hit among the main object layers, with or without a rigidbody.
    /// </summary>
    public static bool RaycastNoTriggers(Ray ray, ref RaycastHit retHit, float dist)
    {
        int HitCount = Physics.RaycastNonAlloc(ray, rayCach, dist,layersMainObjects);

        float camRetDist = dist + 1.0f;
        bool retVal = false;
        for (int u = 0; u < HitCount; ++u)
        {
            RaycastHit ch = rayCach[u];
            float newHitDst = ch.distance;
            if (camRetDist > newHitDst && !ch.collider.isTrigger)
            {
                camRetDist = newHitDst;
                retHit = ch;

                retVal = true;
            }
        }

        return retVal;
    }

    /// <summary>
    /// Same as the overload above, but also ignores hits on selfBody.
    /// </summary>
    public static bool RaycastNoTriggers(Ray ray, ref RaycastHit retHit, float dist, Rigidbody selfBody)
    {
        int HitCount = Physics.RaycastNonAlloc(ray, rayCach, dist, layersMainObjects);

        float camRetDist = dist + 1.0f;
        bool retVal = false;
        for (int u = 0; u < HitCount; ++u)
        {
            RaycastHit ch = rayCach[u];
            float newHitDst = ch.distance;

            if (camRetDist > newHitDst)
            {
                if (ch.rigidbody != selfBody)
                {
                    if (!ch.collider.isTrigger)
                    {
                        camRetDist = newHitDst;
                        retHit = ch;

                        retVal = true;
                    }
                }
            }
        }

        return retVal;
    }

    /// <summary>
    /// Returns the handled input only when it is user-driven, with the same speed limit as
    /// TryGetHandleInput.
    /// </summary>
    public static InputControl TryGetHandleInput_FromUser(this Collider coll, float minVelocity = -1f)
    {
        InputControl input = TryGetHandleInput(coll, minVelocity);
        if (input == null || !input.isUser()) { return null; }

        return input;
    }

    /// <summary>
    /// Looks for ControlLink on the collider's own GameObject only. A positive minVelocity rejects
    /// controls whose body moves faster than it; the default of -1 turns the check off.
    /// </summary>
    public static Control tryFindControl(this Collider coll, float minVelocity = -1f)
    {
        ControlLink cl = coll.gameObject.GetComponent<ControlLink>();
        if (cl == null) { return null; }

        if (minVelocity > 0)
        {
            if (cl.control.body.velocity.magnitude > minVelocity) { return null; }
        }
        return cl.control;
    }

    /// <summary>
    /// Like tryFindControl, but returns the control's handled input and measures speed with
    /// body_linearW of currentOrParent.
    /// </summary>
    public static InputControl TryGetHandleInput(this Collider coll, float minVelocity = -1f)
    {
        //hit to control
        ControlLink cl = coll.gameObject.GetComponent<ControlLink>();
        if (cl == null || cl.control==null) { return null; }

        InputControl input = cl.control.GetHandleInput();
        if (input == null) { return null; }

        if (minVelocity > 0)
        {
            if (input.currentOrParent.body_linearW.magnitude > minVelocity)
            { return null; }
        }
        return input;
    }

    /// <summary>
    /// Uses its own mask of Default and Static and accepts only hits with no rigidbody. Unlike
    /// RayCastOnlyStatic, it rejects kinematic bodies.
    /// </summary>
    public static bool RaycastOnlyStatic(Ray ray, ref RaycastHit retHit, float dist)
    {
        int layersMainObjects = (1 << hPhysics.layerDef | 1 << hPhysics.layerStatic);
        int HitCount = Physics.RaycastNonAlloc(ray, rayCach, dist,layersMainObjects);

        float camRetDist = dist + 1.0f;
        bool retVal = false;
        for (int u = 0; u < HitCount; ++u)
        {
            RaycastHit ch = rayCach[u];
            if (ch.rigidbody == null)
            {
                if (!ch.collider.isTrigger)
                {
                    float newHitDst = ch.distance;
                    if (camRetDist > newHitDst)
                    {
                        camRetDist = newHitDst;
                        retHit = ch;

                        retVal = true;
                    }
                }
           }
        }

        return retVal;
    }

    /// <summary>
    /// Uses the wider main-objects mask and accepts colliders that have no rigidbody or a kinematic
    /// one.
    /// </summary>
    public static bool RayCastOnlyStatic(Ray ray, ref RaycastHit retHit, float dist)
    {
        int HitCount = Physics.RaycastNonAlloc(ray, rayCach, dist,layersMainObjects);

        float camRetDist = dist + 1.0f;
        bool retVal = false;
        for (int u = 0; u < HitCount; ++u)
        {
            RaycastHit ch = rayCach[u];
            float newHitDst = ch.distance;

            if (camRetDist > newHitDst && !ch.collider.isTrigger)
            {
                if (ch.rigidbody == null || ch.rigidbody.isKinematic)
                {
                    camRetDist = newHitDst;
                    retHit = ch;

                    retVal = true;
                }
            }
        }

        return retVal;
    }

    /// <summary>
    /// RaycastShot fills this result and passes it by reference to ProcessShot calls. The ragdoll,
    /// glass and hit-player fields keep their defaults unless a ProcessShot call writes them.
    /// </summary>
    public struct RayShotResult
    {

        internal float dist;//predcalc
        internal Vector3 rayCastDirection;

        internal Vector3 point;
        internal Vector3 hitNormal;
        internal float hitDist;
        internal Rigidbody rigidbody;
        internal Collider collider;
        internal PhysicMaterial phMat;
        internal int triangleIndex;

        internal PlayerRagDoll_Item ragDollItem;
        internal float ragDollDist;
        internal bool haveResult;

        internal CarWindow needCreateGlassDecal;
        internal PhysicMaterial phMatGlass;
        internal Vector3 glassDecalPos;
        internal Vector3 glassDecalNormal;

        internal HumanBodyBones hitBone;
        internal bool isHitPlayer;
        internal PlayerControl hitPlayer;
        internal Control whoShoot;

        public bool isShotInPlyaer()
        {
            return this.isHitPlayer;
        }

        public PlayerControl GetHitPlayer()
        {
            return this.hitPlayer;
        }
    }
    #endregion additional raycasts
}
