/*
 * Drives a humanoid character as a Control. Awake and OnEnable wire the animator, IK, physics,
 * ragdoll, seat-entry and sound helpers, and SetEnable switches them on and off together. Each
 * fixed step, mFixedUpdate decides whether the rigidbody simulates or follows the hips or view. It
 * then feeds the animator, chooses culling and update modes, and advances the ragdoll.
 * SetParentControlV moves the character in and out of a parent control such as a car seat. It
 * keeps InCar.carState, the trigger state of body_collider and applyRootMotion consistent with
 * parent_control, and those three values are read by almost every other method. Damage arrives
 * through ImpactCallBack and MinusLive and is reported in LiveChanget, while TakeGun finds or
 * creates weapon components by type.
 */
using RootMotion.FinalIK;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Awake dereferences animator, player_ik, physics, ragdoll, enterTo and sound without null checks,
/// so these fields must be assigned on the prefab before the object wakes.
/// </summary>
public class PlayerControl : Control
{
    public PlayerRagDoll ragdoll;

    public Animator animator;

    public PlayerIK player_ik;

    internal PlayerJump player_Jump;

    public PlayerPhysics physics;

    public PlayerEnterTo enterTo;

    public PlayerSound sound;

    public FullBodyBipedIK ik;

    public PlayerControl.View view;

    public PlyaerAnimEventsReciver anims;

    public PlayerInCar InCar;

    public Anim2Shaders anim2shaders;

    public PlayerSaveLoad saveLoad;

    public PlayerArmor armor;

    public PlayerHead head;

    /// <summary>
    /// Maps each bone's GameObject name to its Transform for the whole subtree under the animator's
    /// Hips bone. It is built once on the first OnEnable and kept across later disable and enable
    /// cycles.
    /// </summary>
    internal Dictionary<string, Transform> bonesByName;

    public bool ignoreToBePlayer;

    /// <summary>
    /// Static, so it holds the object name of the last character that received user input through
    /// SetInputState, shared by all instances.
    /// </summary>
    public static string curPlayerPrefabName;

    /// <summary>
    /// Game time of the most recent SetParentControlV call, whether the character entered or left a
    /// parent.
    /// </summary>
    internal float change_parent_time;

    /// <summary>
    /// Animator layer indices looked up once in Awake; Awake sets both layers' weight to zero.
    /// </summary>
    internal int layer_R_hand;

    internal int layer_Hands;

    public bool tmp_init_human_traffic;

    public bool canUpBodyTr = true;

    internal Vector3 offet_view_pos;

    /// <summary>
    /// Game time of the last hit. mFixedUpdate clears it to zero once the animator's body-hit
    /// integer is back to zero or more than 2000 game-time units have passed; any value at or below
    /// epsilon counts as no active hit.
    /// </summary>
    internal float _TimeHited;

    /// <summary>
    /// Cached idle choice: -1 means not applied yet, 0 is the default idle and 1 is the female
    /// bare-hand idle.
    /// </summary>
    internal int lastFeMaleIdlType = -1;

    internal bool Move;

    public PlayerControl.WeaponeOffsetType weaponeOffsetType;

    /// <summary>
    /// Animator parameter hashes are computed once per type, so per-frame Set/Get calls avoid
    /// hashing strings.
    /// </summary>
    private static int anim_DeadKey_id = Animator.StringToHash("isDead");

    private static int _MoveY_ID = Animator.StringToHash("move_y");

    private static int _MoveX_ID = Animator.StringToHash("move_x");

    private static int id_now_move = Animator.StringToHash("now_move");

    private static int id_idl_Type = Animator.StringToHash("idl_Type");

    private static int id_move_speed = Animator.StringToHash("move_speed");

    internal static int flyDown_ID = Animator.StringToHash("FlyDown");

    internal static int id_only_forward = Animator.StringToHash("only_forward");

    internal static int Velocity = Animator.StringToHash("velocity");

    /// <summary>
    /// Game time when mFixedUpdate last forced a culling-mode refresh; the refresh repeats after
    /// every 1000 game-time units.
    /// </summary>
    private float _hook_LastTimeSwithAnimation;

    public PlayerShotsBones ShotBones;

    /// <summary>
    /// Game time when the animator update mode was last changed or cycled by CheckUpRootMotionType.
    /// </summary>
    private float needCheckAnimBug;

    /// <summary>
    /// Multiplier on the speed that UpdateAnimatorData derives from network position changes for
    /// remote characters.
    /// </summary>
    public float mul = 1f;

    internal bool upEveryFrameType = true;

    private float lastTimeChangeIdle;

    /// <summary>
    /// Smoothed forward speed fed to the animator for characters this machine has no authority
    /// over.
    /// </summary>
    public float net_moveSpeed;

    /// <summary>
    /// On a server, CheckAnimCulling forces AlwaysAnimate once in every 1000 game-time units and
    /// records the time here.
    /// </summary>
    private float lastTimeEnableAnimOnServer;

    /// <summary>
    /// Game time when this character was marked hostile to the local user; zero clears it.
    /// isAnamyForCurUser only honours values above 1 that are younger than 30000 game-time units.
    /// </summary>
    public float isMarkAsAnamyForCurUser;

    internal bool isMale
    {
        get
        {
            return this.saveLoad.curSex == PlayerSkins.Sex.Male;
        }
    }

    /// <summary>
    /// Returns null when there is no first user, otherwise that user's current character, which may
    /// itself be null.
    /// </summary>
    internal static PlayerControl curPlyaer
    {
        get
        {
            if (!InputControl.firstUser)
            {
                return null;
            }
            return InputControl.firstUser.currentPlayer;
        }
    }

