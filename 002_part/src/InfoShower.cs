/*
 * Shows a hint for what the object's forward ray points at, only for the local player with input
 * authority. It casts against the interactables mask, and a second ray on the blockables mask,
 * limited to the hit distance, cancels the hint when something blocks the line. It writes the
 * shared UIStuff.actionText, and the execution order makes its LateUpdate run after components
 * with a lower order.
 */
using UnityEngine;
using Fusion.Addons.SimpleKCC;
using TMPro;

[DefaultExecutionOrder(10000)]
public class InfoShower : MonoBehaviour
{
    [SerializeField] private Player myPlayer;
    [SerializeField] private LayerMask interactables;
    [SerializeField] private LayerMask blockables;
    private RaycastHit hitInfo;
    private RaycastHit blockHitInfo;
    private string myInfoText = "";
    void LateUpdate()
    {
        if (myPlayer != null && myPlayer.spawned && myPlayer.Object.HasInputAuthority)
        {
            string myTempText = "";
            // Starting 0.1 units ahead keeps the ray from hitting colliders right at the origin.
            if (Physics.Raycast(transform.position + transform.forward * 0.1f, transform.forward, out hitInfo, 100f, interactables))
            {
                if (!Physics.Raycast(transform.position + transform.forward * 0.1f, transform.forward, out blockHitInfo, hitInfo.distance, blockables))
                {
                    // Another player's collider shows the player hint and name; the parent check
                    // skips the local player's own collider.
                    if (hitInfo.collider.gameObject.name == "KCCCollider" && hitInfo.collider.transform.parent.gameObject != myPlayer.gameObject)
                    {
                        Player hitPlayer = hitInfo.collider.gameObject.GetComponentInParent<Player>();
                        if (hitPlayer != null)
                        {
                            myTempText = LangStrings.hintPlayer + "\n" + hitPlayer.username;
                        }
                    }
                    else if (hitInfo.collider.gameObject.layer == 12)
                    {
                        myTempText = LangStrings.hintSafeEntity + "\n" + hitInfo.collider.gameObject.name;
                    }
                    else if (hitInfo.collider.gameObject.layer == 14)
                    {
                        Entity hitEntity = hitInfo.collider.gameObject.GetComponentInParent<Entity>();
                        if (hitEntity != null)
                        {
                            myTempText = LangStrings.hintHostileEntity + "\n" + hitEntity.displayName.GetLocalizedString();
                        }
                    }
                }
            }
            if (myTempText != "")
            {
                myInfoText = myTempText;
                UIStuff.actionText.text = myInfoText;
            }
            else
            {
                // Clears the shared text only if it still shows this component's hint, so text set
                // by other code stays.
                if (UIStuff.actionText.text == myInfoText)
                {
                    UIStuff.actionText.text = "";
                }
                myInfoText = "";
            }
        }
        else
        {
            if (UIStuff.actionText.text == myInfoText)
            {
                UIStuff.actionText.text = "";
            }
            myInfoText = "";
        }
    }
}
