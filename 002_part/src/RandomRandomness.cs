/*
 * On entering its state, sets the animator's "Randomness" float to a whole number from 1 to 9,
 * since the integer Range excludes 10, and can turn on root motion. On exit it can set
 * straightMeUp on the scene's SkinLoader.
 */
using UnityEngine;

public class RandomRandomness : StateMachineBehaviour
{
    [SerializeField] private bool parentIsSkinLoader = false;
    [SerializeField] private bool enableRootMotion = false;
    private SkinLoader parentCode;

    void Awake()
    {
        if(parentIsSkinLoader)
            parentCode = FindObjectOfType<SkinLoader>();
    }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetFloat("Randomness", Random.Range(1, 10));
        if(enableRootMotion)
        {
            animator.applyRootMotion = true;
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if(parentIsSkinLoader)
        {
            parentCode.straightMeUp = true;
        }
    }
}
