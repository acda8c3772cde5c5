using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// The level's manager: it carries the level's ObjectSpawner and registers the level's shared
/// references when the scene starts.
/// </summary>
public class GameManager : MonoBehaviour
{
    [HideInInspector] public bool carSupportedLevel;
    [SerializeField] Transform sleepPos;

    void Awake()
    {
        CommonVars.gameManager = this;
        CommonVars.playersParent = GameObject.FindWithTag("PlayersParent").transform;
        CommonVars.entityManager = FindObjectOfType<EntityManager>();
        if (sleepPos)
        {
            CommonVars.sleepPos = sleepPos;
        }
    }

    /// <summary>
    /// Removes the cars whose owner is no longer in the game, once the leaving player is gone.
    /// </summary>
    public void CleanTheCars()
    {
        StartCoroutine(CleanTheCarsNextFrame());
    }

    IEnumerator CleanTheCarsNextFrame()
    {
        yield return null;
        var usernames = FindObjectsOfType<Player>().Select(player => player.username).ToList();
        foreach (Transform car in GameObject.FindWithTag("VehiclesParent").transform)
        {
            Item vehicle = car.GetComponentInChildren<Item>();
            if (vehicle && !string.IsNullOrEmpty(vehicle.ownerName) && !usernames.Contains(vehicle.ownerName))
            {
                vehicle.KickEveryoneAndDespawn();
            }
        }
    }
}
