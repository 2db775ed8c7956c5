/*
 * Drives a humanoid player's rigidbody each physics step by combining damped velocity, animator
 * root motion, input-driven rotation and a downward ground probe. Collision callbacks turn the
 * strongest contact into impact sounds, damage and possibly a ragdoll, and mark ground contact
 * through contactInfo and time_collision_ground. UpdatePhyscis is the main per-step entry: it runs
 * the fall check, snaps the body to the ground plane from the latest DoRaycast, resizes the
 * capsule, updates rotation and move speeds, then writes position, rotation and velocity to the
 * Rigidbody. Init must run before any of this, since it caches the player, body, ragdoll and foot
 * bones and sets up the capsule collider.
 */
using System;
using UnityEngine;

public class PlayerPhysics : MonoBehaviour
{
    public PlayerControl player;
    PlayerRagDoll ragdoll;
    internal Rigidbody body;

    /// <summary>
    /// Left and right foot bones, in that order, filled from the animator in Init.
    /// </summary>
    internal Transform[] foots = new Transform[2];

    /// <summary>
    /// Velocity in the body's local frame: reads rotate player.body_linearW by the inverse body
    /// rotation, and writes rotate it back to world space.
    /// </summary>
    internal Vector3 body_linear { get { return player.body_rot_inv * player.body_linearW; } set { player.body_linearW = player.body_rot * value; } }

    internal ContactInfo contactInfo = new ContactInfo();
    /// <summary>
    /// Game time of the last ground contact, set by low collision points and by RayCastPlane;
    /// UpFlyDown treats contact within 300 of now as still grounded.
    /// </summary>
    internal float time_collision_ground;
    /// <summary>
    /// Zero while not falling; otherwise the time the fall animation started, and isFly and the
    /// damage bonus in OnCollision test it.
    /// </summary>
    internal float start_fly_time;

    /// <summary>
    /// Distance from the body base plus capsule offset down to the contact plane, or 10 when the
    /// ray misses the plane.
    /// </summary>
    internal float distToRayCast;
    internal float defFootY;
    internal Vector3 carLinearWhenStartExitWindow;
    float up_speed;
    Plane planeContact;
    /// <summary>
    /// Starts at 1000 after OnEnable, above every maxCount tier in isSkipRayCast, so the count
    /// check there does not allow a skip.
    /// </summary>
    int skip_ray_cast_count = 1000;

    internal Vector2 animator_move_val;
    internal float move_speed;
    internal float cur_foots_size_y;

    void OnEnable() { skip_ray_cast_count = 1000; }

    /// <summary>
    /// Must run before physics updates; capsule.Init reads the collider's default height, center
    /// and radius, and defFootY records the resting foot height.
    /// </summary>
    internal void Init(PlayerControl setPlayer)
    {
        player = setPlayer;
        capsule.Init(setPlayer);
        ragdoll = player.ragdoll;

        body = player.body;

        foots[0] = player.animator.GetBoneTransform(HumanBodyBones.LeftFoot);
        foots[1] = player.animator.GetBoneTransform(HumanBodyBones.RightFoot);

        defFootY = GetFootY();
    }
    /// <summary>
    /// Highest foot Y in the view transform's local space, starting from 0 so the result is never
    /// negative.
    /// </summary>
    float GetFootY()
    {
        float d = 0;
        for (int i = 0; i < foots.Length; i++)
            d = Mathf.Max(d, nHelp.localPositionByTransform(foots[i], player.tr_view).y);

        return d;
    }

    void OnCollisionEnter(Collision coll)
    {
        OnCollision(coll, true);
    }
    void OnCollisionStay(Collision coll)
    {
        OnCollision(coll, false);
    }

