using Fusion;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Localization;
using System.Linq;
using System;


public partial class Item : NetworkBehaviour, IDespawned
{
    //This is a lot fucking harder than you can imagine
    //I wanted chips to show visually how many bites were done to them
    //The problem? Despite all chips having the exact NETWORKED SAME value on their networked "charge" variable, they would all show as if they were fully charged
    //Seems like Fusion only syncs from the HOST to everyone else, but the HOST doesn't count on knowing how much charge the chip has (since he doesn't modify it)
    //But, the wierd thing, is that every single client is only syncing with the host... so yea, and now by the gods, what can I do?
    //I had to use a awkard trick of removing all the charges from all chips randomly and back to where they were
    //It's happy to report it worked NICELY


    [SerializeField] GameObject[] chipsVisual;
    [SerializeField] GameObject[] chipsVisualBG;


    public bool collectible = true; //Some props may not be collectible by default (pace, gravel...)
    public bool randomPos = true;
    public LocalizedString itemDisplayName;
    public Items itemName;
    public int maximumNumber; //lets say that some "chips", you want that only two of those per player, not 5 or 10 per player, maximum       
    [SerializeField] int _volumeInInventory; //Some props may not be collectible by default (pace, gravel...), so it should have a volume as if it was different from the initial one GameObject has
    public bool onWall;

    public GameObject outline; //The object with the outline which, if all set in a list, has an effect in the outline effect

    public bool isExit; //some items you should NOT be able to exit the level from (the Taxi Guy, Level 0 the two Level Exit... )

    public Transform doorTeleportTarget;

    [SerializeField] string[] levelsToLoadWhenInLevelMinus0, levelsToLoadWhenInLevel0, levelsToLoadWhenInManilaRoom,
        levelsToLoadWhenInLevel1, levelsToLoadWhenInLevel2, levelsToLoadWhenInLevel3,
        levelsToLoadWhenInLevel4, levelsToLoadWhenInLevel6, levelsToLoadWhenInLevel12, levelsToLoadWhenInLevel19,
        levelsToLoadWhenInLevel202, levelsToLoadWhenInLevel69, levelsToLoadWhenInLevelFun,
        levelsToLoadWhenInTheHub, levelsToLoadWhenInEntityTest;

    [SerializeField] float _charge; //The charge variable should be set by an automatic formula, in order to get a value between 0 and 5
    [SerializeField] bool _spawned;
    /// <summary>
    /// When the object spawns for the first time, it may start locked, which is useful for those cars in R3 that come off the conveyor belt, because at this distance and speed
    /// Although we could make some client-side physics setup, doesn't look good enough
    /// For those Levels 12's rooms and so on, this variable is useful
    /// </summary>
    [SerializeField] bool _locked;
    [SerializeField] int _collected;
    [SerializeField] float _carSpeed;
    ParticleSystem myParticle;
    [SerializeField] string _access;
    [SerializeField] string _ownerName;
    [SerializeField] bool _hasADriver;

    public Transform[] seats;
    public Transform[] doors;
    public bool cooldownOver;
    public AudioSource carDoor;
    public GameObject cinematicCamera;
    [SerializeField] LayerMask possibleGrounds;

    //Generic Variables
    ChangeDetector changeDetectorFFS;
    Vector3 startingPos;
    public bool despawnMe;

    [HideInInspector] public Vector3 teleportPos;
    [HideInInspector] public Quaternion teleportRot;
    [HideInInspector] public bool doTeleportation;
    public bool initialization;
    [SerializeField] bool _exitLevelisSet;
    [SerializeField] string _theLevelIWouldBringToOnLevel0;
    string _theLevelIWouldBringToOnLevelMinus0,
        _theLevelIWouldBringToOnLevel1, _theLevelIWouldBringToOnLevel2, _theLevelIWouldBringToOnLevel3,
        _theLevelIWouldBringToOnLevel4, _theLevelIWouldBringToOnLevel6, _theLevelIWouldBringToOnLevel12,
        _theLevelIWouldBringToOnLevel19, _theLevelIWouldBringToOnLevel69, _theLevelIWouldBringToOnLevel202,
        _theLevelIWouldBringToOnLevelFun, _theLevelIWouldBringToOnManilaRoom, _theLevelIWouldBringToOnTheHub, _theLevelIWouldBringToOnEntityTest;
    GameObject terminalScreen;
    Rigidbody carBody;

