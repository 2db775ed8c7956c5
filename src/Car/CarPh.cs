/*
 * Runs a car's per-step vehicle physics on a cached copy of its body state. Init links the wheels'
 * physics objects, sets up ParamCar and the engine, and counts leading wheels. UpdateStep1 updates
 * the steering angle, copies pose and velocities from car, raycasts and computes each wheel,
 * tallies contacts and calls paramCar.UpdateCarPh. UpdateStep2 writes body_linearW and
 * body_angularW back to the Rigidbody and car, applies wheel impulses and updates engine sound.
 * The body_ fields are the state the two steps share.
 */
using UnityEngine;
using System;

public class CarPh : MonoBehaviour
{
    public ParamCar paramCar;
    public bool isDrawDebug;

    internal CarPhWheel[] wheels;

    public CarEngine engine;

    /// <summary>
    /// Per-frame control values. PlayerExit zeroes throttle, brake and fake speed and sets the
    /// handbrake fully on.
    /// </summary>
    internal class UserInput
    {
        internal float v_up;
        internal float v_left;
        internal float v_break;
        internal float v_hadbreak;

        internal float v_azot_mul = 1f;
        internal float v_add_fake_speed_z;

        internal bool is_bot_collision_with_some_car;

        private bool wasBreak;

        public void PlayerExit()
        {
            v_add_fake_speed_z = v_up = v_break = 0f;
            v_hadbreak = 1f;
            v_azot_mul = 1f;
            is_bot_collision_with_some_car = false;
        }

        /// <summary>
        /// Brake lights count as on above 0.1 brake or handbrake input; lights are only called when
        /// that state changes.
        /// </summary>
        internal void UpLightBreak(CarLights lights)
        {
            bool forceOn = v_break > 0.1f || v_hadbreak > 0.1f;
            if (wasBreak == forceOn)
            {
                return;
            }
            wasBreak = forceOn;
            if (lights)
            {
                lights.UpdateManual(wasBreak);
            }
        }
    }

    internal UserInput user_input = new UserInput();

    internal InputBut.Move2Point to_point;

    internal Rigidbody body;

    internal float body_mass;
    internal Vector3 body_pos;
    internal Vector3 body_linearW; //same as body.velocity
    internal Vector3 body_angularW; //same as body.angularVelocity
    internal Quaternion body_rot;
    internal Quaternion body_rot_inv;

    internal float val_up = 0;
    internal float val_ang = 0;
    internal float val_break = 0;

    internal float val_ang_vsc = 0;

    internal float ang = 0;
    internal float ang_max = 0;

    internal bool in_menu;

    internal float speed;

    internal bool is_fly;
    internal int num_wheel_contacts;
    internal float all_impulces;
    internal int left_col;
    internal int right_col;

    internal float fake_impulce_mask;
    internal bool use_break_abs = true;

    internal bool is_user_car;

    internal float cam_jolt;

    internal float leadingWheelsMul;

    internal CarControl car;

    internal float distToCam;

    /// <summary>
    /// Velocity in body space: the getter rotates the world value by the inverse rotation and the
    /// setter rotates it back, so body_rot and body_rot_inv must be current.
    /// </summary>
    internal Vector3 body_linear
    {
        get { return body_rot_inv * body_linearW; }
        set { body_linearW = body_rot * value; }
    }
    internal Vector3 body_angular
    {
        get { return body_rot_inv * body_angularW; }
        set { body_angularW = body_rot * value; }
    }

