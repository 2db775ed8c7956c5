/*
 * Runs the player's hand-held guns and grenades. Selecting a weapon takes a pooled model from the
 * cache and puts it in the right hand. It also sets animator parameters and retargets the player's
 * shared AimIK. Deselecting returns the model to the cache and can destroy the component when no
 * ammo is left. A shot starts in AnimFire, which raises a hand layer and queues the weapon in
 * NeedUpAfterAnimations. UpAfterAnimations then plays particles, sends the bullet to Shots and
 * takes one round. Each frame, LateUpdate makes the selected weapon feed the fire flag to the
 * animator, start reloads, blend the aim IK and fade the hand layers. The grenade subclass throws
 * a physics bomb on the animation's shot event and brings a new grenade into the hand 300 later
 * while ammo remains.
 */
using UnityEngine;
using RootMotion.FinalIK;

public class PlayerWeaponeBase : Weapone
{
    /// <summary>
    /// Picks which animator hand layer the weapon raises: the default value is LeftAndRight, and
    /// the grenade subclass uses OnlyRight.
    /// </summary>
    protected HandsUseType handsType;

    protected enum HandsUseType : int { LeftAndRight, OnlyRight }

    /// <summary>
    /// When true, the active hand layer fades out once 700 have passed since the last fire request;
    /// when false, LateUpdate keeps pushing the layer up toward 1.
    /// </summary>
    protected bool needMoveHandsDown = true;
    /// <summary>
    /// Anim_Up has no default value, and PlayerChangeView skips a null name, so a subclass has to
    /// set it before the raise parameter is written.
    /// </summary>
    protected string Anim_Up;
    protected string Anim_Down = "Weapone_Down";
    protected string Anim_Shot = "Weapone_Shot";
    protected string Anim_Reload = "Weapone_Reload";

    /// <summary>
    /// Has a side effect: while fire is requested, it stamps lastTimeNeedDoFire, and LateUpdate's
    /// hand fade also reads that stamp. It stays true for 600 after the last request: if fire is
    /// released at 10000, it still returns true at 10599.
    /// </summary>
    bool isNeedTakeHandUp()
    {
        if (isNeedDoFire())
        {
            lastTimeNeedDoFire = nTime.GameThisFrame;
        }

        return nTime.GameThisFrame - lastTimeNeedDoFire < 600;
    }

    internal override bool ForceRotatePlayer()
    {
        return isNeedTakeHandUp();
    }

    /// <summary>
    /// When this returns true and total ammo is 0, YouSelect destroys the component on deselect; a
    /// subclass can return false to keep an empty weapon.
    /// </summary>
    internal virtual bool RemoveIfEmpty()
    {
        return true;
    }

    internal override bool CanCameraAutoRotateByMoveSpeed()
    {
        return false;
    }

    protected PlayerControl player;

    protected bool wasShot;
    float lastTimePlay = 0;

    protected bool alignRArm = true;
    protected bool alignLArm = true;
    protected Quaternion baseRot = Quaternion.identity;
    protected WeaponeInfo weaponeInfo;

    protected float repeatShotTime = 100;

    /// <summary>
    /// Zeroes all four weapon integer parameters, so afterwards only the weapon being shown sets
    /// its own parameter.
    /// </summary>
    internal static void ResetAnyWeapone(Animator anim)
    {
        anim.SetInteger("Ak47", 0);
        anim.SetInteger("Uzi", 0);
        anim.SetInteger("Gun", 0);
        anim.SetInteger("Bomb", 0);
    }

    protected override void Awake()
    {
        lastTimePlay = nTime.GameThisFrame;
        base.Awake();
        // Uses the control component's PlayerControl when control is set, and otherwise the
        // nearest PlayerControl among the parents.
        player = control != null ? control.GetComponent<PlayerControl>() : GetComponentInParent<PlayerControl>();

        FillFull();
    }