    /// <summary>
    /// Ignored while ragdolled; only the strongest impact of the collision is used for sound,
    /// ground detection and damage, and sound plays only on first contact.
    /// </summary>
    void OnCollision(Collision coll, bool isEnter)
    {
        if (ragdoll.isRagdolled) return;

        nHelp.Impact maxImp = nHelp.GetMaxImpact(coll);
        if (isEnter)
        {
            ImpactHandler.Data embl = default(ImpactHandler.Data);
            embl.pos = maxImp.point.point;
            embl.type = ImpactHandler.Type.Impact;
            PlayerSoundCollision.NewImpact(maxImp.impulce, ref embl, player);
        }

        // Vertical gap between contact point and body_pos, clamped to 1.6 and scaled to 0..1; a
        // gap of 0.8 gives 0.5, and under 0.16 (rat < 0.1) counts as ground contact.
        float rat = Mathf.Clamp(Mathf.Abs(maxImp.point.point.y - player.body_pos.y), 0, 1.6f) / 1.6f;
        if (rat < 0.1f)
        {
            time_collision_ground = nTime.Game;
            contactInfo.SetHit(coll.collider);
        }

        // Example: impulse 200 with rat 0.5 gives p = sqrt(0.5) ≈ 0.71 and lostLiveImp ≈ 141;
        // above 70 the player loses (141 - 60) * k, k between 0.7 and 2, and the attacker is taken
        // from the other collider's parent Control.
        if (maxImp.impulce > 90f)
        {
            float p = Mathf.Pow(rat, 0.5f);
            if (start_fly_time > 0f) p += 0.1f;
            float lostLiveImp = maxImp.impulce * p;

            if (lostLiveImp > 70)
            {
                float k = UnityEngine.Random.Range(0.7f, 2f);

                Control whoKill = maxImp.point.otherCollider.GetComponentInParent<Control>();
                player.MinusLive(maxImp.point.point, (lostLiveImp - 60) * k, WhoKill.Init(whoKill, Weapone.Type.Unknow));

                // Parsed as ((input present and walk not held) or jumping) ? 12 : 8, so running or
                // jumping raises the ragdoll threshold.
                float maxForRagdoll = player.input != null && !player.input.buts.isPressed(InputBut.But.Human_Walk) || player.player_Jump.isJumping ? 12 : 8;

                if (lostLiveImp > maxForRagdoll)
                    if (!ragdoll.isRagdolled)
                        ragdoll.Ragdoled();
            }
        }
    }

    Ray r;
    const float addOffset = 0.1f;
    internal RaycastHit hit;
    Vector3 lastRayCastPos;
    /// <summary>
    /// Builds a downward ray from just above the body base plus capsule offset and, unless
    /// isSkipRayCast allows reuse, casts 1.5 units ignoring triggers and the player's own body. A
    /// hit sets planeContact to the surface; a miss uses a flat plane at the ray's end, so
    /// RayCastPlane always has a plane. Always returns true.
    /// </summary>
    internal bool DoRaycast(float dist_to_cam)
    {
        r = new Ray(player.body_pos + new Vector3(0, this.capsule.offsetY + addOffset, 0), hVec3.down);

        if (!isSkipRayCast(dist_to_cam, player.body_pos))
        {
            lastRayCastPos = player.body_pos;
            hit = new RaycastHit();
            if (hPhysics.RaycastNoTriggers(r, ref hit, 1.5f, body))
            {
                planeContact.SetNormalAndPosition(hit.normal, hit.point);
                contactInfo.SetHit(ref hit);
            }
            else
                planeContact.SetNormalAndPosition(Vector3.up, r.GetPoint(1.5f));
        }

        return true;
    }

