/*
 * Pooled projectile for the car bullet weapon. Create reuses the first finished bullet from a
 * static list or instantiates the first bullet prefab, and Init places and aims it, leading a
 * moving target. Each FixedUpdate advances it by speed and raycasts that segment, ignoring
 * triggers and the creator's body. A hit on a rigidbody with a Control deals 3 damage, after which
 * the bullet hides and becomes reusable; the same happens after 350 units of travel.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

class WeaponeBullet : MonoBehaviour
{
    private static List<WeaponeBullet> bullets = new List<WeaponeBullet>();
    Control creator;
    Vector3 dir_move;
    bool is_complite;
    float dist;
    float speed = 7f;

    MeshRenderer useRenderer;
    public ParticleSystem ImpactParticle;
    public Light useLight;
    DistanceViewLight distanceLight;
    Transform tr;
    void Awake()
    {
        tr = transform;
        // Only play-mode instances enter the pool.
        if (Application.isPlaying)
        {
            bullets.Add(this);
        }
        useRenderer = GetComponentInChildren<MeshRenderer>();
        useLight = useLight ?? GetComponent<Light>() ?? GetComponentInChildren<Light>();
        distanceLight = useLight ? useLight.GetComponent<DistanceViewLight>() : null;
    }

    void Init(Control _creator, Control to_fire, Transform create_point)
    {
        creator = _creator;
        dist = 0;
        is_complite = false;
        SetVisibleMesh(true);
        tr.position = create_point.position;
        tr.rotation = create_point.rotation;
        if (to_fire)
        {
            var next_pos = to_fire.body_pos;
            var dist = tr.position - next_pos;
            // d is roughly the number of steps needed to reach the target, and the aim point moves
            // by body_linearW / 60 for each step. For example, at a distance of 70 and speed 7, d
            // is about 10, so the lead is 10/60 of body_linearW.
            var d = (0.001f + dist.magnitude) / speed;
            next_pos += to_fire.body_linearW / 60f * d;
            tr.LookAt(next_pos);
        }

        // Per-step displacement, with length speed, along the bullet's facing.
        dir_move = tr.rotation * new Vector3(0, 0, speed);
    }
    void FixedUpdate()
    {
        if (!is_complite)
        {
            dist += speed;
            if (dist > 350)
            {
                SetVisibleMesh(false);
                is_complite = true;
                return;
            }

            RaycastHit hit = new RaycastHit();
            // The ray starts at the position before the move and has length speed, so it covers
            // exactly the segment travelled this step.
            Ray ray = new Ray(tr.position, dir_move);
            tr.position += dir_move;
            if (hPhysics.RaycastNoTriggers(ray, ref hit, speed, creator != null ? creator.body : null))
            {
                if (hit.rigidbody != null)
                {
                    var control = hPhysics.tryFindControl(hit.collider);
                    if (control)
                    {
                        control.MinusLive(hit.point, 3, WhoKill.Init(creator, Weapone.Type.CarBullet));
                    }
                }
                // Parks the bullet 0.3 short of the hit point along the ray, where the impact
                // particles are played.
                var cur_dist = (ray.origin - hit.point).magnitude - 0.3f;
                tr.position = ray.GetPoint(cur_dist);
                SetVisibleMesh(false);
                if (ImpactParticle != null)
                {
                    CachParticles.me.PlayAll(tr, ImpactParticle.gameObject);
                }
                is_complite = true;
                creator = null;
            }
        }
    }

    private bool CanUse()
    {
        // Only finished bullets, whether they hit something or ran out of range, can be taken by
        // Create.
        return is_complite;
    }

    void SetVisibleMesh(bool b)
    {
        if (useRenderer != null)
        {
            useRenderer.enabled = b;
        }
        if (distanceLight) distanceLight.canEnabled = b;
    }

    internal static WeaponeBullet Create(Control creator, Control to_fire, Transform create_point)
    {
        var w = bullets.FirstOrDefault(b => b.CanUse());
        if (w == null)
        {
            // The new instance comes from the first entry in the weapones bullets list and is
            // parented under the WeaponeItems container.
            w = Instantiate(Nuligine.me.weapones.bullets.FirstOrDefault()).GetComponent<WeaponeBullet>();
            w.transform.SetParent(Created.me.WeaponeItems);
        }
        w.Init(creator, to_fire, create_point);
        return w;
    }
}
