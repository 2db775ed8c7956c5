/*
 * Steers an AI-controlled human toward a target and attacks it at close range, working only by
 * writing camera direction and button values into its InputControl. Each Update picks the target
 * set by SetTarget, or else the first user's current control. It then turns the camera toward the
 * target and pushes forward or back to hold a stand-off distance that is re-rolled at random. When
 * the target is close enough, it fires the held PlayerWeaponeHand on a random 600–1800 ms
 * cooldown. Its timers are game-time stamps from nTime.GameThisFrame.
 */
using UnityEngine;

internal class AI_Human_Traffic_FireTo
{
    private AI_Human_Traffic hum_traffic;

    private InputControl input;
    private InputControl _customeTarget;
    private AI_Human_CalcMoveTo calc_move_to;

    /// <summary>
    /// Set to true by Update once a hand weapon is found and never cleared here; isPlyaerFixedRot
    /// reports it.
    /// </summary>
    private bool isNeedRotPlayer = false;
    private float lastTimeFire = 0;
    private float lastRandomWaitNextFire = 0;
    private float _lastTimeMakeAttack = 0;
    private float _timeChangeTargetDist = 0;
    /// <summary>
    /// Preferred distance to the target, re-rolled between 1.2 and 2 every 3000 ms of game time.
    /// </summary>
    public float targetDist = 2;

    internal AI_Human_Traffic_FireTo(AI_Human_Traffic set_hum)
    {
        this.hum_traffic = set_hum;
        this.input = this.hum_traffic.Input;
    }

    internal void Destroy()
    {
        this.calc_move_to = null;
        _customeTarget = null;
        this.input = null;
    }

    internal void Update()
    {
        PlayerControl current = this.input.currentPlayer;
        Control control;

        if (_customeTarget)
            control = _customeTarget.current;
        else
            control = InputControl.GetFirstUser().current;

        if (!control)
            return;

        // The height difference is dropped so that len is the distance on the ground plane only.
        Vector3 dir = control.body_pos - current.body_pos;
        dir.y = 0;
        float len = hVec3.FastLen(ref dir);

        PlayerWeaponeHand withr = current.selectWeapone as PlayerWeaponeHand;

        if (!withr)
            return;

        withr.SetTarget(control);

        // While the hit timer is positive, the human keeps its body rotation, stops moving and
        // does not fire.
        bool isHited = current._TimeHited > Mathf.Epsilon;

        Quaternion smoothRot = nNode.FromAngleAxis(nVec2.GetAngeInRadiansXZ(dir.normalized), Vector3.up);
        // A Slerp factor of 0.3 covers 30% of the remaining angle each frame.
        if (!isHited)
            current.SetCamDir(Quaternion.Slerp(current.cur_cam_dir, smoothRot, 0.3f));
        else
            current.SetCamDir(current.body_rot);

        isNeedRotPlayer = true;

        if (_lastTimeMakeAttack > 2500)
        {
            targetDist = mRandom.Range(1f, 1.5f);
            _timeChangeTargetDist = nTime.GameThisFrame;
        }

        if (nTime.GameThisFrame - _timeChangeTargetDist > 3000)
        {
            _timeChangeTargetDist = nTime.GameThisFrame;
            targetDist = mRandom.Range(1.2f, 2);
        }

        float hor = 0;
        float diss = 0.5f;
        // With targetDist 1.5 and diss 0.5: at len 3 the delta is 1.5, so hor is 2; at len 8 hor
        // is 5; at len 0.8 the delta is -0.7, so hor is -1 and the human backs off; between 1 and
        // 2 hor stays 0.
        float delta = len - targetDist;

        if (delta > diss)
            hor = len < 5 ? 2 : 5;
        else if (delta < -diss)
            hor = -1;
        if (isHited)
            hor = 0;

        input.buts.SetValExternal(InputBut.But.Human_Up, hor);

        // The attack zone reaches diss past targetDist, so firing begins before the human stops
        // approaching.
        if (len < targetDist + diss)
        {
            if (nTime.GameThisFrame - lastTimeFire > lastRandomWaitNextFire)
            {
                lastTimeFire = nTime.GameThisFrame;
                lastRandomWaitNextFire = mRandom.Range(600, 1800);

                if (withr != null && !isHited)
                {
                    // The block is lifted only for this one Fire call and set again right after.
                    withr.AiHodl_CantFire = false;
                    withr.Fire();
                    withr.AiHodl_CantFire = true;
                    if (withr.CurFightAnimInfo != null)
                    {
                        _lastTimeMakeAttack = nTime.GameThisFrame;
                    }
                }
            }
            // The fire button stays held for the whole time the target is in range, including
            // between cooldown shots.
            input.buts.SetValExternal(InputBut.But.Human_Fire, 1);
        }
        else
            input.buts.SetValExternal(InputBut.But.Human_Fire, 0);
    }

    public void ResetAll()
    {
        if (this.calc_move_to != null)
            this.calc_move_to.ResetAll();
    }

    internal void CurrentChanged()
    {
        // User-driven input is left alone; AI input that lost its current control has its AI torn
        // down.
        if (input.isUser())
            return;

        if (!input.current)
        {
            input.ai.DeInitAll();
        }
    }

    internal bool isPlyaerFixedRot() { return isNeedRotPlayer; }

    public void SetTarget(InputControl target)
    {
        _customeTarget = target;
    }
}