    private void Start()
    {
        carBody = GetComponentInParent<Rigidbody>();

        if (itemName == Items.Vehicle)
        {
            carDoor = GetComponent<AudioSource>();

            // Vehicles sit under a parent object that carries the Rigidbody and NetworkObject.
            // That parent is moved under the tagged VehiclesParent, so the scene needs an object
            // with that tag.
            transform.parent.SetParent(GameObject.FindWithTag("VehiclesParent").transform);

            // Only the state authority simulates the car body. Keeping proxy rigidbodies
            // non-kinematic lets the forecast physics move them too.
            if (Object.HasStateAuthority)
            {
                GetComponentInParent<Rigidbody>().WakeUp();
                GetComponentInParent<Rigidbody>().isKinematic = false;
                GetComponentInParent<NetworkTransform>().PhysicsSettings.SetForecastDisabledProxyRigidbodiesToKinematic = false;
            }
        }
    }

    public override void Spawned()
    {
        if (transform.childCount > 0)
        {
            if (transform.GetChild(0).gameObject.name == "Screen Canvas")
            {
                terminalScreen = transform.GetChild(0).gameObject;
            }
        }

        changeDetectorFFS = GetChangeDetector(ChangeDetector.Source.SimulationState, true);
        changeDetectorFFS.Init(this, source: ChangeDetector.Source.SimulationState);

        // A non-zero collected count means this item was already picked up somewhere before, so it
        // keeps its transform and only bumps the counter. Only items that have never been
        // collected get the spread-out placement.
        if (collected != 0)
        {
            ++collected;
        }
        else if (randomPos)
        {
            transform.GetChild(0).Translate(new Vector3(UnityEngine.Random.Range(0f, 1f), 0, UnityEngine.Random.Range(0f, 1f)));//so that the items don't end up on top of each other
            transform.GetChild(0).Rotate(new Vector3(0, UnityEngine.Random.Range(0, 90), 0));//so that the items don't end up on top of each other
        }

        if (itemName == Items.ParticleEffect) myParticle = GetComponent<ParticleSystem>();

        if (itemName == Items.Vehicle)
        {
            carDoor = GetComponent<AudioSource>();

            transform.parent.SetParent(GameObject.FindWithTag("VehiclesParent").transform);

            if (Object.HasStateAuthority)
            {
                GetComponentInParent<Rigidbody>().WakeUp();
                GetComponentInParent<Rigidbody>().isKinematic = false;
                GetComponentInParent<NetworkTransform>().PhysicsSettings.SetForecastDisabledProxyRigidbodiesToKinematic = false;
            }
        }
        else startingPos = transform.position;

        // A vehicle that already has a driver when it spawns replays its driver state here with no
        // authority transfer. Level 3 is left out.
        if (hasADriver)
        {
            if (SceneManager.GetActiveScene().name != "Level 3")
            {
            
                // An empty PlayerRef and empty username together with assignAuth false mean this
                // only restores physics and controls locally.
                UpdateVehiclePhysics(hasADriver, new PlayerRef(), "",false);
            }
        }

        // Exit destinations are rolled only once, guarded by the networked exitLevelisSet flag, so
        // a respawn or a late joiner reuses the destination that was already chosen. An empty list
        // for the current scene leaves that destination unset.
        if (!exitLevelisSet && isExit)
        {

            // Each case picks one entry uniformly with Random.Range(0, Length), whose upper bound
            // is exclusive, so a list of 3 gives index 0, 1 or 2.
            switch (SceneManager.GetActiveScene().name)//everytime a LOCAL instance of scene is loaded
            {
                case "Level -0":
                    if (levelsToLoadWhenInLevelMinus0.Length > 0)
                    {
                        theLevelIWouldBringToOnLevelMinus0 = levelsToLoadWhenInLevelMinus0[UnityEngine.Random.Range(0, levelsToLoadWhenInLevelMinus0.Length)];
                    }
                    break;

                case "Level 0":
                    if (levelsToLoadWhenInLevel0.Length > 0)
                    {
                        theLevelIWouldBringToOnLevel0 = levelsToLoadWhenInLevel0[UnityEngine.Random.Range(0, levelsToLoadWhenInLevel0.Length)];
                    }
                    break;

                case "The Manila Room":
                    if (levelsToLoadWhenInManilaRoom.Length > 0)
                    {
                        theLevelIWouldBringToOnManilaRoom = levelsToLoadWhenInManilaRoom[UnityEngine.Random.Range(0, levelsToLoadWhenInManilaRoom.Length)];
                    }
                    break;

                case "Level 1":
                    if (levelsToLoadWhenInLevel1.Length > 0)
                    {
                        theLevelIWouldBringToOnLevel1 = levelsToLoadWhenInLevel1[UnityEngine.Random.Range(0, levelsToLoadWhenInLevel1.Length)];
                    }
                    break;

                case "Level 2":
                    if (levelsToLoadWhenInLevel2.Length > 0)
                    {
                        theLevelIWouldBringToOnLevel2 = levelsToLoadWhenInLevel2[UnityEngine.Random.Range(0, levelsToLoadWhenInLevel2.Length)];
                    }
                    break;

                case "Level 3":
                    if (levelsToLoadWhenInLevel3.Length > 0)
                    {
                        theLevelIWouldBringToOnLevel3 = levelsToLoadWhenInLevel3[UnityEngine.Random.Range(0, levelsToLoadWhenInLevel3.Length)];
                    }
                    break;

                case "Level 4":
                    if (levelsToLoadWhenInLevel4.Length > 0)
                    {
                        theLevelIWouldBringToOnLevel4 = levelsToLoadWhenInLevel4[UnityEngine.Random.Range(0, levelsToLoadWhenInLevel4.Length)];
                    }
                    break;

                case "Level 6":
                    if (levelsToLoadWhenInLevel6.Length > 0)
                    {
                        theLevelIWouldBringToOnLevel6 = levelsToLoadWhenInLevel6[UnityEngine.Random.Range(0, levelsToLoadWhenInLevel6.Length)];
                    }
                    break;

                case "Level 12":
                    if (levelsToLoadWhenInLevel12.Length > 0)
                    {
                        theLevelIWouldBringToOnLevel12 = levelsToLoadWhenInLevel12[UnityEngine.Random.Range(0, levelsToLoadWhenInLevel12.Length)];
                    }
                    // Only Level 12 starts this timer, which unlocks the item after sixty seconds
                    // on this instance.
                    StartCoroutine(Level12OneMinuteWait());
                    break;

                case "Level 202":
                    if (levelsToLoadWhenInLevel202.Length > 0)
                    {
                        theLevelIWouldBringToOnLevel202 = levelsToLoadWhenInLevel202[UnityEngine.Random.Range(0, levelsToLoadWhenInLevel202.Length)];
                    }
                    break;

                case "Level 69":
                    if (levelsToLoadWhenInLevel69.Length > 0)
                    {
                        theLevelIWouldBringToOnLevel69 = levelsToLoadWhenInLevel69[UnityEngine.Random.Range(0, levelsToLoadWhenInLevel69.Length)];
                    }
                    break;

                case "Level Fun =)":
                    if (levelsToLoadWhenInLevelFun.Length > 0)
                    {
                        theLevelIWouldBringToOnLevelFun = levelsToLoadWhenInLevelFun[UnityEngine.Random.Range(0, levelsToLoadWhenInLevelFun.Length)];
                    }
                    break;

                case "The Hub":
                    if (levelsToLoadWhenInTheHub.Length > 0)
                    {
                        theLevelIWouldBringToOnTheHub = levelsToLoadWhenInTheHub[UnityEngine.Random.Range(0, levelsToLoadWhenInTheHub.Length)];
                    }
                    break;

                case "Level 19":
                    if (levelsToLoadWhenInLevel19.Length > 0)
                    {
                        theLevelIWouldBringToOnLevel19 = levelsToLoadWhenInLevel19[UnityEngine.Random.Range(0, levelsToLoadWhenInLevel19.Length)];
                    }
                    break;
                case "Entity Test":
                    if (levelsToLoadWhenInEntityTest.Length > 0)
                    {
                        theLevelIWouldBringToOnEntityTest = levelsToLoadWhenInEntityTest[UnityEngine.Random.Range(0, levelsToLoadWhenInEntityTest.Length)];
                    }
                    break;

                default:
                    Debug.LogError("Apparently you're in an unidentified level named " + SceneManager.GetActiveScene().name);
                    break;
            }

            // The flag is set even when the scene matched no case or its list was empty, so the
            // roll is never tried again for this item.
            exitLevelisSet = true;

        }

        if (Object.HasStateAuthority && itemName == Items.Vehicle)
        {
            carBody = GetComponentInParent<Rigidbody>();
            carBody.WakeUp();
            carBody.isKinematic = false;
            
        }

        initialization = true;
    }

