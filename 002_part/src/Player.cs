/*
 * Runs one networked player in a Fusion session. On spawn, the copy with input authority copies
 * account data into networked properties. Every copy then builds its nameplate and scoreboard row
 * and stays frozen until a countdown ends. Each network tick applies any pending teleport and
 * turns property changes into RPCs. It also regenerates low hp and returns players who fall off
 * the map to their spawn point. Entering and leaving vehicles goes through an RPC sent to every
 * copy: the input-authority copy swaps cameras and disables its controller and collider, while the
 * other copies play the car animation. Shared state lives in the static CommonVars, UIStuff and
 * AccountInfo classes.
 */
using Fusion;
using Fusion.Addons.SimpleKCC;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Localization.Settings;
using TMPro;
using System.Linq;
using RTLTMPro;
using System;
using UnityEngine.Rendering;

/// <summary>
/// IPlayerLeft makes the runner call PlayerLeft whenever any player leaves, so each Player copy can
/// despawn itself when its own owner goes.
/// </summary>
public class Player : NetworkBehaviour, IPlayerLeft
{
    /// <summary>
    /// Identifies this player to the runner. It is passed to SetPlayerObject, to the vehicle
    /// physics updates and to the item spawner in UnFreeze.
    /// </summary>
    public PlayerRef myRef;
    [SerializeField] GameObject playerScoreboardName, gemEffect;
    [SerializeField] Text usernameText, rankText;
    [SerializeField] Image hpBar;
    [SerializeField] ParticleSystem hitEffect, startingEffect;
    [SerializeField] LayerMask blockables;
    /// <summary>
    /// These networked properties are written by the input-authority copy in Spawned and read by
    /// every copy for nameplates, the scoreboard and the avatar. pfp and platform are indexes into
    /// profilePics and platformIcons, and they are range-checked before use.
    /// </summary>
    [Networked] public int score { get; set; }
    [Networked] public string username { get; set; }
    [Networked] public string rank { get; set; }
    [Networked] public bool gameStarted { get; set; }
    [Networked] public string avatar { get; set; }
    [Networked] public int pfp { get; set; }
    [Networked] public int platform { get; set; }
    [SerializeField] Sprite[] profilePics, platformIcons;

    /// <summary>
    /// gameReadyCountdownNum is copied into gameReadyCountdown at the end of Spawned.
    /// FixedUpdateNetwork then subtracts DeltaTime each tick until the value drops below zero. For
    /// example, 7 seconds at a 1/60 s tick lasts about 420 ticks.
    /// </summary>
    float gameReadyCountdownNum = 7;
    float gameReadyCountdown = -0.1f;

    /// <summary>
    /// Destroyed in Spawned on every copy that lacks input authority, so these objects only exist
    /// on the owner's machine.
    /// </summary>
    [SerializeField] GameObject[] destroyWhenNotMyPlayer;
    RandomSoundPlayer2000 hitSource;
    GameObject scoreboardName;
    [HideInInspector] public Transform posToSpawnTo;
    SimpleKCC myCharController;
    ControllerKCC myNetController;
    Vector3 lastPos;
    float speed = 0;

    bool notFirstHit = false;
    /// <summary>
    /// Set by the input-authority copy in Spawned. RPC_SleepInCar and RPC_ShowNotification compare
    /// an RPC's source against Local.Object.InputAuthority to tell whether this client sent it.
    /// </summary>
    public static Player Local { get; set; }
    float beforeHP;
    Transform spawnedGems;
    /// <summary>
    /// True when the scene name contains "Social". In that case the hp bar is hidden, and hp
    /// regeneration and AddChips do nothing.
    /// </summary>
    bool isSocialSpace;
    /// <summary>
    /// Stays true for 0.5 s after each hit, through DoDamageCooldown.
    /// </summary>
    [HideInInspector] public bool damageCooldown;
    [HideInInspector] public Animator myAnimator;
    /// <summary>
    /// Cached once in OnEnable so that every DoDamageCooldown run reuses the same yield
    /// instruction.
    /// </summary>
    WaitForSeconds cooldown;

    Eye eye;

    /// <summary>
    /// While rotationLocked is true, Update writes lastRotation and lastCamRotation back every
    /// frame. Both snapshots are taken in SetCameraRotationLockState.
    /// </summary>
    bool rotationLocked = false;
    Quaternion lastRotation;
    Quaternion lastCamRotation;

    /// <summary>
    /// Runs before Spawned, so every cached component here is ready when Spawned and the tick code
    /// use it. Reparenting under CommonVars.playersParent matters later: Despawned checks the
    /// parent's "PlayersParent" tag to tell whether the player still sits in a vehicle.
    /// </summary>
    private void OnEnable()
    {
        myCollider = GetComponent<CapsuleCollider>();
        cooldown = new WaitForSeconds(0.5f);
        transform.parent = CommonVars.playersParent;
        myCharController = GetComponent<SimpleKCC>();
        eye = GetComponent<Eye>();
        myNetController = GetComponent<ControllerKCC>();
        // hitEffect's GameObject must carry a RandomSoundPlayer2000.
        hitSource = hitEffect.gameObject.GetComponent<RandomSoundPlayer2000>();
        // Takes the first Camera found among the children, so the player's own camera has to be
        // the first one in the hierarchy.
        myCamera = GetComponentInChildren<Camera>().transform;
        myBody = GetComponent<Rigidbody>();
    }
    public Transform myCamera;
    public Flashlight myFlashlight;
    [Networked] public string inAVehicle { get; set; }
    [Networked] public string whoseVehicle { get; set; }
    [Networked] public int myPassengerNum { get; set; }
    float temp = 0;

