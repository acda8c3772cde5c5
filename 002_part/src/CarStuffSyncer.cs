using Fusion;
using UnityEngine;

/// <summary>
/// Keeps the car's engine sound in step with its driver on every peer.
/// </summary>
public class CarStuffSyncer : NetworkBehaviour
{
    [SerializeField] AudioSource engineSound;

    [Rpc]
    public void RPC_DriverEntered(bool entered)
    {
        if (entered)
        {
            engineSound.Play();
        }
        else
        {
            engineSound.Stop();
        }
    }
}
