/*
 * Spawns players, their cars, entities and items into a networked level through the shared runner,
 * and in the scene named "Level 69" it also seats each player in a car and runs a timed start.
 * SpawnAPlayer must run first, because it stores the vehicles parent that the car lookup and the
 * Level 3 door locking read later. SpawnItemsAndEntities fills entities and items up to their
 * limits and makes sure at least one exit item is present. Placement repeatedly draws random spawn
 * points until it finds one with no player or item on it.
 */
using Fusion;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using TMPro;

public class ObjectSpawner : NetworkBehaviour
{
    [SerializeField] private Player _playerPrefab;
    [SerializeField] private int maximumNumberOfEntities;
    [SerializeField] private Entity[] entities;
    [SerializeField] private Transform[] entitySpawnPoints;
    [SerializeField] private int maximumNumberOfItems;
    [SerializeField] private List<Item> items;
    [SerializeField] private Item entityChips;
    [SerializeField] private Item knifeHitEffect;
    [SerializeField] private Transform[] itemSpawnPoints;
    [SerializeField] private Transform[] itemWallSpawnPoints;
    [SerializeField] private Transform[] vehicleSpawnPoints;
    [SerializeField] private Item[] level3CarRoomDoors;
    [SerializeField] private NetworkObject[] vehicles;
    /// <summary>
    /// Scratch values that several methods overwrite; they hold nothing between calls except the
    /// last draw.
    /// </summary>
    private int randomIndex;
    private int randomPosIndex;
    private Entity tempEntity;
    private Item tempItem;
    /// <summary>
    /// Only ever set to true, never cleared, so once an exit item has been seen the exit check
    /// stays satisfied on later calls.
    /// </summary>
    private bool weHaveAtLeastOneExit;
    private int spawnedItems;
    /// <summary>
    /// Counts wall items over the life of this object and is never reset, so wall points used in
    /// earlier calls still count toward the limit.
    /// </summary>
    private int spawnedWallItems;
    /// <summary>
    /// Set in the "Level 69" flow so that SpawnItemsAndEntities does not spawn a second car for the
    /// same player.
    /// </summary>
    private bool alreadySpawnedPlayerCar;
    private Transform carsParent;

    /// <summary>
    /// Fusion calls this when the object spawns. The level is marked as supporting cars whenever at
    /// least one vehicle prefab is assigned.
    /// </summary>
    public override void Spawned()
    {
        if (vehicles.Length != 0)
        {
            CommonVars.gameManager.carSupportedLevel = true;
        }
    }