    /// <summary>
    /// Reads simulation state. FixedUpdateNetwork polls it every tick and turns each changed
    /// property into an RPC.
    /// </summary>
    ChangeDetector changeDetectorFFS;
    public override void Spawned()
    {
        changeDetectorFFS = GetChangeDetector(ChangeDetector.Source.SimulationState);

        // Only the owner's copy keeps its tag. Remote copies are untagged so that tag lookups find
        // the local player alone.
        if (!Object.HasInputAuthority)
        {
            gameObject.tag = "Untagged";
        }
        else
        {
            // AccountInfo.inventory is split on '&', and the sixth field (index 5) holds the
            // starting hp. For example, "a&b&c&d&e&80" gives hp 80, while fewer than six fields
            // fall back to 100. int.Parse throws if that field is not an integer.
            if (AccountInfo.inventory.Split('&').Length > 5)
            {
                hp = int.Parse(AccountInfo.inventory.Split('&')[5]);
            }
            else
            {
                hp = 100;
            }

            CommonVars.ourPlayer = this;
        }

        beforeHP = 100;
        // hp is a float, so the division gives a fraction: 80 becomes a fill of 0.8.
        hpBar.fillAmount = hp / 100;
        if (SceneManager.GetActiveScene().name.Contains("Social"))
        {
            hpBar.transform.parent.gameObject.SetActive(false);
            isSocialSpace = true;
        }

        // Below quality level 2 the reflection probe on child 0 is turned off. Remote copies turn
        // it off regardless, further down.
        if (QualitySettings.GetQualityLevel() < 2)
        {
            transform.GetChild(0).GetComponent<ReflectionProbe>().enabled = false;
        }

        // The remaining setup is for the local player only. It registers the player object with
        // the runner and tags the camera "MainCamera" so Camera.main resolves to it. It also
        // points every LookAtMe in the scene at this camera.
        if (Object.HasInputAuthority)
        {
            RPC_StartingEffect();
            Local = this;
            CommonVars.died = false;
            CommonVars.usingTerminal = false;
            CommonVars.netRunner.SetPlayerObject(myRef, Object);
            myCamera.tag = "MainCamera";
            GetComponent<CharacterCustomizationHandler>().SetFirstPerson();
            foreach (LookAtMe look in FindObjectsOfType<LookAtMe>())
            {
                look.theCamera = myCamera;
            }
            // Account fields are copied only when a username has loaded. Otherwise the networked
            // fields keep their defaults, and every nameplate shows the failure text.
            if (!string.IsNullOrEmpty(AccountInfo.username))
            {
                username = AccountInfo.username;
                rank = AccountInfo.rank;
                avatar = AccountInfo.equipped_skins[0];
                pfp = AccountInfo.profilePicture;

                //SCOREBOARD PLATFORM ICON
                if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.tvOS)
                {
                    platform = 3; //Apple
                }
                else if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
                {
                    platform = 1; //Windows
                }
                else if (Application.platform == RuntimePlatform.Android)
                {
                    platform = 2; //Android
                }
                else if (Application.platform == RuntimePlatform.LinuxPlayer)
                {
                    platform = 4; //Linux
                }
                else if (!(Application.platform == RuntimePlatform.WebGLPlayer || Application.platform == RuntimePlatform.PS4 || Application.platform == RuntimePlatform.XboxOne || Application.platform == RuntimePlatform.Switch || Application.platform == RuntimePlatform.Stadia || Application.platform == RuntimePlatform.PS5))
                {
                    // Platforms not named above get icon 0. Web and console players skip every
                    // branch and leave platform unassigned.
                    platform = 0;
                }
            }
        }
        else
        {
            // On remote copies the local-only objects are removed, and the character controller is
            // switched on.
            transform.GetChild(0).GetComponent<ReflectionProbe>().enabled = false;
            for (int i = 0; i < destroyWhenNotMyPlayer.Length; i++)
            {
                Destroy(destroyWhenNotMyPlayer[i]);
            }
            myCharController.enabled = true;
        }

        // Runs on every copy. For remote copies, username and rank are the values replicated from
        // their owner. The join notice adds a fixed prefix when the Persian locale is selected.
        if (!string.IsNullOrEmpty(username))
        {
            usernameText.text = username;
            UIStuff.ShowNotification((LocalizationSettings.SelectedLocale.LocaleName == "Persian (fa)" ? "کاربر " : "") + "<color=yellow><b>" + username + "</color>" + LangStrings.notifPlayerJoined);
        }
        else
        {
            usernameText.text = "<color=red>PLAYER INFO FAILED TO LOAD</color>";
        }
        // An empty rank or "0" shows a red E. Each known rank string colours the badge behind
        // rankText. Any other non-empty rank is shown with the badge's default colour.
        if (!string.IsNullOrEmpty(rank) && rank != "0")
        {
            rankText.text = rank;
            if (rank == "A")
            {
                rankText.transform.parent.GetComponent<Image>().color = Color.red;
            }
            if (rank == "VIP")
            {
                rankText.transform.parent.GetComponent<Image>().color = Color.cyan;
            }
            if (rank == "PRO")
            {
                rankText.transform.parent.GetComponent<Image>().color = Color.magenta;
            }
            if (rank == "ART")
            {
                rankText.transform.parent.GetComponent<Image>().color = Color.yellow;
            }
            if (rank == "$")
            {
                rankText.transform.parent.GetComponent<Image>().color = Color.green;
            }
        }
        else
        {
            rankText.text = "<color=red>E</color>";
        }
        usernameText.transform.parent.gameObject.SetActive(true);

