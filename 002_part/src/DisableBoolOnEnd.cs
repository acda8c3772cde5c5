/*
 * Works as a one-shot flag: the bool named in boolName is set back to false when the Animator
 * leaves this state, and entering the state does nothing.
 */
using UnityEngine;

public class DisableBoolOnEnd : StateMachineBehaviour
{
    public string boolName;
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {

    }

    // OnStateExit is called when a transition ends and the state machine finishes evaluating this state
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetBool(boolName, false);
    }
}
