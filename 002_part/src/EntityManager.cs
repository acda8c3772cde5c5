using UnityEngine;

/// <summary>
/// Gathers the alerts raised when our player is hurt, and sends patrolling entities running
/// toward the player.
/// </summary>
public class EntityManager : MonoBehaviour
{
    [HideInInspector] public float alert;
    [HideInInspector] public Vector3 alertOrientation;
    [HideInInspector] public Vector3 backupDirection;

    public void DecideToRun()
    {
        if (alert <= 0)
        {
            return;
        }
        alert = 0;
        foreach (Entity entity in FindObjectsOfType<Entity>())
        {
            if (entity.entityName != EntityType.Smiler && entity.myState == Entity.EntityState.Patrolling && entity.Object.HasStateAuthority)
            {
                entity.Alert(CommonVars.ourPlayer.Object);
            }
        }
    }
}
