/*
 * Animator state behaviour that reports a stand-up animation's start and end to PlayerRagDoll.
 * SetRagDoll must run before the state is entered. It clears the flag, so an exit with no matching
 * enter after binding sends no end call.
 */
using UnityEngine;


public class RagDollAnim : StateMachineBehaviour
{
    PlayerRagDoll ragdoll;
    bool needCallFinish;


    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        ragdoll.AnimStandUpStarted();
        needCallFinish = true;
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (needCallFinish)
            ragdoll.SetAnimStandUpEnd();
    }

    public void SetRagDoll(PlayerRagDoll setRagDoll)
    {
        ragdoll = setRagDoll;
        needCallFinish = false;
    }
}
