/*
 * Fires the weapon selected on entry once per loop of a shot animation state.
 */
using UnityEngine;

public class AnimWeaponeShot : AnimCachPlayer
{
    private Weapone weapone;
    private int lastShotIndex; // когда нужно стрелять

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        lastShotIndex = -1;
        weapone = GetPlayer(animator).selectWeapone;
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The integer part counts completed loops, so a shot fires on the first update (0 > -1),
        // then at normalizedTime 1, 2 and so on.
        var shot = (int) stateInfo.normalizedTime;
        if (lastShotIndex < shot)
        {
            lastShotIndex = shot;

            if (weapone)
            {
                weapone.AnimFire();
            }
        }
    }
}
