/*
 * Fusion network behaviour that only carries an Animator reference for other code to read.
 */
using Fusion;
using UnityEngine;

public class AnimationSyncer : NetworkBehaviour
{
    public Animator animator;
}
