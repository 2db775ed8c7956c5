/*
 * Sets the animator bool named Param to setVal whenever the state is entered.
 */
using UnityEngine;

public class AnimDisableParametr : StateMachineBehaviour
{
    public string Param;
    public bool setVal;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetBool(Param, setVal);
    }
}