    /// <summary>
    /// Uses activeSelf, so it is true even when a parent object is inactive; ResetAll uses
    /// activeInHierarchy instead before touching the animator.
    /// </summary>
    internal bool AnimatorActive
    {
        get
        {
            return this.animator.gameObject.activeSelf;
        }
    }

    public PlayerControl()
    {
    }

    /// <summary>
    /// Depth-first walk that adds the bone and then all of its descendants. Dictionary.Add throws
    /// on a repeated key, so two bones with the same name under the hips stop the map from being
    /// built.
    /// </summary>
    private void InitBonesNames(Transform bone)
    {
        this.bonesByName.Add(bone.name, bone);
        for (int i = 0; i < bone.childCount; i++)
        {
            this.InitBonesNames(bone.GetChild(i));
        }
    }

    /// <summary>
    /// Order matters here: layers are zeroed and IK solvers set before the helpers are initialised
    /// with this instance. The bare-hand weapon is then fetched or added and selected, so a weapon
    /// is selected from the start.
    /// </summary>
    internal override void Awake()
    {
        base.Awake();
        this.layer_R_hand = this.animator.GetLayerIndex("R_hand");
        this.layer_Hands = this.animator.GetLayerIndex("Hands");
        this.animator.SetLayerWeight(this.layer_R_hand, 0f);
        this.animator.SetLayerWeight(this.layer_Hands, 0f);
        this.player_ik.SetPlayerSolvers();
        this.physics.Init(this);
        this.ragdoll.Init(this);
        this.enterTo.Init(this);
        this.sound.Init(this);
        this.ragdoll.Hips.gameObject.AddComponent<MeshRenderer>();
        PlayerWeaponeHand hand = nHelp.GetOrAddComponent<PlayerWeaponeHand>(base.gameObject);
        // GetComponentInParent also searches this object. ResetAll calls EndJump on the result, so
        // a PlayerJump must exist here or above.
        this.player_Jump = base.GetComponentInParent<PlayerJump>();
        hand.SetInfo(Nuligine.me.weapones.hand);
        this.SetSelectWeapone(hand);
        nHelp.GetOrAddComponent<PlayerHead>(base.gameObject);
        // Creates an AI input for this character and tells its human-traffic behaviour to stand in
        // place.
        if (this.tmp_init_human_traffic)
        {
            InputControl.Create("Human_Trafic", InputControl.Type.Ai, this);
            this.input.ai.InitAiHumanTraffic();
            this.input.ai.GetAiHumanTraffic().SetJustStay(true);
        }
        // View.Vitality must be positive; a zero value only logs an error and does not stop
        // initialisation.
        if (this.view.Vitality < Mathf.Epsilon)
        {
            UnityEngine.Debug.LogError("Vitality mus be more than 0, for " + base.name, this);
        }
        this.animator.applyRootMotion = true;
    }

    /// <summary>
    /// The bone map is built lazily here because the animator's Hips bone transform is needed.
    /// base.OnEnable runs before SetEnable(true), so the base state is in place before the helpers
    /// are reset.
    /// </summary>
    protected override void OnEnable()
    {
        if (this.bonesByName == null)
        {
            this.bonesByName = new Dictionary<string, Transform>();
            float single = nTime.Ms;
            this.InitBonesNames(this.animator.GetBoneTransform(HumanBodyBones.Hips));
            single = nTime.Ms - single;
        }
        base.OnEnable();
        this.SetEnable(true);
    }

