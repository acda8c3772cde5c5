/*
 * Toggles a light object and this mesh's emission together, using the light's active state to
 * decide which way to switch.
 */
using UnityEngine;

public class ToggleMyEmission : MonoBehaviour
{
    [SerializeField] private Color turnedOnColor;
    [SerializeField] GameObject light;
    Material myMat;

    public void ToggleEmission()
    {
        // Reading material gives this renderer its own material instance, so other objects sharing
        // the material are not changed.
        myMat = GetComponent<MeshRenderer>().material;

        if (!light.activeInHierarchy)
        {
            myMat.SetColor("_EmissionColor", turnedOnColor);
            myMat.EnableKeyword("_EMISSION");
            light.SetActive(true);
        }
        else
        {
            myMat.SetColor("_EmissionColor", Color.black);
            myMat.DisableKeyword("_EMISSION");
            light.SetActive(false);
        }
    }
}