    /// <summary>
    /// Extra spread in degrees added to each shot's random cone. Each shot by a player not driven
    /// by user input adds 0.8 × randomRangeValue, and mFixedUpdate multiplies it by 0.93 every
    /// fixed step (0.8 becomes 0.744).
    /// </summary>
    float randomAnge;


    /// <summary>
    /// When false, selecting the weapon does not fetch a hand model.
    /// </summary>
    protected bool isNeedCreateCachObj = true;
    /// <summary>
    /// The model has to exist before CheckIK runs, because non-bomb weapons aim the IK along the
    /// held model's transform. On deselect, the model goes back to the cache, weaponeInfo is
    /// cleared, the shot bool is dropped and the IK is switched off.
    /// </summary>
    internal override void YouSelect(bool setSelect)
    {
        SetNowEnabled(setSelect);
        if (setSelect && isNeedCreateCachObj)
        {
            CreateCachObject();
        }


        base.YouSelect(setSelect);

        // Clears a reload flag that a weapon switch may have left set; otherwise DoReload would
        // refuse to start again.
        wasReloadSetTrue = false;

        if (player.animator.gameObject.activeSelf)
        {
            ResetAnyWeapone(player.animator);

            if (setSelect)
            {
                PlayerChangeView(true);
            }
        }

        if (!setSelect && cachItem != null)
        {
            cachItem.ReturnToCach();
            cachItem = null;
            weaponeInfo = null;
        }


        if (!setSelect && player.AnimatorActive)
        {
            player.animator.SetBool(Anim_Shot, false);
        }

        CheckIK(setSelect);

        // An empty weapon is only destroyed when it is deselected, so the player can keep holding
        // it while it is selected.
        if (totalBulletsCount == 0)
        {
            if (RemoveIfEmpty())
            {
                if (!setSelect)
                {
                    Destroy(this);
                }
            }
        }
    }

    /// <summary>
    /// The selected weapon sets its Anim_Up integer to 1, and every other weapon sets Anim_Down to
    /// 1.
    /// </summary>
    internal override void PlayerChangeView(bool nowView)
    {
        SetNowEnabled(nowView);

        if (nowView)
        {
            string type = player.selectWeapone == this ? Anim_Up : Anim_Down;

            if (!string.IsNullOrEmpty(type) && player.AnimatorActive)
                player.animator.SetInteger(type, 1);

            wasReloadSetTrue = false;
        }
    }

    protected bool wasReloadSetTrue = false;

    RootMotion.FinalIK.AimIK aim_ik;
    Transform target_aim;

    /// <summary>
    /// On select, the IK weight starts at 0 so that LateUpdate can blend it up. A bomb aims from
    /// the right shoulder along axis (0,-5,1); other weapons aim the held model along its forward
    /// axis (0,0,1). On deselect, the IK is disabled and its weight is set to zero.
    /// </summary>
    void CheckIK(bool nowSelect)
    {
        if (nowSelect)
        {
            aim_ik = player.player_ik.Aim;
            target_aim = aim_ik.solver.target;
            aim_ik.solver.IKPositionWeight = 0;
            if (this is PlayerWeaponeBomb)
            {
                aim_ik.solver.transform = player.anims.rShoulder;
                aim_ik.solver.axis = new Vector3(0, -5, 1);
            }
            else
            {
                aim_ik.solver.transform = cachItem.obj.transform;
                aim_ik.solver.axis = new Vector3(0, 0, 1);
            }
        }
        else
        {
            if (aim_ik)
            {
                aim_ik.enabled = false;
                aim_ik.solver.IKPositionWeight = 0;
            }
        }
    }

    internal override bool isNeedCamOffset()
    {
        return true;
    }