    /// <summary>
    /// A ParamCar or engine that is inactive in the hierarchy is treated as a template, copied
    /// under this transform with its local transform reset. leadingWheelsMul splits drive over the
    /// leading wheels, e.g. two leading wheels give 0.5.
    /// </summary>
    internal void Init(CarControl setCar, CarWheel[] setWheels)
    {
        car = setCar;
        body = car.body;
        body_mass = body.mass;

        wheels = new CarPhWheel[setWheels.Length];
        for (int i = 0; i < setWheels.Length; i++)
        {
            wheels[i] = setWheels[i].ph_wheel;
        }

        if (paramCar && !paramCar.gameObject.activeInHierarchy)
        {
            paramCar = Instantiate<ParamCar>(paramCar);
            paramCar.transform.SetParent(transform);
            nHelp.ResetLocal(paramCar.transform);
        }

        if (paramCar == null)
        {
            paramCar = nHelp.GetOrAddComponent<ParamCar>(gameObject);
        }


        if (!engine)
        {
            engine = CarData.me.DefEngine;
        }
        if (!engine.gameObject.activeInHierarchy)
        {
            engine = Instantiate<CarEngine>(engine, transform);
            nHelp.ResetLocal(engine.transform);
            engine.name = engine.name.Replace("(Clone)", "");
        }
        if (engine)
        {
            engine.Init(this);
        }

        paramCar.ph_car = this;

        int leading_ws = 0;
        for (int i = 0; i < wheels.Length; i++)
        {
            leading_ws += wheels[i].is_leading ? 1 : 0;
        }
        leadingWheelsMul = 1f / (float)leading_ws;
    }

    /// <summary>
    /// Leaves no throttle or brake input on a disabled car, with the handbrake on.
    /// </summary>
    void OnDisable()
    {
        user_input.PlayerExit();
    }

    /// <summary>
    /// Rigid-body point velocity: linear velocity plus angular velocity crossed with the offset
    /// from body_pos.
    /// </summary>
    internal Vector3 GetBodyVelocityAtPointW(Vector3 worldpos)
    {
        Vector3 pos_to_point_diff_w = worldpos - body_pos;

        Vector3 vw = body_linearW + Vector3.Cross(body_angularW, pos_to_point_diff_w);
        return vw;
    }



    /// <summary>
    /// Steering updates even when needSkip is set; only the physics part is skipped.
    /// </summary>
    internal void UpdateStep1(bool needSkip)
    {
        if (to_point.enabled && Mathf.Abs(user_input.v_left) < 0.001f)
        {
            ApplyToPointWheelRot();
        }
        UpdateAng();

        if (needSkip)
        {
            return;
        }

        // Pose and velocities must be copied before the wheel raycasts and Calculate run.
        body_pos = car.body_pos;
        distToCam = car.distToCam;
        body_rot = car.body_rot;
        body_rot_inv = car.body_rot_inv;
        body_linearW = car.body_linearW;
        body_angularW = car.body_angularW;

        for (int i = 0; i < wheels.Length; i++)
        {
            wheels[i].DoPhysicsRayCast(distToCam);
        }

        nTime.Watch w = nTime.Cur;
        val_ang = ang;

        left_col = right_col = 0;
        num_wheel_contacts = 0;
        is_fly = true;
        for (int i = 0; i < wheels.Length; i++)
        {
            CarPhWheel w2 = wheels[i];
            w2.Calculate();
            if (w2.contactInfo.isInContact)
            {
                is_fly = false;
                num_wheel_contacts += 1;

                if (w2.IsLeft) { left_col += 1; }
                else { right_col += 1; }
            }
        }

        // Ramps up by 0.03 per step to a cap of 1, so starting from 0 it takes 34 steps.
        fake_impulce_mask = Mathf.Min(fake_impulce_mask + 0.03f, 1f);

        paramCar.UpdateCarPh();
        Statistics.up_ph_time2 += w.Ms;
    }

    /// <summary>
    /// Nothing is written to a sleeping body; engine sound updates regardless.
    /// </summary>
    internal void UpdateStep2(Control control, bool isNeedSkipUpPhysics)
    {
        if (!control.isBodySleep)
        {
            body.velocity = car.body_linearW = body_linearW;
            body.angularVelocity = car.body_angularW = body_angularW;

            for (int i = 0; i < wheels.Length; i++)
            {
                wheels[i].ApplyImpulses(control);
            }
        }

        engine.UpdateSound();
    }

    void Stabilizator()
    {

    }

    /// <summary>
    /// Read-and-clear, so each jolt is returned once.
    /// </summary>
    internal float GetCamJolt()
    {
        float ret = cam_jolt;
        cam_jolt = 0;
        return ret;
    }