    public void SpawnAPlayer(PlayerRef player)
    {
        // Respawn points are the children of the object tagged "Respawn". carsParent is stored
        // here for ManagedToWakeUpInTheCar and LockTheDoorsOfEmptyCarRooms to use.
        var respawnPoints = GameObject.FindWithTag("Respawn").transform;
        carsParent = GameObject.FindWithTag("VehiclesParent").transform;

        // Draws respawn points until one has no player within 2 units; when every point has one,
        // the drawn point is shared.
        do
        {
            randomPosIndex = UnityEngine.Random.Range(0, respawnPoints.childCount);
        }
        while (TheresAnotherPlayerNearby(respawnPoints.GetChild(randomPosIndex).position) && AnyPointFree(respawnPoints.Cast<Transform>(), TheresAnotherPlayerNearby));

        // The player is spawned with input authority for the given PlayerRef. The drawn point is
        // then kept on the player and its pose is set again directly.
        var spawnedPlayer = CommonVars.netRunner.Spawn(_playerPrefab, respawnPoints.GetChild(randomPosIndex).position,
            respawnPoints.GetChild(randomPosIndex).rotation, player);
        spawnedPlayer.myRef = player;
        spawnedPlayer.posToSpawnTo = respawnPoints.GetChild(randomPosIndex);
        spawnedPlayer.transform.position = spawnedPlayer.posToSpawnTo.position;
        spawnedPlayer.transform.rotation = spawnedPlayer.posToSpawnTo.rotation;

        // In this scene the game starts frozen. gameStarted stays false until Level69StartProcess
        // sets it, after the intro.
        if (SceneManager.GetActiveScene().name == "Level 69")
        {
            alreadySpawnedPlayerCar = true;
            StartCoroutine(spawnedPlayer.UnFreeze());
            spawnedPlayer.transform.position = spawnedPlayer.posToSpawnTo.position;
            spawnedPlayer.transform.rotation = spawnedPlayer.posToSpawnTo.rotation;
            spawnedPlayer.gameStarted = false;

            // Seat 0 is the driver seat. The driver creates the car, preferring the model they
            // slept in, then the equipped car skin in slot 3, then a default model.
            if (CommonVars.carSeatISleptIn == 0)
            {
                string prefabName;

                if (string.IsNullOrEmpty(CommonVars.carModelISleptIn))
                {
                    prefabName = AccountInfo.equipped_skins[3] != "No Car Default" && !string.IsNullOrEmpty(AccountInfo.equipped_skins[3])
                        ? AccountInfo.equipped_skins[3]
                        : "Free Ehsan Motors Citista";
                }
                else
                {
                    prefabName = CommonVars.carModelISleptIn.Remove(CommonVars.carModelISleptIn.Length - 7); // removes "(Clone)"
                }

                // The car is spawned before the enter-vehicle RPC, because that call reads
                // CommonVars.ourCar. The pose is then put back to the spawn point.
                SpawnThePlayerCar(spawnedPlayer.myRef, prefabName, spawnedPlayer);
                
                spawnedPlayer.RPC_EnterOrExitVehicle(true, CommonVars.ourCar.GetComponentInChildren<Item>(), CommonVars.carSeatISleptIn, true, true);
                spawnedPlayer.transform.position = spawnedPlayer.posToSpawnTo.position;
                spawnedPlayer.transform.rotation = spawnedPlayer.posToSpawnTo.rotation;
                
                StartCoroutine(Level69StartProcess());
            }
            else
            {
                // Passengers turn off the player camera and look for the driver's car that is
                // already present. If it is not found, they wait for it.
                spawnedPlayer.myCamera.gameObject.SetActive(false);
                spawnedPlayer.transform.position = spawnedPlayer.posToSpawnTo.position;
                spawnedPlayer.transform.rotation = spawnedPlayer.posToSpawnTo.rotation;

                if (!ManagedToWakeUpInTheCar())
                {
                    StartCoroutine(TenSecondsWaitForTheDriver());
                }
            }
        }
    }

