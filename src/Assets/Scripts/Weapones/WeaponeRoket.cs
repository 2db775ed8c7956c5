/*
 * Pooled homing rockets that are moved by hand in FixedUpdate. Create hands out the first rocket
 * that has finished and whose trail has no live particles left, else instantiates the first rocket
 * prefab; Activate then resets it at the given pose. Each fixed step the rocket speeds up, probes
 * ahead with a raycast, moves forward and steers toward a point that leads its target. A hit or a
 * timeout calls Complite, which hides the rocket and plays the impact effect so it can return to
 * the pool.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

class WeaponRoket:MonoBehaviour
{
    List<MeshRenderer> meshs = new List<MeshRenderer>();
    bool is_complite;
    Control creator;
    Control to_fire;
    float create_time;
    float speed;

    public ParticleSystem FireParticles;
    public AudioSource StartRoketSound;
    public ParticleSystem ImpactParticle;
    public Light useLight;
    DistanceViewLight distanceLight;

    int upCount;

    Transform tr;

    private void Awake()
    {
        tr = transform;
        Rokets.Add(this);
        useLight = useLight ?? GetComponent<Light>() ?? GetComponentInChildren<Light>();
        distanceLight = useLight ? useLight.GetComponent<DistanceViewLight>() : null;

        if (GetComponent<MeshRenderer>() != null)
            meshs.Add(GetComponent<MeshRenderer>());
        if (FireParticles != null)
        {
            // A particle system that is not active in the scene is copied and parented under the
            // rocket so a live copy plays here.
            if (!FireParticles.gameObject.activeInHierarchy)
            {
                FireParticles = Instantiate(FireParticles);
                FireParticles.transform.SetParentResetLocal(transform);
            }
            // The trail stays off until the rocket has moved; see upCount in FixedUpdate.
            FireParticles.enableEmission = false;
        }
        if (ImpactParticle != null)
        {
            if (ImpactParticle.gameObject.activeInHierarchy)
                ImpactParticle.Stop(true);
        }
    }


    void Activate(Control _creator, Control setToFire, Vector3 set_pos, Quaternion set_rot, float init_speed)
    {
        speed = 0.01f;
        upCount = 0;

        is_complite = false;
        creator = _creator;
        to_fire = setToFire;
        create_time = nTime.GameThisFrame;
        SetVisibleMeshs(true);
        tr.position = set_pos;
        tr.rotation = set_rot;

        // Speed is distance per fixed step, as the move in FixedUpdate shows; it starts at the z
        // component of the creator's body_linear divided by 60, plus init_speed.
        speed = creator.body_linear.z / 60f + init_speed;

        if (creator.isContainUser())
            Cam.me.SetJolt(2f);

        if (FireParticles != null)
            FireParticles.Play(false);

        if (StartRoketSound != null)
            StartRoketSound.Play();

        if (distanceLight)
            distanceLight.canEnabled = true;
    }


    bool CanReUse()
    {
        if (is_complite)
        {
            if (FireParticles != null && FireParticles.particleCount > 0)
                return false;
            return true;
        }
        return false;
    }





    private void FixedUpdate()
    {
        if (is_complite)
            return;

        // Gives up after more than 3000 units of nTime.Game since activation.
        if (nTime.Game - create_time > 3000f)
        {
            Complite();
            return;
        }

        // Speed grows 0.01 per step, so from 0 it passes 0.2 after 21 steps; only then are hits
        // tested.
        speed += 0.01f;

        if (speed > 0.2f)
        {
            RaycastHit raycast = default(RaycastHit);
            Ray ray = new Ray(tr.position, tr.rotation * Vector3.forward);
            // Probes one and a half steps ahead, ignoring the creator's body.
            if (hPhysics.RaycastNoTriggers(ray, ref raycast, speed * 1.5f, creator ? creator.body : null))
            {
                // Places the rocket 0.5 short of the hit point before damage and impact effects.
                var dist = (tr.position - raycast.point).magnitude - 0.5f;
                tr.position = ray.GetPoint(dist);

                if (raycast.rigidbody!=null)
                {
                    Control ctrl = hPhysics.tryFindControl(raycast.collider, -1f);

                    if (ctrl)
                    {
                        CarDamage carDamage = ctrl.GetComponentInChildren<CarDamage>();
                        if (carDamage)
                            carDamage.Roket(raycast.point, tr.rotation * new Vector3(0f, 0f, -1f));

                        Debug.Log("Imp - GetGlobals(scene).rokets.CreateSmoke");

                        // Deals 36 at the rocket's position, credited to creator as a CarRocket
                        // kill.
                        ctrl.MinusLive(tr.position, 36f, WhoKill.Init(creator, Weapone.Type.CarRocket));
                    }
                }

                Complite();
                return;
            }
        }


        tr.position += tr.rotation * new Vector3(0f, 0f, speed);

        upCount++;

        // Trail emission starts only from the second step, once the rocket has moved away from its
        // start.
        if (FireParticles != null && !FireParticles.enableEmission && upCount > 1)
            FireParticles.enableEmission = true;


        if (to_fire)
        {
            // Aims one unit above the target's body position.
            Vector3 target = to_fire.body_pos;
            target.y += 1f;

            Vector3 to_v = target - transform.position;
            if (speed > Mathf.Epsilon)
            {
                // The lead is the number of steps needed to reach the target times the target's
                // velocity per step. At 30 away and speed 0.5 that is about 60 steps; a target
                // moving 20 along z covers 20/60 per step, so the aim point shifts 20 ahead.
                float hit_period = (0.001f + to_v.magnitude) / speed;
                Vector3 _5_60 = to_fire.body_linearW / 60f;
                target += _5_60 * hit_period;
            }
            tr.LookAt(target);

            Quaternion toRot = tr.rotation;
            float b = Vector3.Dot(toRot * Vector3.forward, to_v.normalized);
            float t = (1 - (Mathf.Acos(b) / Mathf.PI)) * 0.05f;
            // Acos returns NaN when rounding pushes the dot product past 1 or -1, and the blend
            // then falls back to 0.01.
            if (float.IsNaN(t))
                t = 0.01f;
            tr.rotation = Quaternion.Slerp(tr.rotation, toRot, t);

            RaycastHit raycastHit = default(RaycastHit);
            // With ground within 1 unit below, the rocket pitches by (hit y minus (y - 1)) times 5
            // degrees: ground 0.4 below gives 0.6 * 5 = 3 degrees.
            if (Physics.Raycast(tr.position, Vector3.down, out raycastHit, 1f))
            {
                float bottonPos = tr.position.y - 1;
                tr.rotation *= Quaternion.Euler((raycastHit.point.y - bottonPos) * 5f, 0f, 0f);
            }


        }
    }

    void Complite()
    {
        // is_complite halts FixedUpdate and, once the trail particles fade, lets Create reuse the
        // rocket.
        is_complite = true;
        to_fire = null;
        creator = null;

        to_fire = null;
        if (FireParticles != null)
            FireParticles.enableEmission = false;
        SetVisibleMeshs(false);
        // Impact effects are skipped on the server.
        if (ImpactParticle != null && !NetManager.isServer)
            CachParticles.me.PlayAll(transform, ImpactParticle.gameObject);

        if (distanceLight)
            distanceLight.canEnabled = false;
    }

    void SetVisibleMeshs(bool b)
    {
        for (int i = 0; i < meshs.Count; i++)
            meshs[i].enabled = b;
    }

    static List<WeaponRoket> Rokets = new List<WeaponRoket>();

    internal static WeaponRoket Create(Control _creator, Control setToFire, Vector3 set_pos, Quaternion set_rot, float init_speed = 0)
    {
        WeaponRoket r = null;

        for (int i = 0; i < Rokets.Count; i++)
        {
            WeaponRoket r1 = Rokets[i];
            if (r1.CanReUse())
            {
                r = r1;
                break;
            }
        }

        if (r == null)
        {
            r = Instantiate(Nuligine.me.weapones.rockets.FirstOrDefault()).GetComponent<WeaponRoket>();
            r.transform.SetParent(Created.me.WeaponeItems);
        }

        r.Activate(_creator, setToFire, set_pos, set_rot, init_speed);
        return r;
    }
}
