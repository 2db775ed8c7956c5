/*
 * Drives a player from standing near a vehicle into one of its seats, and back out again.
 * InitSitDataForControl (or SetSitTo) picks the target Control and seat, works out the door-side
 * entry point and sets need_move2point. UpEnterTo then runs each frame: UpMove2Point steers the
 * player along a NavMesh path to that point, and isFreeAndCanEnter opens the door or ejects the
 * occupant. The finished SetParentData goes to the server or to SetParentControlV, and
 * ResetInterTo clears the approach state. UpPosRot blends the view transform between the outside
 * entry offset and the seat while entering, sitting and exiting, and exitType is mirrored into the
 * animator's car_exit_type float whenever it changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

public class PlayerEnterTo : MonoBehaviour
{
    private const bool isDebugLog = false;
    private PlayerControl player;
    private PlayerRagDoll ragdoll;
    internal Vector3 enter_pos_in_vehice;
    internal Control enter_to_control;
    internal float enter_to_control_time;
    internal float start_exit_from_control_time;
    internal float time_to_blend_pos;
    internal float start_time;
    internal nNode.mTr tr_when_entered;
    internal Transform tr_view;
    private bool hook_is_traktor;
    internal Sitdown sit_data;
    internal Sitdown need_2_sit;
    private bool need_move2point;
    private Sitdown.SitID sitID;
    private bool needExitAfterSwithSit;
    private Sitdown.SitID needPeresadkaAfterSitID;
    /// <summary>
    /// Hashed once so animator calls avoid a string lookup each time.
    /// </summary>
    internal static int car_exit_type_ID = Animator.StringToHash("car_exit_type");
    /// <summary>
    /// Substring matched against the target control's name; a match widens the arrival radius in
    /// UpMove2Point from 0.5 to 0.8.
    /// </summary>
    private static string traktor_hook = "Traktor";
    /// <summary>
    /// Time and result of the last ground raycast in CaclGroundY, reused for 500 units of
    /// nTime.GameThisFrame.
    /// </summary>
    private float calcGroundYTime;
    private float calcGroundYVal;
    /// <summary>
    /// Offset from the door entry point to the seat, recorded each frame while the player is still
    /// unparented and faded out by Enter2CarAlpha after parenting.
    /// </summary>
    private Vector3 diffWhenSitPos;
    /// <summary>
    /// Last move speed pushed to input while walking to the door; ResetUpValue only acts when it is
    /// nonzero.
    /// </summary>
    private float _lastSetUpValue;
    private NavMeshPath _path;
    private List<Vector3> _corners;
    /// <summary>
    /// Separate GameObject holding a NavMeshAgent used only to calculate paths; created lazily in
    /// UpdatePath unless SetUpAgent supplies one.
    /// </summary>
    private GameObject _navMeshAgent;
    internal float moveSpeedToDoor = 13f;
    /// <summary>
    /// When set, an entry whose exitType is still Def is abandoned instead of parenting.
    /// </summary>
    public bool stopEnterCar_WhenWeDropOut_WhoSitHere = false;
    internal CarExitType _exitType;
    internal CarExitType exitType
    {
        get
        {
            return this._exitType;
        }
        // Equal values return early, so nothing is logged and the animator is not touched; any
        // real change is logged in networked Info mode and pushed to the animator.
        set
        {
            if (value == this._exitType)
                return;
            if (NetManager.isLogType(NetManager.mLogType.Info) && !NetManager.isSingleMode)
                Debug.Log((object)(this.player.name + " SetExitType: " + value + "    ---  was " + this._exitType), (UnityEngine.Object)this.gameObject);
            this._exitType = value;
            this.UpExitTypeAnimatorID();
        }
    }

    /// <summary>
    /// Skipped while the animator's object is inactive, so the float can be stale until the next
    /// change or ResetInterTo, which calls this directly.
    /// </summary>
    private void UpExitTypeAnimatorID()
    {
        if (!this.player.animator.gameObject.activeInHierarchy)
            return;
        this.player.animator.SetFloat(PlayerEnterTo.car_exit_type_ID, (float)this._exitType);
    }

    /// <summary>
    /// Must run before anything else here, since every other method dereferences player, tr_view or
    /// ragdoll.
    /// </summary>
    internal void Init(PlayerControl setPlayer)
    {
        this.player = setPlayer;
        this.tr_view = this.player.tr_view;
        this.ragdoll = this.player.ragdoll;
        this.tr_when_entered.Reset();
    }

    /// <summary>
    /// Clears the seat blend offset and any pending entry so the next enable starts from nothing.
    /// </summary>
    private void OnDisable()
    {
        this.diffWhenSitPos = Vector3.zero;
        this.ResetInterTo(PlayerEnterTo.CarExitType.Def);
    }

    public void SetUpAgent(GameObject agent)
    {
        this._navMeshAgent = agent;
    }

    public void UpEnterTo()
    {
        // Nothing happens without a target, or while the car state is already CarStartEnter.
        if (!this.enter_to_control || this.player.InCar.carState == PlayerInCar.CarState.CarStartEnter)
            return;
        if (this.isNeedIgnore())
        {
            this.ResetInterTo(PlayerEnterTo.CarExitType.Def);
        }
        else
        {
            // Continues only once UpMove2Point reports arrival, the door IK is idle and the target
            // is still set, since UpMove2Point can clear it for a locked car.
            if (!this.UpMove2Point() || this.player.player_ik.door_ik.GetCurState() != PlayerDoorIK.State.Unused || !this.enter_to_control)
                return;
            if (this.stopEnterCar_WhenWeDropOut_WhoSitHere)
            {
                if (this.exitType == PlayerEnterTo.CarExitType.Def)
                {
                    this.ResetInterTo(PlayerEnterTo.CarExitType.Def);
                    return;
                }
            }
            this.player.InCar.stopEnterCar_WhenWeDropOutComplite = this.stopEnterCar_WhenWeDropOut_WhoSitHere;
            // Built before ResetInterTo, which nulls enter_to_control and resets sitID;
            // needAnimEnter becomes -1 for a right-side seat and 1 otherwise.
            Control.SetParentData setParentData = Control.SetParentData.Def(this.enter_to_control, this.sitID, this._exitType);
            setParentData.needAnimEnter = this.MinusOneIfRightSit();
            // ResetInterTo also clears the pending seat switch, so it is saved and restored here
            // for NowInCar to apply after parenting.
            Sitdown.SitID peresadkaAfterSitID = this.needPeresadkaAfterSitID;
            this.ResetInterTo(this.exitType);
            this.needPeresadkaAfterSitID = peresadkaAfterSitID;
            // Networked players ask the server to parent them; others are parented directly.
            if (this.player.net_control)
                this.player.net_control.Send2Server_TrySetParent(setParentData);
            else
                this.player.SetParentControlV(setParentData);
            WeaponeSelectItem.canUseCanDelivery = false;
        }
    }

    /// <summary>
    /// For the first 500 units after start_time the approach can't be cancelled. After that a
    /// user-driven player cancels it by being ragdolled or by input reaching 0.6. Vertical input is
    /// clamped by Min so only pulling back counts: horizontal 0.2 with vertical -0.7 gives max(0.2,
    /// 0.7) = 0.7 and cancels, while vertical +0.9 counts as 0.
    /// </summary>
    private bool isNeedIgnore()
    {
        if ((double)nTime.GameThisFrame - (double)this.start_time < 500.0)
            return false;
        if (this.player.isInputFromUser())
        {
            if (this.ragdoll.isRagdolled)
                return true;
            if ((double)Mathf.Max(Mathf.Abs(this.player.input.buts.GetHorizontal()), Mathf.Abs(Mathf.Min(this.player.input.buts.GetVertical(), 0.0f))) >= 0.6)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Returns true only when the player stands at the entry point and the seat is usable, or when
    /// the walk already finished and only the pose is being blended.
    /// </summary>
    private bool UpMove2Point()
    {
        if (!this.need_move2point)
        {
            // After arrival the pose keeps converging with a fixed alpha of 0.1 each frame.
            this.UpPosRot((Control)this.enter_to_control, 0.1f);
            return true;
        }
        // World entry point: car position plus car rotation times the local entry offset; distance
        // is measured on the horizontal plane only.
        Vector3 vector3_1 = this.enter_to_control.body_pos + this.enter_to_control.body_rot * this.enter_pos_in_vehice;
        float magnitude = (nHelp.xz(this.player.body_pos) - nHelp.xz(vector3_1)).magnitude;
        if (magnitude < (this.hook_is_traktor ? 0.8f : 0.5f))
        {
            if (this.enter_to_control && this.enter_to_control.isLocked)
            {
                this.ResetInterTo(PlayerEnterTo.CarExitType.Def);
                CarLockedUI.Show();
                return false;
            }
            this.ResetUpValue();
            this.UpPosRot((Control)this.enter_to_control, 0.1f);
            // An occupied seat or closed door keeps need_move2point set and returns false, so the
            // door opening or ejection is retried on later frames.
            if (this.isFreeAndCanEnter())
            {
                this.need_move2point = false;
                // Arrival time and view transform are recorded as the start of the seat blend.
                this.time_to_blend_pos = nTime.GameThisFrame;
                this.tr_when_entered = nHelp.GetGlobalTr(this.tr_view);
                return true;
            }
        }
        else
        {
            // While far away the path is recalculated every frame.
            this.UpdatePath((Control)this.enter_to_control, vector3_1);
            if (this._corners != null && ((IEnumerable<Vector3>)this._corners).Any<Vector3>())
            {
                // Picks the corner nearest the player on the horizontal plane; First matches the
                // exact minimum found just above.
                float minDistance = ((IEnumerable<Vector3>)this._corners).Min<Vector3>((Func<Vector3, float>)(x => Vector3.Distance((Vector3)nHelp.xz(x), (Vector3)nHelp.xz(this.player.body_pos))));
                Vector3 vector3_2 = ((IEnumerable<Vector3>)this._corners).First<Vector3>((Func<Vector3, bool>)(x => Math.Abs(Vector3.Distance((Vector3)nHelp.xz(x), (Vector3)nHelp.xz(this.player.body_pos)) - minDistance) < float.Epsilon));
                // Within 0.65 of that corner it is dropped and the player aims at the corner that
                // moved into its index, else the first left, else zero. With corners [A,B,C] and B
                // reached the target becomes C; with C reached the list is [A,B] and the target
                // becomes A.
                if ((double)Vector3.Distance((Vector3)nHelp.xz(this.player.body_pos), (Vector3)nHelp.xz(vector3_2)) < 0.65)
                {
                    int index = this._corners.IndexOf(vector3_2);
                    this._corners.Remove(vector3_2);
                    vector3_2 = Vector3.zero;
                    if (this._corners.Count > index)
                        vector3_2 = this._corners[index];
                    else if (this._corners.Count > 0)
                        vector3_2 = this._corners[0];
                }
                // Within 1 of the entry point, with fewer than 3 corners, the player aims straight
                // at the entry point; a zero vector below means no corner.
                if ((double)(this.player.body.position - vector3_1).magnitude < 1.0 && this._corners.Count < 3)
                    vector3_2 = Vector3.zero;
                this.player.SetCamDirByWorldPoint(vector3_2 != Vector3.zero ? vector3_2 : vector3_1);
            }
            else
                this.player.SetCamDirByWorldPoint(vector3_1);
            // With moveSpeedToDoor positive (13 by default) that value is always used; distance
            // only matters when it is zero or less, giving it beyond 1.5 and 13 within.
            this._lastSetUpValue = (double)magnitude > 1.5 ? this.moveSpeedToDoor : 13f;
            if ((double)this.moveSpeedToDoor > 0.0)
                this._lastSetUpValue = this.moveSpeedToDoor;
            this.player.input.buts.SetMoveSpeed(this._lastSetUpValue);
        }
        return false;
    }

    /// <summary>
    /// Sends Human_Up 0 only when a nonzero speed was set, ending the automatic walk on arrival.
    /// </summary>
    private void ResetUpValue()
    {
        if (Math.Abs(this._lastSetUpValue) <= (double)Mathf.Epsilon)
            return;
        this._lastSetUpValue = 0.0f;
        this.player.input.buts.SetValExternal(InputBut.But.Human_Up, this._lastSetUpValue);
    }

    /// <summary>
    /// Clears every approach field, rolls a CarStartEnter state back to None and releases the
    /// NavMesh built for this object when a NavMeshManager exists.
    /// </summary>
    internal void ResetInterTo(PlayerEnterTo.CarExitType setExitType = PlayerEnterTo.CarExitType.Def)
    {
        this.enter_to_control = (Control)null;
        this.enter_to_control_time = 0.0f;
        this.time_to_blend_pos = 0.0f;
        this.start_time = 0.0f;
        this.need_move2point = false;
        if (this.player.InCar.carState == PlayerInCar.CarState.CarStartEnter)
            this.player.InCar.carState = PlayerInCar.CarState.None;
        this.sitID.Reset();
        this.sit_data = (Sitdown)null;
        this.exitType = setExitType;
        this.needExitAfterSwithSit = false;
        this.stopEnterCar_WhenWeDropOut_WhoSitHere = false;
        this.needPeresadkaAfterSitID.Reset();
        this.UpExitTypeAnimatorID();
        if (!NavMeshManager.Instance)
            return;
        NavMeshManager.Instance.ClearNavMesh(this.gameObject);
    }

    /// <summary>
    /// The door IK must be idle. A closed door starts its opening animation, also sent to the
    /// server when this client has authority, and returns false so later frames retry. In single
    /// mode a seated occupant is ejected with a chosen exit type, which the occupant also takes,
    /// and the occupant's AI is told to attack this player. Otherwise the seat counts only if
    /// empty.
    /// </summary>
    private bool isFreeAndCanEnter()
    {
        if (this.player.player_ik.door_ik.GetCurState() != PlayerDoorIK.State.Unused)
            return false;
        if (this.sit_data.nearDoor && !this.sit_data.nearDoor.isOpened())
        {
            if (this.player.player_ik.door_ik.GetCurState() == PlayerDoorIK.State.Unused)
            {
                this.player.player_ik.door_ik.SetOpenDoor(this.sit_data.nearDoor, true);
                if (this.player.net_control && this.player.net_control.hasAuthority)
                    this.player.net_control.syncPlayer.CallCmd_OpenOrCloseDoor(this.enter_to_control.net_control.gameObject, this.sitID, PlayerEnterTo.CarExitType.Def, true);
            }
            return false;
        }
        if (this.sit_data.who_sit_here && NetManager.isSingleMode)
        {
            PlayerControl playerControl = this.sit_data.who_sit_here as PlayerControl;
            if (playerControl && playerControl.InCar.carState == PlayerInCar.CarState.InCar)
            {
                this.InitExitType();
                playerControl.ExitFromParent();
                playerControl.enterTo.exitType = this.exitType;
                playerControl.input.ai.NeedAttack(WhoKill.Init((Control)this.player, Weapone.Type.Unknow));
                if (this.exitType != PlayerEnterTo.CarExitType.Def)
                    return true;
            }
        }
        return !this.sit_data.who_sit_here;
    }

    /// <summary>
    /// Corners are reset to empty first, so an early return or an agent off the mesh leaves
    /// UpMove2Point aiming straight at the entry point.
    /// </summary>
    private void UpdatePath(Control carControl, Vector3 toPos)
    {
        this._corners = new List<Vector3>();
        this._path = new NavMeshPath();
        if (!this.sit_data || !carControl)
            return;
        if (!this._navMeshAgent)
            this._navMeshAgent = new GameObject("navAgent " + this.gameObject.name);
        NavMeshAgent componentOrAdd = nHelp.GetOrAddComponent<NavMeshAgent>(this._navMeshAgent);
        if (!componentOrAdd.isOnNavMesh)
            NavMeshManager.Instance.CreateNavMesh(carControl.body_pos, this.gameObject);
        // The agent is disabled around the move so enabling it places it at the player's position
        // rather than walking it there.
        componentOrAdd.enabled = false;
        componentOrAdd.transform.position = this.player.body_pos;
        componentOrAdd.enabled = true;
        if (componentOrAdd.isOnNavMesh)
            componentOrAdd.CalculatePath(toPos, this._path);
        this._corners = ((IEnumerable<Vector3>)this._path.corners).ToList<Vector3>();
    }

    /// <summary>
    /// A requested seat that is occupied is dropped; then the first free steering seat wins,
    /// otherwise the last free seat seen. Seats [P free, D steering occupied, R free] give R.
    /// Returns false when every seat is taken, and true for a null control.
    /// </summary>
    internal bool TrySetParentByThisData(ref Control.SetParentData data)
    {
        Control control = data.control;
        if (!control)
            return true;
        if (data.sitID.isValid)
        {
            foreach (Sitdown sitdown in control.sitdowns)
            {
                if (sitdown.sitID == data.sitID)
                {
                    if (sitdown.who_sit_here)
                    {
                        data.sitID.Reset();
                        break;
                    }
                    break;
                }
            }
        }
        if (!data.sitID.isValid)
        {
            bool flag = false;
            foreach (Sitdown sitdown in control.sitdowns)
            {
                if (!sitdown.who_sit_here)
                {
                    if (sitdown.steering_wheel)
                    {
                        flag = true;
                        data.sitID = sitdown.sitID;
                        break;
                    }
                    if (!flag)
                        data.sitID = sitdown.sitID;
                }
            }
        }
        return data.sitID.isValid;
    }

    /// <summary>
    /// An invalid seat falls back to the first steering seat, or seat 0 if none, so the control
    /// needs at least one sitdown. If the seat can't be found the target is cleared and UpEnterTo
    /// stays idle.
    /// </summary>
    public void InitSitDataForControl(Control.SetParentData data)
    {
        this.enter_to_control = data.control;
        this.sitID = data.sitID;
        if (!this.sitID.isValid)
        {
            this.sitID = this.enter_to_control.sitdowns[0].sitID;
            foreach (Sitdown sitdown in Enumerable.Where<Sitdown>((IEnumerable<Sitdown>)this.enter_to_control.sitdowns, (Func<Sitdown, bool>)(sitdown => sitdown.steering_wheel)))
            {
                this.sitID = sitdown.sitID;
                break;
            }
        }
        this.sit_data = Enumerable.FirstOrDefault(this.enter_to_control.sitdowns, t => t.sitID == sitID);
        if (!this.sit_data)
        {
            Debug.LogError((object)("Fail to find sit_data, sitID: " + this.sitID + " car " + data.control.name));
            this.enter_to_control = (Control)null;
            this.needPeresadkaAfterSitID.Reset();
        }
        else
        {
            this.hook_is_traktor = this.enter_to_control.name.Contains(PlayerEnterTo.traktor_hook);
            // Entry point in car space is the seat's local position minus the side's entry offset.
            this.enter_pos_in_vehice = this.sit_data.transform.localPosition - this.GetEnterOffset(this.sit_data.sitID.isLeft);
            this.time_to_blend_pos = 0.0f;
            this.need_move2point = true;
            this.start_time = nTime.GameThisFrame;
            this.exitType = data.ExitType;
            if (!this.player.isInputFromUser() || !Touchs.me)
                return;
            Touchs.me.dPad.ResetPressed();
        }
    }

    /// <summary>
    /// A police AI always kicks the occupant out; otherwise a roll below 0.3 gives UnderHands,
    /// below 0.6 ExitAndGo, else Kik (0.45 gives ExitAndGo). A dead occupant gives Dead, no
    /// occupant gives Def.
    /// </summary>
    internal void InitExitType()
    {
        if (this.sit_data && this.sit_data.who_sit_here)
        {
            if (this.sit_data.who_sit_here.isDead)
            {
                this.exitType = PlayerEnterTo.CarExitType.Dead;
            }
            else
            {
                if (this.player.input && this.player.input.ai.isPolice)
                {
                    this.exitType = PlayerEnterTo.CarExitType.OutOfCar_Kik;
                    return;
                }
                float num = mRandom.Range01();
                this.exitType = num >= 0.3f ? (num >= 0.6f ? PlayerEnterTo.CarExitType.OutOfCar_Kik : PlayerEnterTo.CarExitType.OutOfCar_ExitAndGo) : PlayerEnterTo.CarExitType.OutOfCar_UnderHands;
            }
        }
        else
            this.exitType = PlayerEnterTo.CarExitType.Def;
    }

    /// <summary>
    /// Closes the door of the seat that was used in the previous parent.
    /// </summary>
    internal void closeDoorIfNeed(Control.SetParentData data, Control wasParent)
    {
        if (!data.sitID.isValid || !wasParent)
            return;
        Sitdown sitdown = Enumerable.FirstOrDefault(wasParent.sitdowns, t => t.sitID == data.sitID);
        if (!sitdown)
            return;
        this.player.player_ik.door_ik.SetOpenDoor(sitdown.nearDoor, false);
    }

    /// <summary>
    /// Returns the seat whose hVec3.FastLen to the player is smallest; the first seat seeds the
    /// search, and a control with no seats gives null.
    /// </summary>
    internal Sitdown TryFindSitdownInControl(Control ctr)
    {
        if (!ctr)
            return (Sitdown)null;
        Vector3 body_pos = this.player.body_pos;
        float num1 = 0.0f;
        Sitdown sitdown1 = (Sitdown)null;
        foreach (Sitdown sitdown2 in ctr.sitdowns)
        {
            Vector3 position = sitdown2.transform.position;
            float num2 = hVec3.FastLen(ref body_pos, ref position);
            if (sitdown1 == null || (double)num1 > (double)num2)
            {
                num1 = num2;
                sitdown1 = sitdown2;
            }
        }
        return sitdown1;
    }

    /// <summary>
    /// Nearest car within 8 units that is alive, unparented, active and not the player itself, or
    /// null.
    /// </summary>
    internal Control CanInterTo()
    {
        Control control1 = (Control)null;
        float num1 = 0.0f;
        for (int index = 0; index < Control.controls.Count; ++index)
        {
            Control control2 = Control.controls[index];
            if (!(control2 == this.player) && control2.ToCar() && (!control2.isDead && !control2.parent_control) && control2.isActiveAndEnabled)
            {
                float num2 = (control2.body_pos - this.player.body_pos).magnitude;
                if ((double)num2 < 8.0 && ((double)num2 < (double)num1 || !control1))
                {
                    num1 = num2;
                    control1 = control2;
                }
            }
        }
        return control1;
    }

    /// <summary>
    /// Blend alpha rises from 0 to 1 over 2500 units since the exit started, or 1500 since
    /// entering.
    /// </summary>
    internal void UpdateViewPos(float distToCam)
    {
        if (this.player.InCar.carState == PlayerInCar.CarState.StartCarExit)
            this.UpPosRot(this.player.parent_control, Math.Min(1f, (nTime.GameThisFrame - this.start_exit_from_control_time) / 2500f));
        else
            this.UpPosRot(this.player.parent_control, Math.Min(1f, (nTime.GameThisFrame - this.enter_to_control_time) / 1500f));
    }

    /// <summary>
    /// Car-space offset from seat to door: x is +0.82 for a left seat and -0.82 for a right one,
    /// with fixed height and forward parts.
    /// </summary>
    private Vector3 GetEnterOffset(bool isLeft)
    {
        return new Vector3(isLeft ? 0.82f : -0.82f, 0.54f, 0.68f);
    }

    /// <summary>
    /// Applies any pending seat switch first. Once parented the view targets the seat itself;
    /// before that it targets seat minus entry offset, the door point. On exit the seat point is
    /// lowered by the ground distance scaled by exitFromCarAlpha once the curve passes 0.05. Fully
    /// entered snaps; parented entry fades out diffWhenSitPos; unparented moves the body toward the
    /// target at its own height.
    /// </summary>
    private void UpPosRot(Control by_control, float timeAlpha)
    {
        this.UpNeed2Sit();
        bool isExitState = this.player.InCar.carState == PlayerInCar.CarState.StartCarExit;
        Vector3 body_pos = by_control.body_pos;
        Quaternion body_rot = by_control.body_rot;
        Vector3 enterOffset = this.GetEnterOffset(this.sit_data.sitID.isLeft);
        Vector3 sitPos = this.player.parent_control ? Vector3.zero : enterOffset;
        Vector3 vector3_1 = this.sit_data.GetZopaPos();
        if (isExitState)
        {
            float num = CarData.me.exitFromCarAlpha.Evaluate(timeAlpha);
            if ((double)num > 0.0500000007450581)
                vector3_1.y -= this.CaclGroundY(body_pos, body_rot, vector3_1 - enterOffset) * num;
        }
        Vector3 pos1 = body_pos + body_rot * (vector3_1 - sitPos);
        if ((double)timeAlpha >= 1.0 && !isExitState)
        {
            this.tr_view.SetPositionAndRotation(pos1, body_rot);
        }
        else
        {
            if (isExitState)
            {
                this.tr_view.SetPositionAndRotation(pos1, body_rot);
            }
            else
            {
                if (this.player.parent_control)
                {
                    float num = CarData.me.Enter2CarAlpha.Evaluate(timeAlpha);
                    Vector3 vector3_2 = pos1 - this.diffWhenSitPos * (1f - num);
                    this.tr_view.SetPositionAndRotation(vector3_2, body_rot);
                }
                else
                {
                    Vector3 vector3_2 = this.player.body_pos + body_rot * enterOffset;
                    Vector3 vector3_3 = body_pos + body_rot * vector3_1;
                    this.diffWhenSitPos = vector3_3 - vector3_2;
                    this.player.body_rot = Quaternion.Slerp(this.player.body_rot, body_rot, timeAlpha);
                    pos1.y = this.player.body_pos.y;
                    this.player.body_pos = Vector3.Lerp(this.player.body_pos, pos1, timeAlpha);
                }
            }
        }
    }

    /// <summary>
    /// Ray starts 1.5 above the point and runs 2.5 along the car's down axis, so the result ranges
    /// from -1.5 to 1.0. A hit at 2.1 gives 0.6; a miss gives 0.
    /// </summary>
    private float CaclGroundY(Vector3 bpos, Quaternion brot, Vector3 offset)
    {
        if ((double)nTime.GameThisFrame - (double)this.calcGroundYTime < 500.0)
            return this.calcGroundYVal;
        this.calcGroundYTime = nTime.GameThisFrame;
        offset.y += 1.5f;
        Vector3 vector3 = bpos + brot * offset;
        RaycastHit hit = new RaycastHit();
        this.calcGroundYVal = 0.0f;
        if (hPhysics.RaycastOnlyStatic(new Ray(vector3, brot * new Vector3(0.0f, -1f, 0.0f)), ref hit, 2.5f))
            this.calcGroundYVal = hit.distance - 1.5f;
        return this.calcGroundYVal;
    }

    /// <summary>
    /// The pending switch is stored after the reset so it survives into NowInCar.
    /// </summary>
    public void SetSitTo(Control setControl, Sitdown.SitID setSit, Sitdown.SitID setNeedPeresadkaAfterSit = default(Sitdown.SitID))
    {
        this.ResetInterTo(PlayerEnterTo.CarExitType.Def);
        this.sitID = setSit;
        this.needPeresadkaAfterSitID = setNeedPeresadkaAfterSit;
        this.InitSitDataForControl(new Control.SetParentData()
        {
            control = setControl,
            sitID = this.sitID
        });
        if (!this.player || !this.player.sound)
            return;
        this.player.sound.PlayerExitFromCarPlaySomePhrusesIfNeed();
    }

    /// <summary>
    /// Server or single mode only, and the player must already have a parent control. An unknown
    /// seat leaves any earlier request in need_2_sit.
    /// </summary>
    public void SwithSit(Sitdown.SitID to_sit, bool setNeedExitAfterSwithSit = false)
    {
        if (!NetManager.isServerOrSingleMode)
            return;
        Control parentControl = this.player.parent_control;
        this.needExitAfterSwithSit = false;
        this.needPeresadkaAfterSitID.Reset();
        foreach (Sitdown sitdown in parentControl.sitdowns)
        {
            if (sitdown.sitID == to_sit)
            {
                this.need_2_sit = sitdown;
                this.needExitAfterSwithSit = setNeedExitAfterSwithSit;
                break;
            }
        }
        this.UpNeed2Sit();
    }

    /// <summary>
    /// Asking for the current seat cancels the request. A seat held by someone else ejects them and
    /// keeps the request, so UpPosRot retries it each frame. A free seat is taken at once and the
    /// CarPeresadca animation starts.
    /// </summary>
    private void UpNeed2Sit()
    {
        if (this.need_2_sit == null)
            return;
        if (this.need_2_sit == this.sit_data)
            this.need_2_sit = (Sitdown)null;
        else if (this.need_2_sit.who_sit_here && this.need_2_sit.who_sit_here != this.player)
        {
            this.need_2_sit.who_sit_here.ExitFromParent();
        }
        else
        {
            this.sit_data = this.need_2_sit;
            this.need_2_sit = (Sitdown)null;
            this.player.player_ik.SetSitData(this.sit_data);
            this.player.animator.SetBool("CarPeresadca", true);
        }
    }

    /// <summary>
    /// Leaves the car after a switch that was requested with the exit flag.
    /// </summary>
    public void PeresadkaEnd()
    {
        if (!this.needExitAfterSwithSit)
            return;
        this.player.ExitFromParent();
    }

    /// <summary>
    /// Applies a pending seat switch once, then clears it.
    /// </summary>
    public void NowInCar()
    {
        if (this.needPeresadkaAfterSitID.isValid)
            this.SwithSit(this.needPeresadkaAfterSitID);
        this.needPeresadkaAfterSitID.Reset();
    }

    /// <summary>
    /// Also 1 when no seat is set.
    /// </summary>
    internal int MinusOneIfRightSit()
    {
        if (this.sit_data && !this.sit_data.sitID.isLeft)
            return -1;
        return 1;
    }

    /// <summary>
    /// Relies on enum order: every value after Def, Dead included, counts.
    /// </summary>
    public bool isUseOutOfCar()
    {
        return this.exitType > PlayerEnterTo.CarExitType.Def;
    }

    /// <summary>
    /// Within 1 unit horizontally the result is Middle. The angle to the car's forward axis is
    /// folded into 0–90, so front and back match, and under 25 is also Middle (160 becomes 20).
    /// Otherwise the sign of nHelp.Cross picks Left or Right.
    /// </summary>
    internal PlayerEnterTo.Side GetSideByCar(Control car)
    {
        Vector2 vector2_1 = nHelp.xz(this.player.body_pos) - nHelp.xz(car.body_pos);
        if ((double)vector2_1.magnitude < 1.0)
            return PlayerEnterTo.Side.Middle;
        Vector2 normalized = ((Vector3)nHelp.xz(car.body_rot * Vector3.forward)).normalized;
        vector2_1.Normalize();
        double num1 = (double)Vector2.Angle(vector2_1, normalized);
        if (num1 > 90.0)
            num1 = 180.0 - num1;
        if (num1 < 25.0)
            return PlayerEnterTo.Side.Middle;
        if ((double)nHelp.Cross(vector2_1, normalized) < 0.0)
            num1 = -num1;
        if (num1 < 0.0)
            return PlayerEnterTo.Side.Left;
        return PlayerEnterTo.Side.Right;
    }

    /// <summary>
    /// Prefers an eligible steering seat on the player's side, then the first eligible seat on that
    /// side, then the last eligible seat. With none it returns a default SitID.
    /// </summary>
    internal Sitdown.SitID GetNearSitFreePlace(CarControl car, bool onlyFreeSeats = true)
    {
        PlayerEnterTo.Side sideByCar = this.GetSideByCar((Control)car);
        for (int index = 0; index < car.sitdowns.Length; ++index)
        {
            Sitdown sitdown = car.sitdowns[index];
            if ((!onlyFreeSeats || !sitdown.who_sit_here) && (sitdown.steering_wheel && sitdown.IsGoodSide(sideByCar)))
                return sitdown.sitID;
        }
        Sitdown.SitID sitID = new Sitdown.SitID();
        for (int index = 0; index < car.sitdowns.Length; ++index)
        {
            Sitdown sitdown = car.sitdowns[index];
            if (!onlyFreeSeats || !sitdown.who_sit_here)
            {
                sitID = sitdown.sitID;
                if (sitdown.IsGoodSide(sideByCar))
                    return sitdown.sitID;
            }
        }
        return sitID;
    }

    internal enum Side
    {
        Left,
        Right,
        Middle,
    }

    /// <summary>
    /// Order matters: isUseOutOfCar compares against Def and the value is sent to the animator as a
    /// float.
    /// </summary>
    public enum CarExitType
    {
        Def,
        Dead,
        CarExit_Jump,
        OutOfCar_ExitAndGo,
        OutOfCar_UnderHands,
        OutOfCar_Kik,
        Exit_FromWindow,
    }
}