    /// <summary>
    /// Parents the pooled model to the right hand and resets its local transform. It then applies
    /// the first offset that exists: the old-skeleton offset, the new-skeleton offset, the generic
    /// trOffset, or else baseRot and basePos. Finally it sets the crosshair sprite from
    /// WeaponeInfo.
    /// </summary>
    protected virtual void CreateCachObject()
    {
        GameObject cahchFrom = GetCahcheFrom();
        if (!cahchFrom)
        {
            return;
        }

        cachItem = CachObj.me.Get(cahchFrom, true);
        cachItem.obj.transform.SetParent(player.anims.rHand); // rHand
        nHelp.ResetLocal(cachItem.obj.transform);

        weaponeInfo = cachItem.obj.GetComponentInChildren<WeaponeInfo>();

        if (player.weaponeOffsetType == PlayerControl.WeaponeOffsetType.old_skelet && weaponeInfo.old_TrOffset)
        {
            cachItem.obj.transform.localRotation = weaponeInfo.old_TrOffset.localRotation;
            cachItem.obj.transform.localPosition = weaponeInfo.old_TrOffset.localPosition;
        }
        else if (player.weaponeOffsetType == PlayerControl.WeaponeOffsetType.newSkelet && weaponeInfo.trOffsetNew)
        {
            cachItem.obj.transform.localRotation = weaponeInfo.trOffsetNew.localRotation;
            cachItem.obj.transform.localPosition = weaponeInfo.trOffsetNew.localPosition;
        }
        else if (weaponeInfo.trOffset)
        {
            cachItem.obj.transform.localRotation = weaponeInfo.trOffset.localRotation;
            cachItem.obj.transform.localPosition = weaponeInfo.trOffset.localPosition;
        }
        else
        {
            cachItem.obj.transform.localRotation = Quaternion.Euler(weaponeInfo.baseRot);
            cachItem.obj.transform.localPosition = weaponeInfo.basePos;
        }

        pointer.sprite = weaponeInfo.pointer;
        pointer.alwaysShowPointer = true;
    }

    /// <summary>
    /// The base returns null, so the base weapon creates no hand model; subclasses supply the
    /// prefab.
    /// </summary>
    protected virtual GameObject GetCahcheFrom()
    {
        return null;
    }

    /// <summary>
    /// Does nothing on the server. If the magazine is empty but reserve ammo remains, it starts a
    /// reload first. If fire is still requested, it raises the hand layer and queues the weapon, so
    /// the shot itself happens in UpAfterAnimations.
    /// </summary>
    internal override void AnimFire()
    {
        if (NetManager.isServer)
        {
            return;
        }

        if (bulletsInMagazin == 0 && totalBulletsCount > 0)
        {
            DoReload();
        }

        if (isNeedDoFire())
        {
            player.animator.SetLayerWeight(handsType == HandsUseType.LeftAndRight ? player.layer_Hands : player.layer_R_hand, 1);
            wasShot = true;
            needParticles = true;

            NeedUpAfterAnimations.Add(this);
        }
    }

    bool needParticles;
    bool needShotByFirePoint;
    float lastTimeNeedDoFire;

    /// <summary>
    /// needParticles is used once per queued shot. Particles and DoShot need a WeaponeInfo with a
    /// firePoint, but MinusOneItem still runs without one.
    /// </summary>
    internal override void UpAfterAnimations()
    {
        if (needParticles)
        {
            needParticles = false;
            if (!NetManager.isServer)
            {
                if (weaponeInfo && weaponeInfo.firePoint)
                {
                    GameObject partiles = weaponeInfo.GetPartiles();
                    if (partiles)
                    {
                        CachParticles.me.PlayAll(weaponeInfo.firePoint, partiles);
                    }

                    DoShot();
                }
            }

            MinusOneItem();
        }
    }

    internal override void mFixedUpdate()
    {
        randomAnge *= 0.93f;
    }

    static Vector3 debug_show_point;
    static Vector3 debug_shot_dir;
    static Vector3 debug_ray_point;

