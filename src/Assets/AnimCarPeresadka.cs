/*
 * Registers with the player's IK as a max-weight source while the state runs, reporting 0 until 80
 * percent of the clip and 1 after. On exit it unregisters and calls enterTo.PeresadkaEnd.
 */
using UnityEngine;

using PlayerIK_IMaxWeidth = PlayerIK.IMaxWeidth;

public class AnimCarPeresadka : AnimCachPlayer, PlayerIK_IMaxWeidth
{
    private float max_ik_weidth;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        max_ik_weidth = 0f;
        GetPlayer(animator).player_ik.AddMaxWeidth(this);
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (stateInfo.normalizedTime >= 0.8f)
        {
            max_ik_weidth = 1f;
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        var player = GetPlayer(animator);
        player.player_ik.max_weidth.Remove(this);

        if (player)
        {
            player.enterTo.PeresadkaEnd();
        }
    }

    public float GetMaxWeidth()
    {
        return max_ik_weidth;
    }
}
