/*
 * Brackets a reload animation: the weapon selected on entry gets ReloadAnimBegin, and
 * ReloadAnimEnd only if it is still selected on exit.
 */
using UnityEngine;

public class AnimWeaponeReload : AnimCachPlayer
{
    private Weapone weapone;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        weapone = GetPlayer(animator).selectWeapone;
        if (weapone)
        {
            weapone.ReloadAnimBegin();
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (weapone && (GetPlayer(animator).selectWeapone == weapone))
        {
            weapone.ReloadAnimEnd();
        }
    }
}