    /// <summary>
    /// Steering fraction, e.g. ang 17.5 with ang_max 35 gives 0.5; returns 0 when ang_max is not
    /// positive.
    /// </summary>
    internal float GetAngeAlpha()
    {
        return ang_max > 0f ? ang / ang_max : 0f;
    }

    void DrawDebug()
    {
        for (int i = 0; i < wheels.Length; i++)
        {
            wheels[i].DrawDebug2();
        }
    }

    /// <summary>
    /// Used only while the player gives no steering input. The XZ angle between heading and target
    /// comes from Acos. A NaN becomes 0, the angle is clamped to 0.02–1 radian, and it is zeroed
    /// inside the dead zone.
    /// </summary>
    void ApplyToPointWheelRot()
    {
        //rotate to point
        Vector2 car_forw = nHelp.xz(body_rot * new Vector3(0, 0, 1)).normalized;
        Vector2 to_point_dir = nHelp.xz(to_point.point - body_pos).normalized;
        float to_point_rot_angle = Mathf.Acos(
            nHelp.Dot(car_forw, to_point_dir)
        );

        if (float.IsNaN(to_point_rot_angle)) { to_point_rot_angle = 0; }
        to_point_rot_angle = Mathf.Clamp(to_point_rot_angle, 0.02f, 1f);
        if (to_point_rot_angle < to_point.ange_dead_zone) { to_point_rot_angle = 0; }

        // The cross product's sign picks the side: positive gives a positive v_left, otherwise
        // negative.
        float cross_forw_top = nHelp.Cross(car_forw, to_point_dir);
        if (cross_forw_top > 0)
        {
            to_point_rot_angle = -to_point_rot_angle;
        }

        user_input.v_left = -to_point_rot_angle;
    }

    /// <summary>
    /// Eases ang toward v_left × 40. At speed 20, ang_max = 35 and step = max(1.2 − 0.5, 0.4) ×
    /// 0.85 = 0.595 per call. At speed 60 the step floors at 0.34 and ang_max is 15.
    /// </summary>
    void UpdateAng()
    {
        {
            ang_max = 45f - (Mathf.Abs(speed) * 0.5f);
            var ang_step = 1.2f - Math.Abs(speed * 0.025f);

            var ang_cursor = user_input.v_left * 40f;

            ang_step = Mathf.Max(ang_step, 0.4f) * 0.85f;

            // When reversing direction, the opposite angle first shrinks by 15% per call before
            // stepping.
            if (ang_cursor > 0)
            {
                if (ang < 0) { ang *= 0.85f; }
                if (ang < ang_cursor) { ang += ang_step; }
                if (ang > ang_cursor) { ang = ang_cursor; }
            }
            else if (ang_cursor < 0)
            {
                if (ang > 0) { ang *= 0.85f; }
                if (ang > ang_cursor) { ang -= ang_step; }
                if (ang < ang_cursor) { ang = ang_cursor; }
            }
            else
            {
                // With no input the angle decays by 25% per call and snaps to 0 below 0.01.
                if (Mathf.Abs(ang_cursor) < Mathf.Epsilon)
                {
                    ang *= 0.75f;
                }
            }

            ang = Mathf.Clamp(ang, -ang_max, ang_max);
            if (Mathf.Abs(ang) < 0.01f) { ang = 0; }
        }
    }

    /// <summary>
    /// After the car is moved, wheel forces are reset and the cached pose is resynced from car.
    /// </summary>
    internal void WasMovedResetForces()
    {
        for (int i = 0; i < wheels.Length; i++)
        {
            wheels[i].WasMovedResetForces();
        }

        body_pos = car.body_pos;
        body_rot = car.body_rot;
        body_rot_inv = car.body_rot_inv;
    }

    /// <summary>
    /// Collisions go to car, with true for Enter and false for Stay.
    /// </summary>
    void OnCollisionEnter(Collision coll)
    {
        car.OnCollision(coll, true);
    }
    void OnCollisionStay(Collision coll)
    {
        car.OnCollision(coll, false);
    }

    /// <summary>
    /// Resets every wheel; cached body state is left as is.
    /// </summary>
    public void Reset()
    {
        foreach (CarPhWheel item in wheels)
        {
            item.Reset();
        }
    }
}