    IEnumerator Level12OneMinuteWait()
    {
        yield return new WaitForSeconds(60);
        locked = false;
    }

    #region OK so we have to wait for a bit
    private void OnEnable()
    {
        // Fusion needs this call when a NetworkBehaviour defines its own OnEnable, and it has to
        // run before the coroutine is started.
        NetworkBehaviourUtils.InternalOnEnable(this);

        StartCoroutine(TheStart());
    }

    /// <summary>
    /// no idea why but I have to make an idea-less awkard wait for objects that are property of MASTER and were spawned in other scenes
    /// I want the chips to show up like this in Level 12's recharging rooms so that players know that they can take it for free exactly how much they need to fully recharge
    /// but for some reason, everytime I spawn it, it spawns as if it were a jumbo chip, AFTER I send it in RPCs that make them a smaller chip
    /// it wouldn't matter since it has INTERPOLATION, but how in the hell did I spawn them a jumbo chip when I set them small chips before? :(
    /// I had to make a awkward "OnEnable Co-Routine" to handle the game well
    /// </summary>
    IEnumerator TheStart()
    {
        // The one second wait lets networked state such as charge arrive before the chip visuals
        // are rebuilt. Until the wait ends, cooldownOver stays false, which keeps the falling
        // logic and the trigger exits switched off.
        yield return CommonVars.oneSec;

        if (itemName == Items.Chips)
        {
            // Charges of 9 or more leave the chip visuals as they are. Below that, every visual is
            // hidden first and then exactly the first "charge" entries are shown again, so a
            // charge of 3 shows chipsVisual[0] to [2] and their backgrounds. Both arrays need at
            // least as many entries as the highest charge shown here.
            if (charge < 9)
            {

                //first, we remove every chip that is not in the position of the array, then we add them back in
                foreach (GameObject item in chipsVisual)
                {
                    item.SetActive(false);
                }
                foreach (GameObject item in chipsVisualBG)
                {
                    item.SetActive(false);
                }
                //then we add them back
                for (int ctr = 0; ctr < charge; ctr++)
                {
                    chipsVisual[ctr].SetActive(true);
                    chipsVisualBG[ctr].SetActive(true);
                }
            }
        }

        // Setting cooldownOver only after the visual rebuild means pickups do not start falling
        // and exits do not fire during their first second.
        cooldownOver = true;

    }
    #endregion

