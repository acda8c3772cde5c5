/*
 * Animator state hook: once the state passes half of its normalized time while the "Shake" float
 * is 0, it switches the Animator off and calls FadeIn on the parent ControllerKCC.
 */
using UnityEngine;
using Fusion;

public class DisableAnimatorOnEnd : StateMachineBehaviour
{
    ControllerKCC controller;
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        controller = animator.gameObject.GetComponentInParent<ControllerKCC>();
        if (stateInfo.normalizedTime > 0.5f && animator.GetFloat("Shake") == 0.0f)
        {
            animator.enabled = false;
            controller.FadeIn();
        }
    }
}
