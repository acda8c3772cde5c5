/*
 * Animator state hook that shows the chosen item on the character while the state plays and hides
 * it on exit, both through the parent CharacterCustomizationHandler. Every update it checks the
 * knife, flashlight, almond water, greasy marshmallows and squirt gun visuals. If all three
 * visuals of the chosen item are inactive, it shows the item again, so the item stays visible even
 * if something hid it during the state.
 */
using Fusion;
using UnityEngine;

public class ShowItemInHand : StateMachineBehaviour
{
    /// <summary>
    /// Item set per state in the Animator; it decides which visual is shown, hidden and watched.
    /// </summary>
    [SerializeField] private Items whichItem;
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.GetComponentInParent<CharacterCustomizationHandler>().ShowItemTypeShit(whichItem);
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.GetComponentInParent<CharacterCustomizationHandler>().HideItemTypeShit(whichItem);
    }

    /// <summary>
    /// The handler is looked up again on every call, and the visibility check runs only when
    /// knifeVisual is assigned.
    /// </summary>
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        bool customItem = false;

        CharacterCustomizationHandler avatarCustom = animator.GetComponentInParent<CharacterCustomizationHandler>();
        if(avatarCustom.knifeVisual != null)
        {
            switch (whichItem)
            {
                // These items have no visual check, so they are never shown again during the
                // state.
                case Items.Fists:
                    break;
                case Items.MemoryJar:
                    break;
                case Items.OfficeTerminal:
                    break;
                case Items.InvoluntarilyPortableRadio:
                    break;
                case Items.HealthKit:
                    break;
                case Items.ParticleEffect:
                    break;
                case Items.Door:
                    break;
                case Items.NoClipPoint:
                    break;
                case Items.Chips:
                    break;
                case Items.Vehicle:
                    break;
                case Items.Knife:
                    // Each item has three visuals (plain, F and first person); only when none of
                    // them is active in the hierarchy is the item shown again.
                    if (!avatarCustom.knifeVisual.activeInHierarchy &&
                        !avatarCustom.knifeVisualF.activeInHierarchy &&
                        !avatarCustom.knifeVisualFirstPerson.activeInHierarchy)
                    {
                        customItem = true;
                    }
                    break;
                case Items.Flashlight:
                    if (!avatarCustom.flashlightVisual.activeInHierarchy &&
                        !avatarCustom.flashlightVisualF.activeInHierarchy &&
                        !avatarCustom.flashlightVisualFirstPerson.activeInHierarchy)
                    {
                        customItem = true;
                    }
                    break;
                case Items.AlmondWater:
                    if (!avatarCustom.almondWaterVisual.activeInHierarchy &&
                        !avatarCustom.almondWaterVisualF.activeInHierarchy &&
                        !avatarCustom.almondWaterVisualFirstPerson.activeInHierarchy)
                    {
                        customItem = true;
                    }
                    break;
                case Items.GreasyMarshmallows:
                    if (!avatarCustom.greasyMarshmallowsVisual.activeInHierarchy &&
                        !avatarCustom.greasyMarshmallowsVisualF.activeInHierarchy &&
                        !avatarCustom.greasyMarshmallowsVisualFirstPerson.activeInHierarchy)
                    {
                        customItem = true;
                    }
                    break;
                case Items.SquirtGun:
                    if (!avatarCustom.squirtGunVisual.activeInHierarchy &&
                        !avatarCustom.squirtGunVisualF.activeInHierarchy &&
                        !avatarCustom.squirtGunVisualFirstPerson.activeInHierarchy)
                    {
                        customItem = true;
                    }
                    break;
                default:
                    break;
            }
        }

        // While the visuals stay off, this repeats the same show call as OnStateEnter on every
        // update.
        if (customItem)
        {
            animator.GetComponentInParent<CharacterCustomizationHandler>().ShowItemTypeShit(whichItem);
        }
    }
}