    /// <summary>
    /// Farther from the camera the probe is reused longer: under 5 units it allows 0.5 movement and
    /// 30 skips, under 15 it allows 1 and 60, otherwise 1.5 and 80.
    /// </summary>
    bool isSkipRayCast(float dist_to_cam, Vector3 body_pos)
    {
        float maxDistToLastRaycast = 1.5f;
        int maxCount = 80;

        if (dist_to_cam < 5)
        {
            maxDistToLastRaycast = 0.5f;
            maxCount = 30;
        }
        else if (dist_to_cam < 15)
        {
            maxDistToLastRaycast = 1f;
            maxCount = 60;
        }

        float dist = Vector3.Distance(lastRayCastPos, body_pos);
        // Standing almost still (under 0.05) while in contact always reuses the last plane,
        // whatever the count.
        if (dist < 0.05f && contactInfo.isInContact)
        {
            skip_ray_cast_count++;
            return true;
        }
        if (!contactInfo.isInContact || dist > maxDistToLastRaycast || skip_ray_cast_count > maxCount) return false;

        skip_ray_cast_count++;
        return true;
    }

    /// <summary>
    /// Intersects the ray from the latest DoRaycast with the cached plane, so it works between real
    /// raycasts. Returns true and marks contact when grounded; returns false and clears contact
    /// when the plane is 0.5 or more away without a snap. It also returns false, with contact left
    /// unchanged, when the ray does not meet the plane.
    /// </summary>
    internal bool RayCastPlane()
    {
        distToRayCast = 10f;
        float enter;
        if (planeContact.Raycast(r, out enter))
        {
            bool changed = false;
            // Removes addOffset so the distance is measured from the ray's nominal start at body
            // base plus offsetY.
            distToRayCast = enter - addOffset;
            float addOffsyFoot = capsule.footOffsetY + cur_foots_size_y;
            const float toUpFoor = 0.03f;
            float toDownFoot = 0.06f;
            // Snap when within 0.12 of foot height. Example: foot height 0.2 and distance 0.25
            // give clamp(-0.05, -0.06, 0.03) = -0.05, lowering the body; a distance of 0.1 is
            // limited to +0.03. While jumping the downward limit is 0, so the body is only pushed
            // up. World velocity is scaled by 0.85 on every axis passed to nHelp.Mul.
            if (distToRayCast <= addOffsyFoot + toDownFoot * 2)
            {
                changed = true;
                if (player.player_Jump.isJumping) toDownFoot = 0;
                float y = Mathf.Clamp(addOffsyFoot - distToRayCast, -toDownFoot, toUpFoor);
                player.body_pos += new Vector3(0, y, 0);
                player.body_linearW = nHelp.Mul(player.body_linearW, new Vector3(1, 0.85f, 1));
            }

            if (distToRayCast < 0.5f | changed)
            {
                time_collision_ground = nTime.GameThisFrame;
                contactInfo.isInContact = true;
                return true;
            }

            contactInfo.isInContact = false;
            return false;
        }

        return false;
    }

