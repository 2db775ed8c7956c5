/*
 * Sits on the player's humanoid Animator and forwards what the animation does to the parent
 * PlayerControl. It caches bone transforms, stores each frame's root-motion deltas while the
 * player is neither ragdolled nor using fake movement, and turns animation events into weapon hit
 * states, jump, ragdoll, car and sound calls. Every handler goes through player, so it must be set
 * before the component is enabled.
 */
using UnityEngine;

public class PlyaerAnimEventsReciver : MonoBehaviour
{

    /// <summary>
    /// Starts at identity so a read before the first animator move gives no rotation.
    /// </summary>
    internal Quaternion deltaRot = Quaternion.identity;
    public PlayerControl player;

    public Transform hips;

    public Transform spine;
    public Transform Chest;
    public Transform rHand;
    public Transform lHand;
    public Transform rArm;
    public Transform lArm;
    public Transform rShoulder;
    public Transform lShoulder;
    public Transform head;

    internal Vector3 deltaPos;

    int animMoveCount;

    float TimeAnim = 0;

    /// <summary>
    /// Finds the owning PlayerControl up the hierarchy and fills the bone fields from its humanoid
    /// animator; GetBoneTransform gives null for a bone the rig lacks.
    /// </summary>
    internal void InitInEditor()
    {
        player = GetComponentInParent<PlayerControl>();
        lHand = player.animator.GetBoneTransform(HumanBodyBones.LeftHand);
        rHand = player.animator.GetBoneTransform(HumanBodyBones.RightHand);

        lArm = player.animator.GetBoneTransform(HumanBodyBones.LeftUpperArm);
        rArm = player.animator.GetBoneTransform(HumanBodyBones.RightUpperArm);

        spine = player.animator.GetBoneTransform(HumanBodyBones.Spine);
        Chest = player.animator.GetBoneTransform(HumanBodyBones.Chest);
        hips = player.animator.GetBoneTransform(HumanBodyBones.Hips);

        rShoulder = player.animator.GetBoneTransform(HumanBodyBones.RightShoulder);
        lShoulder = player.animator.GetBoneTransform(HumanBodyBones.LeftShoulder);
        head = player.animator.GetBoneTransform(HumanBodyBones.Head);
    }
    /// <summary>
    /// Runs on every enable, so player must already be assigned here.
    /// </summary>
    void OnEnable()
    {
        player.CheckIdleTypeMaleOrFeMale(true);
    }
    /// <summary>
    /// Defining OnAnimatorMove makes Unity hand root motion to this method instead of applying it.
    /// Here the deltas are only stored, and while jumping the position delta also builds up the
    /// jump's rootAnimationOffset.
    /// </summary>
    void OnAnimatorMove()
    {
        // While the collider is a trigger or the ragdoll is in use, the previous deltas are left
        // in place.
        if (player.body_collider.isTrigger || player.ragdoll.state != PlayerRagDoll.State.no_used) return;
        if (player.physics.lastUseFakeMoveWithoutRootMotion) return;

        animMoveCount++;
        var anim = player.animator;


        deltaPos = anim.deltaPosition;
        deltaRot = anim.deltaRotation;

        if (player.player_Jump.isJumping) player.player_Jump.rootAnimationOffset += anim.deltaPosition;

        player.body_pos = player.body_pos;


    }

    /// <summary>
    /// The hit handlers act only when the selected weapon is a hand weapon.
    /// </summary>
    public void hit_can_restart(string animName)
    {
        PlayerWeaponeHand h = player.selectWeapone as PlayerWeaponeHand;
        if (h) h.SetHitState(PlayerWeaponeHand.HitState.CanReset, animName);
    }
    public void hit_begin(string animName)
    {
        PlayerWeaponeHand h = player.selectWeapone as PlayerWeaponeHand;
        if (h) h.SetHitState(PlayerWeaponeHand.HitState.Hit_Begin, animName);
    }
    public void hit_end(string animName)
    {
        PlayerWeaponeHand h = player.selectWeapone as PlayerWeaponeHand;
        // Hit end is applied only for fight animations flagged as leg attacks.
        if (h && h.CurFightAnimInfo != null && h.CurFightAnimInfo.isLegs) 
            h.SetHitState(PlayerWeaponeHand.HitState.Hit_End, animName);
    }
    public void AddPhysicsEvent()
    {
        if (player.player_Jump.isJumping) player.player_Jump.SetStartAnim(false);
    }
    
    public void AnimEvent_Shot()
    {
        player.selectWeapone.AnimEvent_Shot();
    }

    public void GetOut(){
 
         // isMale picks exactly one of the two voice lines, played at the body position.
         if(player.isMale)  CachParticles.me.PlayAll(player.body_pos, Quaternion.identity, PlayerGlobalData.me.player_sound.GetOutofHere);
         if(!player.isMale)  CachParticles.me.PlayAll( player.body_pos, Quaternion.identity,  PlayerGlobalData.me.player_sound.GoodByeWoman);
    }

    public void ShootEventPlayer(){
       CachParticles.me.PlayAll(player.body_pos,  Quaternion.identity,  PlayerGlobalData.me.player_sound.armShots [3] );
       if(!player.isMale)      CachParticles.me.PlayAll( player.body_pos, Quaternion.identity,  PlayerGlobalData.me.player_sound.WomanDamageSound);
       if(player.isMale)      CachParticles.me.PlayAll( player.body_pos, Quaternion.identity,  PlayerGlobalData.me.player_sound.HumanDamageSound);
       
    }
    public void ChugsEventPlayer(){
  
        
      if(player.isMale)   CachParticles.me.PlayAll( player.body_pos, Quaternion.identity,  PlayerGlobalData.me.player_sound.HumanJumpSound);
      if(!player.isMale)   CachParticles.me.PlayAll( player.body_pos, Quaternion.identity,  PlayerGlobalData.me.player_sound.WomanJumpSound);

    }

    public void AnimEvent_Player_ToRagdoll()
    {
        // Detaches from any parent control before switching to the ragdoll.
        if (player.parent_control) player.SetParentControl(null);
        player.ragdoll.Ragdoled();
    }
    /// <summary>
    /// All four kick events go to Kik, so side and limb are not told apart.
    /// </summary>
    public void  Kik_R_F()
    {
        Kik();
    }
    public void Kik_L_F()
    {
        Kik();
    }
    public void Kik_R_H()
    {
        Kik();
    }
    public void Kik_L_H()
    {
        Kik();
    }
    public void Kik()
    {
         
    }
    /// <summary>
    /// The car handlers pass animation milestones to player.InCar, which must be set when they
    /// fire.
    /// </summary>
    private void car_start_exit()
    {
        player.InCar.StartAnimExit();

    }
    private void car_end_exit()
    {
        player.InCar.ExitAnimComplite();
    }
    private void car_end_enter()
    {
        player.InCar.EnterAnimComplite();
    }
    private void car_end_out()
    {
        player.InCar.OutAnimComplite();
    }
}