    void DrawDebug()
    {
        Debug.DrawLine(debug_show_point, debug_show_point + debug_shot_dir * 3);

        Vector3 d = new Vector3(0, 0.15f, 0);
        Debug.DrawLine(debug_ray_point - d, debug_ray_point + d, Color.red);
        d = new Vector3(0.15f, 0, 0);
        Debug.DrawLine(debug_ray_point - d, debug_ray_point + d, Color.green);
        d = new Vector3(0, 0, 0.15f);
        Debug.DrawLine(debug_ray_point - d, debug_ray_point + d, Color.blue);
    }


    internal override void mUpdate()
    {
        base.mUpdate();
        UpdateAutoShot();
    }

    PlayerControl autoFireTo = null;
    float lastTimeUpAutoFire = 0;

    /// <summary>
    /// Auto-fire is switched off and its target cleared when any of these holds: the setting is
    /// off, this is the server, input is not from the user, there is no ammo, fire is held by hand,
    /// or the player has a parent_control.
    /// </summary>
    void UpdateAutoShot()
    {
        if (!SettingsValues.User.AutoFire.isUseAutoFire || NetManager.isServer || !player.isInputFromUser() || totalBulletsCount == 0 || firePressed || player.parent_control)
        {
            if (isAutoFirePressed)
            {
                isAutoFirePressed = false;
                autoFireTo = null;
            }
            return;
        }
        // Rays are cast every 250 while idle and every 150 while auto-fire is pressed. A target
        // that stops being an enemy forces an immediate recheck.
        float timeDelay = isAutoFirePressed ? 150 : 250;
        bool timeToCheck = nTime.GameThisFrame - lastTimeUpAutoFire > timeDelay;

        if (!timeToCheck)
        {
            if (autoFireTo && !autoFireTo.isAnamyForCurUser())
            {
                timeToCheck = true;
            }
        }

        if (timeToCheck)
        {
            lastTimeUpAutoFire = nTime.GameThisFrame;
            Transform tr = Cam.me.unityCam.transform;
            // Casts an 80-unit ray along the camera's forward axis; a hit on the player's own body
            // is then discarded.
            hPhysics.RayShotResult ray = hPhysics.RaycastShot(new Ray(tr.position, tr.forward), 80, player);
            autoFireTo = ray.GetHitPlayer();
            if (autoFireTo == player)
                autoFireTo = null;


            isAutoFirePressed = autoFireTo && autoFireTo.isAnamyForCurUser();
        }
    }

    /// <summary>
    /// Plays the casing sound at the body position first. A player with a user shoots from the
    /// camera along its forward axis, so the bullet follows the crosshair. Other players shoot from
    /// the fire point, moved 0.25 along its local x axis, in the cur_cam_dir direction.
    /// </summary>
    void DoShot()
    {
        CachParticles.me.PlayAll(player.body_pos, Quaternion.identity, PlayerGlobalData.me.player_sound.GilzSound);

        Transform firePointTransform = weaponeInfo.firePoint.transform;
        Vector3 pos = firePointTransform.position;
        Vector3 dir;

        if (player.isContainUser())
        {
            Transform userCam = Cam.me.unityCam.transform;
            pos = userCam.position;
            dir = userCam.forward;
        }
        else
        {
            pos = pos + firePointTransform.rotation * new Vector3(0.25f, 0, 0);
            dir = player.cur_cam_dir * Vector3.forward;
        }

        // The cone half-angle is half of body_linearW's length plus randomAnge. For example, a
        // length of 4 with randomAnge 1 gives random pitch and yaw within ±3 degrees.
        float speed = hVec3.FastLen(ref player.body_linearW) * 0.5f + randomAnge;
        dir = Quaternion.Euler(mRandom.Range(-speed, speed), mRandom.Range(-speed, speed), 0) * dir;

        // Shots from user input are reported to WeaponeData with the weapon's damage; shots from
        // others widen their own spread.
        if (player.isInputFromUser())
        {
            WeaponeData.me.WasShot(weaponeInfo.humanDamage);
        }
        else
        {
            randomAnge += 0.8f * randomRangeValue;
        }


        // In single mode, shots not from user input pass 0.2 instead of 1 to Shots.Add.
        float shotPercent = 1;
        if (NetManager.isSingleMode)
        {
            if (!player.isInputFromUser())
            {
                shotPercent = 0.2f;
            }
        }

        Shots.me.Add(pos, dir, bulletStartSpeed, bulletMass, WhoKill.Init(player, Weapone.Type.Unknow), type, shotPercent);
        // Besides the local bullet, a player with network authority sends the same shot as a
        // command.
        if (player.net_control && player.net_control.hasAuthority)
        {
            player.net_control.syncPlayer.CallCmd_Shot(pos, dir, bulletStartSpeed, bulletMass, type);
        }
    }

