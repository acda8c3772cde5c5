/*
 * Puts the held-item visual on the avatar and passes the avatar URL and first-person flag to the
 * SkinLoader found under this object. Each item has three visuals, and ShowItemTypeShit picks one
 * of them from the SkinLoader's state when it is called. SetFirstPerson, or the animator's female
 * flag, must therefore be set before an item is shown. HideItemTypeShit turns all three off, so it
 * works whichever one was shown.
 */
using UnityEngine;

/// <summary>
/// Dresses the player's avatar: its skin, first person view, and the item held in the hand, which
/// has a visual for the default body, one for the female body (F) and one for first person.
/// </summary>
public class CharacterCustomizationHandler : MonoBehaviour
{
    public GameObject knifeVisual, knifeVisualF, knifeVisualFirstPerson;
    public GameObject flashlightVisual, flashlightVisualF, flashlightVisualFirstPerson;
    public GameObject almondWaterVisual, almondWaterVisualF, almondWaterVisualFirstPerson;
    public GameObject greasyMarshmallowsVisual, greasyMarshmallowsVisualF, greasyMarshmallowsVisualFirstPerson;
    public GameObject squirtGunVisual, squirtGunVisualF, squirtGunVisualFirstPerson;

    /// <summary>
    /// Searches itself and its children, inactive ones included, on every access; with no
    /// SkinLoader, every member below throws.
    /// </summary>
    SkinLoader skinLoader
    {
        get
        {
            return GetComponentInChildren<SkinLoader>(true);
        }
    }

    public void SetFirstPerson()
    {
        skinLoader.firstPerson = true;
    }

    public void ApplyCustomization(string avatar)
    {
        skinLoader.avatarUrl = avatar;
        // The URL is set before the load call so that the load reads the new avatar.
        skinLoader.LoadMyFuckingAvatar();
    }

    public void ShowItemTypeShit(Items item)
    {
        // Only the one matching visual is turned on; other items' visuals stay as they are, so
        // callers hide the previous item themselves.
        GameObject[] visuals = VisualsOf(item);
        if (visuals == null)
        {
            return;
        }
        // A missing animator counts as not female through Unity's bool conversion, so the default
        // body is used.
        bool female = skinLoader.myAnimator && skinLoader.myAnimator.GetBool("female");
        // First person wins over body type: a female avatar in first person gets index 2, and in
        // third person index 1.
        visuals[skinLoader.firstPerson ? 2 : female ? 1 : 0].SetActive(true);
    }

    public void HideItemTypeShit(Items item)
    {
        GameObject[] visuals = VisualsOf(item);
        if (visuals == null)
        {
            return;
        }
        // All three visuals are turned off, so a change of view between show and hide leaves none
        // of them visible.
        foreach (GameObject visual in visuals)
        {
            visual.SetActive(false);
        }
    }

    /// <summary>
    /// Each array is ordered default, female, first person to match the index chosen in
    /// ShowItemTypeShit. Items with no hand visual, such as Fists or Door, give null, and both
    /// callers then do nothing.
    /// </summary>
    GameObject[] VisualsOf(Items item)
    {
        switch (item)
        {
            case Items.Knife:
                return new[] { knifeVisual, knifeVisualF, knifeVisualFirstPerson };
            case Items.Flashlight:
                return new[] { flashlightVisual, flashlightVisualF, flashlightVisualFirstPerson };
            case Items.AlmondWater:
                return new[] { almondWaterVisual, almondWaterVisualF, almondWaterVisualFirstPerson };
            case Items.GreasyMarshmallows:
                return new[] { greasyMarshmallowsVisual, greasyMarshmallowsVisualF, greasyMarshmallowsVisualFirstPerson };
            case Items.SquirtGun:
                return new[] { squirtGunVisual, squirtGunVisualF, squirtGunVisualFirstPerson };
            default:
                return null;
        }
    }
}
