using Fusion;
using UnityEngine;

public enum EyeState
{
    Normal,
    Pursuit,
    Cooldown,
    Drug
}

/// <summary>
/// How the player sees the danger around it; for our own player it drives the eye on the screen.
/// </summary>
public class Eye : MonoBehaviour
{
    public EyeState currentState;

    public void Be(EyeState state)
    {
        currentState = state;
        if (GetComponent<NetworkObject>().HasInputAuthority)
        {
            UIStuff.eyeAnimator.SetInteger("State", (int)state);
        }
    }
}
