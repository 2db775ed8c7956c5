/*
 * Nitro boost for a car. FillNitro finds the car's nitro weapon, or creates it from a matching
 * WeaponeSetup, and adds either a fill step or one charge. Fire spends a charge only when the
 * previous effect has fully faded. FixedUpdate then keeps the effect active while less than 2500
 * of nTime.Game has passed since the last shot, moving alpha by 0.06 per step. Alpha drives the
 * material's red channel, the light range, particle emission, the car's cam_add_fov and its
 * azot_mul. Init must run first, because FixedUpdate does nothing while lights is null.
 */
using System;
using System.Linq;
using UnityEngine;

public class WeaponeAzot1 : Weapone
{
    public GameObject view;
    float baseLightRage = 1;
    internal static Weapone FillNitro(CarControl car, bool addOneStep = false)
    {
        // Searches inactive children too, so a nitro object that has hidden itself is still found.
        var weapone = car.GetComponentInChildren<WeaponeAzot1>(true);
        if (!weapone)
        {
            foreach (var o in car.GetComponentsInChildren<WeaponeSetup>(true))
            {
                // Creates the first setup whose prefab name contains "CarAzot1", ignoring case,
                // then zeroes the new weapon's count so that the fill below starts from empty.
                if (o.SelectPrefab.name.IndexOf("CarAzot1", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    o.Create();
                    weapone = car.GetComponentInChildren<WeaponeAzot1>(true);
                    if (weapone)
                    {
                        weapone.totalBulletsCount = 0;
                        break;
                    }
                }
            }
        }

        // Exactly one fill runs: a full FillStep (5 charges) normally, or a single AddOne when
        // addOneStep is set; both are capped at 10.
        if (weapone && !addOneStep)
        {
            weapone.FillStep();
        }

        if (weapone & addOneStep)
        {
            weapone.AddOne();
        }

        return weapone;
    }

    /// <summary>
    /// Marked unselectable, so SelectNextBestWeapone skips nitro and YouSelect throws for it.
    /// </summary>
    WeaponeAzot1()
    {
        type = Type.CarAzot;
        canBeSelect = false;
    }
    internal override void DestroyAfterRace()
    {
    }
    protected internal override void Init(WeaponeSetup fromSetup)
    {
        // The material is an instance from the view renderer, set to black. Each child of the
        // setup named "Azot" gets a clone of the view, shifted by that child's local position and
        // sharing the same material, so one color change lights every clone.
        car = GetComponentInParent<CarControl>();
        var m = view.GetComponent<MeshRenderer>();
        if (m != null)
        {
            mat = m.material;
            mat.color = Color.black;
        }

        baseLightRage = view.GetComponent<Light>().range;
        for (var i = 0; i < fromSetup.transform.childCount; i++)
        {
            var ch = fromSetup.transform.GetChild(i);
            if (ch.name == "Azot")
            {
                var go = Instantiate(view, view.transform.parent);
                go.transform.localPosition += ch.transform.localPosition;
                if (m)
                {
                    go.GetComponent<MeshRenderer>().sharedMaterial = mat;
                }
            }
        }

        // Lights and particle systems are collected after cloning so that the copies are included.
        // SetAlpha(0) differs from the initial -1, so it applies in full and deactivates the
        // object.
        lights = GetComponentsInChildren<Light>();
        systesm = GetComponentsInChildren<ParticleSystem>();
        SetAlpha(0);
    }

    internal override int FillStepCount()
    {
        return 5;
    }

    internal override int maxTotalBulletsCount()
    {
        return 10;
    }

    protected void FixedUpdate()
    {
        if (lights == null) return;
        var will_active = nTime.Game - last_time_shot < 2500;
        if (car != null && car.kill)
        {
            will_active = false;
        }

        var next_alpha = curAlpha;
        if (will_active)
        {
            next_alpha += 0.06f;
            if (car != null)
            {
                var vel = car.body_linear.z * 3.6f;
                // FOV grows only on the ground, when vel is above 10 and throttle is pressed. The
                // step shrinks as the value nears 1: 0.015 at 0, and 0.01 at 0.5.
                if (!car.ph_car.is_fly && vel > 10 && car.ph_car.user_input.v_up > Mathf.Epsilon)
                {
                    car.cam_add_fov += 0.005f + (1 - car.cam_add_fov) * 0.01f;
                }
                car.cam_add_fov = Mathf.Clamp01(car.cam_add_fov);
            }
            SetParticlesEnableEmmision(true);
        }
        else
        {
            SetParticlesEnableEmmision(false);
            next_alpha -= 0.06f;
            if (car != null)
            {
                // While inactive, the extra FOV decays by 2% each step.
                car.cam_add_fov = Mathf.Clamp01(car.cam_add_fov * 0.98f);
            }
        }

        SetAlpha(Mathf.Clamp01(next_alpha));

        UpdateValue();
    }
    private void SetParticlesEnableEmmision(bool set)
    {
        // Only the first system's flag is read to decide whether all need changing.
        if (systesm.Length != 0 && systesm.First().enableEmission != set)
        {
            for (var e = 0; e < systesm.Length; e++)
            {
                systesm[e].enableEmission = set;
            }
        }
    }

    Material mat;
    Light[] lights;
    CarControl car;
    ParticleSystem[] systesm;
    public void FireAzotPressed()
    {
        if (totalBulletsCount > 0 && curAlpha < Mathf.Epsilon)
        {
            Fire();
            // Online clients also send the fire command through net_control after firing locally.
            if(NetManager.isOnlineClient && car && car.net_control) {
                car.net_control.Cmd_FireAzot();
            }
        }
    }
    internal override void Fire()
    {
        if (totalBulletsCount > 0 && curAlpha < Mathf.Epsilon)
        {
            MinusOneItem();
            // FixedUpdate is called directly because SetAlpha deactivates this object at alpha 0,
            // and Unity does not run FixedUpdate on inactive objects. This call raises alpha to
            // 0.06 and reactivates the object.
            FixedUpdate();
            if (StartSound != null)
            {
                StartSound.Play();
            }
        }
    }
    float curAlpha = -1;
    bool is_visible = true;
    void SetAlpha(float setAlpha)
    {
        if (Mathf.Abs(curAlpha - setAlpha) > Mathf.Epsilon)
        {
            curAlpha = setAlpha;
            var c = Color.black;
            c.r = curAlpha;
            if (mat) mat.color = c;
            for (var i = 0; i < lights.Length; i++)
            {
                lights[i].range = curAlpha * baseLightRage;
            }
        }

        // The object stays active, and the car's azot_mul stays at 2, while alpha is above
        // epsilon; both revert once it fades to 0.
        var ev = curAlpha > Mathf.Epsilon;
        if (is_visible != ev)
        {
            is_visible = ev;
            gameObject.SetActive(ev);
            if (car)
            {
                car.azot_mul = ev ? 2 : 1;
            }
        }
    }

    public AudioSource StartSound;
    public AudioSource EndSound;
    void SetValue()
    {

    }
    void InitBalon()
    {

    }
    void UpdateValue()
    {

    }
}
