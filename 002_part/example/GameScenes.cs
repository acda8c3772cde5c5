/*
 * Builds every scene and prefab in code on top of the Host engine. Register clears the shared
 * static game state, builds the prefabs once into static fields, and registers one builder per
 * scene name that lays out either the network manager, the menu or a playable level. Builders wire
 * components by naming their private fields through the chained Set and Get helpers, so those
 * strings must match the scripts' field names. StartLevel and ToMenu then drive the game's own
 * start-up coroutine on NetManager and step the engine until the player or menu is up. Register
 * must run before any scene loads, because the level builders read the prefab fields it fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using Fusion.Addons.SimpleKCC;
using FiveMinuteChat.UI;
using RTLTMPro;
using Stubs;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Localization;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

/// <summary>
/// The game's scenes, built in code as the editor would have saved them: the build list, the
/// objects the scripts look up, and the prefabs they spawn. The example and the tests share it.
/// </summary>
public static class GameScenes
{
    /// <summary>
    /// LogIn puts this first among the account's four equipped skins.
    /// </summary>
    public const string DefaultAvatar = "https://api.readyplayer.me/v1/avatars/629e38611e270d2d0bc17d3b.glb";
    /// <summary>
    /// A name's position here is the index StartLevel hands to SceneRef.FromIndex, and Startup must
    /// stay first because StartLevel and ToMenu load scene 0.
    /// </summary>
    public static readonly string[] Names = { "Startup", "Social Space", "Level 0", "Level 3", "Menu", "Level 1", "Level 69", "Entity Test", "Level 12" };
    /// <summary>
    /// Layer masks are built by shifting 1 by these numbers, so GroundLayer gives 1 &lt;&lt; 8 =
    /// 256.
    /// </summary>
    public const int GroundLayer = 8, SafeEntityLayer = 12, HostileEntityLayer = 14;
    public const int PlayerLayer = 9; // the player's own collider; its KCCCollider stays on Default, which the crosshair sees
    /// <summary>The one car the scripts name; the account's car is spawned by the name it holds.</summary>
    public const string CarName = "Free Ehsan Motors Citista";
    /// <summary>The game's name on the studio's server (its pages are under /lore/); player reports carry it.</summary>
    public const string GameName = "lore";

    /// <summary>
    /// Refilled with fresh objects by every Register; the level builders hand them to
    /// ObjectSpawner, so a level loaded before Register would receive nulls.
    /// </summary>
    public static Player PlayerPrefab;
    public static Entity EntityPrefab;
    public static Item ExitPrefab, ChipsPrefab, KnifeHitPrefab;
    public static NetworkObject CarPrefab;

    /// <summary>Runs after a scene's own objects are built, so a run can add to it.</summary>
    public static Action<string> Extra;
    /// <summary>
    /// The Host.Logs count when Register ran, so Exceptions skips log lines left by earlier runs.
    /// </summary>
    static int logsAtRegister;

    /// <summary>Resets the engine and registers every scene, with fresh prefabs.</summary>
    public static void Register(Action<string> extra = null)
    {
        // The engine is reset first so the prefabs and scenes below go into a clean Host.
        Host.Reset();
        // CommonVars is static and outlives scenes, so a death, pause, open terminal, open chat or
        // pending level from an earlier run is cleared here.
        CommonVars.died = CommonVars.paused = CommonVars.usingTerminal = CommonVars.chatOpen = false;
        CommonVars.nextLevel = "";
        CommonVars.carSeatISleptIn = 0;
        CommonVars.carModelISleptIn = CommonVars.carOwnerISleptIn = null;
        Extra = extra;
        logsAtRegister = Host.Logs.Count;
        // The Hound prefab reads its display name and quick help from the Entities table under
        // "Hound" and "HoundHelp", so both entries must exist before it spawns.
        Host.SetLocalizedString("Entities", "Hound", "Hound");
        Host.SetLocalizedString("Entities", "HoundHelp", "Hide behind the pillars!");
        PlayerPrefab = BuildPlayer();
        EntityPrefab = BuildEntity("Hound", EntityType.Hound, 1);
        ExitPrefab = BuildItem("Level Exit", Items.NoClipPoint, 1, isExit: true);
        ChipsPrefab = BuildItem("Chips", Items.Chips, 5);
        KnifeHitPrefab = BuildItem("Knife Hit", Items.ParticleEffect, 1);
        // Set returns the component, so the calls chain; the knife-hit effect plays once for one
        // second instead of looping.
        KnifeHitPrefab.gameObject.AddComponent<ParticleSystem>().Set("looping", false).Set("duration", 1f);
        CarPrefab = BuildCar();
        // foreach gives each lambda its own copy of name, so every registered builder sees its own
        // scene name.
        foreach (string name in Names)
        {
            Host.RegisterScene(name, () =>
            {
                // Startup alone gets the NetManager and then only a canvas; Menu gets a canvas
                // with the menu panels added to it; every other name is built as a playable level.
                if (name == "Startup") BuildNetManager();
                if (name == "Startup") BuildUI();
                else if (name == "Menu") BuildMenu(BuildUI());
                else BuildLevel(name);
                // Extra is read when the scene loads, not when it is registered, so a run may
                // assign it after Register and still reach every later load.
                Extra?.Invoke(name);
            });
        }
    }

    /// <summary>A logged-in account with the default avatar and, unless a car is named, no car.</summary>
    public static void LogIn(string username = "Tester", string car = "No Car Default")
    {
        // Fixed account values, so every run starts with the same identity, emotes and inventory;
        // the car argument becomes the fourth equipped skin.
        AccountInfo.id = "7";
        AccountInfo.username = username;
        AccountInfo.rank = "3";
        AccountInfo.rankRaw = 3500;
        AccountInfo.chips = 100;
        AccountInfo.banned = "";
        AccountInfo.emotes = "x&Wave,Dance";
        AccountInfo.equipped_skins = new[] { DefaultAvatar, "", "", car };
        AccountInfo.inventory = "50&3&2&1&1&100";
        AccountInfo.profilePicture = 0;
        AccountInfo.offlineMode = false;
        // A new AuthenticationValues object each login, so nothing set on an earlier run's object
        // carries over.
        AccountInfo.authValues = new Fusion.Photon.Realtime.AuthenticationValues();
        CommonVars.nextLevel = "";
        CommonVars.died = false;
    }

    /// <summary>Loads the start-up scene, logs in and starts a one-player session in the named level.</summary>
    public static Player StartLevel(string level, bool waitForTheStart = false, GameMode mode = GameMode.Single, string car = "No Car Default")
    {
        // Scene 0 is Startup, whose builder creates the NetManager that the lookup below needs.
        Host.LoadScene(0);
        LogIn(car: car);
        var net = UnityEngine.Object.FindObjectOfType<NetManager>();
        // The level must be one of Names; its position is used both as the level argument and as
        // the Fusion scene reference.
        int index = Array.IndexOf(Names, level);
        // Runs the same coroutine the game uses after login, here with the requested mode, the
        // level name as session name and the NetManager's own scene manager.
        net.StartCoroutine(net.CheckUserInfoThenLoadLevel(index, new StartGameArgs
        {
            GameMode = mode,
            SessionName = level,
            SceneManager = net.GetComponent<NetworkSceneManagerDefault>(),
            Scene = SceneRef.FromIndex(index),
        }));
        // Steps until the local player exists; only when asked does it keep stepping until the
        // game has started and the ready text is hidden.
        Host.StepUntil(() => CommonVars.ourPlayer, 5);
        if (waitForTheStart) Host.StepUntil(() => CommonVars.ourPlayer.gameStarted && !UIStuff.gameReadyText.activeSelf, 10);
        return CommonVars.ourPlayer;
    }

    /// <summary>Loads the start-up scene, logs in and goes to the menu as the game does.</summary>
    public static void ToMenu()
    {
        Host.LoadScene(0);
        LogIn();
        var net = UnityEngine.Object.FindObjectOfType<NetManager>();
        // The menu is reached through the same coroutine with goingToMenu set and default session
        // arguments; two engine steps follow to let the load run.
        net.StartCoroutine(net.CheckUserInfoThenLoadLevel(Array.IndexOf(Names, "Menu"), default, goingToMenu: true));
        Host.Step(2);
    }

    /// <summary>The notifications the UI shows now, oldest first.</summary>
    public static TMP_Text[] Notifications() =>
        UnityEngine.Object.FindObjectsOfType<TMP_Text>().Where(t => t.name == "Notification(Clone)").ToArray();

    /// <summary>
    /// Shown notifications are copies named "Notification(Clone)", so the inactive Notification
    /// template from BuildUI never matches; with none shown this returns an empty string.
    /// </summary>
    public static string LastNotification() => Notifications().LastOrDefault()?.text ?? "";

    /// <summary>The exceptions logged since Register.</summary>
    public static string[] Exceptions() => Host.Logs.Skip(logsAtRegister).Where(l => l.StartsWith("Exception")).ToArray();

    // ----- Small builders -----
    public static GameObject Obj(string name, Transform parent = null, params Type[] components)
    {
        // The components go to the GameObject constructor, so they are added in the order given.
        var go = new GameObject(name, components);
        // Unity's bool test also treats a destroyed parent as absent; worldPositionStays false
        // keeps local values, so a new child starts at its parent's origin.
        if (parent) go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>
    /// RectTransform is put first so the object is a UI element from the moment it is created.
    /// </summary>
    public static GameObject UiObj(string name, Transform parent, params Type[] components) =>
        Obj(name, parent, components.Prepend(typeof(RectTransform)).ToArray());

    /// <summary>
    /// Panels and templates are built with active false but still return their component, so they
    /// can be wired before they are ever shown.
    /// </summary>
    public static T Ui<T>(string name, Transform parent, bool active = true) where T : Component
    {
        var go = UiObj(name, parent, typeof(T));
        go.SetActive(active);
        return go.GetComponent<T>();
    }

    /// <summary>
    /// Returns its argument so it can wrap a builder call inline.
    /// </summary>
    static GameObject Inactive(GameObject go) { go.SetActive(false); return go; }

    /// <summary>
    /// One animator state per name, created in the order given; callers keep chaining State and
    /// Transition on the result.
    /// </summary>
    public static RuntimeAnimatorController Controller(params string[] states)
    {
        var controller = Host.Controller();
        foreach (string s in states) controller.State(s);
        return controller;
    }

    /// <summary>
    /// Every entity text is looked up in the Entities table, the table Register fills.
    /// </summary>
    static LocalizedString Localized(string entry) => new LocalizedString("Entities", entry);

    // ----- Scenes -----
    static void BuildNetManager()
    {
        // Runner, scene manager and NetManager share one object, so StartLevel can reach the scene
        // manager with GetComponent on the NetManager.
        var net = Obj("NetManager", null, typeof(NetworkRunner), typeof(NetworkSceneManagerDefault), typeof(NetManager));
        net.tag = "NetManager";
    }

    static void BuildLevel(string name)
    {
        // A 200 by 200 slab one unit thick centred at y -0.51, so its top is at -0.01 and anything
        // placed at y 0 stands just above it on the ground layer.
        var floor = Obj("Floor", null, typeof(BoxCollider));
        floor.layer = GroundLayer;
        floor.transform.position = new Vector3(0, -0.51f, 0);
        floor.GetComponent<BoxCollider>().size = new Vector3(200, 1, 200);

        Obj("Players").tag = "PlayersParent";
        Obj("Vehicles").tag = "VehiclesParent";
        var respawn = Obj("Respawn");
        respawn.tag = "Respawn";
        // Four spawn points along x at 0, 5, 10 and 15, all children of Respawn.
        for (int i = 0; i < 4; i++) Obj("Spawn " + i, respawn.transform).transform.position = new Vector3(i * 5, 0, 0);
        var wander = Obj("Wander Points");
        wander.tag = "WanderPoints";
        // Names follow childCount (Point 0, 1, 2) while z runs 30, 10, 20, so name order and
        // distance order differ.
        foreach (float z in new[] { 30f, 10f, 20f }) Obj("Point " + wander.transform.childCount, wander.transform).transform.position = new Vector3(-20, 0, z);

        var entitySpawn = Obj("Entity Spawn").transform;
        entitySpawn.position = new Vector3(-20, 0, 0);
        // Four item points at x 10, 13, 16 and 19 with z 10, twice the two items the spawner may
        // place.
        var itemPoints = Enumerable.Range(0, 4).Select(i => Obj("Item Point " + i).transform).ToArray();
        for (int i = 0; i < itemPoints.Length; i++) itemPoints[i].position = new Vector3(10 + i * 3, 0, 10);

        // Network identity, game state and spawner share one object; the spawner's private fields
        // are wired by name, and its prefab lists come from the statics Register filled.
        var manager = Obj("Game Manager", null, typeof(NetworkObject), typeof(GameManager), typeof(ObjectSpawner));
        manager.GetComponent<ObjectSpawner>()
            .Set("_playerPrefab", PlayerPrefab)
            .Set("maximumNumberOfEntities", 1)
            .Set("entities", new[] { EntityPrefab })
            .Set("entitySpawnPoints", new[] { entitySpawn })
            .Set("maximumNumberOfItems", 2)
            .Set("items", new List<Item> { ExitPrefab, ChipsPrefab })
            .Set("entityChips", ChipsPrefab)
            .Set("knifeHitEffect", KnifeHitPrefab)
            .Set("itemSpawnPoints", itemPoints);
        Obj("Entity Manager", null, typeof(EntityManager));
        Obj("Spectator", null, typeof(PlayerCamera)).GetComponent<PlayerCamera>().Set("followPower", 6f);
        // The fallback camera, and the vehicle camera with its listener and script, all start
        // disabled.
        Obj("Fallback Camera", null, typeof(Camera)).GetComponent<Camera>().enabled = false;
        var vehicleCamera = Obj("Vehicle Camera", null, typeof(Camera), typeof(AudioListener), typeof(VehicleCamera));
        vehicleCamera.GetComponent<Camera>().enabled = false;
        vehicleCamera.GetComponent<AudioListener>().enabled = false;
        vehicleCamera.GetComponent<VehicleCamera>().enabled = false;
        // Every level builds its own canvas; Level 3 and Level 69 then get cars, and Level 1 gets
        // a terminal.
        BuildUI();
        if (name == "Level 3" || name == "Level 69") BuildCarPlaces(name, manager);
        if (name == "Level 1") BuildTerminal();
    }

    /// <summary>A level where cars go: the car and its points; in Level 3 each point is a car room with a door, and sleepers wake at the sleep position.</summary>
    static void BuildCarPlaces(string level, GameObject manager)
    {
        // Two vehicle points, at (-15, 0, -15) and (30, 0, -15).
        var points = new[] { new Vector3(-15, 0, -15), new Vector3(30, 0, -15) }.Select(p => { var t = Obj("Vehicle Point").transform; t.position = p; return t; }).ToArray();
        // Every car level spawns the one car prefab; only Level 3 continues to rooms, doors and a
        // sleep position.
        var spawner = manager.GetComponent<ObjectSpawner>().Set("vehicles", new[] { CarPrefab }).Set("vehicleSpawnPoints", points);
        if (level != "Level 3") return;
        // Each point moves under a new room at its own spot; SetParent with worldPositionStays
        // true keeps it in place, so it ends at the room's origin.
        var rooms = points.Select((p, i) => { var room = Obj("Car Room " + i).transform; room.position = p.position; p.SetParent(room, true); return room; }).ToArray();
        // One door per room, 5 units ahead: for the first room that is world (-15, 0, -10).
        spawner.Set("level3CarRoomDoors", rooms.Select(r => SceneItem("Door", Items.Door, r, new Vector3(0, 0, 5))).ToArray());
        var sleep = Obj("Sleep Position").transform;
        sleep.position = new Vector3(0, 0, -40);
        manager.GetComponent<GameManager>().Set("sleepPos", sleep);
    }

    /// <summary>An office terminal: opening it switches to its own camera.</summary>
    static void BuildTerminal()
    {
        // With no parent, the local position (-10, 0, 20) is also the world position; the added
        // collider makes the terminal hittable.
        var terminal = SceneItem("Terminal", Items.OfficeTerminal, null, new Vector3(-10, 0, 20));
        terminal.gameObject.AddComponent<BoxCollider>();
        // The terminal's own camera starts inactive as its child.
        terminal.cinematicCamera = Inactive(Obj("Cinematic Camera", terminal.transform, typeof(Camera)));
    }

    /// <summary>An item the scene places (door, terminal): it keeps its place and stands on the ground.</summary>
    static Item SceneItem(string name, Items kind, Transform parent, Vector3 localPosition)
    {
        var item = Obj(name, parent, typeof(NetworkObject), typeof(Item)).GetComponent<Item>();
        item.transform.localPosition = localPosition;
        item.itemName = kind;
        // randomPos false keeps the given spot instead of a random one, and the ground mask is 1
        // << 8.
        item.randomPos = false;
        return item.Set("possibleGrounds", (LayerMask)(1 << GroundLayer));
    }

    /// <summary>The menu's panels, and its avatar waiting at the hidden place for the camera.</summary>
    static void BuildMenu(Transform canvas)
    {
        Inactive(UiObj("Appeal", canvas, typeof(Appeal)));
        var privateGame = UiObj("Private Game", canvas, typeof(PrivateGame));
        // The Private Game panel's roomName points at its own child input field.
        privateGame.GetComponent<PrivateGame>().Set("roomName", Ui<InputField>("Room Name", privateGame.transform));
        var showcase = UiObj("Avatar Showcase", canvas, typeof(AvatarShowcase)).GetComponent<AvatarShowcase>();
        showcase.commentaryTitleShowcase = Ui<TextMeshProUGUI>("Commentary Title", showcase.transform);
        showcase.commentaryShowcase = Ui<TextMeshProUGUI>("Commentary", showcase.transform);
        // The admin commentary panel starts hidden inside the showcase, with its comment field and
        // character counter.
        var commentary = Inactive(UiObj("Admin Commentary", showcase.transform, typeof(AdminCommentary)));
        commentary.GetComponent<AdminCommentary>()
            .Set("comment", Ui<TMP_InputField>("Comment", commentary.transform))
            .Set("characterCount", Ui<TextMeshProUGUI>("Character Count", commentary.transform));

        // Tagged MainCamera, so Camera.main finds it in the menu.
        Obj("Menu Camera", null, typeof(Camera)).tag = "MainCamera";
        // The menu avatar carries a MenuSkin next to its SkinLoader and waits 5 units up.
        var avatar = Avatar(null, typeof(MenuSkin));
        avatar.transform.position = new Vector3(0, 5, 0);
        // The loading character and both menu body controllers share a Special state; only the
        // first state differs, Loading or Idle.
        avatar.Get<GameObject>("loadingCharacter").GetComponent<Animator>().runtimeAnimatorController = Controller("Loading", "Special");
        avatar.Set("menuMale", Controller("Idle", "Special"))
            .Set("menuFemale", Controller("Idle", "Special"));
    }

    static Transform BuildUI()
    {
        // One canvas object holds the input manager, the UI state and the button handlers; it is
        // returned so BuildMenu can add panels to it.
        var canvas = UiObj("Canvas", null, typeof(InputManager), typeof(UIStuff), typeof(UICaller)).transform;
        var ui = canvas.GetComponent<UIStuff>();
        var loading = Ui<Image>("Loading", canvas, false).transform;
        var error = Ui<Image>("Error", canvas, false).transform;
        var yesNo = Ui<Image>("Yes No", canvas, false).transform;
        var win = UiObj("Win", canvas, typeof(AddGemsAndRank));
        win.SetActive(false);
        win.GetComponent<AddGemsAndRank>()
            .Set("payoutText", Ui<RTLTextMeshPro>("Payout", win.transform))
            .Set("prevRank", Ui<Text>("Previous Rank", win.transform))
            .Set("nextRank", Ui<Text>("Next Rank", win.transform))
            .Set("rankSlider", Ui<Slider>("Rank", win.transform));
        // The range is set after Set, read back through Get, so the rank slider runs from 0 to
        // 1000.
        win.GetComponent<AddGemsAndRank>().Get<Slider>("rankSlider").maxValue = 1000;
        var leaderboardPanel = UiObj("Leaderboard Panel", canvas);
        var chat = UiObj("Chat", canvas, typeof(TMP_InputField), typeof(ChatInputFieldBehavior));
        chat.SetActive(false);
        var emotes = UiObj("Emotes", canvas);
        emotes.SetActive(false);
        // Wave, Dance and Sit buttons, all hidden; Dance is button 1 and emote number 2 in
        // PlayerAnimator.
        var emoteButtons = new[] { "Wave", "Dance", "Sit" }.Select(n => Inactive(UiObj(n, emotes.transform, typeof(Button)))).ToArray();

        // Each string must match a UIStuff private field; the Loading, Error and Yes No panels
        // start inactive and hold their own title, message or state children.
        ui.Set("_loadingPanel", loading.gameObject)
          .Set("_loadingState", Ui<TextMeshProUGUI>("State", loading))
          .Set("_actionText", Ui<TextMeshProUGUI>("Action Text", canvas))
          .Set("_backpackPanel", Inactive(UiObj("Backpack", canvas)))
          .Set("_emotePanel", emotes)
          .Set("_leaderboard", UiObj("Leaderboard", leaderboardPanel.transform).transform)
          .Set("_playersListText", Ui<RTLTextMeshPro>("Players List", canvas))
          .Set("_speedometer", Ui<TextMeshProUGUI>("Speedometer", canvas, false))
          .Set("_errorPanel", error.gameObject)
          .Set("_errorTitle", Ui<TextMeshProUGUI>("Title", error))
          .Set("_errorMessage", Ui<TextMeshProUGUI>("Message", error))
          .Set("_yesNoPanel", yesNo.gameObject)
          .Set("_yesNoTitle", Ui<TextMeshProUGUI>("Title", yesNo))
          .Set("_yesNoMessage", Ui<TextMeshProUGUI>("Message", yesNo))
          .Set("_winPanel", win)
          .Set("_gameReadyText", Ui<TextMeshProUGUI>("Game Ready", canvas).gameObject)
          .Set("_chat", chat)
          .Set("_notifications", UiObj("Notifications", canvas).transform)
          .Set("_notificationPrefab", Ui<TextMeshProUGUI>("Notification", canvas, false))
          .Set("_fade", Ui<Image>("Fade", canvas))
          .Set("_heartBeat", Obj("Heart Beat", canvas, typeof(AudioSource)).GetComponent<AudioSource>())
          .Set("_vignette", ScriptableObject.CreateInstance<Vignette>())
          .Set("_lensDistortion", ScriptableObject.CreateInstance<LensDistortion>())
          .Set("_colorGrading", ScriptableObject.CreateInstance<LiftGammaGain>())
          .Set("_eyeAnimator", Ui<Animator>("Eye", canvas));
        ui.Get<Animator>("_eyeAnimator").runtimeAnimatorController = Controller("Normal", "Scared", "Cooldown", "Drug");

        // The Lock, Kick and Remove buttons exist before carLock is set, because carLock finds
        // Lock by name and adds an Image to it; the Locked and Unlocked sprites go alongside.
        var keys = UiObj("Car Keys", canvas).transform;
        canvas.GetComponent<UICaller>()
            .Set("pausePanel", Inactive(UiObj("Pause", canvas)))
            .Set("emotePanel", emotes)
            .Set("menuButton", Ui<Button>("Menu Button", canvas))
            .Set("carKeysOtherThanSpawn", new[] { "Lock", "Kick", "Remove" }.Select(n => Ui<Button>(n, keys)).ToArray())
            .Set("emoteButtons", emoteButtons)
            .Set("carLock", keys.Find("Lock").gameObject.AddComponent<Image>())
            .Set("carLocked", new Sprite { name = "Locked" })
            .Set("carUnlocked", new Sprite { name = "Unlocked" });

        var settings = UiObj("Key Settings", canvas).transform;
        var input = canvas.GetComponent<InputManager>();
        // Each key gets a button named after it with a Label child, wired to the field named key
        // plus KeyName, for example forwardKeyName.
        foreach (string key in new[] { "forward", "backward", "left", "right", "run", "jump", "horn", "use", "pause", "switch", "chat", "inventory" })
            input.Set(key + "KeyName", Ui<RTLTextMeshPro>("Label", UiObj(key, settings, typeof(Button)).transform));
        // Car controls start hidden while the walk controls stay active; the sleep controls and
        // mobile controls also start hidden.
        var carInput = Inactive(UiObj("Car Input", canvas));
        UiObj("Pedals", carInput.transform);
        UiObj("Horn", carInput.transform, typeof(Button));
        input.Set("walkingJoystick", Ui<bl_Joystick>("Joystick", canvas))
             .Set("showWhenMobile", new[] { Inactive(UiObj("Mobile Controls", canvas)) })
             .Set("jumpButton", UiObj("Jump", canvas, typeof(Button)))
             .Set("carInput", carInput)
             .Set("walkInput", UiObj("Walk Input", canvas))
             .Set("sleepInput", Inactive(UiObj("Sleep Input", canvas)));
        return canvas;
    }

    // ----- Prefabs -----
    static Player BuildPlayer()
    {
        GameObject root = null;
        // root is filled inside the builder and read after Prefab returns, so the builder must
        // have run by then.
        Host.Prefab("Player", p =>
        {
            root = p;
            p.tag = "Player";
            // Layer 9 is left out of InfoShower's interactables mask.
            p.layer = PlayerLayer;
            foreach (var t in new[] { typeof(CapsuleCollider), typeof(Rigidbody), typeof(NetworkObject), typeof(Player), typeof(SimpleKCC), typeof(ControllerKCC),
                                      typeof(Eye), typeof(Inventory), typeof(InventoryUtil), typeof(CharacterCustomizationHandler), typeof(MouseLook), typeof(FollowButDontRotateLOL) })
                p.AddComponent(t);
            var capsule = p.GetComponent<CapsuleCollider>();
            // The collider is 1.85 high with its centre at half that, 0.925, so its bottom sits at
            // the object's origin; SimpleKCC gets the same radius and height.
            capsule.height = 1.85f;
            capsule.radius = 0.25f;
            capsule.center = new Vector3(0, 0.925f, 0);
            p.GetComponent<SimpleKCC>().Set("shape", EKCCShape.Capsule).Set("radius", 0.25f).Set("height", 1.85f);
            Obj("Reflection Probe", p.transform, typeof(ReflectionProbe));

            // Chain nests Camera Root, Look Root and Player Camera and returns the last one, which
            // is raised to eye height 1.7.
            var camera = Host.Chain(p.transform, "Camera Root", "Look Root", "Player Camera").gameObject;
            camera.transform.localPosition = new Vector3(0, 1.7f, 0);
            foreach (var t in new[] { typeof(Camera), typeof(AudioListener), typeof(Animator), typeof(KCCCamera), typeof(InfoShower) }) camera.AddComponent(t);
            camera.GetComponent<Animator>().runtimeAnimatorController = Controller("Intro").State("End", ScriptableObject.CreateInstance<DisableAnimatorOnEnd>());
            camera.GetComponent<KCCCamera>().enabled = false;
            // InfoShower sees the safe and hostile entity layers plus Default (1 << 12 | 1 << 14 |
            // 1 = 20481), while the ground layer blocks it.
            camera.GetComponent<InfoShower>()
                .Set("myPlayer", p.GetComponent<Player>())
                .Set("interactables", (LayerMask)(1 << SafeEntityLayer | 1 << HostileEntityLayer | 1))
                .Set("blockables", (LayerMask)(1 << GroundLayer));
            var flashlight = Obj("Flashlight", camera.transform, typeof(Flashlight));
            flashlight.GetComponent<Flashlight>().Set("lightBeam", Obj("Beam", flashlight.transform));

            var effects = Obj("Effects", p.transform).transform;
            var hit = Obj("Hit", effects, typeof(ParticleSystem), typeof(AudioSource), typeof(RandomSoundPlayer2000));
            // The hit sound does not play on awake and has one clip.
            hit.GetComponent<RandomSoundPlayer2000>().Set("playOnAwake", false).sounds = new[] { Host.Clip("Oof") };

            var overhead = Obj("Overhead UI", p.transform).transform;
            var nameTag = UiObj("Name Tag", overhead);
            nameTag.SetActive(false);
            var rankBg = Ui<Image>("Rank BG", overhead);
            var hpBar = Ui<Image>("Bar", UiObj("HP", overhead).transform);

            var handItems = Obj("Hand Items", p.transform).transform;
            var custom = p.GetComponent<CharacterCustomizationHandler>();
            // Five items times three variants give fifteen hidden objects, each wired to the field
            // of the same name, such as knifeVisualFirstPerson.
            foreach (string item in new[] { "knife", "flashlight", "almondWater", "greasyMarshmallows", "squirtGun" })
                foreach (string variant in new[] { "Visual", "VisualF", "VisualFirstPerson" })
                    custom.Set(item + variant, Inactive(Obj(item + variant, handItems)));

            var inventory = p.GetComponent<Inventory>();
            inventory.almondWaterPocket = Inactive(Obj("Almond Water Pocket", p.transform));
            inventory.flashlightPocket = Inactive(Obj("Flashlight Pocket", p.transform));

            // The avatar shares the hit object's sound player and the overhead UI built above.
            BuildAvatar(p.transform, hit.GetComponent<RandomSoundPlayer2000>(), overhead.gameObject);

            var player = p.GetComponent<Player>();
            player.myFlashlight = flashlight.GetComponent<Flashlight>();
            // The scoreboard row is its own prefab, rebuilt each time the player prefab is; the
            // Local HUD object is listed for removal on players that are not ours.
            player.Set("playerScoreboardName", BuildScoreboardRow())
                  .Set("gemEffect", Obj("Gems", effects, typeof(ParticleSystem)))
                  .Set("usernameText", Ui<Text>("Username", nameTag.transform))
                  .Set("rankText", Ui<Text>("Rank", rankBg.transform))
                  .Set("hpBar", hpBar)
                  .Set("hitEffect", hit.GetComponent<ParticleSystem>())
                  .Set("startingEffect", Obj("Start", effects, typeof(ParticleSystem)).GetComponent<ParticleSystem>())
                  .Set("blockables", (LayerMask)(1 << GroundLayer))
                  .Set("profilePics", new[] { new Sprite { name = "Face 0" } })
                  .Set("platformIcons", new[] { "Other", "Windows", "Android", "Apple", "Linux" }.Select(n => new Sprite { name = n }).ToArray())
                  .Set("destroyWhenNotMyPlayer", new[] { Obj("Local HUD", p.transform) });
        });
        return root.GetComponent<Player>();
    }

    /// <summary>An avatar's SkinLoader with the children its code looks up: the hidden loading bar, the loading character and the default body.</summary>
    static SkinLoader Avatar(Transform parent, params Type[] components)
    {
        // SkinLoader is always the first component, with any extra components after it.
        var avatar = Obj("Avatar", parent, components.Prepend(typeof(SkinLoader)).ToArray()).transform;
        var loading = Host.Chain(avatar, "Canvas", "Panel", "Frame", "Fill");
        // loading is Fill; three parents up is Canvas, so hiding Canvas hides the whole bar while
        // Fill gets the Image.
        loading.parent.parent.parent.gameObject.SetActive(false);
        var loadingCharacter = Inactive(Obj("Loading Character", avatar, typeof(Animator)));
        // The default body from Host.AvatarRig goes under the avatar with its local values kept.
        var body = Host.AvatarRig("Default");
        body.transform.SetParent(avatar, false);
        return avatar.GetComponent<SkinLoader>()
            .Set("loadingCharacter", loadingCharacter)
            .Set("defaultCharacter", body)
            .Set("loadingBar", loading.gameObject.AddComponent<Image>());
    }

    static void BuildAvatar(Transform player, RandomSoundPlayer2000 hitSounds, GameObject overhead)
    {
        // The player's avatar is a child of the player, unlike the menu avatar, which has no
        // parent.
        var avatar = Avatar(player);
        var items = Obj("Items", avatar.transform).transform;
        avatar.Set("overHeadUI", overhead)
            .Set("playerAnimatorController", PlayerAnimator())
            .Set("hitEffect", hitSounds)
            .Set("femaleOofSounds", new[] { Host.Clip("Female Oof") })
            .Set("itemsParent", items)
            .Set("knife", Obj("Knife", items).transform)
            .Set("flashlight", Obj("Flashlight Model", items).transform);
    }

    // The player's body: it stands up until "skip", holds the items SkinLoader.ShowItem names, plays the emotes by
    // number (the emote buttons' order) and back, and drops dead from any state on "dead".
    static RuntimeAnimatorController PlayerAnimator()
    {
        var controller = Controller("Standing", "Idle")
            .State("Dead", ScriptableObject.CreateInstance<DisableDeathBoolWhenEntered>())
            .Transition("Any State", "Dead", ("dead", true))
            .Transition("Standing", "Idle", ("skip", true));
        // Knife and Flashlight each get a state and a bool parameter named after the enum value:
        // true enters it from Idle, false returns to Idle.
        foreach (var item in new[] { Items.Knife, Items.Flashlight })
            controller.State(item.ToString(), ScriptableObject.CreateInstance<ShowItemInHand>().Set("whichItem", item))
                .Transition("Idle", item.ToString(), (item.ToString(), true))
                .Transition(item.ToString(), "Idle", (item.ToString(), false));
        // One ResetEmote instance is shared by all three emote states.
        var resetEmote = ScriptableObject.CreateInstance<ResetEmote>();
        string[] emotes = { "Wave", "Dance", "Sit" };
        // The emote parameter is i + 1, so Wave is 1, Dance 2 and Sit 3; the way back to Idle has
        // no condition.
        for (int i = 0; i < emotes.Length; i++)
            controller.State(emotes[i], resetEmote).Transition("Idle", emotes[i], ("emote", i + 1)).Transition(emotes[i], "Idle");
        return controller;
    }

    /// <summary>
    /// Wired into Player's playerScoreboardName; its Report panel starts hidden and carries
    /// GameName.
    /// </summary>
    static GameObject BuildScoreboardRow() => Host.Prefab("Scoreboard Row", row =>
    {
        foreach (string text in new[] { "Rank", "Special Rank", "Username" }) UiObj(text, row.transform, typeof(Text));
        UiObj("Rank BG", row.transform, typeof(Image));
        UiObj("Profile Picture", row.transform, typeof(Image));
        UiObj("Platform Icon", row.transform, typeof(Image));
        UiObj("Report Button", row.transform, typeof(Button));
        Inactive(UiObj("Report", row.transform, typeof(ReportPlayer))).GetComponent<ReportPlayer>().Set("gameName", GameName);
    });

    /// <summary>An entity that patrols the wander points and hunts players it sees or hears.</summary>
    public static Entity BuildEntity(string name, EntityType type, int maximum)
    {
        GameObject root = null;
        Host.Prefab(name, e =>
        {
            root = e;
            e.layer = HostileEntityLayer;
            // Layer 14 is in InfoShower's interactables mask.
            foreach (var t in new[] { typeof(CapsuleCollider), typeof(NetworkObject), typeof(NavMeshAgent), typeof(SimpleKCC), typeof(Entity) }) e.AddComponent(t);
            e.GetComponent<CapsuleCollider>().center = new Vector3(0, 1, 0);
            Obj("Sound", e.transform, typeof(AudioSource));
            var model = Obj("Model", e.transform, typeof(Animator));
            // Die and Getting Hit fire from any state; Pursuing lifts Walking or Idle into
            // Running; Attack and its cooldown alternate, with the cooldown falling back to
            // Running unconditionally; a hit also returns to Running.
            model.GetComponent<Animator>().runtimeAnimatorController = Controller("Walking", "Idle", "Running", "Attack", "Attack Cooldown", "Getting Hit", "Die")
                .Transition("Any State", "Die", ("Die", true))
                .Transition("Any State", "Getting Hit", ("Getting Hit", true))
                .Transition("Walking", "Running", ("Pursuing", true))
                .Transition("Walking", "Idle", ("Walking", false))
                .Transition("Idle", "Running", ("Pursuing", true))
                .Transition("Idle", "Walking", ("Walking", true))
                .Transition("Running", "Attack", ("Attack", true))
                .Transition("Running", "Walking", ("Pursuing", false))
                .Transition("Attack", "Attack Cooldown")
                .Transition("Attack Cooldown", "Attack", ("Attack", true))
                .Transition("Attack Cooldown", "Running")
                .Transition("Getting Hit", "Running");
            var entity = e.GetComponent<Entity>();
            entity.hp = 100;
            entity.entityName = type;
            entity.maximumNumber = maximum;
            // For Hound these read "Hound" and "HoundHelp" from the Entities table.
            entity.displayName = Localized(name);
            // In pursuit, sight grows from 20 to 25 units, the cone from 45 to 60, hearing from 5
            // to 10, and speed from 2 to 4.
            entity.Set("quickHelp", Localized(name + "Help"))
                  .Set("smilerFace", Obj("Face", e.transform))
                  .Set("damage", 20f)
                  .Set("ignoreLinecast", (LayerMask)(1 << GroundLayer))
                  .Set("smilerAttackCooldownTime", 1f)
                  .Set("pursuitEyesightDistance", 25f).Set("pursuitEyesightRadius", 60f).Set("pursuitHearingRange", 10f)
                  .Set("eyesightDistance", 20f).Set("eyesightRadius", 45f).Set("hearingRange", 5f)
                  .Set("wanderSpeed", 2f).Set("pursuitSpeed", 4f)
                  .Set("toCooldownTime", 3f).Set("cooldownTime", 4f)
                  .Set("myAnimator", model.GetComponent<Animator>())
                  .Set("patrolClip", Host.Clip("Patrol", 5)).Set("pursuitClip", Host.Clip("Pursuit", 5)).Set("attackClip", Host.Clip("Attack"))
                  .Set("dieClip", Host.Clip("Die")).Set("hitClips", new[] { Host.Clip("Hit") })
                  .Set("deathEffect", Host.Prefab("Death Effect").transform);
        });
        return root.GetComponent<Entity>();
    }

    /// <summary>An item lying on the ground; chips carry nine bite visuals.</summary>
    public static Item BuildItem(string name, Items kind, int maximum, bool isExit = false, bool onWall = false)
    {
        GameObject root = null;
        Host.Prefab(name, i =>
        {
            root = i;
            // Only the level exit's collider is a trigger, so players can walk into it; every
            // other item is solid.
            i.AddComponent<BoxCollider>().isTrigger = kind == Items.NoClipPoint;
            i.AddComponent<NetworkObject>();
            var item = i.AddComponent<Item>();
            var model = Obj("Model", i.transform);
            item.itemName = kind;
            item.maximumNumber = maximum;
            item.isExit = isExit;
            item.onWall = onWall;
            item.Set("possibleGrounds", (LayerMask)(1 << GroundLayer));
            // Exit targets by current level: 0 to 1, 1 to 0, 3 to 69, 12 to 3, 69 to 12, Entity
            // Test to 0, so Level 0 and Level 1 send players back and forth.
            if (isExit)
                item.Set("levelsToLoadWhenInLevel0", new[] { "Level 1" })
                    .Set("levelsToLoadWhenInLevel1", new[] { "Level 0" })
                    .Set("levelsToLoadWhenInLevel3", new[] { "Level 69" })
                    .Set("levelsToLoadWhenInLevel12", new[] { "Level 3" })
                    .Set("levelsToLoadWhenInLevel69", new[] { "Level 12" })
                    .Set("levelsToLoadWhenInEntityTest", new[] { "Level 0" });
            // Nine bite objects and nine backgrounds, Bite 0 to Bite 8, under the model.
            if (kind == Items.Chips)
                item.Set("chipsVisual", Enumerable.Range(0, 9).Select(n => Obj("Bite " + n, model.transform)).ToArray())
                    .Set("chipsVisualBG", Enumerable.Range(0, 9).Select(n => Obj("Bite BG " + n, model.transform)).ToArray());
        });
        return root.GetComponent<Item>();
    }

    /// <summary>The car: its body with the engine, the vehicle item with two seats (two visuals each) and doors, and the lights its keys flash.</summary>
    static NetworkObject BuildCar() => Host.Prefab(CarName, c =>
    {
        // The root carries physics, networking, driving and sync; its only AudioSource becomes the
        // looping engine sound, silent until played.
        foreach (var t in new[] { typeof(NetworkObject), typeof(Rigidbody), typeof(NetworkTransform), typeof(BuggyControl), typeof(AudioSource), typeof(CarStuffSyncer), typeof(SpawnedCarPhysicsLogger) }) c.AddComponent(t);
        var engine = c.GetComponent<AudioSource>();
        engine.clip = Host.Clip("Engine");
        engine.playOnAwake = false;
        engine.loop = true;
        c.GetComponent<CarStuffSyncer>().Set("engineSound", engine);
        // Body is a nested network object whose Item is of kind Vehicle; its 2 by 1.5 by 4 box and
        // door sound sit on it.
        var body = Obj("Body", c.transform, typeof(BoxCollider), typeof(NetworkObject), typeof(AudioSource), typeof(Item));
        body.GetComponent<BoxCollider>().size = new Vector3(2, 1.5f, 4);
        body.GetComponent<AudioSource>().clip = Host.Clip("Door");
        body.GetComponent<AudioSource>().playOnAwake = false;
        var item = body.GetComponent<Item>();
        item.itemName = Items.Vehicle;
        item.randomPos = false;
        // Two seats at x -0.4 and 0.4, 0.5 up, each with Legs and Torso children.
        item.seats = new[] { -0.4f, 0.4f }.Select((x, i) =>
        {
            var seat = Obj("Seat " + i, body.transform, typeof(FindMyCar)).transform;
            seat.localPosition = new Vector3(x, 0.5f, 0);
            Obj("Legs", seat);
            Obj("Torso", seat);
            return seat;
        }).ToArray();
        item.doors = new[] { Obj("Door 0", body.transform, typeof(Animation)).transform, Obj("Door 1", body.transform, typeof(Animation)).transform };
        item.cinematicCamera = Inactive(Obj("Cinematic Camera", body.transform, typeof(Camera)));
        // The lights have an Animation and a beep sound, and playAudioToo makes RPCPlayMyAnimation
        // play the sound along with the animation.
        var lights = Obj("Lights", c.transform, typeof(Animation), typeof(AudioSource), typeof(RPCPlayMyAnimation));
        lights.GetComponent<AudioSource>().clip = Host.Clip("Beep");
        lights.GetComponent<AudioSource>().playOnAwake = false;
        lights.GetComponent<RPCPlayMyAnimation>().Set("playAudioToo", true);
    }).GetComponent<NetworkObject>();
}