        // A scoreboard row is only built online. In offline mode the leaderboard's parent is
        // hidden, so scoreboardName stays unset.
        if (!AccountInfo.offlineMode)
        {
            scoreboardName = Instantiate(playerScoreboardName, UIStuff.leaderboard); //spawning self name tab in leaderboard

            if (!string.IsNullOrEmpty(username))
            {
                scoreboardName.transform.Find("Username").GetComponent<Text>().text = username; //name for the scoreboard
            }
            else
            {
                scoreboardName.transform.Find("Username").GetComponent<Text>().text = "<color=red>PLAYER INFO FAILED TO LOAD</color>";
                // Without a loaded username, the Report button on this row is disabled.
                scoreboardName.transform.Find("Report Button").GetComponent<Button>().interactable = false;
            }
            if (!string.IsNullOrEmpty(rank) && rank != "0")
            {
                scoreboardName.transform.Find("Rank").GetComponent<Text>().text = rank; //rank for the scoreboard
                // Uses the same rank-to-colour mapping as the nameplate, and also fills the
                // "Special Rank" title text in that colour.
                if (rank == "A")
                {
                    scoreboardName.transform.Find("Rank BG").GetComponent<Image>().color = Color.red;
                    scoreboardName.transform.Find("Special Rank").GetComponent<Text>().text = "Administrator";
                    scoreboardName.transform.Find("Special Rank").GetComponent<Text>().color = Color.red;
                }
                if (rank == "VIP")
                {
                    scoreboardName.transform.Find("Rank BG").GetComponent<Image>().color = Color.cyan;
                    scoreboardName.transform.Find("Special Rank").GetComponent<Text>().text = "Very Important Player";
                    scoreboardName.transform.Find("Special Rank").GetComponent<Text>().color = Color.cyan;
                }
                if (rank == "PRO")
                {
                    scoreboardName.transform.Find("Rank BG").GetComponent<Image>().color = Color.magenta;
                    scoreboardName.transform.Find("Special Rank").GetComponent<Text>().text = "Professional Player";
                    scoreboardName.transform.Find("Special Rank").GetComponent<Text>().color = Color.magenta;
                }
                if (rank == "ART")
                {
                    scoreboardName.transform.Find("Rank BG").GetComponent<Image>().color = Color.yellow;
                    scoreboardName.transform.Find("Special Rank").GetComponent<Text>().text = "Community Artist";
                    scoreboardName.transform.Find("Special Rank").GetComponent<Text>().color = Color.yellow;
                }
                if (rank == "$")
                {
                    scoreboardName.transform.Find("Rank BG").GetComponent<Image>().color = Color.green;
                    scoreboardName.transform.Find("Special Rank").GetComponent<Text>().text = "Donor";
                    scoreboardName.transform.Find("Special Rank").GetComponent<Text>().color = Color.green;
                }
            }
            else
            {
                scoreboardName.transform.Find("Rank").GetComponent<Text>().text = "<color=red>E</color>"; //rank for the scoreboard
            }
        }
        else
        {
            UIStuff.leaderboard.parent.gameObject.SetActive(false);
        }

        UIStuff.SetCorrectFontFor(UIStuff.playersListText);

        // Arms the freeze countdown, which FixedUpdateNetwork consumes.
        gameReadyCountdown = gameReadyCountdownNum; //how long u need
        // Started after the scoreboard row exists, because the coroutine writes the profile
        // picture and platform icon into scoreboardName.
        StartCoroutine(SetAccountSkinAndPlatformAndPFP());

