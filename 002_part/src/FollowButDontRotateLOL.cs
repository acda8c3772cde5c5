using UnityEngine;

/// <summary>
/// Keeps the player at its car seat while it rides, without taking the seat's rotation.
/// </summary>
public class FollowButDontRotateLOL : MonoBehaviour
{
    Transform seat;

    public void IGotInACar(Transform where, bool gotIn)
    {
        if (gotIn)
        {
            seat = where;
            transform.SetParent(where);
        }
        else
        {
            seat = null;
            transform.SetParent(CommonVars.playersParent);
        }
    }

    void LateUpdate()
    {
        if (seat)
        {
            transform.position = seat.position;
        }
    }
}