    public override void FixedUpdateNetwork()
    {
        if (Object.HasStateAuthority)
        {
            // Particle items despawn themselves once their system stops. This needs myParticle,
            // which is only fetched in Spawned.
            if (itemName == Items.ParticleEffect)
            {
                if (myParticle.isStopped)
                {
                    CommonVars.netRunner.Despawn(Object);
                }
            }

            if (cooldownOver && itemName != Items.ParticleEffect)
            {
                if (itemName != Items.Vehicle && isExit == false && onWall == false)
                {
                    // The ray starts 0.005 above the pivot and checks 0.025 down along the local
                    // down axis. If no ground layer is hit, the item sinks 0.02 each tick.
                    // Vehicles, exits and wall items never fall.
                    if (Physics.Raycast(transform.position + Vector3.up * 0.005f, -transform.up, 0.025f , possibleGrounds)==false)
                    {
                        // Items that have fallen below -5 are put back at their startingPos
                        // instead of falling forever.
                        if (transform.position.y>-5)
                        {
                            transform.Translate(Vector3.down*0.02f);
                        }
                        else
                        {
                            transform.position = startingPos;
                        }
                    }
                }
            }

            if(itemName == Items.Vehicle)
            {
                // A vehicle below -10 is made kinematic while it is moved, so that leftover
                // velocity is not carried into the teleport. teleportPos and teleportRot have to
                // be set beforehand.
                if (transform.position.y<-10)
                {
                    carBody.Sleep();
                    carBody.isKinematic = true;
                    transform.parent.position = teleportPos;
                    transform.parent.rotation = teleportRot;
                    carBody.WakeUp();
                    carBody.isKinematic = false;
                }
            }

        }

        // Despawning removes the parent network object when there is one, so a vehicle goes away
        // together with its body and not just this child.
        if (despawnMe)
        {
            if (transform.parent && transform.parent.GetComponent<NetworkObject>())
            {
                CommonVars.netRunner.Despawn(transform.parent.GetComponent<NetworkObject>());
                transform.parent.SetParent(null); // the destroy waits for the frame's end, so leave the cars parent now
            }
            else
            {
                CommonVars.netRunner.Despawn(Object);
            }
            
            // In Level 3, empty car rooms are locked again after a vehicle has been removed.
            if (SceneManager.GetActiveScene().name == "Level 3")
            {
                CommonVars.gameManager.GetComponent<ObjectSpawner>().LockTheDoorsOfEmptyCarRooms();
            }
        }
    }