    /// <summary>
    /// Remote copies without authority only finish the capsule size blend and clear the fall
    /// animation. Otherwise it damps local velocity, applies input rotation and speeds, then adds
    /// the animator's root-motion deltas and writes the result to the Rigidbody, or restores the
    /// old pose when a sleeping body barely moved. Elapsed time is added to
    /// Statistics.up_player_threaded.
    /// </summary>
    public void UpdatePhyscis()
    {
        nTime.Watch wat = nTime.Cur;

        if (player.net_control && !player.net_control.hasAuthority)
        {
            // The flag makes UpdateCapsuleSize update only the blend, not the sit-down decay.
            if (capsule.time2BlendBodySize > 1f) UpdateCapsuleSize(true);
            ResetFlyAnimKey();
            return;
        }

        if (!player.isBodySleep)
        {
            UpFlyDown();
            RayCastPlane();
            UpdateCapsuleSize();
        }

        // Horizontal local velocity keeps 75% per step; a ragdoll keeps only about 56% on forward
        // z because it is damped twice.
        Vector3 cur_vel = body_linear;

        cur_vel.x *= 0.75f;
        cur_vel.z *= 0.75f;

        Vector3 tmp_pos = player.body_pos;
        Quaternion tmp_rot = player.body_rot;

        lastUseFakeMoveWithoutRootMotion = false;

        if (ragdoll.isRagdolled)
        {
            cur_vel.z *= 0.75f;
            up_speed = 0f;
        }
        else
        {
            float speed_mul = 1;
            bool isWalk = player.input && player.input.buts.isPressed(InputBut.But.Human_Walk);
            bool isFixed = false;
            if (player.selectWeapone)
            {
                isFixed = player.selectWeapone.ForceRotatePlayer();
                if (isFixed && !(player.selectWeapone is PlayerWeaponeHand)) lastUseFakeMoveWithoutRootMotion = true;
                speed_mul = Mathf.Clamp01(player.selectWeapone.isNeedForceIgnoreRunAlpha());
            }

            Vector2 hv = Vector2.zero;
            if (player && player.input)
            {
                hv = new Vector2(player.input.buts.GetHorizontal(), player.input.buts.GetVertical());
                if (player.selectWeapone) player.selectWeapone.CheckPlayerMoveValues(ref hv);
            }

            bool tmp_fromUser = player.isInputFromUser() && Cam.me.isFirstPerson;
            // For a first-person user, walking, sideways input over 0.2 or backward input forces
            // fixed, strafe-style movement without root motion.
            if (tmp_fromUser) if (isWalk || Math.Abs(hv.x) > 0.2f || hv.y < 0) isFixed = lastUseFakeMoveWithoutRootMotion = isWalk = true;
            UpRotation(isFixed, tmp_fromUser, hv);

            UpMoveSpeed(isFixed, tmp_fromUser, hv, isWalk, speed_mul);
            if (lastUseFakeMoveWithoutRootMotion) UpMoveFixed(ref hv); 
        }

        body_linear = cur_vel;
        if (player.player_Jump.isJumping)
            player.player_Jump.UpdateJumping();

        // Root-motion deltas are consumed and reset here so the animator's motion is not applied
        // twice.
        Vector3 new_pos = player.body_pos + player.anims.deltaPos;
        Quaternion new_rot = player.body_rot * player.anims.deltaRot;
        player.anims.deltaPos = Vector3.zero;
        player.anims.deltaRot = Quaternion.identity;

        // A sleeping body that moved under 0.001 and turned under 0.5 degrees keeps its old pose
        // instead of waking the Rigidbody.
        if (player.isBodySleep && hVec3.FastLen(ref new_pos, ref tmp_pos) <= 0.001f && Quaternion.Angle(new_rot, tmp_rot) <= 0.5f)
        {
            player.body_pos = tmp_pos;
            player.body_rot = tmp_rot;
        }
        else
        {
            if (player.isBodySleep)
            {
                player.WakeUpBody();
            }

            body.position = new_pos;
            body.rotation = new_rot;
            body.velocity = player.body_linearW;
            body.angularVelocity = hVec3.zero;
        }

        Statistics.up_player_threaded += wat.Ms;
    }

    /// <summary>
    /// Moves the body directly, not through velocity. The horizontal axis is mirrored, input under
    /// 0.15 in magnitude targets zero, and the speed eases toward the target by speedSlerp (0.3)
    /// per call. Nothing happens while jumping.
    /// </summary>
    void UpMoveFixed(ref Vector2 verHorizontal)
    {
        if (player.player_Jump.isJumping) return;

        verHorizontal.x *= -1;
        Vector3 curSpeedMove = Vector3.zero;
        if (verHorizontal.magnitude > 0.15f)
            curSpeedMove = (verHorizontal.normalized * test_FixedMoveSpeed).xYz(0);

        curFixedMoveSpeed = Vector3.Lerp(curFixedMoveSpeed, curSpeedMove, speedSlerp);

        player.body_pos += player.body_rot * curFixedMoveSpeed;
    }