    /// <summary>
    /// Mass and muzzle speed are passed unchanged to Shots.Add and to the network command;
    /// subclasses can change them.
    /// </summary>
    protected float bulletMass = 6;
    protected float bulletStartSpeed = 715;
    internal override void Fire()
    {
    }

    protected float randomRangeValue = 1;
    internal override void ReloadAnimBegin()
    {
    }

    /// <summary>
    /// Fills the magazine before clearing the flag, so a reload requested in the same frame sees
    /// the full magazine.
    /// </summary>
    internal override void ReloadAnimEnd()
    {
        MagazineWasReloaded();
        wasReloadSetTrue = false;
    }

    /// <summary>
    /// AnimFire and LateUpdate both call this every frame while the magazine is empty, and the flag
    /// makes the reload start only once. If the animator object is inactive, the flag stays false
    /// and the next call tries again.
    /// </summary>
    public override void DoReload()
    {
        if (wasReloadSetTrue || !isCanReload())
            return;

        if (player.animator.gameObject.activeInHierarchy)
        {
            wasReloadSetTrue = true;
            player.animator.SetBool(Anim_Reload, true);
            CachParticles.me.PlayAll(player.body_pos, Quaternion.identity, PlayerGlobalData.me.player_sound.ReLoadSound);
        }
    }

    public Vector2 turn_when_shot_yaw;
    public Vector2 turn_when_shot_pitch;

    Vector3 pp, dd;

    public override bool isReloading()
    {
        return wasReloadSetTrue;
    }

