/*
 * Plays a car's destruction in three stages. Awake registers the component as `car.kill`, moves
 * the ammo counts out of the car's `Weapone` children into local counters, plays the low explosion
 * and throws and spins the body. Once more than 2500 units of `GameThisFrame` have passed, Update
 * plays the high explosion, puts the body on the dead layer, calls `SetLive` and scatters bonus
 * boxes built from the stored counts. More than 1000 units after that, it makes sure a
 * `Race_CarRespaum` exists, enables the wheels and removes itself.
 */
using UnityEngine;
using System;

public class Race_CarKill : MonoBehaviour
{
    /// <summary>
    /// `time_kill_1` holds the Awake time. `time_kill_2` stays zero until the second stage starts,
    /// and its non-zero value then gates the final stage.
    /// </summary>
    float time_kill_1, time_kill_2;
    CarControl car;

    int create_mask;
    /// <summary>
    /// These counters are filled in Awake and drained one box at a time by CreateBonuses.
    /// </summary>
    int count_mins;
    int count_roket;
    int count_bullets;
    int count_azot;
    private void Awake()
    {
        car = GetComponent<CarControl>();
        car.kill = this;

        if (car.bron != null)
        {
            car.bron.DoNotUse();
        }

        ParticleSystem bulletLow = Nuligine.me.destruction.CarExplosionLow;
        if (bulletLow != null)
        {
            CachParticles.me.PlayAll(car.body.transform, bulletLow.gameObject);
        }

        Weapone[] weps = car.GetComponentsInChildren<Weapone>();
        count_mins = GetWeaponeItemCount(weps, Weapone.Type.CarMine);
        count_roket = GetWeaponeItemCount(weps, Weapone.Type.CarRocket);
        // The bullet count is divided with integers, so 25 bullets give 2 boxes and 9 bullets give
        // none.
        count_bullets = GetWeaponeItemCount(weps, Weapone.Type.CarBullet) / 10;
        count_azot = GetWeaponeItemCount(weps, Weapone.Type.CarAzot);

        {
            InputControl in_input = car.GetHandleInput();
            if (in_input && in_input.isUser())
            {
                // The int overload of Random.Range excludes its maximum, so Range(0, 2) adds 0 or
                // 1 box for the user's car.
                count_mins += UnityEngine.Random.Range(0, 2);
                count_roket += UnityEngine.Random.Range(0, 2);
                count_bullets += UnityEngine.Random.Range(0, 2);
                count_azot += UnityEngine.Random.Range(0, 1);

                Cam.me.SetJolt(80);
            }
        }

        // This is the reference time for the 2500-unit delay that Update waits for.
        time_kill_1 = nTime.GameThisFrame;

        car.body.AddForceAtPosition(new Vector3(10f, 30f, 0f), car.body_pos, ForceMode.Impulse);
        car.body.AddForceAtPosition(new Vector3(0, 20f, 0), car.body_pos + new Vector3(-2, 0f, 2), ForceMode.Impulse);
        car.body.AddTorque(new Vector3(2800f, 0, 0), ForceMode.Impulse);
        // The velocity is overwritten directly with the car's stored `body_linearW` plus 6 upward.
        // The impulses and torque above then add push and spin on top of it.
        car.body.velocity = car.body_linearW + new Vector3(0, 6, 0);

        // Range(5, 10) gives 5 to 9, and Range(0, 10) >= 5 picks one of 5..9 out of 0..9, so the
        // sign is flipped half the time.
        float dirtRot = UnityEngine.Random.Range(5, 10);
        if (UnityEngine.Random.Range(0, 10) >= 5)
        {
            dirtRot = -dirtRot;
        }
        nHelp.SetLocalAngularVelocity(car.body, nHelp.GetLocalAnglarVeloctiy(car.body) + new Vector3(3, 3, dirtRot));
    }

    /// <summary>
    /// Clears `car.kill` before the component is destroyed, so the car does not keep pointing at a
    /// destroyed component.
    /// </summary>
    internal void DestroySelf()
    {
        if (car != null)
        {
            car.kill = null;
        }
        car = null;

        GameObject.Destroy(this);
    }

    void Update()
    {
        // The stage runs once. Setting `time_kill_2` makes its first condition false on every
        // later frame.
        if (Mathf.Abs(time_kill_2) < Mathf.Epsilon && nTime.GameThisFrame - time_kill_1 > 2.5f * 1000)
        {
            time_kill_2 = nTime.Game;

            ParticleSystem bulletHi = Nuligine.me.destruction.CarExplosionHi;
            if (bulletHi != null)
            {
                CachParticles.me.PlayAll(car.body.transform, bulletHi.gameObject);
            }

            InputControl in_input = car.GetHandleInput();
            if (in_input && in_input.isUser())
            {
                Cam.me.SetJolt(80);
            }

            car.body.gameObject.layer = (int)hPhysics.layerCarDead;
            car.SetLive(70, false, new WhoKill());

            CreateBonuses();
        }

        // The final stage runs more than 1000 units after stage two and ends with DestroySelf, so
        // it also runs only once.
        if (time_kill_2 > Mathf.Epsilon && ((nTime.GameThisFrame - time_kill_2) > 1 * 1000))
        {
            // An existing respawn component is reused rather than adding a second one.
            if (!car.resp)
            {
                car.resp = car.gameObject.AddComponent<Race_CarRespaum>();
            }
            SetEnableWheels(true);

            InputControl in_input = car.GetHandleInput();
            if (in_input && in_input.isUser())
            {
                Cam.me.SetJolt(30);
            }

            DestroySelf();
        }
    }