    /// <summary>
    /// Turns stick input into up_speed, move_speed and animator blend values. Free movement uses
    /// only magnitude as forward speed; fixed movement keeps the direction. Without movement rights
    /// or input, the raw input still feeds the animator values.
    /// </summary>
    void UpMoveSpeed(bool isFixed, bool isFp, Vector2 verHorizontal, bool isWalk, float ignoreRunAlpha)
    {
        if (player.isCanMove() && player.input)
        {
            bool isNotFixedMove = !isFixed;

            float percent = 1;

            if (isNotFixedMove)
            {
                // Free movement: magnitude becomes forward speed; running scales it by 1 + 3 *
                // ignoreRunAlpha, so magnitude 1 with alpha 1 gives 4.
                verHorizontal.y = verHorizontal.magnitude;
                verHorizontal.x = 0;
                if (!isWalk) verHorizontal.y *= 1 + 3 * ignoreRunAlpha;
                up_speed = verHorizontal.y;
            }
            else
            {
                // Fixed movement: square root of magnitude, so input 0.25 gives 0.5, and the
                // direction is normalized for the animator.
                up_speed = percent = Mathf.Pow(verHorizontal.magnitude, 0.5f);
                verHorizontal = verHorizontal.normalized;
            }

            move_speed = nuBase.FloatStep(move_speed, percent, 0.05f, 0.05f);
            if (player.AnimatorActive) player.animator.SetFloat(PlayerControl.id_only_forward, isNotFixedMove ? 1 : 0);
        }

        // Passes 0.07 when the target is above the current value and 0.15 otherwise, so the blend
        // values change at different rates up and down.
        animator_move_val.x = nuBase.FloatStep(animator_move_val.x, verHorizontal.x, verHorizontal.x > animator_move_val.x ? 0.07f : 0.15f, 0.07f);
        animator_move_val.y = nuBase.FloatStep(animator_move_val.y, verHorizontal.y, verHorizontal.y > animator_move_val.y ? 0.07f : 0.15f, 0.07f);
    }

    void UpMove(ref Vector3 cur_lin, bool isFixed, bool isFp, bool Revers, Vector2 verHorizontal)
    {
        if (player.player_Jump.isJumping && player.input)
        {
            float val = player.input.buts.GetVal(InputBut.But.Human_Up) * 3;

            if (time_collision_ground > Mathf.Epsilon && nTime.Game - player.player_Jump.beginJumpTime > 500) val = cur_lin.z * 0.9f;

            cur_lin.z = nuBase.FloatStep(cur_lin.z, val, 0.5f, 0.2f);
        }
        else
        {
            float vel = PlayerGlobalData.me.speedCurve.Evaluate(Math.Abs(up_speed));
            cur_lin.z = nuBase.FloatStep(cur_lin.z, vel * (up_speed > 0 ? 60f : -60f), 0.5f, 0.2f);
            if (isFixed | isFp)
            {
                float strfing = -verHorizontal.x * 1.6f;
                if (player.input.isUser() && !player.input.buts.isPressed(InputBut.But.Human_Walk)) strfing *= 2f;
                cur_lin.x = nuBase.FloatStep(cur_lin.x, strfing, 0.5f, 0.2f);
            }
        }
    }