    /// <summary>
    /// After everything is switched off, collision detection and root motion go back to true and
    /// the armor is reset. An enable later re-evaluates root motion through CheckRootMotion.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        this.SetEnable(false);
        this.ragdoll.PlayerMoved2Cache();
        this.body.detectCollisions = true;
        this.animator.applyRootMotion = true;
        this.armor.OnDisableReset();
    }

    /// <summary>
    /// Switches all helper components, weapons, the rigidbody object, the animator and the hips
    /// object in one step. Enabling fully resets the ragdoll, while disabling only disables it. A
    /// disabled animator transform is parked at y = -5000. ResetAll runs in both directions, and
    /// root motion is re-evaluated only on enable.
    /// </summary>
    private void SetEnable(bool b)
    {
        this.player_ik.enabled = b;
        this.physics.enabled = b;
        this.enterTo.enabled = b;
        this.sound.enabled = b;
        if (b)
        {
            this.ragdoll.ForceReset();
        }
        else
        {
            this.ragdoll.enabled = false;
        }
        this.body.gameObject.SetActive(b);
        foreach (Weapone weapone in this.weapones)
        {
            weapone.enabled = b;
        }
        this.animator.enabled = b;
        if (this.ragdoll.Hips)
        {
            this.ragdoll.Hips.gameObject.SetActive(b);
        }
        if (!b)
        {
            this.animator.transform.position = new Vector3(0f, -5000f, 0f);
        }
        this.ResetAll();
        if (b)
        {
            this.CheckRootMotion();
        }
    }

    /// <summary>
    /// Root motion is off while seated in a parent, on for a user-controlled character, and
    /// otherwise on only when this machine is not an online client. The result is mirrored into
    /// anim2shaders for display.
    /// </summary>
    private void CheckRootMotion()
    {
        if (this.parent_control)
        {
            this.animator.applyRootMotion = false;
        }
        else if (this.isInputFromUser())
        {
            this.animator.applyRootMotion = true;
        }
        else
        {
            this.animator.applyRootMotion = !NetManager.isOnlineClient;
        }
        if (this.anim2shaders)
        {
            this.anim2shaders.applyRootMotion_DebugView = this.animator.applyRootMotion;
        }
    }

    public bool CanEnterToCar()
    {
        return this.enterTo.CanInterTo() != null;
    }

    /// <summary>
    /// The collider is a trigger while seated or ragdolled. The early return means
    /// BodyNotMoreTrigger fires only on a change from trigger to solid, not on every call.
    /// </summary>
    public void CheckBodyAsTrigger()
    {
        bool flag;
        flag = (this.parent_control || this.ragdoll.state == PlayerRagDoll.State.ragdolled ? true : false);
        if (this.body_collider.isTrigger == flag)
        {
            return;
        }
        this.body_collider.isTrigger = flag;
        if (!flag)
        {
            this.physics.BodyNotMoreTrigger();
        }
    }

    /// <summary>
    /// Picks 1 only for a non-male character holding the bare-hand weapon, which maps to idle type
    /// 7. Any other case gives 0 and idle type 0. When the animator is inactive a forced call still
    /// leaves the cache at -1, so the next call applies the idle.
    /// </summary>
    internal void CheckIdleTypeMaleOrFeMale(bool isForceUpdate = false)
    {
        if (isForceUpdate)
        {
            this.lastFeMaleIdlType = -1;
        }
        if (!this.AnimatorActive)
        {
            return;
        }
        // Example: female, bare hands gives 1 and idle 7; switching to a pistol gives 0, which
        // differs from the cache, so idle 0 is written.
        int num = (this.isMale || !this.selectWeapone || this.selectWeapone.type != Weapone.Type.Player_Hand ? 0 : 1);
        if (this.lastFeMaleIdlType != num || isForceUpdate)
        {
            this.lastFeMaleIdlType = num;
            this.SetIdleType((this.lastFeMaleIdlType == 1 ? 7 : 0));
        }
    }

    /// <summary>
    /// Writes only on change, so repeated calls do not touch the animator parameter.
    /// </summary>
    private void SetIdleType(int i)
    {
        if (this.animator.GetInteger(PlayerControl.id_idl_Type) != i)
        {
            this.animator.SetInteger(PlayerControl.id_idl_Type, i);
        }
    }

    protected override void SelectWeaponeChanget()
    {
        this.CheckIdleTypeMaleOrFeMale(false);
    }

    internal void CurDirByBodyRot()
    {
    }

    public override bool ParentAskCanIUseControl()
    {
        return this.InCar.carState == PlayerInCar.CarState.InCar;
    }

    /// <summary>
    /// Handles leaving a parent first and then entering a new one, so a seat-to-seat change runs
    /// both branches. base.SetParentControlV replaces parent_control, and the trigger, root motion,
    /// AI and door checks below read the new value, so they must run after it.
    /// </summary>
    protected internal override void SetParentControlV(Control.SetParentData data)
    {
        Control wasParentControl = this.parent_control;
        if (this.parent_control && !data.control)
        {
            // A car left in the dead-car layer is moved back to the normal car layer when this
            // character leaves it.
            if (this.parent_control is CarControl && this.parent_control.body.gameObject.layer == hPhysics.layerCarDead)
            {
                this.parent_control.body.gameObject.layer = hPhysics.carLayer;
            }
            nHelp.ResetForces(this.body);
            // Networked characters are teleported through smoothSync so the interpolation jumps to
            // the new pose; local ones are placed directly. The rotation arrives compressed.
            if (data.resetPosRot)
            {
                if (this.net_control)
                {
                    this.net_control.smoothSync.teleport(nTime.NetworkTimeCached, data.pos, NetCompress.Rotation.Decompress(data.rot), false);
                }
                else
                {
                    this.SetPosAndRot(data.pos, NetCompress.Rotation.Decompress(data.rot));
                }
            }
            this.UpBodyInfo();
            this.CurDirByBodyRot();
            this.InCar.carState = PlayerInCar.CarState.None;
            this.player_ik.SetSitData(null);
        }
        if (data.control)
        {
            this.enterTo.InitSitDataForControl(data);
            this.player_ik.SetSitData(this.enterTo.sit_data);
            // With an enter animation requested, the state is OutOfCar when enterTo uses an
            // outside seat. Otherwise it is CarStartEnter if the animator can play it, or straight
            // to InCar when the animator is inactive. Without an enter animation the character is
            // seated at once with no enter timestamp.
            if (data.needAnimEnter != 0)
            {
                this.InCar.carState = (this.enterTo.isUseOutOfCar() ? PlayerInCar.CarState.OutOfCar : (this.AnimatorActive ? PlayerInCar.CarState.CarStartEnter : PlayerInCar.CarState.InCar));
                this.enterTo.enter_to_control_time = nTime.Game;
            }
            else
            {
                this.InCar.carState = PlayerInCar.CarState.InCar;
                this.enterTo.enter_to_control_time = 0f;
            }
            this.enterTo.enter_to_control = null;
            this.physics.ForceReset();
            // Clears a held trigger so the weapon does not keep firing after the character is
            // seated.
            if (this.selectWeapone)
            {
                this.selectWeapone.firePressed = false;
            }
        }
        base.SetParentControlV(data);
        this.CheckBodyAsTrigger();
        this.CheckRootMotion();
        this.change_parent_time = nTime.GameThisFrame;
        if (this.input)
        {
            this.input.ai.CurrentChanged(wasParentControl);
        }
        // Doors are closed only on a real exit with the default exit type, and only when there is
        // no AI or the AI asks for it.
        if (wasParentControl && !this.parent_control && this.enterTo.exitType == PlayerEnterTo.CarExitType.Def)
        {
            if (!this.input || !this.input.ai || this.input.ai.isNeedCloseDoorAfterExitFromCar())
            {
                this.enterTo.closeDoorIfNeed(data, wasParentControl);
            }
        }
        this.InCar.UpSittingState();
        PlayerSaveLoad playerSaveLoad = base.GetComponent<PlayerSaveLoad>();
        if (playerSaveLoad)
        {
            playerSaveLoad.UpdateCountBonesPerVertex(true);
        }
        this.ragdoll.EnableIfPlayerDead();
        this.CheckCamInside(wasParentControl);
    }

    /// <summary>
    /// In first person, a user crossing a car boundary may move the camera into or out of a cabin,
    /// so the windows of both the old and the new car re-check the camera.
    /// </summary>
    private void CheckCamInside(Control wasParentControl)
    {
        if (this.isInputFromUser() && Cam.me && Cam.me.isFirstPerson)
        {
            CarControl car = wasParentControl as CarControl;
            if (car)
            {
                foreach (CarWindow window in car.windows)
                {
                    window.CheckCameraInside();
                }
            }
            car = this.parent_control as CarControl;
            if (car)
            {
                foreach (CarWindow window in car.windows)
                {
                    window.CheckCameraInside();
                }
            }
        }
    }

    /// <summary>
    /// Requires a parent control; without one it logs and leaves every state unchanged. Otherwise
    /// it clears the seat IK, tells the parent an exit started and stamps the exit time.
    /// </summary>
    internal void SetStateStartCarExit()
    {
        if (!this.parent_control)
        {
            UnityEngine.Debug.LogError("SetStateStartCarExit, but parent_control == null, player name " + base.name);
            return;
        }
        this.InCar.carState = PlayerInCar.CarState.StartCarExit;
        this.player_ik.SetSitData(null);
        this.parent_control.ChildStartExist(this);
        this.enterTo.start_exit_from_control_time = nTime.GameThisFrame;
    }

    protected internal override void SetInputState(InputControl set)
    {
        base.SetInputState(set);
        if (this.isInputFromUser())
        {
            PlayerControl.curPlayerPrefabName = base.name;
        }
        this.CheckRootMotion();
    }

    /// <summary>
    /// A solid body drives the view transform. A trigger body that is seated lets enterTo place the
    /// view. When networked, the rigidbody is placed one unit below the hips along the parent's up
    /// axis and takes the parent's rotation and camera distance.
    /// </summary>
    internal override void SetViewPosOnBody()
    {
        if (!this.body_collider.isTrigger)
        {
            this.tr_view.SetPositionAndRotation(this.body_pos, this.body_rot);
        }
        else if (this.parent_control)
        {
            this.enterTo.UpdateViewPos(this.distToCam);
            if (this.net_control)
            {
                Quaternion parentRot = this.parent_control.body_rot;
                this.body_pos = this.ragdoll.Hips.position - parentRot * new Vector3(0f, 1f, 0f);
                this.distToCam = this.parent_control.distToCam;
                this.body.position = this.body_pos;
                this.body.rotation = parentRot;
            }
        }
        this.CheckAnimCulling();
    }

    /// <summary>
    /// The view object is hidden only in the Far_Unvisible band. When coming back from it, an
    /// unfinished car entry is snapped to InCar, car and seat states are pushed to the state
    /// machine, the dead flag is restored, and one 0.1-second animator update poses the model at
    /// once.
    /// </summary>
    protected override void Dist2CamWasChanget(Control.DistType2Cam wasTypeBeforeChange)
    {
        this.tr_view.gameObject.SetActive(this.Dist2CamType != Control.DistType2Cam.Far_Unvisible);
        if (wasTypeBeforeChange == Control.DistType2Cam.Far_Unvisible)
        {
            if (this.InCar.carState == PlayerInCar.CarState.CarStartEnter)
            {
                this.InCar.carState = PlayerInCar.CarState.InCar;
            }
            this.InCar.SetCarState2SateMachine(false);
            this.InCar.UpSittingState();
            if (this.selectWeapone)
            {
                this.selectWeapone.PlayerChangeView(this.tr_view.gameObject.activeSelf);
            }
            this.animator.SetFloat(PlayerControl.anim_DeadKey_id, (this.isDead ? 1f : 0f));
            this.animator.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
            this.animator.Update(0.1f);
        }
    }

    internal override void EventAllMeshesLoaded()
    {
        this.animator.cullingMode = AnimatorCullingMode.CullCompletely;
        this.animator.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
    }

    /// <summary>
    /// Seated characters disable their own rigidbody and act only when the parent calls them. A
    /// far, invisible one on a client just copies the parent's pose. Free characters simulate the
    /// body when not an online client, when near the camera, or when the collider is a trigger.
    /// Raycasts and body info run only while the body is awake.
    /// </summary>
    internal override void mFixedUpdate(bool calledFromParent)
    {
        this.CheckBodySleep();
        nTime.Watch watch = nTime.Cur;
        // Once in each 1000 game-time units the animator is dropped to CullCompletely, and
        // CheckAnimCulling then selects the real mode again.
        if (nTime.GameThisFrame - this._hook_LastTimeSwithAnimation > 1000f)
        {
            this._hook_LastTimeSwithAnimation = nTime.GameThisFrame;
            this.animator.cullingMode = AnimatorCullingMode.CullCompletely;
            this.CheckAnimCulling();
        }
        if (this.InCar.animExitEnd_NeedCallComplete && this.parent_control)
        {
            this.InCar.ExitComplete();
        }
        bool bodyEnabled = false;
        if (this.parent_control)
        {
            this.SetBodyEnable(false);
            if (!calledFromParent)
            {
                return;
            }
            if (this.Dist2CamType == Control.DistType2Cam.Far_Unvisible && NetManager.lastWasOnlineClient)
            {
                this.body_rot = this.parent_control.body_rot;
                this.body_pos = this.parent_control.body_pos;
                return;
            }
        }
        else
        {
            bodyEnabled = !NetManager.lastWasOnlineClient || this.Dist2CamType == Control.DistType2Cam.Near || this.body_collider.isTrigger;
            this.SetBodyEnable(bodyEnabled);
            if (bodyEnabled && !this.isBodySleep)
            {
                this.physics.DoRaycast(this.distToCam);
                this.UpBodyInfo();
            }
            this.enterTo.UpEnterTo();
        }
        // A trigger body is not simulated: forces are cleared and the rigidbody pose is written
        // each step, from the hips when seated or from the view transform otherwise.
        if (this.body_collider.isTrigger)
        {
            nHelp.ResetForces(this.body);
            if (this.parent_control)
            {
                this.body_rot = this.parent_control.body_rot;
                this.body_pos = this.ragdoll.Hips.position - this.GetOffsetForBodyWhenHaveParent(this.body_rot);
                this.distToCam = this.parent_control.distToCam;
            }
            else
            {
                this.body_pos = this.tr_view.position;
                this.distToCam = hCamera.GetMinDist(ref this.body_pos);
            }
            this.body.position = this.body_pos;
            this.body.rotation = this.body_rot;
        }
        Statistics.up_player_pre_thread += watch.Ms;
        // Physics and weapon fixed updates run only when the body was enabled above, which is
        // never the case while seated.
        if (bodyEnabled)
        {
            this.CheckUpRootMotionType();
            this.physics.UpdatePhyscis();
            if (this.selectWeapone)
            {
                this.selectWeapone.mFixedUpdate();
            }
        }
        this.UpdateAnimatorData();
        this.ragdoll.FixedUpdatePreCam(this.parent_control);
        if (this._TimeHited > Mathf.Epsilon)
        {
            if (this.animator.GetInteger(PlayerWeaponeHand.Body_Hit_id) == 0 || nTime.GameThisFrame - this._TimeHited > 2000f)
            {
                this._TimeHited = 0f;
            }
        }
    }

    /// <summary>
    /// AnimatePhysics is used only with root motion on and either user control or a camera distance
    /// under 15 units on a machine that is not an online client; otherwise the mode is Normal.
    /// </summary>
    private void CheckUpRootMotionType()
    {
        AnimatorUpdateMode mode = AnimatorUpdateMode.Normal;
        bool isNear = this.distToCam < 15f && !NetManager.lastWasOnlineClient;
        if (this.animator.applyRootMotion)
        {
            if (isNear || this.isInputFromUser())
            {
                mode = AnimatorUpdateMode.AnimatePhysics;
            }
        }
        // While in AnimatePhysics, once in every 5000 game-time units the mode is cycled through
        // Normal and back; an actual mode change also restarts that timer.
        if (mode == AnimatorUpdateMode.AnimatePhysics && nTime.GameThisFrame - this.needCheckAnimBug > 5000f)
        {
            this.needCheckAnimBug = nTime.GameThisFrame;
            this.animator.updateMode = AnimatorUpdateMode.Normal;
            this.animator.updateMode = AnimatorUpdateMode.AnimatePhysics;
        }
        if (this.animator.updateMode != mode)
        {
            this.animator.updateMode = mode;
            this.needCheckAnimBug = nTime.GameThisFrame;
        }
    }

    internal override bool GetCanKill()
    {
        return true;
    }

    /// <summary>
    /// A fainted ragdoll wakes only when a move or jump button is pressed more than 1000 game-time
    /// units after it ragdolled. Jump always attempts a jump, even when fainted.
    /// </summary>
    public override void EventButStart(InputBut.But but, InputControl state)
    {
        base.EventButStart(but, state);
        if (this.ragdoll.is_faint && nTime.GameThisFrame - this.ragdoll.time_when_ragdolled > 1000f)
        {
            if (but == InputBut.But.Human_Left || but == InputBut.But.Human_Right || but == InputBut.But.Human_Up || but == InputBut.But.Human_Down || but == InputBut.But.Human_Jump)
            {
                this.ragdoll.is_faint = false;
            }
        }
        if (but == InputBut.But.Human_Jump)
        {
            this.player_Jump.TryDoJump();
        }
    }

    /// <summary>
    /// Returns the rotation's up vector at length 1 when that up axis has a dot product of at least
    /// 0.2 with world up, which is tilted less than about 78 degrees, and zero otherwise. Example:
    /// an upright car puts the body one unit below the hips, and a car on its side puts it at the
    /// hips.
    /// </summary>
    private Vector3 GetOffsetForBodyWhenHaveParent(Quaternion useBodyRot)
    {
        return useBodyRot * new Vector3(0f, ((double)Vector3.Dot(Consts.vec3_up, useBodyRot * Consts.vec3_up) >= 0.2 ? 1f : 0f), 0f);
    }

    /// <summary>
    /// Networked characters on a non-server machine are skipped. Otherwise the fall is fatal, with
    /// live set to zero, only for user-controlled characters or on the server.
    /// </summary>
    internal override void ContolFallDown()
    {
        if (this.net_control && !NetManager.isServer)
        {
            return;
        }
        if (this.isInputFromUser() || NetManager.isServer)
        {
            this.SetLive(0f, false, default(WhoKill));
        }
    }

    /// <summary>
    /// While the ragdoll is in use only default weapons may be selected; a null weapon is always
    /// allowed.
    /// </summary>
    internal override bool canSelectWeapone(Weapone set)
    {
        if (set && this.ragdoll.isUsed() && !set.isDefWeapone())
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// An AI racer sitting in a parent takes no damage and reports false; everyone else goes
    /// through the base rule.
    /// </summary>
    internal override bool MinusLive(Vector3 position, float val, WhoKill who)
    {
        if (this.input && this.input.ai.isAiRacing() && this.parent_control)
        {
            return false;
        }
        return base.MinusLive(position, val, who);
    }

    /// <summary>
    /// Impact strength 1100 is the threshold for both ragdolling and crash damage. Shots and hand
    /// hits never ragdoll and use humanDamage instead. Other impacts above 1100 add dir * strength
    /// * 0.001 to the ragdoll velocity before ragdolling, when the ragdoll allows it.
    /// </summary>
    internal override void ImpactCallBack(ref ImpactHandler.Data data)
    {
        float single = data.impVal;
        data.isNeedDefParticles = false;
        bool type = data.type == ImpactHandler.Type.Shot;
        if (this.ragdoll.isCanEnterRagdoll)
        {
            data.needBodyImpulce = false;
            if (!type && (double)single > 1100 && data.type != ImpactHandler.Type.HandHit)
            {
                this.ragdoll.velocity_when_ragdolled = this.ragdoll.velocity_when_ragdolled + (data.dir * single * 0.001f);
                this.ragdoll.Ragdoled();
            }
        }
        PlayerSoundCollision.NewImpact(single * 0.2f, ref data, this);
        if (type || data.type == ImpactHandler.Type.HandHit)
        {
            this.MinusLive(data.pos, data.humanDamage, data.who);
            return;
        }
        // Crash damage is clamp01((strength - 900) / 800) * 100. Example: 1100 gives 25, 1300
        // gives 50, and 1700 or more gives the full 100.
        if ((double)single > 1100)
        {
            this.MinusLive(data.pos, Mathf.Clamp01(((float)single - 900f) / 800f) * 100f, data.who);
        }
    }

    /// <summary>
    /// Checks run in priority order: car entry or exit and ragdoll always animate, then the
    /// server's firing bare hand and its periodic refresh, then a user in first person. Everything
    /// else culls transform updates when off screen.
    /// </summary>
    private void CheckAnimCulling()
    {
        if (this.InCar.carState == PlayerInCar.CarState.CarStartEnter || this.InCar.carState == PlayerInCar.CarState.StartCarExit || this.ragdoll.isUsed())
        {
            this.animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            return;
        }
        if (NetManager.lastWasServer)
        {
            if (this.selectWeapone && this.selectWeapone.firePressed && this.selectWeapone is PlayerWeaponeHand)
            {
                this.animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
                return;
            }
            if (nTime.GameThisFrame - this.lastTimeEnableAnimOnServer > 1000f)
            {
                this.lastTimeEnableAnimOnServer = nTime.GameThisFrame;
                this.animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
                return;
            }
        }
        if (this.isInputFromUser() && Cam.me.isFirstPerson)
        {
            this.animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            return;
        }
        this.animator.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
    }

    /// <summary>
    /// AI and sound are told of every change. The animator dead flag and the ragdoll are updated
    /// only when the dead state flips or on the initial value. Hit-direction, icon and enemy-mark
    /// bookkeeping runs only for characters without network control.
    /// </summary>
    protected override void LiveChanget(float wasLive, bool now_dead, bool was_dead, bool isInitLive, WhoKill who)
    {
        if (this.input && this.input.ai)
        {
            this.input.ai.LiveChanged(now_dead, who);
        }
        this.sound.LiveChanget(wasLive, now_dead, was_dead, isInitLive);
        if (now_dead != was_dead || isInitLive)
        {
            if (this.AnimatorActive)
            {
                this.animator.SetFloat(PlayerControl.anim_DeadKey_id, (now_dead ? 1f : 0f));
            }
            this.ragdoll.EnableIfPlayerDead();
        }
        // Blood is shown on every change after the initial one for a user-controlled character.
        if (!isInitLive && this.isInputFromUser())
        {
            GameUI.me.ShowBlood();
        }
        if (!this.net_control)
        {
            if (this.isInputFromUser())
            {
                Vector3 hitPos;
                // A hit marker needs an attacker other than this input, a real loss of live and a
                // known attacker position; the marker's size is the amount lost.
                if (who.input != this.input && wasLive > this.live && who.TryGetPos(out hitPos))
                {
                    UI_PlayerHitDirection.AddHit(hitPos, wasLive - this.live);
                }
                if (who.control && who.control != this && who.control is PlayerControl)
                {
                    (who.control as PlayerControl).isMarkAsAnamyForCurUser = nTime.GameThisFrame;
                }
            }
            else if (who.input == InputControl.firstUser)
            {
                if (now_dead)
                {
                    UI_EventIcon_Dead.Create(this.anims.head.position);
                }
                else if (wasLive > this.live)
                {
                    UI_EventIcon_LiveChanget.Create(this.body_pos + new Vector3(0f, 1f, 0f), wasLive - this.live);
                }
                this.isMarkAsAnamyForCurUser = (now_dead ? 0f : nTime.GameThisFrame);
            }
        }
        if (now_dead && !isInitLive)
        {
            PlayerGlobalData.ShowPlayerDead_MiniMapIcon(this.body_pos);
        }
    }

    internal override void InitCameras(Cam gameCam)
    {
    }

    /// <summary>
    /// Dead characters are never hostile. A fresh local mark wins; otherwise network control
    /// decides, and without it the answer is false.
    /// </summary>
    public bool isAnamyForCurUser()
    {
        if (this.isDead)
        {
            return false;
        }
        if ((double)this.isMarkAsAnamyForCurUser > 1 && nTime.GameThisFrame - this.isMarkAsAnamyForCurUser < 30000f)
        {
            return true;
        }
        return (!this.net_control ? false : this.net_control.isAnamyForCurUser());
    }

    /// <summary>
    /// Movement needs ground contact within the last 300 game-time units, a ragdoll that allows
    /// moving, no parent and carState None.
    /// </summary>
    internal bool isCanMove()
    {
        if (nTime.GameThisFrame - this.physics.time_collision_ground >= 300f || !this.ragdoll.canPlayerMove || this.parent_control != null)
        {
            return false;
        }
        return this.InCar.carState == PlayerInCar.CarState.None;
    }

    internal override bool isCanWeaponDoFire()
    {
        if (this.isDead || this.ragdoll.isUsed() || this.parent_control)
        {
            return false;
        }
        return this.InCar.carState == PlayerInCar.CarState.None;
    }

    /// <summary>
    /// Only a seat with a steering wheel lets this character handle its parent.
    /// </summary>
    internal override bool isPossibleToHandleParent()
    {
        if (!this.enterTo.sit_data)
        {
            return false;
        }
        return this.enterTo.sit_data.steering_wheel;
    }

    internal override bool isUseThisSit(Sitdown sit)
    {
        return this.enterTo.sit_data == sit;
    }

    /// <summary>
    /// An owned weapon of the type is reused. The bare hand is returned untouched, and others get
    /// bulletsCount added or, for -1, a full refill. Only the -1 refill on a non-networked
    /// character selects it, and then only when selectIfMinusOne is true. Example: owning 60 rounds
    /// and taking 30 leaves 90 and keeps the current selection.
    /// </summary>
    internal override Weapone TakeGun(Weapone.Type type, int bulletsCount = -1, bool selectIfMinusOne = true)
    {
        foreach (Weapone weapone in this.weapones)
        {
            if (weapone.type != type)
            {
                continue;
            }
            if (type == Weapone.Type.Player_Hand)
            {
                return weapone;
            }
            if (bulletsCount != -1)
            {
                Weapone weapone1 = weapone;
                weapone1.totalBulletsCount = weapone1.totalBulletsCount + bulletsCount;
            }
            else
            {
                weapone.FillFull();
            }
            if ((bulletsCount == -1 && !this.net_control ? true : false) && selectIfMinusOne)
            {
                this.SetSelectWeapone(weapone);
            }
            if (this.isInputFromUser())
            {
                PlayerWeaponesOwn.me.Save();
            }
            return weapone;
        }
        // Otherwise a component is fetched or added for the matching configured type. An unmatched
        // type logs an error and null is returned.
        Weapone orAddComponent = null;
        if (type == Nuligine.me.weapones.ak47.type)
        {
            orAddComponent = nHelp.GetOrAddComponent<PlayerWeaponeAk47>(base.gameObject).SetInfo(Nuligine.me.weapones.ak47);
        }
        else if (type == Nuligine.me.weapones.uzi.type)
        {
            orAddComponent = nHelp.GetOrAddComponent<PlayerWeaponeUzi>(base.gameObject).SetInfo(Nuligine.me.weapones.uzi);
        }
        else if (type == Nuligine.me.weapones.gun.type)
        {
            orAddComponent = nHelp.GetOrAddComponent<PlayerWeaponePistol>(base.gameObject).SetInfo(Nuligine.me.weapones.gun);
        }
        else if (type == Nuligine.me.weapones.bomb.type)
        {
            orAddComponent = nHelp.GetOrAddComponent<PlayerWeaponeBomb>(base.gameObject).SetInfo(Nuligine.me.weapones.bomb);
        }
        else if (type == Nuligine.me.weapones.m4a1.type)
        {
            orAddComponent = nHelp.GetOrAddComponent<PlayerWeaponeM4A1>(base.gameObject).SetInfo(Nuligine.me.weapones.m4a1);
        }
        else if (type == Nuligine.me.weapones.mp5.type)
        {
            orAddComponent = nHelp.GetOrAddComponent<PlayerWeaponeMP5>(base.gameObject).SetInfo(Nuligine.me.weapones.mp5);
        }
        else if (type == Nuligine.me.weapones.deagle.type)
        {
            orAddComponent = nHelp.GetOrAddComponent<PlayerWeaponeDeagle>(base.gameObject).SetInfo(Nuligine.me.weapones.deagle);
        }
        else if (type == Nuligine.me.weapones.famas.type)
        {
            orAddComponent = nHelp.GetOrAddComponent<PlayerWeaponeFamas>(base.gameObject).SetInfo(Nuligine.me.weapones.famas);
        }
        else if (type == Nuligine.me.weapones.bison.type)
        {
            orAddComponent = nHelp.GetOrAddComponent<PlayerWeaponeBison>(base.gameObject).SetInfo(Nuligine.me.weapones.bison);
        }
        else if (type == Nuligine.me.weapones.usp.type)
        {
            orAddComponent = nHelp.GetOrAddComponent<PlayerWeaponeUsp>(base.gameObject).SetInfo(Nuligine.me.weapones.usp);
        }
        if (!orAddComponent)
        {
            UnityEngine.Debug.LogError(string.Concat("fail to TakeGun for type: ", type));
        }
        else
        {
            orAddComponent.type = type;
            if (bulletsCount != -1)
            {
                orAddComponent.totalBulletsCount = bulletsCount;
            }
            else
            {
                orAddComponent.FillFull();
            }
        }
        // New weapons are saved and may be selected only for a user-controlled character. Any new
        // weapon left unselected is disabled so it does not act.
        if (this.isInputFromUser())
        {
            PlayerWeaponesOwn.me.Save();
            if ((bulletsCount == -1 && !this.net_control ? true : false) && selectIfMinusOne)
            {
                this.SetSelectWeapone(orAddComponent);
            }
        }
        if (this.selectWeapone != orAddComponent && orAddComponent)
        {
            orAddComponent.enabled = false;
        }
        return orAddComponent;
    }

    internal override void ExitFromParent()
    {
        this.InCar.ExitFromParent(false);
    }

    /// <summary>
    /// Called from SetEnable in both directions. The car state is re-derived from whether a parent
    /// exists, the hostile mark is cleared and the idle choice is forced to refresh.
    /// </summary>
    public void ResetAll()
    {
        this.player_Jump.EndJump();
        if (!this.ragdoll.isNotUsed())
        {
            this.ragdoll.ForceReset();
        }
        this.ragdoll.ResetAnimVariables();
        if (this.animator.gameObject.activeInHierarchy)
        {
            this.animator.SetInteger(PlayerControl.flyDown_ID, 0);
        }
        this.physics.ForceReset();
        this.InCar.carState = (this.parent_control ? PlayerInCar.CarState.InCar : PlayerInCar.CarState.None);
        this.isMarkAsAnamyForCurUser = 0f;
        this.CheckIdleTypeMaleOrFeMale(true);
    }

    /// <summary>
    /// Sleep needs angular motion and horizontal speed at or below 0.003 and vertical speed at or
    /// below 1. The check time is then recorded, and ControlHelp.isNearAllSleep makes the final
    /// decision with a 0.5 value.
    /// </summary>
    internal override bool TryBodyMoveToSleep(List<Rigidbody> alreadyChecked)
    {
        float single = 0.003f;
        if (this.angM > single || Math.Abs((double)this.body_linearW.y) > 1 || Math.Abs((double)this.body_linearW.x) > (double)single || Math.Abs((double)this.body_linearW.z) > (double)single)
        {
            return false;
        }
        this.timeCheckBodySleep = nTime.GameThisFrame;
        return ControlHelp.isNearAllSleep(this, 0.5f, alreadyChecked);
    }

    /// <summary>
    /// Skipped while far and invisible. With authority or no network, physics values drive the
    /// animator, with x negated, and root motion is on. Remote characters get root motion off and
    /// only a forward speed. Example: 0.05 units moved in the last sync update, times 60 and mul 1,
    /// gives a target of 3 for FloatStep.
    /// </summary>
    private void UpdateAnimatorData()
    {
        if (this.Dist2CamType == Control.DistType2Cam.Far_Unvisible)
        {
            return;
        }
        if (!this.net_control || this.net_control.hasAuthority)
        {
            this.animator.SetFloat(PlayerControl.id_move_speed, this.physics.move_speed);
            this.animator.SetFloat(PlayerControl._MoveY_ID, this.physics.animator_move_val.y);
            this.animator.SetFloat(PlayerControl._MoveX_ID, -this.physics.animator_move_val.x);
            this.animator.SetBool(PlayerControl.id_now_move, this.physics.animator_move_val.magnitude > 0.1f);
            this.animator.applyRootMotion = true;
            return;
        }
        this.animator.applyRootMotion = false;
        Vector2 vector2 = nHelp.xz(this.net_control.smoothSync.ChagePositionValueInLastUpdate);
        this.net_moveSpeed = nuBase.FloatStep(this.net_moveSpeed, vector2.magnitude * 60f * this.mul, 0.3f, 0.2f);
        this.animator.SetFloat(PlayerControl.id_move_speed, 1);
        this.animator.SetFloat(PlayerControl._MoveY_ID, this.net_moveSpeed);
        this.animator.SetFloat(PlayerControl._MoveX_ID, 0);
        this.animator.SetBool(PlayerControl.id_now_move, this.net_moveSpeed > 0.1f);
        this.animator.SetFloat(PlayerControl.id_only_forward, 1);
    }

    /// <summary>
    /// Acts only for user input. A ragdolled or exiting character frames the camera one unit below
    /// the hips plus OffsetManager.globalAdd, using the view rotation. A seated one frames and
    /// controls the camera through the parent. In third person the camera direction is fed back as
    /// this character's direction.
    /// </summary>
    internal void UpUserCamera(bool isReset = false)
    {
        if (this.input != null && this.input.isUser())
        {
            Vector3 vector3 = this.body_pos;
            Quaternion quaternion = this.body_rot;
            if (this.ragdoll.isUsed() || this.InCar.carState == PlayerInCar.CarState.StartCarExit)
            {
                vector3 = this.ragdoll.Hips.position - new Vector3(0f, 1f, 0f) + OffsetManager.globalAdd;
                quaternion = this.tr_view.rotation;
            }
            else if (this.parent_control)
            {
                vector3 = this.parent_control.body_pos;
                quaternion = this.parent_control.body_rot;
            }
            Cam.me.ApplyCam((this.parent_control ? this.parent_control : this), this.input.buts, vector3, quaternion, isReset);
            if (!Cam.me.isFirstPerson)
            {
                this.SetCamDir(Cam.me.GetCamDir());
            }
        }
    }

    /// <summary>
    /// Per-prefab appearance and stats; Awake requires Vitality to be greater than zero.
    /// </summary>
    [Serializable]
    public struct View
    {
        public bool isMan;

        public bool Naked;

        public bool Suit;

        public bool Worker;

        public bool Prostitutka;

        public float Vitality;

        public int priceInShop;

        public string nikName;
    }

    public enum WeaponeOffsetType
    {
        def = 0,
        old_skelet = 1,
        newSkelet = 2
    }
}
