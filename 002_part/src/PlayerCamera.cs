/*
 * Moves this object smoothly toward cameraTarget each frame. When there is no target outside the
 * Menu scene, it picks one from CommonVars.playersParent: the child with Fusion input authority
 * while CommonVars.died is false, otherwise the first child. NextPlayer and PreviousPlayer cycle
 * through those children.
 */
using UnityEngine;

public class PlayerCamera : MonoBehaviour
{
    [SerializeField] private float followPower = default;
    public Transform cameraTarget;

    void Update()
    {
        if (cameraTarget)
        {
            // Each frame covers a fixed share of the remaining gap: with followPower 5 and a 0.02
            // s frame, that share is 10%.
            transform.position = Vector3.Lerp(transform.position, cameraTarget.position, Time.deltaTime * followPower);
        }
        else if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "Menu")
        {
            if (!CommonVars.died)
            {
                foreach (Transform character in CommonVars.playersParent)
                {
                    if (character.gameObject.GetComponent<Fusion.NetworkObject>().HasInputAuthority)
                    {
                        cameraTarget = character;
                    }
                }
            }
            else
            {
                if (CommonVars.playersParent.childCount > 0)
                {
                    cameraTarget = CommonVars.playersParent.GetChild(0);
                }
            }
        }
    }

    public void NextPlayer()
    {
        // Needs cameraTarget set. Indices wrap around, so with three children and the target at
        // index 2, the next target is index 0.
        if (cameraTarget.GetSiblingIndex() + 1 < CommonVars.playersParent.childCount)
        {
            cameraTarget = CommonVars.playersParent.GetChild(cameraTarget.GetSiblingIndex() + 1);
        }
        else
        {
            cameraTarget = CommonVars.playersParent.GetChild(0);
        }
    }

    public void PreviousPlayer()
    {
        if (cameraTarget.GetSiblingIndex() - 1 >= 0)
        {
            cameraTarget = CommonVars.playersParent.GetChild(cameraTarget.GetSiblingIndex() - 1);
        }
        else
        {
            cameraTarget = CommonVars.playersParent.GetChild(CommonVars.playersParent.childCount - 1);
        }
    }
}
