using UnityEngine;
using Fusion;

public class DisableAnimatorOnEnd : StateMachineBehaviour
{
    ControllerKCC camShake;
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        camShake = animator.gameObject.GetComponentInParent<ControllerKCC>();
        if (stateInfo.normalizedTime > 0.5f && animator.GetFloat("Shake") == 0.0f)
        {
            animator.enabled = false;
            camShake.FadeIn();
        }
    }
}
