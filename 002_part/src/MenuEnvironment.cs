/*
 * Holds post-processing profiles for the menu room, along with its ceiling, floor and wall
 * renderers and the candidate materials for each, all assigned as inspector fields.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class MenuEnvironment : MonoBehaviour
{
    [SerializeField] private VolumeProfile[] imageEffects;

    [SerializeField] private MeshRenderer cieling;
    [SerializeField] private MeshRenderer floor;
    [SerializeField] private MeshRenderer wall1;
    [SerializeField] private MeshRenderer wall2;
    [SerializeField] private MeshRenderer wall3;
    [SerializeField] private MeshRenderer wall4;
    [SerializeField] private Material[] cielingMats;
    [SerializeField] private Material[] wallMats;
    [SerializeField] private Material[] floorMats;

}