    #region Others

    public void UpdateVehiclePhysics(bool on, PlayerRef theRef, string driverUsername, bool assignAuth = true)
    {
        
        // Only parents whose name contains "Free" track an owner name. It is set when someone gets
        // in and cleared when they get out.
        if (transform.parent.gameObject.name.Contains("Free") == true)
        {
            if (on == true)
            {
                ownerName = driverUsername;
            }
            else
            {
                ownerName = "";
            }
        }

        carSpeed = 0;

        // Authority is only requested by the client whose PlayerRef matches the driver. Other
        // clients just mirror the driver flag.
        if (assignAuth == true)
        {
            if (theRef == CommonVars.ourPlayer.myRef)
            {
                AssignProperAuthority(theRef, driverUsername, on);
            }
        }

        hasADriver = on;

        // Every call sends this RPC, including the replay during Spawned.
        transform.parent.GetComponent<CarStuffSyncer>().RPC_DriverEntered(on);

        // The initialization check stops the spawn-time replay in Spawned from touching
        // BuggyControl before Spawned has finished.
        if (initialization)
        {
            transform.parent.GetComponent<BuggyControl>().activeControl = on;
        }
    }

    //Assigning Authority hasn't totally worked lately, so let's force it
    IEnumerator EnableCarKinematicForASecond()
    {
        transform.parent.GetComponent<Rigidbody>().Sleep();
        transform.parent.GetComponent<Rigidbody>().isKinematic = true;
        yield return CommonVars.oneSec;
        transform.parent.GetComponent<Rigidbody>().isKinematic = false;
        transform.parent.GetComponent<Rigidbody>().WakeUp();
    }


    #endregion

    /// <summary>
    /// The power to make the cars work with two drivers now
    /// </summary>
    public void AssignProperAuthority(PlayerRef toWho, string driverUsername ="",bool hasDriver = false)
    {
        // Only the local player can start the handover. Calls made for any other PlayerRef are
        // ignored.
        if (CommonVars.ourPlayer.myRef == toWho)
        {
            StartCoroutine(AssignAuth(toWho, hasDriver, driverUsername));
        }
    }

