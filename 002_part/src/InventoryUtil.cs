using System.Collections.Generic;
using Fusion;
using UnityEngine;

/// <summary>
/// What the player carries. Our own player starts with the inventory saved on the account.
/// </summary>
public class InventoryUtil : MonoBehaviour
{
    public class Counts
    {
        readonly Dictionary<Items, int> counts = new Dictionary<Items, int>();

        public int Get(Items item)
        {
            return TryGet(item, out int count) ? count : 0;
        }

        public bool TryGet(Items item, out int count)
        {
            return counts.TryGetValue(item, out count);
        }

        internal void Set(Items item, int count)
        {
            counts[item] = count;
        }
    }

    public float flashlightBattery;
    public readonly Counts weapons = new Counts();
    public readonly Counts items = new Counts();
    bool loaded;

    void Start()
    {
        Load();
    }

    /// <summary>
    /// Loads the saved counts once: at Start, or earlier when the pockets are first shown.
    /// </summary>
    public void Load()
    {
        if (loaded)
        {
            return;
        }
        loaded = true;
        // The saved inventory reads "battery&squirt&water&marshmallows&kits&hp"; Player takes the hp.
        string[] saved = AccountInfo.inventory.Split('&');
        if (GetComponent<NetworkObject>().HasInputAuthority && saved.Length > 4)
        {
            flashlightBattery = float.Parse(saved[0]);
            weapons.Set(Items.SquirtGun, int.Parse(saved[1]));
            items.Set(Items.AlmondWater, int.Parse(saved[2]));
            items.Set(Items.GreasyMarshmallows, int.Parse(saved[3]));
            items.Set(Items.HealthKit, int.Parse(saved[4]));
        }
    }
}