    /// <summary>
    /// Computes this step's body_rot from yaw only. In ragdoll the current heading is kept level;
    /// in fixed third-person mode the body faces the camera's yaw; otherwise it turns toward the
    /// movement direction, snapping in first person and slerping 10% per call otherwise. The weapon
    /// may override the fixed-mode target.
    /// </summary>
    void UpRotation(bool isFixed, bool isFp, Vector2 verHorizontal)
    {
        Quaternion new_rot;

        if (player.ragdoll.isUsed())
        {
            new_rot = nNode.FromAngleAxis(nVec2.GetAngeInRadiansXZ(((player.body_rot * Vector3.forward).xYz(0)).normalized), Vector3.up);
            player.body_rot = new_rot;
            return;
        }

        if (isFixed && !isFp)
        {
            new_rot = nNode.FromAngleAxis(nVec2.GetAngeInRadiansXZ( ((player.cur_cam_dir * Vector3.forward).xYz(0)).normalized), Vector3.up);
            if (player.selectWeapone) player.selectWeapone.OverrideRotatePlayerIfNeed(ref new_rot);
        }
        else
        {
            new_rot = nNode.FromAngleAxis(nVec2.GetAngeInRadiansXZ( ((player.body_rot * Vector3.forward).xYz(0)).normalized), Vector3.up );

            Vector3 dif_move_dir = GetDirectionForRotation(isFp, verHorizontal);
         
            // Parsed as direction over 0.1 and (speed over 0.01 or first person) and not jumping;
            // only then is the player flagged as moving and turned.
            if (dif_move_dir.magnitude > 0.1f && Math.Abs(up_speed) > 0.01f | isFp && !player.player_Jump.isJumping)
            {
                player.Move = true;
                dif_move_dir = dif_move_dir.normalized;

                Quaternion new_rot_test = nNode.FromAngleAxis(nVec2.GetAngeInRadiansXZ(dif_move_dir), Vector3.up);

                if (isFixed && player.selectWeapone) player.selectWeapone.OverrideRotatePlayerIfNeed(ref new_rot_test);

                // First person outside an enter-to-control action snaps to the target; otherwise
                // it slerps 10% per call.
                if (isFp && !player.enterTo.enter_to_control) new_rot = new_rot_test;
                else new_rot = Quaternion.Slerp(new_rot, new_rot_test, 0.1f);    
            }
            else player.Move = false;
        }

        player.body_rot = new_rot;
    }

    internal bool lastUseFakeMoveWithoutRootMotion;
    internal Quaternion GetForwardRoationOnly()
    {
        return nNode.FromAngleAxis(nVec2.GetAngeInRadiansXZ(((player.body_rot * Vector3.forward).xYz(0)).normalized), Vector3.up);
    }

    /// <summary>
    /// Third-person user and network-user input is rotated by the camera with horizontal mirrored;
    /// other input types and first person use the camera's forward. Returns zero without input.
    /// </summary>
    Vector3 GetDirectionForRotation(bool isFp, Vector2 verHorizontal)
    {
        Vector3 dif_move_dir = Consts.vec3_zero;
        if (!player.input) return dif_move_dir;
        var moveToPoint = player.input.buts.move2point.enabled;

        if (!isFp)
        {
            if (player.input.type == InputControl.Type.User || player.input.type == InputControl.Type.NetUser)
                dif_move_dir = player.cur_cam_dir * new Vector3(-verHorizontal.x, 0, verHorizontal.y);
            else
                dif_move_dir = player.cur_cam_dir * Vector3.forward;
        }
        else dif_move_dir = player.cur_cam_dir * Vector3.forward;

        return dif_move_dir;
    }

    public Vector3 curFixedMoveSpeed;
    public Vector2 test_FixedMoveSpeed = new Vector2(0.05f, 0.05f);
    public float speedSlerp = 0.3f;

    /// <summary>
    /// Starts the fall animation (state 1) after falling faster than 4 with no ground contact for
    /// 300 and no parent, ragdoll or jump. It resets the state when any of those stop holding.
    /// Falling faster than 11.5 requests state 2, and falling faster than 4 sets the Velocity
    /// parameter.
    /// </summary>
    void UpFlyDown()
    {
        if (player.parent_control || ragdoll.isRagdolled || player.body_linear.y > -4 || nTime.GameThisFrame - time_collision_ground < 300 || player.player_Jump.isJumping)
        {
            ResetFlyAnimKey();
        }
        else if (start_fly_time < Mathf.Epsilon)
        {
            if (player.AnimatorActive) player.animator.SetInteger(PlayerControl.flyDown_ID, 1);
            start_fly_time = nTime.GameThisFrame;
        }

        if (start_fly_time > 0 && !ragdoll.isRagdolled && player.body.velocity.y < -11.5f)
        {
            player.animator.SetInteger(PlayerControl.flyDown_ID, 2);
            player.animator.SetFloat(PlayerControl.Velocity, 2f);
        }

        if (player.body.velocity.y < -4)
        {
            player.animator.SetFloat(PlayerControl.Velocity, 1f);
        }
    }
    void ResetFlyAnimKey()
    {
        if (start_fly_time > 0 && player.AnimatorActive) player.animator.SetInteger(PlayerControl.flyDown_ID, 0);
        start_fly_time = 0;
    }