    /// <summary>
    /// State authority is requested and input authority assigned on both the parent and this
    /// object, then everything is repeated two seconds later. The owner name, the driver flag and
    /// the zeroed speed are written only after the second request.
    /// </summary>
    IEnumerator AssignAuth(PlayerRef toWho, bool hasDriver, string driverUsername = "")
    {
        yield return CommonVars.oneSec;
        transform.parent.GetComponent<NetworkObject>().RequestStateAuthority();
        transform.GetComponent<NetworkObject>().RequestStateAuthority();
        transform.parent.GetComponent<NetworkObject>().AssignInputAuthority(toWho);
        transform.GetComponent<NetworkObject>().AssignInputAuthority(toWho);
        yield return CommonVars.oneSec;
        yield return CommonVars.oneSec;
        transform.parent.GetComponent<NetworkObject>().AssignInputAuthority(toWho);
        transform.GetComponent<NetworkObject>().AssignInputAuthority(toWho);
        transform.parent.GetComponent<NetworkObject>().RequestStateAuthority();
        transform.GetComponent<NetworkObject>().RequestStateAuthority();

        if (transform.parent.gameObject.name.Contains("Free") == true)
        {
            if (hasDriver)
            {
                ownerName = driverUsername;
            }
            else
            {
                ownerName = "";
            }
        }

        hasADriver = hasDriver;
        carSpeed = 0;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (cooldownOver)
        {
            // NoClip points only react to the local player, meaning the one with input authority,
            // or to the car that the local player is currently in. In both cases only that client
            // leaves the level.
            if (itemName == Items.NoClipPoint)
            {
                if (other.GetComponent<Player>() && other.GetComponent<NetworkObject>().HasInputAuthority)
                {
                    ExitThePlayerFromThisLevel();
                }

                if (gameObject.name.Contains("Car") && CommonVars.ourPlayer.inAVehicle != null)
                {
                    // The Item can be on the collider itself, on a child or on a parent. The
                    // lookups are tried in that order.
                    var theItem = other.gameObject.GetComponent<Item>() ? other.gameObject.GetComponent<Item>() : other.gameObject.GetComponentInChildren<Item>() ? other.gameObject.GetComponentInChildren<Item>() : other.gameObject.GetComponentInParent<Item>();
                    if (theItem && theItem.itemName == Items.Vehicle)
                    {
                        if (CommonVars.ourPlayer.theCarImIn == theItem)
                        {
                            ExitThePlayerFromThisLevel();
                        }
                    }
                }
            }
        }
    }

    public void ExitThePlayerFromThisLevel()
    {
        bool exitmoney = false;
        // The destination comes from the value rolled in Spawned for the current scene. Only the
        // scenes that set exitmoney pass true to Won. An unknown scene leaves nextLevel unchanged
        // and shows an error.
        switch (SceneManager.GetActiveScene().name)//everytime a LOCAL instance of scene is loaded
        {
            case "Level -0":
                CommonVars.nextLevel = theLevelIWouldBringToOnLevelMinus0;
                break;

            case "Level 0":
                CommonVars.nextLevel = theLevelIWouldBringToOnLevel0;
                break;

            case "The Manila Room":
                exitmoney = true;
                CommonVars.nextLevel = theLevelIWouldBringToOnManilaRoom;
                break;

            case "Level 1":
                CommonVars.nextLevel = theLevelIWouldBringToOnLevel1;
                break;

            case "Level 2":
                CommonVars.nextLevel = theLevelIWouldBringToOnLevel2;
                break;

            case "Level 3":
                CommonVars.nextLevel = theLevelIWouldBringToOnLevel3;
                break;

            case "Level 4":
                CommonVars.nextLevel = theLevelIWouldBringToOnLevel4;
                break;

            case "Level 6":
                exitmoney = true;
                CommonVars.nextLevel = theLevelIWouldBringToOnLevel6;
                break;

            case "Level 12":
                exitmoney = true;
                CommonVars.nextLevel = theLevelIWouldBringToOnLevel12;
                break;

            case "Level 202":
                exitmoney = true;
                CommonVars.nextLevel = theLevelIWouldBringToOnLevel202;
                break;

            case "Level 69":
                exitmoney = true;
                CommonVars.nextLevel = theLevelIWouldBringToOnLevel69;
                break;

            case "Level Fun =)":
                CommonVars.nextLevel = theLevelIWouldBringToOnLevelFun;
                break;

            case "The Hub":
                exitmoney = true;
                CommonVars.nextLevel = theLevelIWouldBringToOnTheHub;
                break;

            case "Level 19":
                CommonVars.nextLevel = theLevelIWouldBringToOnLevel19;
                break;
            case "Entity Test":
                CommonVars.nextLevel = theLevelIWouldBringToOnEntityTest;
                break;

            default:
                UIStuff.ShowError("Unidentified Level", "Apparently you're in an unidentified level named " + SceneManager.GetActiveScene().name);
                Debug.LogError("Apparently you're in an unidentified level named " + SceneManager.GetActiveScene().name);
                break;
        }
        CommonVars.ourPlayer.Won(exitmoney);
    }