    private void SetEnableWheels(bool enable)
    {
        foreach (CarPhWheel item in car.ph_car.wheels)
        {
            item.enabled = enable;
        }
    }

    /// <summary>
    /// Boxes are made only when the dev setting is on. The loop takes one box of each remaining
    /// type per pass, so with 2 mines, 1 rocket, 0 bullets and 1 nitro the order is mine, rocket,
    /// nitro, mine. Every counter is drained even after AddBonusBox stops placing boxes.
    /// </summary>
    void CreateBonuses()
    {
        if (SettingsValues.DEV.BonusBoxesInRace.use)
        {

            int index = 0;

            InputControl in_input = car.GetHandleInput();
            if (in_input && in_input.isUser())
            {

                count_mins += UnityEngine.Random.Range(0, (count_mins == 0) ? 1 : 0);
                count_roket += UnityEngine.Random.Range(0, (count_roket == 0) ? 1 : 0);
                count_azot += UnityEngine.Random.Range(0, (count_azot == 0) ? 1 : 0);
            }

            RaceSettings.RaceBoxBonuses bx = RaceSettings.me.bonuses;
            while (count_mins > 0 || count_roket > 0 || count_bullets > 0 || count_azot > 0)
            {
                if (count_mins > 0)
                {
                    count_mins--;
                    AddBonusBox(bx.mine, ref index);
                }
                if (count_roket > 0)
                {
                    count_roket--;
                    AddBonusBox(bx.roket, ref index);
                }
                if (count_bullets > 0)
                {
                    count_bullets--;
                    AddBonusBox(bx.bullet, ref index);
                }
                if (count_azot > 0)
                {
                    count_azot--;
                    AddBonusBox(bx.azot, ref index);
                }
            }
        }
    }


    /// <summary>
    /// Each box gets the body's point velocity at its spawn spot plus an outward push of 3 to 9
    /// away from the body centre, scaled by 0.7. `index` advances only when a box is placed.
    /// </summary>
    void AddBonusBox(BonusBox obj, ref int index)
    {
        // At most 9 boxes (indices 0 to 8) are placed. Index 8 matches no layout slot and spawns
        // at the body centre.
        if (index >= 9) return;

        Vector3 resultPos = GetBonusPosByIndex(index);
        Vector3 resultForce = (resultPos - car.body_pos).normalized * UnityEngine.Random.Range(3, 10);
        Vector3 bodyVelocity = car.body.GetPointVelocity(resultPos);
        Vector3 resultVelocity = bodyVelocity + resultForce;

        index++;

        // The box comes from the CachObj pool, and the pool item is stored on its BonusBox.
        CachObj.Item item = CachObj.me.Get(resultPos, Quaternion.identity, obj.gameObject);
        item.obj.GetComponent<BonusBox>().cachItem = item;

        Rigidbody body = item.obj.GetComponent<Rigidbody>();
        if (body != null)
        {
            nHelp.ResetForces(body);
            body.velocity = resultVelocity * 0.7f;
        }
    }

    /// <summary>
    /// The slots form two columns (x = -1 and +1) and four rows (z = 2, 1, -1, -2) in the car's
    /// frame. For example, index 3 is (1, up, 1). `upChannel` is -1 when the car's up axis points
    /// below the horizon, so the local y offset still lands on the world-up side of an overturned
    /// car.
    /// </summary>
    Vector3 GetBonusPosByIndex(int index)
    {
        Vector3 bodyPos = car.body_pos;
        Quaternion rot = car.body_rot;
        float upChannel = ((rot * Vector3.up).y > 0) ? 1 : -1;

        if (index == 0)
        {
            bodyPos += rot * new Vector3(-1, upChannel, 2);
        }
        else if (index == 1)
        {
            bodyPos += rot * new Vector3(1, upChannel, 2);
        }
        else if (index == 2)
        {
            bodyPos += rot * new Vector3(-1, upChannel, 1);
        }
        else if (index == 3)
        {
            bodyPos += rot * new Vector3(1, upChannel, 1);
        }
        else if (index == 4)
        {
            bodyPos += rot * new Vector3(-1, upChannel, -1);
        }
        else if (index == 5)
        {
            bodyPos += rot * new Vector3(1, upChannel, -1);
        }
        else if (index == 6)
        {
            bodyPos += rot * new Vector3(-1, upChannel, -2);
        }
        else if (index == 7)
        {
            bodyPos += rot * new Vector3(1, upChannel, -2);
        }

        return bodyPos;
    }

    /// <summary>
    /// Returns `totalBulletsCount` of the first weapon whose type matches and sets that weapon's
    /// count to zero. A second call for the same type returns 0 unless another weapon of that type
    /// exists. It returns 0 when there is no match.
    /// </summary>
    int GetWeaponeItemCount(Weapone[] arr, Weapone.Type byType)
    {
        for (int i = 0; i < arr.Length; i++)
        {
            Weapone cur = arr[i];

            if (cur.type == byType)
            {
                int count = cur.totalBulletsCount;
                cur.totalBulletsCount = 0;
                return count;
            }
        }

        return 0;
    }
}