    public bool isFly() { return start_fly_time > Mathf.Epsilon; }

    public void ForceReset()
    {
        ResetFlyAnimKey();
        capsule.sitDown = 0;
    }

    /// <summary>
    /// Capsule collider sizing: foot offset and sit-down shrink the capsule from below, and
    /// totalSize scales it uniformly; each setter rebuilds the collider at once.
    /// </summary>
    [Serializable]
    public struct Capsule
    {
        public CapsuleCollider collider;
        public float DefH;
        public float DefY;
        public float DefRad;

        float _footSize, _sitDown, _totalSize;
        internal float time2BlendBodySize;

        internal float footOffsetY { get { return _footSize; } set { _footSize = value; UpSize(); } }
        internal float sitDown { get { return _sitDown; } set { _sitDown = value; UpSize(); } }
        internal float offsetY { get { return this._footSize + this._sitDown; } }
        internal float totalSize { set { _totalSize = Mathf.Clamp(value, 0.2f, 1f); UpSize();  } }
        
        internal void Init(PlayerControl setPlayer)
        {
            collider = setPlayer.body_collider as CapsuleCollider;
            DefH = collider.height;
            DefY = collider.center.y;
            DefRad = collider.radius;
            _footSize = 0.2f;
            _totalSize = 1f;
            UpSize();
        }

        /// <summary>
        /// Raises the bottom by offsetY and keeps the top at full size. Example: DefH 1.8, DefY 0.9
        /// and offset 0.2 give height 1.6 and center 1.0, spanning 0.2 to 1.8.
        /// </summary>
        void UpSize()
        {
            float val = offsetY;
            collider.height = (DefH - val) * _totalSize;
            collider.center = new Vector3(0, (DefY + val * 0.5f) * _totalSize, 0);
            collider.radius = DefRad * _totalSize;
        }
    }
    public Capsule capsule;

    /// <summary>
    /// During a blend, size grows from the 0.2 minimum to full over 400 game-time units; 200
    /// elapsed gives alpha 0.5. The blend clears at alpha 1. Without a blend, sitDown decays by
    /// 0.05 per call down to 0.
    /// </summary>
    void UpdateCapsuleSize(bool isOnlyUpdateTime2Blend = false)
    {
        if (capsule.time2BlendBodySize > Mathf.Epsilon)
        {
            float alpha = (nTime.Game - capsule.time2BlendBodySize) / 400f;
            capsule.totalSize = Mathf.Clamp01(alpha);

            if (alpha >= 1f) capsule.time2BlendBodySize = 0;
            if (isOnlyUpdateTime2Blend) return;
        }
        else
            if (capsule.sitDown > 0f) capsule.sitDown = Mathf.Clamp01(capsule.sitDown - 0.05f);

        if (capsule.sitDown < 0) capsule.sitDown = 0;
    }

    /// <summary>
    /// Restarts the size blend now; the first update gives alpha 0, which the totalSize setter
    /// raises to 0.2.
    /// </summary>
    internal void BodyNotMoreTrigger()
    {
        capsule.time2BlendBodySize = nTime.Game;
        UpdateCapsuleSize();
    }

    static string back_prefix = "_b_";
    /// <summary>
    /// False on online clients, outside a car, without sit data, or on a seat whose name contains
    /// "_b_"; otherwise true.
    /// </summary>
    public bool can_catapulta_do
    {
        get
        {
            if (NetManager.isOnlineClient) return false;
            if (player.InCar.carState != PlayerInCar.CarState.InCar || !player.enterTo.sit_data) return false;
            if (player.enterTo.sit_data.name.Contains(back_prefix)) return false;
            return player.InCar.carState == PlayerInCar.CarState.InCar;
        }
    }
}