    /// <summary>
    /// Finds the car under carsParent whose object name equals the saved model name in full,
    /// including any suffix, and whose Item owner matches the saved owner. The local player then
    /// enters it at the saved seat. Returns false when no child matches, for example when the
    /// driver has not joined yet.
    /// </summary>
    private bool ManagedToWakeUpInTheCar()
    {
        for (int i = 0; i < carsParent.childCount; i++)
        {
            if (carsParent.GetChild(i).gameObject.name == CommonVars.carModelISleptIn &&
                carsParent.GetChild(i).GetComponentInChildren<Item>().ownerName == CommonVars.carOwnerISleptIn)
            {
                UIStuff.loadingPanel.SetActive(false);
                CommonVars.ourPlayer.RPC_EnterOrExitVehicle(true, carsParent.GetChild(i).GetComponentInChildren<Item>(), CommonVars.carSeatISleptIn, true, false);
                StartCoroutine(Level69StartProcess());
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Counts down from 10 and checks for the driver's car after each CommonVars.oneSec wait,
    /// giving at most ten checks. If every check fails, the passenger spawns a default car and
    /// enters it at seat 0.
    /// </summary>
    private IEnumerator TenSecondsWaitForTheDriver()
    {
        UIStuff.gameReadyText.SetActive(false);
        UIStuff.loadingPanel.SetActive(true);
        UIStuff.loadingState.text = "Waiting for the driver to join...";

        for (int i = 10; i > 0; i--)
        {
            UIStuff.loadingPanel.SetActive(true);
            UIStuff.loadingState.text = "Waiting for the driver to join " + i + "...";
            yield return CommonVars.oneSec;
            if (ManagedToWakeUpInTheCar())
            {
                yield break;
            }
        }

        UIStuff.loadingPanel.SetActive(false);
        // Level69StartProcess reads carSeatISleptIn at its end, so it must be set to 0 before that
        // coroutine starts.
        CommonVars.carSeatISleptIn = 0; // the passenger now drives, so the engine is turned on at the end
        SpawnThePlayerCar(CommonVars.ourPlayer.myRef, "Free Ehsan Motors Citista", CommonVars.ourPlayer);
        CommonVars.ourPlayer.RPC_EnterOrExitVehicle(true, CommonVars.ourCar.GetComponentInChildren<Item>(), 0, true, true);
        StartCoroutine(Level69StartProcess());
    }

    /// <summary>
    /// Intro sequence: one CommonVars.oneSec wait, then the ready text and the car's cinematic
    /// camera, then about six more seconds before gameStarted is set. The engine is started only
    /// for seat 0, so passengers never start it.
    /// </summary>
    private IEnumerator Level69StartProcess()
    {
        yield return CommonVars.oneSec;

        UIStuff.gameReadyText.SetActive(true);
        
        CommonVars.ourPlayer.theCarImIn.cinematicCamera.SetActive(true);

        yield return new WaitForSeconds(1f);

        UIStuff.gameReadyText.SetActive(true);

        yield return new WaitForSeconds(5f);

        CommonVars.ourPlayer.gameStarted = true;

        UIStuff.gameReadyText.SetActive(false);

        CommonVars.ourPlayer.theCarImIn.cinematicCamera.SetActive(false);

        if (CommonVars.carSeatISleptIn == 0)
        {
            CommonVars.ourPlayer.TurnOnTheEngine(CommonVars.ourCar.GetComponentInChildren<Item>(), true, 0);
        }
    }

    /// <summary>
    /// Order of work: the player's own car, entities up to their limit, items up to their limit, a
    /// fallback item when no exit exists, and in Level 3 the door locking.
    /// </summary>
    public void SpawnItemsAndEntities(PlayerRef inputAuth, string myVehicle, Player me)
    {
        // The car is skipped for "No Car Default", for levels with no vehicle prefabs, and when
        // the "Level 69" flow has already spawned it.
        if (myVehicle != "No Car Default" && vehicles != null && vehicles.Length != 0 && !alreadySpawnedPlayerCar)
        {
            SpawnThePlayerCar(inputAuth, myVehicle, me);
        }

        if (FindObjectsOfType<Entity>().Length < maximumNumberOfEntities)
        {
            // The loop spawns only what the existing entities leave of the maximum.
            for (int i = FindObjectsOfType<Entity>().Length; i < maximumNumberOfEntities; ++i)
            {
                randomIndex = UnityEngine.Random.Range(0, entities.Length);
                // Types whose live count equals their maximumNumber are skipped by drawing again;
                // once every type is full, no more are spawned.
                if (entities.All(MaximumNumberOfEntityReached)) break;
                while (MaximumNumberOfEntityReached(entities[randomIndex]))
                    randomIndex = UnityEngine.Random.Range(0, entities.Length);

                randomPosIndex = UnityEngine.Random.Range(0, entitySpawnPoints.Length);

                // Entities are spawned with input authority, and state authority is then released
                // once they are placed.
                tempEntity = CommonVars.netRunner.Spawn(entities[randomIndex],
                    entitySpawnPoints[randomPosIndex].position, entitySpawnPoints[randomPosIndex].rotation, inputAuth);

                // The NavMeshAgent is turned off while the transform is set, because an enabled
                // agent drives the position itself. It is turned back on at the new point.
                tempEntity.gameObject.GetComponent<NavMeshAgent>().enabled = false;
                tempEntity.transform.SetPositionAndRotation(entitySpawnPoints[randomPosIndex].position, entitySpawnPoints[randomPosIndex].rotation);
                tempEntity.gameObject.GetComponent<NavMeshAgent>().enabled = true;
                tempEntity.GetComponent<NetworkObject>().ReleaseStateAuthority();
            }
        }

        // Only top-level items are counted, so items parented under another object do not use up
        // the item limit. The count starts again on each call.
        spawnedItems = 0;
        foreach (var item in FindObjectsOfType<Item>())
        {
            if (!item.transform.parent)
            {
                ++spawnedItems;
            }
        }

        if (spawnedItems < maximumNumberOfItems)
        {
            for (int i = spawnedItems; i < maximumNumberOfItems; i++)
            {
                // Guards the draw, because entries are removed from items as their types fill up
                // and the list can become empty.
                if (items.Count > 0)
                {
                    // Once every wall point has been used, only non-wall items are picked. The
                    // counter is compared with Length - 1, so with 3 wall points the fourth wall
                    // item is the first one refused. With only wall items left, spawning stops.
                    if (spawnedWallItems > itemWallSpawnPoints.Length - 1)
                    {
                        if (items.All(item => item.onWall)) break;
                        randomIndex = UnityEngine.Random.Range(0, items.Count);
                        while (items[randomIndex].onWall)
                            randomIndex = UnityEngine.Random.Range(0, items.Count);
                    }
                    else
                    {
                        randomIndex = UnityEngine.Random.Range(0, items.Count);
                    }

                    // A wall item raises spawnedWallItems before it is placed, so the check above
                    // sees it on the next pass of the loop.
                    if (items[randomIndex].onWall)
                    {
                        ++spawnedWallItems;

                        do
                        {
                            randomPosIndex = UnityEngine.Random.Range(0, itemWallSpawnPoints.Length);
                        }
                        while (TheresAnotherItemNearby(itemWallSpawnPoints[randomPosIndex].position) && AnyPointFree(itemWallSpawnPoints, TheresAnotherItemNearby));


                        tempItem = CommonVars.netRunner.Spawn(items[randomIndex], itemWallSpawnPoints[randomPosIndex].position,
                        itemWallSpawnPoints[randomPosIndex].rotation);
                        // State authority is released after each spawn, just as it is for
                        // entities.
                        tempItem.GetComponent<NetworkObject>().ReleaseStateAuthority();
                        tempItem.transform.SetPositionAndRotation(itemWallSpawnPoints[randomPosIndex].position, itemWallSpawnPoints[randomPosIndex].rotation);
                    }
                    else
                    {
                        // When every point is taken, the drawn one is shared; the item's own spread
                        // keeps them apart.
                        do
                        {
                            randomPosIndex = UnityEngine.Random.Range(0, itemSpawnPoints.Length);
                        }
                        while (TheresAnotherItemNearby(itemSpawnPoints[randomPosIndex].position) && AnyPointFree(itemSpawnPoints, TheresAnotherItemNearby));
                        
                        
                        tempItem = CommonVars.netRunner.Spawn(items[randomIndex], itemSpawnPoints[randomPosIndex].position,
                        itemSpawnPoints[randomPosIndex].rotation);
                        tempItem.GetComponent<NetworkObject>().ReleaseStateAuthority();
                        tempItem.transform.SetPositionAndRotation(itemSpawnPoints[randomPosIndex].position, itemSpawnPoints[randomPosIndex].rotation);
                    }

                    // Random.Range with int arguments excludes the upper bound, so flashlights and
                    // squirt guns get a charge from 20 to 69 and chips from 2 to 9. Mathf.Ceil
                    // leaves these whole numbers unchanged.
                    if (tempItem.itemName == Items.Flashlight || tempItem.itemName == Items.SquirtGun)
                        tempItem.charge = Mathf.Ceil(UnityEngine.Random.Range(20, 70));

                    if (tempItem.itemName == Items.Chips)
                        tempItem.charge = Mathf.Ceil(UnityEngine.Random.Range(2, 10));

                    // When this item type reaches its maximumNumber, its entry is removed from the
                    // serialized list, so later draws and later calls never pick it again. For
                    // example, with maximumNumber 2 and one copy already present, spawning a
                    // second copy removes the entry.
                    if (MaximumNumberOfItemReached(tempItem))
                        items.RemoveAt(randomIndex);
                }
            }

            // Runs only when items were spawned in this call, because it sits inside the
            // item-limit branch.
            foreach (var item in FindObjectsOfType<Item>())
            {
                if (item.isExit)
                    weHaveAtLeastOneExit = true;
            }

            // With no exit present, one copy of the first entry in items is placed on a free wall
            // point or floor point, chosen by that entry's onWall.
            if (!weHaveAtLeastOneExit)
            {
                if (items[0].onWall)
                {
                    do
                    {
                        randomPosIndex = UnityEngine.Random.Range(0, itemWallSpawnPoints.Length);
                    }
                    while (TheresAnotherItemNearby(itemWallSpawnPoints[randomPosIndex].position) && AnyPointFree(itemWallSpawnPoints, TheresAnotherItemNearby));


                    tempItem = CommonVars.netRunner.Spawn(items[0], itemWallSpawnPoints[randomPosIndex].position,
                    itemWallSpawnPoints[randomPosIndex].rotation);
                    tempItem.transform.SetPositionAndRotation(itemWallSpawnPoints[randomPosIndex].position, itemWallSpawnPoints[randomPosIndex].rotation);
                }
                else
                {
                    do
                    {
                        randomPosIndex = UnityEngine.Random.Range(0, itemSpawnPoints.Length);
                    }
                    while (TheresAnotherItemNearby(itemSpawnPoints[randomPosIndex].position) && AnyPointFree(itemSpawnPoints, TheresAnotherItemNearby));

                    tempItem = CommonVars.netRunner.Spawn(items[0], itemSpawnPoints[randomPosIndex].position,
                    itemSpawnPoints[randomPosIndex].rotation);
                    tempItem.transform.SetPositionAndRotation(itemSpawnPoints[randomPosIndex].position, itemSpawnPoints[randomPosIndex].rotation);
                }

            }
        }

        // Level 3 then locks the doors of car rooms that have no car. This relies on SpawnAPlayer
        // having already set carsParent.
        if (SceneManager.GetActiveScene().name == "Level 3")
        {
            LockTheDoorsOfEmptyCarRooms();
        }
    }

    /// <summary>
    /// Drops an entityChips item at the corpse position unless an item already sits at that exact
    /// point. Its charge is a whole number from 20 to 99.
    /// </summary>
    public void SpawnEntityChips(Vector3 entityCorpse)
    {
        if (!TheresAnotherItemNearby(entityCorpse))
        {
            tempItem = CommonVars.netRunner.Spawn(entityChips, entityCorpse, Quaternion.identity);
            tempItem.charge = float.Parse((int.Parse(Mathf.Ceil(UnityEngine.Random.Range(20, 100)).ToString())).ToString());
            tempItem.transform.SetPositionAndRotation(entityCorpse, Quaternion.identity);
        }
    }

    /// <summary>
    /// Spawns the hit effect facing along forward unless an item already sits at that point. Its
    /// charge is from 20 to 99.
    /// </summary>
    public void SpawnKnifeEffect(Vector3 where, Vector3 forward)
    {
        if (!TheresAnotherItemNearby(where))
        {
            tempItem = CommonVars.netRunner.Spawn(knifeHitEffect, where, Quaternion.LookRotation(forward));
            tempItem.charge = Mathf.Ceil(UnityEngine.Random.Range(20, 100));
            tempItem.transform.SetPositionAndRotation(where, Quaternion.LookRotation(forward));
            tempItem.transform.forward = forward;
        }
    }

    /// <summary>
    /// If any car under the vehicles parent already belongs to this username, that car becomes
    /// CommonVars.ourCar and nothing is spawned.
    /// </summary>
    public void SpawnThePlayerCar(PlayerRef inputAuth, string myCar, Player me)
    {
        int closestSpawnPoint;

        for (int i = 0; i < GameObject.FindWithTag("VehiclesParent").transform.childCount; i++)
        {
            if (GameObject.FindWithTag("VehiclesParent").transform.GetChild(i).GetComponentInChildren<Item>().ownerName == me.username)
            {
                CommonVars.ourCar = GameObject.FindWithTag("VehiclesParent").transform.GetChild(i).GetComponentInChildren<NetworkObject>();
                return;
            }
        }

        if (!string.IsNullOrEmpty(myCar))
        {
            // Chooses the nearest vehicle point that is at least 4 units away and has no player or
            // car near it. For points at 3, 6 and 5 units with none blocked, it picks the one at
            // 5. When no point qualifies, index 0 is used.
            closestSpawnPoint = 0;
            float closestDistance = Mathf.Infinity;

            for (int i = 0; i < vehicleSpawnPoints.Length; i++)
            {
                float distance = Vector3.Distance(me.transform.position, vehicleSpawnPoints[i].position);
                if (distance >= 4f && distance < closestDistance && !TheresAPlayerOrCarNearby(vehicleSpawnPoints[i].position))
                {
                    closestSpawnPoint = i;
                    closestDistance = distance;
                }
            }

            foreach (NetworkObject car in vehicles)
            {
                // The car spawns only when the prefab name matches and the player is the local
                // account.
                if (car.gameObject.name == myCar && me.username == AccountInfo.username)
                {
                    // The callback sets the pose, clears the Rigidbody velocities and wakes it up
                    // before the object is handed back. Physics.SyncTransforms then pushes the new
                    // transform to the physics scene at once.
                    CommonVars.ourCar = CommonVars.netRunner.Spawn(car, vehicleSpawnPoints[closestSpawnPoint].position, vehicleSpawnPoints[closestSpawnPoint].rotation, inputAuth,
                    (runner, obj) =>
                    {
                        obj.transform.SetPositionAndRotation(vehicleSpawnPoints[closestSpawnPoint].position, vehicleSpawnPoints[closestSpawnPoint].rotation);

                        var theCarRigitbody = obj.GetComponent<Rigidbody>();
                        theCarRigitbody.position = vehicleSpawnPoints[closestSpawnPoint].position;
                        theCarRigitbody.rotation = vehicleSpawnPoints[closestSpawnPoint].rotation;
                        theCarRigitbody.linearVelocity = Vector3.zero;
                        theCarRigitbody.angularVelocity = Vector3.zero;
                        theCarRigitbody.WakeUp();
                        Physics.SyncTransforms();

                    });

                    // When the spawned object sits under a BuggyControl, the NetworkObject on that
                    // parent is used as the car instead.
                    if (CommonVars.ourCar.transform.parent.GetComponent<BuggyControl>() != null)
                    {
                        CommonVars.ourCar = CommonVars.ourCar.transform.parent.GetComponent<NetworkObject>();
                    }

                    var item = CommonVars.ourCar.GetComponentInChildren<Item>();

                    // In "Level 69" anyone may use the car. Everywhere else, access is limited to
                    // the owner's username.
                    item.access = SceneManager.GetActiveScene().name == "Level 69" ? "Unlocked" : me.username;
                    
                    item.ownerName = me.username;
                    // The spawn pose is stored on the item with doTeleportation set, together with
                    // the authority assignment that follows.
                    item.teleportPos = vehicleSpawnPoints[closestSpawnPoint].position;
                    item.teleportRot = vehicleSpawnPoints[closestSpawnPoint].rotation;
                    item.doTeleportation = true;

                    item.AssignProperAuthority(inputAuth);
                }
            }
        }
    }

    /// <summary>
    /// The 0.01 threshold means only an item at practically the same position counts, so this tells
    /// whether a point is already occupied.
    /// </summary>
    private bool TheresAnotherItemNearby(Vector3 what)
    {
        foreach (var item in FindObjectsOfType<Item>())
        {
            if (Vector3.Distance(item.transform.position, what) < 0.01f)
                return true;
        }

        return false;
    }

    // Whether any of the points is not taken, so a draw for a free one can end.
    private static bool AnyPointFree(IEnumerable<Transform> points, System.Func<Vector3, bool> taken) => points.Any(point => !taken(point.position));

    /// <summary>
    /// Any player within 2 units counts as a blocker for a respawn point.
    /// </summary>
    private bool TheresAnotherPlayerNearby(Vector3 what)
    {
        foreach (var player in FindObjectsOfType<Player>())
        {
            if (Vector3.Distance(player.transform.position, what) < 2f)
                return true;
        }

        return false;
    }

    /// <summary>
    /// A point is blocked by a player within 2 units or a Vehicle item within 4 units. Both loops
    /// run in full even after a match.
    /// </summary>
    private bool TheresAPlayerOrCarNearby(Vector3 what)
    {
        bool playerNearby = false, carNearby = false;

        foreach (var player in FindObjectsOfType<Player>())
        {
            if (Vector3.Distance(player.transform.position, what) < 2f)
                playerNearby = true;
        }

        foreach (var item in FindObjectsOfType<Item>())
        {
            if (item.itemName == Items.Vehicle && Vector3.Distance(item.transform.position, what) < 4f)
                carNearby = true;
        }

        return playerNearby || carNearby;
    }

    /// <summary>
    /// Counts live entities sharing this entityName and returns true only when that count equals
    /// maximumNumber exactly.
    /// </summary>
    private bool MaximumNumberOfEntityReached(Entity ofWhat)
    {
        int currentNumberOfChildEntities = 0;
        foreach (var entity in FindObjectsOfType<Entity>())
        {
            if (entity.entityName == ofWhat.entityName)
                ++currentNumberOfChildEntities;
        }

        if (currentNumberOfChildEntities == ofWhat.maximumNumber)
            return true;

        return false;
    }

    /// <summary>
    /// Same rule as for entities, keyed by itemName. It counts every Item, including parented ones.
    /// </summary>
    private bool MaximumNumberOfItemReached(Item ofWhat)
    {
        int currentNumberOfChildItems = 0;
        foreach (var item in FindObjectsOfType<Item>())
        {
            if (item.itemName == ofWhat.itemName)
                ++currentNumberOfChildItems;
        }

        if (currentNumberOfChildItems == ofWhat.maximumNumber)
            return true;

        return false;
    }

    /// <summary>
    /// Every door is locked first. Door i is then unlocked when any child of carsParent lies within
    /// 2 units of vehicle spawn point i. This means the doors array is ordered to match
    /// vehicleSpawnPoints. For example, a car at point 1 unlocks level3CarRoomDoors[1] only.
    /// </summary>
    public void LockTheDoorsOfEmptyCarRooms()
    {
        foreach (var door in level3CarRoomDoors)
        {
            door.locked = true;
        }

        for (int i = 0; i < vehicleSpawnPoints.Length; i++)
        {
            for (int j = 0; j < carsParent.childCount; j++)
            {
                if (Vector3.Distance(vehicleSpawnPoints[i].position, carsParent.GetChild(j).position) < 2f)
                    level3CarRoomDoors[i].locked = false;
            }
        }
    }
}
