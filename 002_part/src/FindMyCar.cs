using UnityEngine;

/// <summary>
/// Sits on a car seat; seats the players that the network says are riding in it.
/// </summary>
public class FindMyCar : MonoBehaviour
{
    public void Find()
    {
        foreach (Player player in FindObjectsOfType<Player>())
        {
            if (player.inAVehicle == gameObject.name && !player.Object.HasInputAuthority)
            {
                player.GetComponent<FollowButDontRotateLOL>().IGotInACar(transform, true);
            }
        }
    }
}
