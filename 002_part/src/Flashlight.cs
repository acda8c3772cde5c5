using System.Collections;
using UnityEngine;

/// <summary>
/// The player's flashlight; it flickers when its light hits an entity.
/// </summary>
public class Flashlight : MonoBehaviour
{
    [SerializeField] GameObject lightBeam;

    public void Flicker()
    {
        StartCoroutine(FlickerOnce());
    }

    IEnumerator FlickerOnce()
    {
        lightBeam.SetActive(false);
        yield return new WaitForSeconds(0.1f);
        lightBeam.SetActive(true);
    }
}