    public void KickEveryoneAndDespawn()
    {

        // A seated player is taken to be the third child of a seat, so a seat counts as occupied
        // when it has more than two children. The second check runs again because the exit RPC may
        // already have moved the player out of the seat.
        for (int i = 0; i < seats.Length; i++)
        {
            if (seats[i].childCount > 2)
            {
                seats[i].GetChild(2).GetComponent<Player>().RPC_EnterOrExitVehicle(false, this, (byte)seats[i].GetChild(2).GetComponent<Player>().myPassengerNum, true);

                if (seats[i].childCount > 2)
                {
                    seats[i].GetChild(2).GetComponent<FollowButDontRotateLOL>().IGotInACar(seats[i].GetChild(2), false);
                }
                
            }
        }

        // Authority is requested before despawnMe is set, so that the despawn happens on the
        // client that now owns the vehicle. Any exception leaves the vehicle in place.
        try
        {
            transform.parent.GetComponent<NetworkObject>().RequestStateAuthority();
            GetComponent<NetworkObject>().RequestStateAuthority();
            transform.parent.GetComponent<NetworkObject>().AssignInputAuthority(CommonVars.ourPlayer.myRef);
            transform.GetComponent<NetworkObject>().AssignInputAuthority(CommonVars.ourPlayer.myRef);

            despawnMe = true;
        }
        catch (Exception) { }
    }

    /// <summary>
    /// While a terminal is in use, Cancel closes it: only the terminal whose cinematic camera is
    /// on (the one in use) reacts.
    /// </summary>
    void Update()
    {
        if (CommonVars.usingTerminal && cinematicCamera && cinematicCamera.activeSelf)
        {
            if (Input.GetButtonDown("Cancel"))
            {
                ToggleTerminal();
            }
        }
    }

    public void ToggleTerminal()
    {
        // Opening a terminal disables its own collider and the player object, and switches to the
        // cinematic camera. On desktop the cursor is freed, and on mobile the on-screen movement
        // buttons are hidden. Closing undoes each of these steps.
        if (CommonVars.usingTerminal == false)
        {
            CommonVars.usingTerminal = true;
            GetComponent<BoxCollider>().enabled = false;
            CommonVars.ourPlayer.GetComponent<Eye>().Be(EyeState.Normal);

            cinematicCamera.SetActive(true);
            CommonVars.ourPlayer.gameObject.SetActive(false);

            //If this is a mobile version, disable the mobile movement buttons
            if (CommonVars.inputManager.onScreenInput)
            {
                CommonVars.inputManager.showWhenMobile[0].SetActive(false);
            }

            //Not in Mobile

            if (CommonVars.inputManager.onScreenInput == false)
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
        }
        else
        {
            CommonVars.usingTerminal = false;

            GetComponent<BoxCollider>().enabled = true;

            cinematicCamera.SetActive(false);
            CommonVars.ourPlayer.gameObject.SetActive(true);

            if (CommonVars.inputManager.onScreenInput)
            {
                CommonVars.inputManager.showWhenMobile[0].SetActive(true);
            }
            // Sends the "skip" trigger to the player animator when the player object is turned
            // back on after the terminal closes.
            CommonVars.ourPlayer.myAnimator.SetTrigger("skip");

            if (CommonVars.inputManager.onScreenInput == false)
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
        }
    }

    #region Networked things

