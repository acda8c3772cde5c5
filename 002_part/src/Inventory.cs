using Fusion;
using UnityEngine;

/// <summary>
/// The player's visible belongings: the pockets that show carried almond water and a flashlight.
/// </summary>
public class Inventory : NetworkBehaviour
{
    public GameObject almondWaterPocket;
    public GameObject flashlightPocket;

    /// <summary>
    /// Announces a freshly spawned player with its equipped skins, and shows its pockets.
    /// </summary>
    [Rpc]
    public void RPC_ImSpawned(string[] skins)
    {
        ShowPockets();
    }

    /// <summary>
    /// Hangs the pockets on the hips of a newly loaded avatar.
    /// </summary>
    public void SpawnItemVisuals(Animator avatar, bool show)
    {
        Transform hips = avatar.transform.Find("Armature/Hips");
        if (hips)
        {
            almondWaterPocket.transform.SetParent(hips, false);
            flashlightPocket.transform.SetParent(hips, false);
        }
        if (show)
        {
            ShowPockets();
        }
    }

    void ShowPockets()
    {
        InventoryUtil inventory = GetComponent<InventoryUtil>();
        inventory.Load();
        almondWaterPocket.SetActive(inventory.items.Get(Items.AlmondWater) > 0);
        flashlightPocket.SetActive(inventory.items.Get(Items.Flashlight) > 0);
    }
}
