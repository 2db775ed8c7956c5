/*
 * State behaviour derived from AnimCachPlayer whose static ResetAll and OnStateExit override
 * perform no action.
 */
using UnityEngine;

public class AnimCar : AnimCachPlayer
{
    private bool isExitFromWindow;
    private bool needCallFinish;
    private PlayerInCar.CarState wasState;


    public static void ResetAll(Animator animator)
    {
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
    }
}
