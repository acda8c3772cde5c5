using UnityEngine;

/// <summary>
/// The panel where a player banned for a bad username appeals the ban.
/// </summary>
public class Appeal : MonoBehaviour
{
}