        // FindObjectsOfType still includes this object, so the count shown here includes the
        // player who just spawned.
        UIStuff.playersListText.text = LangStrings.uiPlayersListTitle + FindObjectsOfType<Player>().Count();
        spawned = true;
    }

    /// <summary>
    /// Subtracts one because the despawning object is still found by FindObjectsOfType. The leave
    /// notice, scoreboard removal and vehicle cleanup run only on remote copies whose hp is not
    /// exactly 0.
    /// </summary>
    public override void Despawned(NetworkRunner runner, bool hasState)
    {
        UIStuff.playersListText.text = LangStrings.uiPlayersListTitle + (FindObjectsOfType<Player>().Count() - 1);

        if (hp != 0 && !Object.HasInputAuthority)
        {
            UIStuff.ShowNotification((LocalizationSettings.SelectedLocale.LocaleName == "Persian (fa)" ? "کاربر " : "") + "<color=yellow><b>" + username + LangStrings.notifPlayerLeft);
            Destroy(scoreboardName);

            if (inAVehicle != null)
            {
                // If the player is no longer parented under the players parent, it is still inside
                // a vehicle. In that case that parent's first two children are deactivated.
                if (transform.parent.gameObject.tag != "PlayersParent")
                {
                    transform.parent.GetChild(0).gameObject.SetActive(false);
                    transform.parent.GetChild(1).gameObject.SetActive(false);
                }
            }

            CommonVars.gameManager.CleanTheCars();
        }
    }

    /// <summary>
    /// Sends the vehicle RPC with assignAuth set to false. The RPC then decides by authority what
    /// each copy does.
    /// </summary>
    public void EnterOrExitVehicle(bool enter, Item vehicle, byte passengerNumber)
    {
        RPC_EnterOrExitVehicle(enter, vehicle, passengerNumber, false);
    }

    /// <summary>
    /// Only seat 0 (the driver) updates the vehicle physics and passes assignAuth. Every seat
    /// switches to the VehicleCamera, which is searched for even when inactive and takes over the
    /// MainCamera tag and the audio listener. The vehicle's parent must have a BuggyControl for the
    /// camera view setting.
    /// </summary>
    public void TurnOnTheEngine(Item vehicle, bool assignAuth, byte passengerNumber)
    {
        UIStuff.speedometer.gameObject.SetActive(true);

        if (passengerNumber == 0)
        {
            vehicle.UpdateVehiclePhysics(true, myRef, username, assignAuth);
        }

        VehicleCamera vehicleCamera = FindObjectOfType<VehicleCamera>(true);
        vehicleCamera.target = vehicle.transform;
        vehicleCamera.cameraSwitchView = vehicle.transform.parent.GetComponent<BuggyControl>().carSetting.cameraSwitchView;
        vehicleCamera.enabled = true;
        vehicleCamera.GetComponent<Camera>().enabled = true;
        vehicleCamera.GetComponent<AudioListener>().enabled = true;
        vehicleCamera.gameObject.tag = "MainCamera";
        myCamera.gameObject.SetActive(false);

        foreach (LookAtMe look in FindObjectsOfType<LookAtMe>())
        {
            look.theCamera = FindObjectOfType<VehicleCamera>().transform;
        }
    }

    /// <summary>
    /// Blocks further enter or exit requests for the duration of CommonVars.oneSec. Both branches
    /// of RPC_EnterOrExitVehicle check this flag first.
    /// </summary>
    IEnumerator CarEnterExitCooldown()
    {
        carExitEntranceCooldown = true;
        yield return CommonVars.oneSec;
        carExitEntranceCooldown = false;
    }

    /// <summary>
    /// The avatar, profile picture and platform icon are applied only when rank is non-empty. The
    /// local copy waits one frame and then announces its equipped skins to Inventory. It then
    /// disables both controllers before moving to posToSpawnTo, and UnFreeze turns them back on.
    /// Remote copies show the almond water and flashlight pockets when the synced counts are above
    /// zero. They then wait seven CommonVars.oneSec steps and refresh the vehicle visuals if the
    /// player is seated.
    /// </summary>
    public IEnumerator SetAccountSkinAndPlatformAndPFP()
    {
        if (!string.IsNullOrEmpty(rank))
        {
            GetComponent<CharacterCustomizationHandler>().ApplyCustomization(avatar);
            if (pfp >= 0 && pfp < profilePics.Length)
            {
                scoreboardName.transform.Find("Profile Picture").GetComponent<Image>().sprite = profilePics[pfp];
            }
            if (platform >= 0 && platform < platformIcons.Length)
            {
                scoreboardName.transform.Find("Platform Icon").GetComponent<Image>().sprite = platformIcons[platform];
            }
        }

        if (Object.HasInputAuthority)
        {
            yield return CommonVars.oneFrame;
            GetComponent<Inventory>().RPC_ImSpawned(AccountInfo.equipped_skins);

            myCharController.enabled = false;
            myNetController.enabled = false;

            transform.position = posToSpawnTo.position;
            transform.rotation = posToSpawnTo.rotation;
        }
        else
        {
            InventoryUtil inventoryUtil = GetComponent<InventoryUtil>();
            Inventory inventory = GetComponent<Inventory>();
            if (inventoryUtil.items.TryGet(Items.AlmondWater, out int almondWaterCount) && almondWaterCount > 0)
            {
                inventory.almondWaterPocket.SetActive(true);
            }
            if (inventoryUtil.items.TryGet(Items.Flashlight, out int flashlightCount) && flashlightCount > 0)
            {
                inventory.flashlightPocket.SetActive(true);
            }

            yield return CommonVars.oneSec;
            yield return CommonVars.oneSec;
            yield return CommonVars.oneSec;
            yield return CommonVars.oneSec;
            yield return CommonVars.oneSec;
            yield return CommonVars.oneSec;
            yield return CommonVars.oneSec;

            if (!string.IsNullOrEmpty(inAVehicle))
            {
                RPC_UpdateVisualForBeingInAVehicle();
            }
        }
    }

    bool doTeleportation;
    Vector3 teleportPos;
    Quaternion teleportRot;
    Rigidbody myBody;

    /// <summary>
    /// A teleport requested through TeleportTo is applied here, inside the tick, through SimpleKCC.
    /// If the player came from a car, the controllers and collider are re-enabled first, because
    /// entering the car disabled them. The capsule is then reset to radius 0.25 and height 1.85.
    /// </summary>
    public override void FixedUpdateNetwork()
    {
        if (doTeleportation)
        {
            if (wasInACar)
            {
                myCharController.enabled = true;
                myNetController.enabled = true;
                myCollider.enabled = true;
                wasInACar = false;
            }
            myCharController.SetPosition(teleportPos);
            myCharController.SetLookRotation(teleportRot);
            UIStuff.code.FadeIn();
            myCharController.SetShape(EKCCShape.Capsule, 0.25f, 1.85f);
            doTeleportation = false;
        }

        // Changes to hp, inAVehicle and gameStarted are turned into RPCs here, so every copy
        // reacts to the new values.
        foreach (var change in changeDetectorFFS.DetectChanges(this))
        {
            switch (change)
            {
                case nameof(hp):
                    RPC_HPChanged();
                    break;
                case nameof(inAVehicle):
                    RPC_UpdateVisualForBeingInAVehicle();
                    break;
                case nameof(gameStarted):
                    RPC_SkipStandingAnimation();
                    break;
            }
        }

        lastPos = transform.position;

        if (Object.HasInputAuthority)
        {
            // Below 20 hp, outside social spaces and while alive, hp rises by DeltaTime each tick,
            // which is 1 hp per simulated second. A player at 10 hp reaches 20 after about 10 s,
            // and regeneration stops on the first tick at or above 20.
            if (!isSocialSpace && hp < 20 && !CommonVars.died)
            {
                hp += CommonVars.netRunner.DeltaTime;
            }
            // Falling below y = -10 after the game has started sends the player back to the spawn
            // point and raises hp to at least 50.
            if (transform.position.y < -10 && gameStarted)
            {
                TeleportTo(posToSpawnTo.position, posToSpawnTo.rotation);

                if (hp < 50)
                {
                    hp = 50;
                }
            }

            // Until gameStarted is set, the countdown runs down. Once it goes negative, UnFreeze
            // starts. UnFreeze sets gameStarted before its first yield, which ends this branch.
            if (!gameStarted) //freeze
            {
                if (gameReadyCountdown >= 0)
                {
                    gameReadyCountdown -= CommonVars.netRunner.DeltaTime;
                }
                if (gameReadyCountdown < 0)
                {
                    StartCoroutine(UnFreeze());
                }
            }
        }
    }

    /// <summary>
    /// Only records the target. The move happens on the next FixedUpdateNetwork, and if this is
    /// called twice before that tick, only the last target is used.
    /// </summary>
    public void TeleportTo(Vector3 where, Quaternion whatRotation)
    {
        teleportPos = where;
        teleportRot = whatRotation;
        doTeleportation = true;
    }

    IEnumerator TeleportWhenReady(Vector3 where, Quaternion whatRotation)
    {
        yield return CommonVars.oneSec;

        myCharController.SetPosition(where);
        myCharController.SetLookRotation(whatRotation);
        UIStuff.code.FadeIn();
        yield return CommonVars.oneSec;
    }

    /// <summary>
    /// Unfreezes the player: sets gameStarted, re-enables movement, look and network control, and
    /// plays the camera's "End" animation. After 0.5 s the spawner receives the fourth equipped
    /// skin, or an empty string if there are fewer than four. The camera animator is then swapped
    /// for KCCCamera. The cursor is locked only when on-screen input is off. The rotation unlock is
    /// repeated after one frame and after each of two oneSec waits. Each call re-enables MouseLook
    /// unless the player is in a vehicle.
    /// </summary>
    public IEnumerator UnFreeze()
    {
        gameStarted = true; //unfreeze after x seconds
        myCharController.enabled = true;
        GetComponent<MouseLook>().enabled = true;
        myNetController.enabled = true;
        myCamera.gameObject.GetComponent<Animator>().Play("End");

        yield return new WaitForSeconds(0.5f);
        CommonVars.gameManager.GetComponent<ObjectSpawner>().SpawnItemsAndEntities(myRef, AccountInfo.equipped_skins.Length > 3 ? AccountInfo.equipped_skins[3] : "", this);
        myCamera.gameObject.GetComponent<Animator>().enabled = false;
        myCamera.gameObject.GetComponent<KCCCamera>().enabled = true;
        UIStuff.gameReadyText.SetActive(false);
        myAnimator.SetTrigger("skip");

        if (!CommonVars.inputManager.onScreenInput)
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }

        if (UIStuff.chat != null)
        {
            UIStuff.chat.SetActive(true);
        }

        yield return CommonVars.oneFrame;
        CommonVars.paused = false;
        CommonVars.usingTerminal = false;
        CommonVars.chatOpen = false;
        SetCameraRotationLockState(false);

        yield return CommonVars.oneSec;
        SetCameraRotationLockState(false);

        yield return CommonVars.oneSec;
        SetCameraRotationLockState(false);
    }

    CapsuleCollider myCollider;
    bool carExitEntranceCooldown = false;
    Vector3 carDoorPos;
    Quaternion carDoorRot;
    /// <summary>
    /// Set when the player enters a car. The teleport step in FixedUpdateNetwork checks it to
    /// re-enable the controllers before moving.
    /// </summary>
    [HideInInspector] public bool wasInACar = false;
    /// <summary>
    /// Resolved lazily in Update from inAVehicle and whoseVehicle. It is cleared on exit so the
    /// lookup runs again next time.
    /// </summary>
    public Item theCarImIn;
    bool alreadyStartedLevel69;
    public bool spawned;
    string cache_username;
    string cache_rank;
    string cache_avatar;
    string cache_inAVehicle;
    string cache_whoseVehicle;

    /// <summary>
    /// While inAVehicle is set, theCarImIn is first taken from the parent Item of the object named
    /// inAVehicle. It is then replaced by the first vehicle under "VehiclesParent" whose ownerName
    /// equals whoseVehicle and which has a seat with that name. This owner match decides between
    /// vehicles that share seat names.
    /// </summary>
    private void Update()
    {
        if (!string.IsNullOrEmpty(inAVehicle))
        {
            if (theCarImIn == null)
            {
                theCarImIn = GameObject.Find(inAVehicle).transform.GetComponentInParent<Item>();

                Transform vehiclesParent = GameObject.FindWithTag("VehiclesParent").transform;
                for (int i = 0; i < vehiclesParent.childCount; i++)
                {
                    Item aVehicle = vehiclesParent.GetChild(i).GetComponentInChildren<Item>();
                    bool seatFound = false;
                    if (aVehicle.ownerName == whoseVehicle)
                    {
                        for (int j = 0; j < aVehicle.seats.Length; j++)
                        {
                            if (aVehicle.seats[j].gameObject.name == inAVehicle)
                            {
                                seatFound = true;
                            }
                        }
                    }
                    if (seatFound)
                    {
                        theCarImIn = aVehicle;
                        break;
                    }
                }
            }

            // Only the owner handles the speedometer and the exit and sleep inputs. The
            // speedometer is not shown in "Level 3".
            if (Object.HasInputAuthority)
            {
                if (!UIStuff.speedometer.gameObject.activeInHierarchy)
                {
                    if (SceneManager.GetActiveScene().name != "Level 3")
                    {
                        UIStuff.speedometer.gameObject.SetActive(true);
                    }
                }
                // Scales carSpeed by 1.3333333 and rounds with no decimals. For example, carSpeed
                // 30 displays "40 KM/H".
                UIStuff.speedometer.text = ((theCarImIn.carSpeed * 1.3333333f).ToString("N0") + " KM/H");

                // Exiting needs the use input while chat, pause and the error panel are closed,
                // the game has started, the player is alive and the window has focus.
                if (CommonVars.inputManager.use && !CommonVars.chatOpen && !CommonVars.paused && !UIStuff.errorPanel.activeInHierarchy && gameStarted && !CommonVars.died && Application.isFocused)
                {
                    EnterOrExitVehicle(false, theCarImIn, (byte)myPassengerNum);
                    theCarImIn = null;
                }
                if (SceneManager.GetActiveScene().name == "Level 3")
                {
                    if (CommonVars.inputManager.horn)
                    {
                        // Only the driver (seat 0) can sleep. The seat, model name and owner are
                        // stored in CommonVars, and RPC_SleepInCar is sent through every Player
                        // object. Passengers get an error instead.
                        if (myPassengerNum == 0)
                        {
                            CommonVars.carSeatISleptIn = (byte)myPassengerNum;
                            CommonVars.carModelISleptIn = theCarImIn.transform.parent.name;
                            CommonVars.carOwnerISleptIn = theCarImIn.ownerName;
                            foreach (Player player in FindObjectsByType<Player>(FindObjectsSortMode.None))
                            {
                                player.RPC_SleepInCar(theCarImIn.gameObject.name, theCarImIn.ownerName);
                            }
                        }
                        else
                        {
                            UIStuff.ShowError(LangStrings.errorCannotSleepTitle, LangStrings.errorCannotSleepText);
                        }
                    }
                }
            }
        }
        // Runs after all other logic, so a locked rotation overrides anything written earlier in
        // the frame.
        if (rotationLocked)
        {
            transform.localRotation = lastRotation;
            myCamera.localRotation = lastCamRotation;
        }
    }

    /// <summary>
    /// Does nothing while inAVehicle is set. Otherwise it toggles MouseLook and snapshots the
    /// current body and camera rotations, which Update restores each frame while locked.
    /// </summary>
    public void SetCameraRotationLockState(bool locked)
    {
        if (string.IsNullOrEmpty(inAVehicle))
        {
            if (!myCamera)
            {
                myCamera = GetComponentInChildren<Camera>().transform;
            }

            GetComponent<MouseLook>().enabled = !locked;
            lastRotation = transform.localRotation;
            lastCamRotation = myCamera.localRotation;
            rotationLocked = locked;
        }
    }

    /// <summary>
    /// Only the owner's copy outside a social space changes score.
    /// </summary>
    public void AddChips(int howMuch)
    {
        if (!isSocialSpace && Object.HasInputAuthority)
        {
            score += howMuch;
        }
    }

    /// <summary>
    /// Marks the player as done through CommonVars.died, which also stops regeneration, exit and
    /// sleep input. It opens the win panel, showing the loading panel as well when skipTheWinPanel
    /// is true, and uploads progress. It then frees the cursor, switches the eye effect, tells
    /// other clients about the win and despawns after 2 s.
    /// </summary>
    public void Won(bool skipTheWinPanel)
    {
        CommonVars.died = true;

        UIStuff.winPanel.SetActive(true);
        if (skipTheWinPanel)
        {
            UIStuff.loadingPanel.SetActive(true);
        }
        UIStuff.winPanel.GetComponent<AddGemsAndRank>().UploadProgress(skipTheWinPanel);

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        eye.Be(EyeState.Drug);
        RPC_ShowNotification(username, true, false);

        StartCoroutine(DespawnAfter2Or4Seconds(false));
    }

    IEnumerator DoDamageCooldown()
    {
        damageCooldown = true;
        yield return cooldown;
        damageCooldown = false;
    }

    /// <summary>
    /// Waits 4 s when four is true and 2 s otherwise. It adds an AudioListener to the object named
    /// "Fallback Camera" before despawning, and that object must exist.
    /// </summary>
    IEnumerator DespawnAfter2Or4Seconds(bool four)
    {
        CommonVars.died = true;
        if (four) { yield return new WaitForSeconds(4); }
        else { yield return new WaitForSeconds(2); }

        GameObject.Find("Fallback Camera").AddComponent<AudioListener>();

        CommonVars.netRunner.Despawn(Object);
    }

    /// <summary>
    /// Called on every Player for each leaving player. Only the copy owned by that player despawns,
    /// after adding a listener to the fallback camera.
    /// </summary>
    public void PlayerLeft(PlayerRef player)
    {
        if (player == Object.InputAuthority)
        {
            GameObject.Find("Fallback Camera").AddComponent<AudioListener>();
            Runner.Despawn(Object);
        }
    }

    [Rpc(RpcSources.StateAuthority, RpcTargets.StateAuthority, InvokeLocal = true)] //calls on the player spawned
    void RPC_StartingEffect(RpcInfo info = default)
    {
        startingEffect.Play();
    }

    /// <summary>
    /// The copy with input authority does the real entering or exiting. Every other copy only plays
    /// the vehicle's car animation when a vehicle is given. Entering needs an inactive cooldown, a
    /// non-null vehicle and a level that supports cars. Otherwise theCarImIn is cleared.
    /// </summary>
    [Rpc(RpcSources.All, RpcTargets.All, InvokeLocal = false)]
    public void RPC_EnterOrExitVehicle(bool enter, Item vehicle, byte passengerNumber, bool assignAuth, bool reserved1 = true, bool reserved2 = true, RpcInfo info = default)
    {
        if (Object != null && Object.HasInputAuthority)
        {
            if (enter)
            {
                if (!carExitEntranceCooldown)
                {
                    StartCoroutine(CarEnterExitCooldown());
                    SetCameraRotationLockState(false);
                    if (vehicle && CommonVars.gameManager.carSupportedLevel)
                    {
                        wasInACar = true;
                        TurnOnTheEngine(vehicle, assignAuth, passengerNumber);

                        // The player's position at the door is recorded before the body is
                        // disabled.
                        carDoorPos = transform.position;
                        carDoorRot = transform.rotation;

                        // The controllers and collider are disabled before the player is attached
                        // to the seat, so the character controller does not fight the seat
                        // following. passengerNumber must be a valid index into vehicle.seats.
                        myCharController.enabled = false;
                        myNetController.enabled = false;
                        myCollider.enabled = false;

                        theCarImIn = vehicle;
                        GetComponent<FollowButDontRotateLOL>().IGotInACar(vehicle.seats[passengerNumber], true);

                        UIStuff.code.Hide();
                    }
                    else
                    {
                        theCarImIn = null;
                        Debug.Log("Enter failed:" + " vehicle reference was null");
                    }
                }
                else
                {
                    theCarImIn = null;
                    Debug.Log("Enter failed:" + " cooldown");
                }
            }
            else
            {
                if (!carExitEntranceCooldown)
                {
                    StartCoroutine(CarEnterExitCooldown());
                    // Exiting locks rotation and detaches the player from the seat. It then tries
                    // three box casts, each with half-extents of 7.5 on every axis and starting 1
                    // unit above the player. The first goes left for 0.1, the second down for 15
                    // (placing the player 0.5 above the hit point), and the third up for 0.1, all
                    // against blockables. The first hit decides the exit point.
                    SetCameraRotationLockState(true);
                    wasInACar = false;
                    GetComponent<FollowButDontRotateLOL>().IGotInACar(null, false);
                    if (Physics.BoxCast(transform.position + new Vector3(0, 1, 0), Vector3.one * 7.5f, Vector3.left, out RaycastHit floorSkeleton, transform.rotation, 0.1f, blockables))
                    {
                        ExitCarRPCAESP(floorSkeleton.point, vehicle);
                        Debug.Log("Left at pos " + floorSkeleton.point);
                    }
                    else if (Physics.BoxCast(transform.position + new Vector3(0, 1, 0), Vector3.one * 7.5f, Vector3.down, out RaycastHit floor, transform.rotation, 15, blockables))
                    {
                        ExitCarRPCAESP(floor.point + (Vector3.up * 0.5f), vehicle);
                        Debug.Log("Left at pos " + floor.point);
                    }
                    else if (Physics.BoxCast(transform.position + new Vector3(0, 1, 0), Vector3.one * 7.5f, Vector3.up, out RaycastHit roof, transform.rotation, 0.1f, blockables))
                    {
                        ExitCarRPCAESP(roof.point, vehicle);
                        Debug.Log("Left at pos " + roof.point);
                    }
                    else
                    {
                        // If no cast hits, the controllers and collider come back on at the
                        // current position. The vehicle physics, speedometer and camera are left
                        // as they are.
                        myCharController.enabled = true;
                        myNetController.enabled = true;
                        myCollider.enabled = true;
                        Debug.Log("Left at default pos");
                    } //if raycast
                } //if cooldown
                else
                {
                    Debug.Log("Exit failed:" + " cooldown");
                }
            } //if enter
        } //if rpc targets this
        else
        {
            if (vehicle)
            {
                vehicle.CarAnimation(enter, this);
            }
        }
    }

    /// <summary>
    /// Re-enables movement and collision, moves the player to pos and releases the vehicle's
    /// physics. It disowns the vehicle when no driverID remains. It then hands the camera and the
    /// LookAtMe targets back to the player camera. When no VehicleCamera exists, every ESPT2Utility
    /// is disabled instead.
    /// </summary>
    void ExitCarRPCAESP(Vector3 pos, Item myCar)
    {
        myCharController.enabled = true;
        myNetController.enabled = true;
        myCollider.enabled = true;

        transform.position = pos;

        myCar.UpdateVehiclePhysics(false, myRef, username, false);
        if (myCar.driverID == null)
        {
            myCar.RPC_DisownVehicle();
        }
        UIStuff.speedometer.gameObject.SetActive(false);
        VehicleCamera vehicleCamera = FindObjectOfType<VehicleCamera>(true);
        if (vehicleCamera != null)
        {
            vehicleCamera.enabled = false;
            vehicleCamera.GetComponent<Camera>().enabled = false;
            vehicleCamera.GetComponent<AudioListener>().enabled = false;
            vehicleCamera.gameObject.tag = "Untagged";
            myCamera.gameObject.SetActive(true);
        }
        else
        {
            ESPT2Utility[] buoomeshkhands = FindObjectsOfType<ESPT2Utility>();
            for (int i = 0; i < buoomeshkhands.Length; i++)
            {
                buoomeshkhands[i].enabled = false;
            }

            myCamera.gameObject.SetActive(true);
        }

        foreach (LookAtMe look in FindObjectsOfType<LookAtMe>())
        {
            look.theCamera = myCamera;
        }
    }

    [Rpc(RpcSources.All, RpcTargets.All, InvokeLocal = false)]
    void RPC_UpdateVisualForBeingInAVehicle()
    {
        // Runs only on copies the local client does not own. It looks up the object named
        // whoseVehicle, or inAVehicle when whoseVehicle is empty. If that object has a FindMyCar
        // it calls Find, otherwise it retries every second through Invoke until the object appears
        // or both names are empty.
        if (Object != null && !Object.HasInputAuthority)
        {
            FindMyCar findDaCar;
            if (!string.IsNullOrEmpty(whoseVehicle) || !string.IsNullOrEmpty(inAVehicle))
            {
                if (GameObject.Find(string.IsNullOrEmpty(whoseVehicle) ? inAVehicle : whoseVehicle) && (findDaCar = GameObject.Find(string.IsNullOrEmpty(whoseVehicle) ? inAVehicle : whoseVehicle).GetComponent<FindMyCar>()))
                {
                    findDaCar.Find();
                }
                else
                {
                    Invoke(nameof(RPC_UpdateVisualForBeingInAVehicle), 1);
                }
            }
        }
    }

    [Rpc]
    public void RPC_Emote(int which)
    {
        // Sets the animator's "emote" integer, so the value must match the emote indexes the
        // animator controller expects.
        myAnimator.SetInteger("emote", which);
    }

    [Rpc]
    public void RPC_SkipStandingAnimation()
    {
        myAnimator.SetTrigger("skip");
    }

    /// <summary>
    /// Only the owner's copy reacts. It gives the entity manager an alert point at the player
    /// position minus (direction minus a random offset of 0 to 0.5 per axis). For example, with
    /// direction (2,0,0) and zero random values, the point is position minus (2,0,0). It then
    /// subtracts much from hp, starts the damage cooldown and enables the gem emission for positive
    /// damage.
    /// </summary>
    [Rpc]
    public void RPC_Hit(float much, Vector3 direction, RpcInfo info = default)
    {
        if (Object != null)
        {
            if (Object.HasInputAuthority)
            {
                CommonVars.entityManager.alert = 1;
                CommonVars.entityManager.alertOrientation = transform.position - (direction - 0.5f * new Vector3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value));
                CommonVars.entityManager.backupDirection = transform.position - (direction - 0.5f * new Vector3(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value));

                hp -= much;
                StartCoroutine(DoDamageCooldown());
                var newEmisMod = gemEffect.GetComponent<ParticleSystem>().emission;
                if (much > 0)
                {
                    newEmisMod.enabled = true;
                }
            }
        }
    }

    [Rpc]
    public void RPC_Kick(RpcInfo info = default)
    {
    }

    /// <summary>
    /// Every Player copy receives this, but only on the sender's own client is the source equal to
    /// Local's input authority. A copy whose resolved car matches both the name and the owner fades
    /// to black over 0.5 s, moves to CommonVars.sleepPos and fades back. Any other copy there shows
    /// the cannot-sleep error.
    /// </summary>
    [Rpc]
    public void RPC_SleepInCar(string vehicleName, string itsOwner, RpcInfo info = default)
    {
        if (info.Source == Local.Object.InputAuthority)
        {
            if (theCarImIn != null)
            {
                if (theCarImIn.ownerName == itsOwner)
                {
                    if (theCarImIn.gameObject.name == vehicleName)
                    {
                        UIStuff.fade.gameObject.LeanColor(Color.black, 0.5f).setOnComplete(() =>
                        {
                            transform.position = CommonVars.sleepPos.position;
                            transform.rotation = CommonVars.sleepPos.rotation;
                            UIStuff.fade.gameObject.LeanColor(Color.clear, 0.5f);
                        }); return;
                    }
                }
            }
            UIStuff.ShowError(LangStrings.errorCannotSleepTitle, LangStrings.errorCannotSleepText);
        }
    }

    /// <summary>
    /// Starts at the sixth inventory field or 100. It is lowered by RPC_Hit, raised by regeneration
    /// under 20 and raised to at least 50 after a fall. Its changes drive RPC_HPChanged through the
    /// change detector.
    /// </summary>
    [Networked] public float hp { get; set; }

    /// <summary>
    /// On the owner's copy, the HUD update and the entity manager's DecideToRun are scheduled
    /// through Invoke with zero delay instead of being called inside the RPC.
    /// </summary>
    [Rpc]
    void RPC_HPChanged()
    {
        if (Object.HasInputAuthority)
        {
            Invoke(nameof(LateRPC_HPChanged), 0);
            CommonVars.entityManager.Invoke(nameof(CommonVars.entityManager.DecideToRun), 0);
        }
    }

    /// <summary>
    /// Refreshes the hp bar and turns the hit gem emission off again. Effects use three bands:
    /// under 30 is strong, under 60 is moderate and anything else is cleared. For example, hp 45
    /// gives a heartbeat volume of 0.2, a vignette of 0.3 and a lens distortion of -0.15.
    /// </summary>
    void LateRPC_HPChanged()
    {
        var newEmisMod = gemEffect.GetComponent<ParticleSystem>().emission;
        hpBar.fillAmount = hp / 100;
        newEmisMod.enabled = false;

        if (hp < 30)
        {
            UIStuff.heartBeat.volume = 0.8f;
            UIStuff.vignette.intensity.Override(0.5f);
            UIStuff.lensDistortion.intensity.Override(-0.3f);
            UIStuff.colorGrading.lift.Override(new Vector4(0.5f, -0.5f, -0.5f, -0.5f));
        }
        else if (hp < 60)
        {
            UIStuff.heartBeat.volume = 0.2f;
            UIStuff.vignette.intensity.Override(0.3f);
            UIStuff.lensDistortion.intensity.Override(-0.15f);
            UIStuff.colorGrading.lift.Override(new Vector4(0, -0.15f, -0.15f, -0.15f));
        }
        else
        {
            UIStuff.heartBeat.volume = 0f;
            UIStuff.vignette.intensity.Override(0.1f);
            UIStuff.lensDistortion.intensity.Override(0f);
            UIStuff.colorGrading.lift.Override(new Vector4(0, 0, 0, 0));
        }
    }

    [Rpc]
    void RPC_ShowNotification(string someone, bool showWin, bool showErr, RpcInfo info = default)
    {
        // Skips the client that sent the notice, so the winner or victim does not see their own
        // message. The closing chevrons point "<<" for the Persian locale and ">>" otherwise.
        if (info.Source != Local.Object.InputAuthority)
        {
            if (showWin)
            {
                UIStuff.ShowNotification(LangStrings.greenChatPrefix + LangStrings.notifPlayerWon + someone + "</color>" + (LocalizationSettings.SelectedLocale.LocaleName == "Persian (fa)" ? "<<" : ">>"));
            }
            else
            {
                UIStuff.ShowNotification(LangStrings.greenChatPrefix + LangStrings.notifPlayerDied + someone + "</color>" + (LocalizationSettings.SelectedLocale.LocaleName == "Persian (fa)" ? "<<" : ">>"));
            }
        }
    }
}
