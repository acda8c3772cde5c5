using System;
using UnityEngine.Localization;

/// <summary>
/// One subtitle: its lines and how long each one stays.
/// </summary>
[Serializable]
public class Subtitle
{
    public LocalizedString[] dialogue;
    public float[] wait;
}
