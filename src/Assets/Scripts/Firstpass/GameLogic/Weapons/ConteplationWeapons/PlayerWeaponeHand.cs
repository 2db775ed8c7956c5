using UnityEngine;

// Fists and legs: the default weapon every human has. Fire picks a blow (Fight_AnimInfo) by the distance to the
// target and starts its animation; the clip's events (PlyaerAnimEventsReciver.hit_begin / hit_end / hit_can_restart)
// land the blow on the target (a HandHit impact) and free the hands for the next one.
public class PlayerWeaponeHand : Weapone
{
    internal static int Body_Hit_id = Animator.StringToHash("Body_Hit");
    private static int Fight_Anim_id = Animator.StringToHash("Fight_Anim");

    internal enum HitState
    {
        CanReset,
        Hit_Begin,
        Hit_End,
    }

    /// <summary>not -1: always this Fight_AnimInfo.AnimType (to test one blow)</summary>
    public int isDebugSelectAnim = -1;
    internal Fight_AnimInfo CurFightAnimInfo;
    internal Fight_AnimInfo.AnimType lastType;
    internal bool lastShotIsLeft;
    internal float lastTimeUseLags;
    /// <summary>AI holds the fire button and strikes only when it calls Fire itself</summary>
    internal bool AiHodl_CantFire;

    private PlayerControl player;
    private Control target;
    private Control blowTarget;
    private HitState hitState = HitState.CanReset;
    private bool blowStarted;
    private bool blowLanded;
    private float blowStartTime;

    PlayerWeaponeHand()
    {
        type = Type.Player_Hand;
    }

    protected override void Awake()
    {
        base.Awake();
        player = control as PlayerControl;
        FillFull();
    }

    internal void SetTarget(Control set)
    {
        target = set;
    }

    internal override bool isDefWeapone()
    {
        return true;
    }

    internal override bool isShowOnUIAmountOfItems()
    {
        return false;
    }

    internal override bool isCanRemove()
    {
        return false;
    }

    internal override bool ForceRotatePlayer()
    {
        return blowStarted;
    }

    internal override bool OverrideRotatePlayerIfNeed(ref Quaternion toRot)
    {
        if (!blowStarted || !blowTarget)
            return false;

        Vector2 dir = nHelp.xz(blowTarget.body_pos - player.body_pos);
        if (dir.magnitude < 0.01f)
            return false;

        toRot = nNode.FromAngleAxis(nVec2.GetAngeInRadiansXZ(new Vector3(dir.x, 0f, dir.y).normalized), Vector3.up);
        return true;
    }

    internal override void YouSelect(bool select)
    {
        SetNowEnabled(select);
        base.YouSelect(select);
        if (!select)
            EndBlow();
    }

    internal override void Fire()
    {
        if (AiHodl_CantFire || !player || !player.AnimatorActive || !control.isCanWeaponDoFire())
            return;

        // a blow that never got its end event (clip cut by another state) frees the hands after a while
        if (blowStarted && nTime.GameThisFrame - blowStartTime > 1500f)
            EndBlow();

        if (blowStarted)
            return;

        CurFightAnimInfo = null;
        blowTarget = GetTarget();
        float dist = blowTarget ? nHelp.xz(blowTarget.body_pos - player.body_pos).magnitude : -1f;

        Fight_AnimInfo info = Fight_AnimInfo.FindByTypeAndDist(this, dist);
        if (info == null)
            return;

        CurFightAnimInfo = info;
        info.LastTimeUse = nTime.GameThisFrame;
        lastType = info.animType;
        lastShotIsLeft = info.isLeft;
        if (info.isLegs)
            lastTimeUseLags = nTime.GameThisFrame;

        blowStarted = true;
        blowLanded = false;
        blowStartTime = nTime.GameThisFrame;
        hitState = HitState.CanReset;
        last_time_shot = nTime.GameThisFrame;
        player.animator.SetInteger(Fight_Anim_id, (int)info.animType);
    }

    internal void SetHitState(HitState set, string animName)
    {
        hitState = set;

        if (set == HitState.CanReset)
        {
            EndBlow();
            return;
        }

        // a hand lands at its begin; a leg hits all the way from begin to end
        if (set == HitState.Hit_Begin || (set == HitState.Hit_End && CurFightAnimInfo != null && CurFightAnimInfo.isLegs))
            TryLandBlow();
    }

    internal override void mFixedUpdate()
    {
        if (hitState == HitState.Hit_Begin && CurFightAnimInfo != null && CurFightAnimInfo.isLegs)
            TryLandBlow();
    }

    private Control GetTarget()
    {
        if (target && !target.isDead && !target.parent_control)
            return target;

        if (control.triggers)
            return control.triggers.GetTargetForFight();

        return null;
    }

    private void TryLandBlow()
    {
        Fight_AnimInfo info = CurFightAnimInfo;
        if (blowLanded || info == null || !blowTarget || blowTarget.isDead || blowTarget.parent_control)
            return;
        if (control.net_control && !control.net_control.hasAuthority)
            return;

        Vector3 toTarget = blowTarget.body_pos - player.body_pos;
        Vector2 toTargetXZ = nHelp.xz(toTarget);
        float reach = info.Dist + (info.isLegs ? 0.1f : 0.5f);
        if (toTargetXZ.magnitude > reach || Vector2.Dot(toTargetXZ, nHelp.xz(player.body_dir)) < 0f)
            return;

        blowLanded = true;

        Transform bone = player.animator.GetBoneTransform(info.bone);
        ImpactHandler.Data data = default(ImpactHandler.Data);
        data.type = ImpactHandler.Type.HandHit;
        data.pos = bone ? bone.position : blowTarget.body_pos + new Vector3(0f, 1f, 0f);
        data.dir = toTarget.normalized;
        data.impVal = info.power * 100f;
        data.from = control;
        data.who = WhoKill.Init(control, Type.Player_Hand);
        data.whoDidItInput = control.input;
        // the blow's power times the damage of one power unit of this hand
        data.humanDamage = info.power * (infoFrom ? infoFrom.humanDamage : 1f);
        blowTarget.ImpactCallBack(ref data);

        PlayerControl hitPlayer = blowTarget as PlayerControl;
        if (hitPlayer)
        {
            hitPlayer._TimeHited = nTime.GameThisFrame;
            if (hitPlayer.AnimatorActive)
                hitPlayer.animator.SetInteger(Body_Hit_id, info.isLeft ? 2 : 1);
        }
    }

    private void EndBlow()
    {
        blowStarted = false;
        hitState = HitState.CanReset;
        if (player && player.AnimatorActive)
            player.animator.SetInteger(Fight_Anim_id, 0);
    }
}
