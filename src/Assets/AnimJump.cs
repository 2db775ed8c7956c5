/*
 * Shapes the player's capsule during a jump animation. Entry notifies player_Jump. Each update
 * samples the curve for the current jumpType at normalizedTime and writes it to
 * physics.capsule.sitDown, and exit resets sitDown to 0.
 */
using UnityEngine;
using PJT = PlayerJump.JumpType;

public class AnimJump : AnimCachPlayer
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        GetPlayer(animator).player_Jump.JumpAnimationStarted();
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        var val = stateInfo.normalizedTime;

        // All five curves are sampled, but only the one matching jumpType is written: an Over jump
        // at normalizedTime 0.5 gets capsuleSize_Over.Evaluate(0.5). Any other jump type leaves
        // sitDown unchanged.
        var scaleUpCapH = PlayerGlobalData.me.jumpData.capsuleSize_Hide.Evaluate(val);
        var scaleUpCapO = PlayerGlobalData.me.jumpData.capsuleSize_Over.Evaluate(val);
        var scaleUpCapLow = PlayerGlobalData.me.jumpData.capsuleSize_Low.Evaluate(val);
        var scaleUpCapVLow = PlayerGlobalData.me.jumpData.capsuleSize_VeryLow.Evaluate(val);
        var scaleUpCapN = PlayerGlobalData.me.jumpData.capsuleSize_None.Evaluate(val);

        if (GetPlayer(animator).player_Jump.jumpType == PJT.Hide)
        {
            GetPlayer(animator).physics.capsule.sitDown = scaleUpCapH;
        }

        if (GetPlayer(animator).player_Jump.jumpType == PJT.Over)
        {
            GetPlayer(animator).physics.capsule.sitDown = scaleUpCapO;
        }

        if (GetPlayer(animator).player_Jump.jumpType == PJT.Low)
        {
            GetPlayer(animator).physics.capsule.sitDown = scaleUpCapLow;
        }

        if (GetPlayer(animator).player_Jump.jumpType == PJT.VeryLow)
        {
            GetPlayer(animator).physics.capsule.sitDown = scaleUpCapVLow;
        }

        if (GetPlayer(animator).player_Jump.jumpType == PJT.None)
        {
            GetPlayer(animator).physics.capsule.sitDown = scaleUpCapN;
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Returns the capsule to its normal size whatever jump type played.
        GetPlayer(animator).physics.capsule.sitDown = 0f;
    }
}
