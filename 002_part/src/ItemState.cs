using Fusion;

/// <summary>
/// The networked half of Item: its state, which CopyBackingFieldsToState fills from the inspector
/// values when it spawns.
/// </summary>
public partial class Item
{
    [Networked] public int volumeInInventory { get; set; }
    [Networked] public float charge { get; set; }
    [Networked] public bool spawned { get; set; }
    [Networked] public bool locked { get; set; }
    [Networked] public int collected { get; set; }
    [Networked] public float carSpeed { get; set; }
    [Networked] public string access { get; set; }
    [Networked] public string ownerName { get; set; }
    [Networked] public bool hasADriver { get; set; }
    [Networked] public bool exitLevelisSet { get; set; }
    [Networked] public string theLevelIWouldBringToOnLevel0 { get; set; }
    [Networked] public string theLevelIWouldBringToOnLevelMinus0 { get; set; }
    [Networked] public string theLevelIWouldBringToOnLevel1 { get; set; }
    [Networked] public string theLevelIWouldBringToOnLevel2 { get; set; }
    [Networked] public string theLevelIWouldBringToOnLevel3 { get; set; }
    [Networked] public string theLevelIWouldBringToOnLevel4 { get; set; }
    [Networked] public string theLevelIWouldBringToOnLevel6 { get; set; }
    [Networked] public string theLevelIWouldBringToOnLevel12 { get; set; }
    [Networked] public string theLevelIWouldBringToOnLevel19 { get; set; }
    [Networked] public string theLevelIWouldBringToOnLevel69 { get; set; }
    [Networked] public string theLevelIWouldBringToOnLevel202 { get; set; }
    [Networked] public string theLevelIWouldBringToOnLevelFun { get; set; }
    [Networked] public string theLevelIWouldBringToOnManilaRoom { get; set; }
    [Networked] public string theLevelIWouldBringToOnTheHub { get; set; }
    [Networked] public string theLevelIWouldBringToOnEntityTest { get; set; }

    /// <summary>
    /// The name of the player in the driver's seat (seat 0, whose third child is a seated player);
    /// null when nobody sits there.
    /// </summary>
    public string driverID
    {
        get
        {
            return seats.Length > 0 && seats[0].childCount > 2 ? seats[0].GetChild(2).GetComponent<Player>().username : null;
        }
    }

    /// <summary>
    /// What another peer sees when a player gets in or out: the door opens with its sound and the
    /// player takes or leaves its seat.
    /// </summary>
    public void CarAnimation(bool entering, Player who)
    {
        carDoor.Play();
        doors[who.myPassengerNum].GetComponent<UnityEngine.Animation>().Play();
        who.GetComponent<FollowButDontRotateLOL>().IGotInACar(seats[who.myPassengerNum], entering);
    }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_DisownVehicle()
    {
        ownerName = "";
        access = "Unlocked";
    }
}
