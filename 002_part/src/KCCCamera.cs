using Fusion.Addons.SimpleKCC;
using UnityEngine;
using Fusion;

public class KCCCamera : NetworkBehaviour
{
    // Private members

    private SimpleKCC _simpleKCC;

	// MonoBehaviour INTERFACE

	void Start()
    {
        _simpleKCC = GetComponentInParent<SimpleKCC>();
    }

    /// <summary>
    /// Runs after Update so the pitch read from SimpleKCC reflects this frame's look input.
    /// </summary>
    public void LateUpdate()
    {
        // The only authority to control camera look rotation/direction is InputAuthority.
        if (Object == null || !Object.HasInputAuthority)
            return;

        // Apply the look pitch to this transform's local rotation.
        Vector2 lookRotation = _simpleKCC.GetLookRotation(true, false);
        // Only the pitch is applied here, leaving yaw to the parent transform.
        transform.localRotation = Quaternion.Euler(lookRotation);
    }
}
