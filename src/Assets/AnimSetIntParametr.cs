/*
 * Sets the animator integer named Param to setValue whenever the state is entered.
 */
using UnityEngine;

public class AnimSetIntParametr : StateMachineBehaviour
{
    public string Param;
    public int setValue;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetInteger(Param, setValue);
    }
}