    /// <summary>
    /// Runs only for the selected weapon of a player with an active animator.
    /// </summary>
    protected virtual void LateUpdate()
    {
        if (player)
        {
            if (player.selectWeapone == this)
            {
                if (player.AnimatorActive)
                {
                    bool needthink = isNeedDoFire();
                    player.animator.SetBool(Anim_Shot, needthink);

                    if (isNeedTakeHandUp())
                    {
                        player.animator.SetLayerWeight(handsType == HandsUseType.LeftAndRight ? player.layer_Hands : player.layer_R_hand, 1);
                    }

                    if (bulletsInMagazin == 0 && totalBulletsCount > 0)
                    {
                        DoReload();
                    }

                    if (aim_ik)
                    {
                        bool turnIKEnabled = needthink && !NetManager.isServer;
                        // The weight moves by 0.1 × deltaTimeAlpha per frame toward 1 while fire
                        // is requested on a client, and toward 0 otherwise, clamped to 0..1. At
                        // deltaTimeAlpha 1, it reaches full weight in ten frames. The IK stays
                        // enabled while the weight is above epsilon.
                        if ((aim_ik.solver.IKPositionWeight = Mathf.Clamp01(aim_ik.solver.IKPositionWeight + nTime.deltaTimeAlpha * 0.1f * (turnIKEnabled ? 1 : -1))) > Mathf.Epsilon)
                        {
                            aim_ik.enabled = true;

                            var cam = Cam.me.unityCam.transform;

                            float localTurn = player.cur_cam_dir.normalized.eulerAngles.x;
                            // Puts the target 30 ahead, pitched by the camera: at a pitch of 10
                            // degrees it lands at (0, -5.21, 29.54).
                            target_aim.localPosition = Quaternion.Euler(localTurn, 0, 0) * new Vector3(0, 0, 30);
                        }
                        else
                        {
                            aim_ik.enabled = false;
                        }
                    }

                    {
                        var animator = player.animator;
                        if (animator.gameObject.activeInHierarchy)
                        {
                            float layerW_Lefthand = animator.GetLayerWeight(player.layer_Hands);
                            float layerW_Righthand = animator.GetLayerWeight(player.layer_R_hand);
                            // Exceeds 1 once 700 have passed since the last fire request.
                            float releaseTime = (nTime.GameThisFrame - lastTimeNeedDoFire) / 700;

                            // For two-handed weapons, the right-only layer always fades by 0.04 ×
                            // deltaTimeAlpha per frame. The both-hands layer fades after
                            // releaseTime passes 1, or rises by 0.06 per frame when
                            // needMoveHandsDown is false. The else branch does the same with the
                            // two layers swapped.
                            if (handsType == HandsUseType.LeftAndRight)
                            {
                                animator.SetLayerWeight(player.layer_R_hand, Mathf.Clamp01(layerW_Righthand - 0.04f * nTime.deltaTimeAlpha));
                                if (needMoveHandsDown && releaseTime > 1)
                                {
                                    animator.SetLayerWeight(player.layer_Hands, Mathf.Clamp01(layerW_Lefthand - 0.04f * nTime.deltaTimeAlpha));
                                }
                                else if (!needMoveHandsDown)
                                {
                                    animator.SetLayerWeight(player.layer_Hands, Mathf.Clamp01(layerW_Lefthand + 0.06f * nTime.deltaTimeAlpha));
                                }
                            }
                            else
                            {
                                animator.SetLayerWeight(player.layer_Hands, Mathf.Clamp01(layerW_Lefthand - 0.04f * nTime.deltaTimeAlpha));
                                if (needMoveHandsDown && releaseTime > 1)
                                {
                                    animator.SetLayerWeight(player.layer_R_hand, Mathf.Clamp01(layerW_Righthand - 0.04f * nTime.deltaTimeAlpha));
                                }
                                else if (!needMoveHandsDown)
                                {
                                    animator.SetLayerWeight(player.layer_R_hand, Mathf.Clamp01(layerW_Righthand + 0.06f * nTime.deltaTimeAlpha));
                                }
                            }
                        }
                    }

                    if (player)
                    {
                        // Drops the weapon when the player has a parent_control or
                        // enterTo.enter_to_control is set.
                        if (player.parent_control || player.enterTo.enter_to_control)
                        {
                            player.SetSelectWeapone(null);
                        }
                    }


                }

            }

        }
    }

    /// <summary>
    /// Gives 2.5 plus 100 × the y part of the camera direction, cut to an integer: a forward y of
    /// 0.1 gives 12.
    /// </summary>
    float GetAimAngle(Transform cam)
    {
        return (int)((player.body_pos + new Vector3(0, 2.5f, 0) + player.cur_cam_dir * new Vector3(0, 0, 100)).y - player.body_pos.y);
    }
}

public class PlayerWeaponeGranatBase : PlayerWeaponeBase
{
    protected Rigidbody body;

    /// <summary>
    /// Grenades skip arm alignment and only drive the right-hand layer.
    /// </summary>
    internal PlayerWeaponeGranatBase() : base()
    {
        alignRArm = alignLArm = false;
        handsType = HandsUseType.OnlyRight;
    }

    /// <summary>
    /// Rotates the player only while fire is requested, without the 600 hold of the base class.
    /// </summary>
    internal override bool ForceRotatePlayer()
    {
        return isNeedDoFire();
    }

    /// <summary>
    /// Does nothing here: the throw happens in AnimEvent_Shot, which the animation calls.
    /// </summary>
    internal override void AnimFire()
    {
    }

