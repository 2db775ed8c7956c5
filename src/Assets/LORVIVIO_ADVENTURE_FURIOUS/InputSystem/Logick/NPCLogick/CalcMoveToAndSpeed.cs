/*
 * Drives an NPC vehicle's throttle, brake and handbrake and picks where it should head. UpdateIt
 * runs UpdateMoveTo and UpSpeed on staggered counters. The target point is refreshed every 10th
 * call and the pedals every 5th. The pedals are chosen from the nearest control reported ahead by
 * the triggers. A full stop starts a random wait before moving again.
 */
using UnityEngine;

public class CalcMoveToAndSpeed : MonoBehaviour {

    internal float hand_break = 0;
    internal float up = 0;
    internal float val_break = 0; // 0 ... 1
    InputControl input;

    float cur_speed;

    public bool isDrawDebug;

    /// <summary>
    /// Starting at 2 means the first pedal update happens on the third UpdateIt call.
    /// </summary>
    int count_waite_logik = 2;

    // куда двигаться
    Vector2 car_pos;
    Vector2 car_dir;
    internal Vector2 move_to_global; // по сути просто движение по пути
    int last_up_inex = 99;

    public float minDist;

    CalcWayBlocks wayBlocks;

    private void Awake() {
        input = GetComponent<InputControl>();
        wayBlocks = new CalcWayBlocks(input);
    }

    private void OnDestroy() {
        input = null;
        wayBlocks = null;
    }

    void OnEnable() {
        last_up_inex = 10;
    }

    internal void UpdateIt() {
        var c = input.currentOrParent;
        if (!c) { return; }

        UpdateMoveTo(c);
        UpSpeed(c);
    }

    float timeFullStopBecauseControl;
    float waitTimeBeforeCanMove;
    /// <summary>
    /// The pedals are rebuilt from zero on each run: a fixed 0.3 throttle, cut down by any obstacle
    /// ahead.
    /// </summary>
    void UpSpeed(Control curControl) {
        count_waite_logik++;
        if (count_waite_logik < 5) {
            return;
        }

        count_waite_logik = 0;

        cur_speed = curControl.body_linear.z;

        up = hand_break = val_break = 0;

        // вперёд
        {
            up = 0.3f; // скорость
        }

        // тормоз
        Control c = UpForwardControls(curControl);
        // A throttle cut to almost nothing becomes a hold on the handbrake. Brake values under 0.6
        // are dropped so only strong braking is kept.
        if (up < 0.01f) {
            up = 0;
            hand_break = 1;
            if (val_break < 0.6) {
                val_break = 0;
            }
        }

        up = Mathf.Clamp01(up);
        val_break = Mathf.Clamp01(val_break);

        if (up < 0.001f) {
            timeFullStopBecauseControl = nTime.GameThisFrame;
            // A longer wait is used when the obstacle is a PlayerControl: 1500 to 3500 instead of
            // 500 to 1500 on the nTime.GameThisFrame clock.
            waitTimeBeforeCanMove = c is PlayerControl ? mRandom.Range(1500, 3500) : mRandom.Range(500, 1500);
            return;
        }


        // This is reached only once the way ahead clears. Until the wait has passed the vehicle is
        // still held.
        if (timeFullStopBecauseControl > Mathf.Epsilon) {
            if ((nTime.GameThisFrame - timeFullStopBecauseControl) < waitTimeBeforeCanMove) {
                up = 0;
                hand_break = 1;
                return;
            }
            timeFullStopBecauseControl = 0;
        }
    }

    /// <summary>
    /// Example: trigger distance 8 at speed 2 gives dist 3 and stop distance 6.6. Then upperOn is
    /// 0.5, the throttle falls to 0.15, and the brake is 0.5^0.75, about 0.59. The returned control
    /// is used by UpSpeed to pick the wait length.
    /// </summary>
    Control UpForwardControls(Control curControl) {
        float dist;
        var c = curControl.triggers.GetForwardNear(out dist);

        if (c) {
            //тормоз
            dist = Mathf.Clamp(dist - 5, 0, dist);

            float dist_stop = 5 + Mathf.Abs(cur_speed) * 0.8f;

            if (dist < dist_stop) {
                var upperOn = dist / 6;
                up *= upperOn;
                if (cur_speed > 1f) {
                    float val_breakTemp = 1 - upperOn;

                    if (val_breakTemp > Mathf.Epsilon) {
                        val_break = Mathf.Pow(val_breakTemp, 0.75f);
                        return c;
                    }

                    val_break = 0;
                    return c;
                }
                // Below speed 1 the handbrake is used in place of the brake, and it grows as speed
                // drops: speed 0.3 gives 0.7.
                hand_break = 1 - Mathf.Abs(cur_speed);
            }
        }

        return c;
    }

    void UpdateMoveTo(Control curControl) {
        last_up_inex++;
        if (last_up_inex < 10) {
            return;
        }
        last_up_inex = 0;

        // позиция движения
        {
            car_pos = curControl.body_pos.xz();
            car_dir = (curControl.body_rot * Vector3.forward).xz().normalized;

            // Looks farther ahead at higher speed: forward speed 6 aims 10 units along the way.
            float needOffset = 4 + Mathf.Abs(curControl.body_linear.z);

            move_to_global = wayBlocks.Caclulate(car_pos, car_dir, needOffset);
        }
    }

    void DrawDebug() {
        Debug.DrawLine(move_to_global.xYz(-30f), move_to_global.xYz(30f), Color.green);
        wayBlocks.DrawDebug();
    }
}
