/*
 * Sets the "dead" Animator bool back to false when this state is exited.
 */
using UnityEngine;

public class DisableDeathBoolWhenEntered : StateMachineBehaviour
{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetBool("dead", false);
    }
}
