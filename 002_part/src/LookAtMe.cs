/*
 * Turns this object's forward to match a camera every frame once it has spawned on the network, so
 * it faces the same way as the view.
 */
using UnityEngine;
using Fusion;

public class LookAtMe : NetworkBehaviour
{
    public Transform theCamera;
    bool ready;
    public override void Spawned()
    {
        ready = true;
    }
    public void LateUpdate()
    {
        if (ready)
        {
            if (theCamera && theCamera.gameObject.activeInHierarchy)
            {
                transform.forward = theCamera.forward;
            }
            else if (GameObject.FindGameObjectWithTag("MainCamera"))
            {
                // This only picks up the camera, so alignment begins on the next frame.
                theCamera = GameObject.FindGameObjectWithTag("MainCamera").transform;
            }
        }
    }
}
