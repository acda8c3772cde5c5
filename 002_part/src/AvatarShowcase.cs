using TMPro;
using UnityEngine;

/// <summary>
/// Shows an avatar with the staff commentary written about it.
/// </summary>
public class AvatarShowcase : MonoBehaviour
{
    public TMP_Text commentaryTitleShowcase;
    public TMP_Text commentaryShowcase;
}