    /// <summary>
    /// Copies the serialized inspector values into the networked properties. Every networked field
    /// that has a backing field has to appear both here and in CopyStateToBackingFields.
    /// </summary>
    public override void CopyBackingFieldsToState(bool f)
    {
        volumeInInventory = _volumeInInventory;
        charge = _charge;
        spawned = _spawned;
        locked = _locked;
        collected = _collected;
        carSpeed = _carSpeed;
        access = _access;
        ownerName = _ownerName;
        hasADriver = _hasADriver;
        exitLevelisSet = _exitLevelisSet;
        theLevelIWouldBringToOnLevel0 = _theLevelIWouldBringToOnLevel0;
        theLevelIWouldBringToOnLevelMinus0 = _theLevelIWouldBringToOnLevelMinus0;
        theLevelIWouldBringToOnLevel1 = _theLevelIWouldBringToOnLevel1;
        theLevelIWouldBringToOnLevel2 = _theLevelIWouldBringToOnLevel2;
        theLevelIWouldBringToOnLevel3 = _theLevelIWouldBringToOnLevel3;
        theLevelIWouldBringToOnLevel4 = _theLevelIWouldBringToOnLevel4;
        theLevelIWouldBringToOnLevel6 = _theLevelIWouldBringToOnLevel6;
        theLevelIWouldBringToOnLevel12 = _theLevelIWouldBringToOnLevel12;
        theLevelIWouldBringToOnLevel19 = _theLevelIWouldBringToOnLevel19;
        theLevelIWouldBringToOnLevel69 = _theLevelIWouldBringToOnLevel69;
        theLevelIWouldBringToOnLevel202 = _theLevelIWouldBringToOnLevel202;
        theLevelIWouldBringToOnLevelFun = _theLevelIWouldBringToOnLevelFun;
        theLevelIWouldBringToOnManilaRoom = _theLevelIWouldBringToOnManilaRoom;
        theLevelIWouldBringToOnTheHub = _theLevelIWouldBringToOnTheHub;
        theLevelIWouldBringToOnEntityTest = _theLevelIWouldBringToOnEntityTest;
    }

    public override void CopyStateToBackingFields()
    {
        _volumeInInventory = volumeInInventory;
        _charge = charge;
        _spawned = spawned;
        _locked = locked;
        _collected = collected;
        _carSpeed = carSpeed;
        _access = access;
        _ownerName = ownerName;
        _hasADriver = hasADriver;
        _exitLevelisSet = exitLevelisSet;
        _theLevelIWouldBringToOnLevel0 = theLevelIWouldBringToOnLevel0;
        _theLevelIWouldBringToOnLevelMinus0 = theLevelIWouldBringToOnLevelMinus0;
        _theLevelIWouldBringToOnLevel1 = theLevelIWouldBringToOnLevel1;
        _theLevelIWouldBringToOnLevel2 = theLevelIWouldBringToOnLevel2;
        _theLevelIWouldBringToOnLevel3 = theLevelIWouldBringToOnLevel3;
        _theLevelIWouldBringToOnLevel4 = theLevelIWouldBringToOnLevel4;
        _theLevelIWouldBringToOnLevel6 = theLevelIWouldBringToOnLevel6;
        _theLevelIWouldBringToOnLevel12 = theLevelIWouldBringToOnLevel12;
        _theLevelIWouldBringToOnLevel19 = theLevelIWouldBringToOnLevel19;
        _theLevelIWouldBringToOnLevel69 = theLevelIWouldBringToOnLevel69;
        _theLevelIWouldBringToOnLevel202 = theLevelIWouldBringToOnLevel202;
        _theLevelIWouldBringToOnLevelFun = theLevelIWouldBringToOnLevelFun;
        _theLevelIWouldBringToOnManilaRoom = theLevelIWouldBringToOnManilaRoom;
        _theLevelIWouldBringToOnTheHub = theLevelIWouldBringToOnTheHub;
        _theLevelIWouldBringToOnEntityTest = theLevelIWouldBringToOnEntityTest;
    }

    /// <summary>
    /// Only the state authority can send this RPC. It reaches all clients, and each of them calls
    /// Despawn.
    /// </summary>
    [Rpc(RpcSources.StateAuthority,RpcTargets.All)]
    public void RPC_KillYourselfRightNow()
    {
        CommonVars.netRunner.Despawn(Object);
    }

    #endregion
}
