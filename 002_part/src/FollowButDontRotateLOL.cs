using UnityEngine;

/// <summary>
/// Seats the player in a car and takes it out again. A seated player rides as the seat's third
/// child (after the seat's two visuals) and carries the seat, the car's owner and the seat number
/// in its networked state.
/// </summary>
public class FollowButDontRotateLOL : MonoBehaviour
{
    public void IGotInACar(Transform where, bool gotIn)
    {
        Player player = GetComponent<Player>();
        if (gotIn)
        {
            Item car = where.GetComponentInParent<Item>();
            transform.SetParent(where);
            transform.position = where.position;
            player.inAVehicle = where.gameObject.name;
            player.whoseVehicle = car.ownerName;
            player.myPassengerNum = System.Array.IndexOf(car.seats, where);
        }
        else
        {
            transform.SetParent(CommonVars.playersParent);
            player.inAVehicle = "";
            player.whoseVehicle = "";
            player.myPassengerNum = 0;
        }
    }
}
