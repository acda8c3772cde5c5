/*
 * Clears the "emote" integer to 0 as soon as this state is entered.
 */
using UnityEngine;

public class ResetEmote : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetInteger("emote", 0);
    }
}
