/*
 * Applies per-step stabilising corrections to a car's body motion. UpdateCarPh copies the body's
 * angular and linear velocity out of ph_car and records the forward speed. It runs stability
 * control, yaw control and anti-rolling on those copies in that order, so each stage sees the
 * previous stage's changes. It then adds the input's fake forward speed, passes the linear
 * velocity to the engine and writes both vectors back. The other nested helpers take the CarPh and
 * change body velocities directly. Most helpers expose their last computed value in public result
 * fields.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ParamCar : MonoBehaviour
{
    internal CarPh ph_car;

    internal void UpdateCarPh()
    {
        Vector3 angular = this.ph_car.body_angular;
        Vector3 linear = this.ph_car.body_linear;
        // Speed is taken before any correction, so every stage in this step sees the uncorrected
        // forward velocity.
        this.ph_car.speed = linear.z;
        this.vsc.Update(this.ph_car, ref angular, ref linear);
        this.yaw_control.Update(this.ph_car, ref angular);
        this.rolling.Update(this.ph_car, ref angular, ref linear);
        linear.z += this.ph_car.user_input.v_add_fake_speed_z;
        this.ph_car.engine.ManualFixedUpdate(ref linear);
        this.ph_car.body_angular = angular;
        this.ph_car.body_linear = linear;
    }

    public ParamCar.AntySlide antySlide = new ParamCar.AntySlide();

    public ParamCar.CarSettingVSC vsc = new ParamCar.CarSettingVSC();

    public ParamCar.YawControl yaw_control = new ParamCar.YawControl();

    public ParamCar.Rolling rolling = new ParamCar.Rolling();

    [Serializable]
    public class AntySlide
    {
        public bool is_enabled = true;

        public float dist_cm = 2.3f;
    }

    [Serializable]
    public class Rolling
    {
        internal void Update(CarPh car, ref Vector3 angular, ref Vector3 linear)
        {
            if (!this.enabled)
            {
                return;
            }
            // This applies only when one side has more than one contact and the other side has
            // none, meaning the car stands on one side.
            if ((car.left_col > 1 && car.right_col == 0) || (car.left_col == 0 && car.right_col > 1))
            {
                this.rolling = Mathf.Abs(angular.z);
                // Above skipIfRolligOver the car is treated as already tipping, so no push is
                // applied and result_val is reported as 0.
                if (this.rolling > this.skipIfRolligOver)
                {
                    this.result_val = 0f;
                    return;
                }
                // The push grows with the roll rate and the sideways speed. For example, angular.z
                // 0.5 and linear.x 10 give (0.05 + 0.05) * 1.5 = 0.15. The sign is negated when
                // the left side carries the contacts.
                this.result_val = (0.05f + this.rolling * 0.1f) * (1f + Mathf.Abs(linear.x) * 0.05f);
                if (car.left_col > 1)
                {
                    this.result_val *= -1f;
                }
                angular.z += this.result_val;
                return;
            }
            else
            {
                this.result_val = 0f;
                return;
            }
        }

        public bool enabled = true;

        public float skipIfRolligOver = 0.8f;

        public float result_val;

        public float rolling;
    }

    [Serializable]
    public class CarSettingVSC
    {
        internal void Update(CarPh car, ref Vector3 angular, ref Vector3 linear)
        {
            if (!this.enabled)
            {
                car.val_ang_vsc = 0f;
                return;
            }
            // Yaw and sideways velocity are negated so that matching signs mean the body slides
            // against its rotation.
            float num = -angular.y;
            float num2 = -linear.x;
            float num3 = 0f;
            float val_ang = car.val_ang;
            // The correction gain is twice the forward speed, capped at val, and is used only
            // above 8, which means a forward speed above 4. For example, linear.z 20 gives min(40,
            // 30) = 30.
            float num4 = Math.Min(Math.Abs(linear.z * 2f), this.val);
            if (num4 > 8f)
            {
                // A correction is made only when the yaw and the slide oppose each other and
                // val_ang is not already far toward that side. For example, angular.y 0.2 and
                // linear.x -1 give num -0.2 and num2 1, so the target is 0.2 * 30 = 6.
                if (num2 > 0f && num < 0f && val_ang > -0.5f)
                {
                    num3 = Mathf.Abs(num) * num4;
                }
                else if (num2 < 0f && num > 0f && val_ang < 0.5f)
                {
                    num3 = Mathf.Abs(num) * -num4;
                }
                if (Mathf.Abs(num3) > this.dead_zone)
                {
                    // The dead zone is subtracted toward zero and is not a simple cutoff, so the
                    // target above becomes 6 - 2.2 = 3.8 and small targets become 0.
                    num3 -= ((num3 > 0f) ? this.dead_zone : (-this.dead_zone));
                }
                else
                {
                    num3 = 0f;
                }
            }
            // val_ang_vsc lives on the car and carries over between steps. It is stepped toward
            // the target, which is 0 at low speed, and is then limited to plus or minus max_ange.
            car.val_ang_vsc = nuBase.FloatStep(car.val_ang_vsc, num3, 0.7f, 0.007f);
            car.val_ang_vsc = Mathf.Clamp(car.val_ang_vsc, -this.max_ange, this.max_ange);
            this.result_vcs = car.val_ang_vsc;
        }

        public bool enabled = true;

        public float val = 30f;

        public float max_ange = 45f;

        public float dead_zone = 2.2f;

        public float result_vcs;
    }

    [Serializable]
    public class YawControl
    {
        /// <summary>
        /// The default curve gives a step rate near 1 for yaw rates near 0, about 0.43 at 0.19 and
        /// about 0.03 at 1.07, so faster yaw changes are followed more slowly.
        /// </summary>
        internal YawControl()
        {
            Keyframe keyframe = new Keyframe(-0.003818795f, 1.007851f, -2.628527f, -2.628527f);
            keyframe.tangentMode = 0;
            this.damping_by_diff.AddKey(keyframe);
            keyframe = new Keyframe(0.1939121f, 0.432912f, -1.660132f, -1.660132f);
            keyframe.tangentMode = 0;
            this.damping_by_diff.AddKey(keyframe);
            keyframe = new Keyframe(1.070631f, 0.03269015f, -0.08073059f, -0.08073059f);
            keyframe.tangentMode = 0;
            this.damping_by_diff.AddKey(keyframe);
        }

        internal void Update(CarPh car, ref Vector3 angular)
        {
            if (this.enabled)
            {
                // When yaw is falling and there is no steering input, it is also multiplied by 1 -
                // damping (0.98 by default). A rising yaw is instead eased toward from the last
                // value at the curve's rate. Either way, the body yaw is replaced with the tracked
                // value.
                if (Mathf.Abs(angular.y) < Mathf.Abs(this.last_angular_yaw))
                {
                    if (Mathf.Abs(car.user_input.v_left) < 0.001f)
                    {
                        angular.y *= 1f - this.damping;
                    }
                    this.last_angular_yaw = angular.y;
                }
                else
                {
                    this.diff_speeds = Mathf.Abs(angular.y);
                    float steptime = this.damping_by_diff.Evaluate(this.diff_speeds) * 1f;
                    this.last_angular_yaw = nuBase.FloatStep(this.last_angular_yaw, angular.y, steptime, 0f);
                }
                angular.y = this.last_angular_yaw;
            }
            else
            {
                // While disabled, the tracked yaw still follows the body, so enabling the stage
                // later does not snap toward a stale value.
                this.last_angular_yaw = angular.y;
            }
            if (this.after_up)
            {
                this.UpdateAfterUp(car, ref angular);
            }
        }

        private void UpdateAfterUp(CarPh car, ref Vector3 ang)
        {
            float gameThisFrame = nTime.GameThisFrame;
            float num = 0.1f;
            bool flag = true;
            // Steering beyond 0.1 either way stamps that side's time. The block continues only if
            // the opposite side was also steered within damping_time, which is a quick left-right
            // swing. With no steering input, flag stays true.
            if (car.user_input.v_left > num)
            {
                this.last_left_time = gameThisFrame;
                flag = (gameThisFrame - this.last_right_time < this.damping_time);
            }
            else if (car.user_input.v_left < -num)
            {
                this.last_right_time = gameThisFrame;
                flag = (gameThisFrame - this.last_left_time < this.damping_time);
            }
            if (flag)
            {
                float num2 = gameThisFrame - this.last_left_time;
                float num3 = gameThisFrame - this.last_right_time;
                if (num2 < this.damping_time || num3 < this.damping_time)
                {
                    // The block grows by a speed-dependent step and is scaled by yaw_cof each
                    // call, so it settles at step * cof / (1 - cof). For example, speed 20 gives a
                    // step of 0.03, and cof 0.4 gives a limit of 0.02.
                    float num4 = 0.01f + Mathf.Abs(car.speed) * 0.001f;
                    this.block_yaw = (this.block_yaw + num4) * this.yaw_cof;
                    this.block_yaw = Mathf.Min(this.block_yaw, 1f);
                }
                else
                {
                    this.block_yaw *= 0.9f;
                }
                // Yaw is reduced only without handbrake. During a bot-to-car collision the block
                // is cleared instead of applied.
                if (car.user_input.v_hadbreak < 0.01f && this.block_yaw > 1E-05f)
                {
                    if (!car.user_input.is_bot_collision_with_some_car)
                    {
                        ang.y *= 1f - this.block_yaw;
                        return;
                    }
                    this.block_yaw = 0f;
                    return;
                }
                else
                {
                    this.block_yaw = 0f;
                    return;
                }
            }
            else
            {
                this.block_yaw = 0f;
            }
        }

        public bool enabled = true;
        public float border = 0.2f;

        private float diff_speeds;

        private float mul_val;

        public float damping = 0.02f;

        public AnimationCurve damping_by_diff = new AnimationCurve();

        private float old_yaw_speed;

        public float yaw_cof = 0.4f;

        public float damping_time = 400f;

        private float block_yaw;

        private float last_left_time;

        private float last_right_time;

        private float last_angular_yaw;

        public bool after_up = false;

    }

    [Serializable]
    public class XVelocity
    {
        /// <summary>
        /// The default curve falls from about 2.16 at 0 to about 1.0 near 2 and slightly below 0
        /// near 7.5.
        /// </summary>
        internal XVelocity ()
        {
            Keyframe keyframe = new Keyframe(-0.03652232f, 2.160064f, -0.4283777f, -0.4283777f);
            keyframe.tangentMode = 0;
            this.side_stabilizer.AddKey(keyframe);
            keyframe = new Keyframe(0.8520302f, 1.396452f, -0.6651878f, -0.6651878f);
            keyframe.tangentMode = 0;
            this.side_stabilizer.AddKey(keyframe);
            keyframe = new Keyframe(1.982795f, 1.011809f, -0.2305306f, -0.2305306f);
            keyframe.tangentMode = 0x0A;
            this.side_stabilizer.AddKey(keyframe);
            keyframe = new Keyframe(3.666818f, 0.8082107f, -0.07420778f, -0.07420778f);
            keyframe.tangentMode = 0;
            this.side_stabilizer.AddKey(keyframe);
            keyframe = new Keyframe(7.49326f, -0.08495994f, -0.493836f, -0.493836f);
            keyframe.tangentMode = 0;
            this.side_stabilizer.AddKey(keyframe);
        }

        internal void Update (CarPh car)
        {
            if (!this.enabled)
            {
                return;
            }
            if (car.user_input.v_hadbreak > 0.5)
            {
                this.alpha = 0f;
                return;
            }
            if (car.wheels.Length == 0)
            {
                return;
            }
            Vector3 localVeloctiy = car.body.GetLocalVeloctiy();
            float num = localVeloctiy.x * 10f;
            // The curve input is the absolute sideways speed times 10, divided by 75. For example,
            // x = 7.5 gives 1.
            this.time_to_curve = Mathf.Abs(num) / (75f);
            this.alpha = this.side_stabilizer.Evaluate(this.time_to_curve);
            // The strength is scaled by the share of wheels touching the ground, so it is zero
            // when the car is airborne.
            this.alpha *= (float) car.num_wheel_contacts / car.wheels.Length;
            if (float.IsNaN(this.alpha))
            {
                this.alpha = 0f;
            }
            float num2 = localVeloctiy.z;
            if (num2 < 0f)
            {
                num2 = 0f;
            }
            // Below min_speed the strength ramps linearly with forward speed; reversing counts as
            // 0. For example, z = 10 with min_speed 20 halves alpha, and the final factor is 1.1 *
            // 0.005.
            if (this.min_speed > 0f)
            {
                this.alpha *= ((num2 > this.min_speed) ? this.min_speed : num2) / this.min_speed;
            }
            this.alpha *= (1f + num2 * 0.01f) * (this.damping * 0.1f);
            // Only the sideways component is scaled, by 1 - alpha; forward and vertical velocity
            // stay as they are.
            car.body.SetLocalVelocity(Vector3.Scale(localVeloctiy, new Vector3(1f - this.alpha, 1f, 1f)));
            this.result_alpha = alpha;
        }

        public bool enabled = true;

        public float min_speed = 20f;

        public float damping = 0.05f;

        public AnimationCurve side_stabilizer = new AnimationCurve();

        private float alpha;

        private float time_to_curve;

        public float result_alpha;
    }

    [Serializable]
    public class FlyAlign
    {
        internal void Update (CarPh car)
        {
            if (!this.enabled)
            {
                return;
            }
            Quaternion rotation = car.body.rotation;
            // The height difference between points 0.5 ahead and 0.5 behind is 0 when level and
            // approaches 1 when the nose points straight up.
            Vector3 vector = rotation * new Vector3(0f, 0f, 0.5f);
            Vector3 vector2 = rotation * new Vector3(0f, 0f, -0.5f);
            this.result_val_pitch = vector.y - vector2.y;
            if (Mathf.Abs(this.result_val_pitch) > this.pitch_dead_zone)
            {
                this.result_val_pitch -= ((this.result_val_pitch > 0f) ? this.pitch_dead_zone : (-this.pitch_dead_zone));
                // The dead-zone-reduced pitch is always recorded, but angular velocity is changed
                // only while is_fly is set.
                if (car.is_fly)
                {
                    car.body.SetLocalAngularVelocity(car.body.GetLocalAnglarVeloctiy() + new Vector3(this.result_val_pitch * this.pitch_damping, 0f, 0f));
                }
            }
            else
            {
                this.result_val_pitch = 0f;
            }
            // Roll is measured the same way across the x axis and is subtracted from the z angular
            // velocity.
            Vector3 vector3 = rotation * new Vector3(0.5f, 0f, 0f);
            Vector3 vector4 = rotation * new Vector3(-0.5f, 0f, 0f);
            this.result_val_roll = vector3.y - vector4.y;
            if (Mathf.Abs(this.result_val_roll) <= this.roll_dead_zone)
            {
                this.result_val_roll = 0f;
                return;
            }
            this.result_val_roll -= ((this.result_val_roll > 0f) ? this.roll_dead_zone : (-this.roll_dead_zone));
            if (car.is_fly)
            {
                car.body.SetLocalAngularVelocity(car.body.GetLocalAnglarVeloctiy() - new Vector3(0f, 0f, this.result_val_roll * this.roll_damping));
            }
        }

        public bool enabled = true;

        public float pitch_dead_zone = 0.3f;

        public float pitch_damping = 0.05f;

        public float roll_dead_zone = 0.3f;

        public float roll_damping = 0.1f;

        public float result_val_pitch;

        public float result_val_roll;
    }

    [Serializable]
    public class Collision
    {
        internal void Update (CarPh car)
        {
        }

        public bool enabled = false;
        public Vector3 damping = new Vector3(0.9f, 0.95f, 0.9f);

        public float dead_zone = 0.4f;
    }

    [Serializable]
    public class YawByCurve_AI
    {
        internal YawByCurve_AI()
        {
            Keyframe keyframe = new Keyframe(-0.008720931f, 0.9999999f, -0.07726785f, -0.07726785f);
            keyframe.tangentMode = 0;
            this.curve.AddKey(keyframe);
            keyframe = new Keyframe(0.1750737f, 0.7924511f, -2.728105f, -2.728105f);
            keyframe.tangentMode = 0;
            this.curve.AddKey(keyframe);
            keyframe = new Keyframe(0.5600775f, -0.02987411f, 0f, 0f);
            keyframe.tangentMode = 0;
            this.curve.AddKey(keyframe);
        }

        public void Apply (CarPh carPh, float v_left)
        {
            if (!this.is_enabled)
            {
                return;
            }
            // The steering magnitude is the curve input. The default curve falls from about 1 at 0
            // to 0 near 0.56, so light steering damps yaw most. For example, 0.175 gives 0.79, so
            // yaw is multiplied by 1 - 0.79 * 0.25, about 0.80.
            this.time_curve = Mathf.Abs(v_left);
            if (this.time_curve > 0.01f)
            {
                Vector3 localAnglarVeloctiy = carPh.body.GetLocalAnglarVeloctiy();
                this.damping = this.curve.Evaluate(this.time_curve);
                this.damping = 1f - Mathf.Clamp(this.damping, 0f, 1f) * 0.25f;
                localAnglarVeloctiy.y *= this.damping;
                carPh.body.SetLocalAngularVelocity(localAnglarVeloctiy);
            }
        }

        public bool is_enabled;

        public float time_curve;

        public float damping;

        public AnimationCurve curve = new AnimationCurve();
    }
}