    internal override void YouSelect(bool setSelect)
    {
        base.YouSelect(setSelect);

        if (!setSelect)
        {
            wasShot = false;
        }
    }

    /// <summary>
    /// Throws only while a grenade is in hand and the player has no net_control or has authority
    /// over it. last_time_shot is stamped in every case, which starts the 300 wait in mUpdate.
    /// </summary>
    internal override void AnimEvent_Shot()
    {
        if (cachItem != null)
        {
            if (!player.net_control || player.net_control.hasAuthority)
            {
                CreateBomb();
                MinusOneItem();
                cachItem.ReturnToCach();
                cachItem = null;
            }
        }

        last_time_shot = nTime.GameThisFrame;
    }

    /// <summary>
    /// A player with network input asks the network to drop the bomb; otherwise the bomb is spawned
    /// here. Either way, it starts at the held grenade's pose with velocity 10 × the camera's
    /// forward axis.
    /// </summary>
    void CreateBomb()
    {
        if (NetManager.isServer)
        {
            return;
        }

        Transform ctr = cachItem.obj.transform;

        if (player.input.netInput)
        {
            player.input.netInput.Cmd_DropBomb(ctr.position, ctr.rotation, Cam.me.unityCam.transform.forward * 10);
        }
        else
        {
            createBombMesh(ctr.position, ctr.rotation, player.input, Cam.me.unityCam.transform.forward * 10);
        }
    }

    /// <summary>
    /// The local offset from WeaponeInfo is overwritten by SetPositionAndRotation, so the world
    /// pose passed in wins. The bomb keeps its cache item in ourCach. Returns null when the object
    /// has no Bomb component.
    /// </summary>
    internal static Bomb createBombMesh(Vector3 pos, Quaternion rot, InputControl input, Vector3 setVelocity)
    {
        CachObj.Item bombCach = CachObj.me.Get(Nuligine.me.weapones.bomb.gameObject, true);
        bombCach.obj.transform.SetParent(CachObj.me.transform);

        var info = bombCach.obj.GetComponentInChildren<WeaponeInfo>();
        bombCach.obj.transform.localRotation = Quaternion.Euler(info.baseRot);
        bombCach.obj.transform.localPosition = info.basePos;

        Rigidbody bombBody = bombCach.obj.GetComponent<Rigidbody>();
        bombBody.isKinematic = false;
        bombBody.detectCollisions = true;
        bombBody.velocity = setVelocity;
        bombBody.transform.SetPositionAndRotation(pos, rot);


        Bomb bomb = bombBody.GetComponent<Bomb>();
        if (bomb)
        {
            bomb.Install(input);
            bomb.ourCach = bombCach;
        }

        return bomb;
    }

    /// <summary>
    /// Brings a new grenade into the hand once more than 300 have passed since the last throw, as
    /// long as ammo remains; CreateCachObject also requires this weapon to be selected.
    /// </summary>
    internal override void mUpdate()
    {
        base.mUpdate();

        if (cachItem == null)
        {
            if (totalBulletsCount > 0)
            {
                if (nTime.GameThisFrame - last_time_shot > 300)
                {
                    CreateCachObject();

                    wasShot = false;
                }
            }
        }
    }

    /// <summary>
    /// The held grenade's Rigidbody is made kinematic with collisions off, so it follows the hand;
    /// createBombMesh turns both back on when the bomb is thrown.
    /// </summary>
    protected override void CreateCachObject()
    {
        if (totalBulletsCount == 0 || player.selectWeapone != this)
        {
            return;
        }

        base.CreateCachObject();

        body = cachItem.obj.GetComponentInChildren<Rigidbody>();
        body.detectCollisions = false;
        body.isKinematic = true;
    }


    /// <summary>
    /// Ready only while a grenade is in the hand.
    /// </summary>
    internal override bool isReadyForShot()
    {
        return cachItem != null;
    }

    internal override bool isUseMagazine()
    {
        return false;
    }
}
