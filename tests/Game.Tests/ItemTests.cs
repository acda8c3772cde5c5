/*
 * Checks item placement, chips, falling, exits, terminals, drops and despawning by loading real
 * levels and stepping time. Hooks passed to GameScenes.Register set ObjectSpawner's private lists
 * and limits by name as Level 0 loads. Random.InitState(3) fixes the draw so that counts repeat
 * from run to run. xUnit builds a new instance for each test, so every test gets its own server,
 * started in the field initialiser and stopped in Dispose.
 */
using System.Collections.Generic;
using System.Linq;
using Fusion;
using Stubs;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Obj = UnityEngine.Object;

/// <summary>Items and level exits: placement, chips, falling, exits, terminals, drops.</summary>
public class ItemTests : System.IDisposable
{
    // Leaving a level uploads the progress: every test has the game server stand-in to answer.
    readonly GameServer server = new GameServer().Start();
    public ItemTests() => server.Accounts.Add("7");
    public void Dispose() => server.Dispose();

    static Item[] All() => Obj.FindObjectsOfType<Item>();
    static Item Exit() => All().Single(i => i.isExit);
    static ObjectSpawner Spawner() => Obj.FindObjectOfType<ObjectSpawner>();
    /// <summary>
    /// Each position gets a new Point object, so the points can be placed anywhere in the hooks.
    /// </summary>
    static Transform[] Points(params Vector3[] at) => at.Select(p => { var t = GameScenes.Obj("Point").transform; t.position = p; return t; }).ToArray();

    [Fact]
    public void Placement_SpawnsItemsAtFreePointsWithChargesAndAnExit()
    {
        Item flashlight = null, squirtGun = null;
        GameScenes.Register(scene =>
        {
            if (scene == "Level 0")
                Spawner().Set("maximumNumberOfItems", 5)
                    .Set("items", new List<Item> { GameScenes.ExitPrefab, GameScenes.ChipsPrefab, flashlight, squirtGun })
                    .Set("itemSpawnPoints", Points(Enumerable.Range(0, 8).Select(i => new Vector3(10 + i * 3, 0, 10)).ToArray()))
                    .Set("itemWallSpawnPoints", Points(new Vector3(0, 2, 30)));
        });
        flashlight = GameScenes.BuildItem("Flashlight", Items.Flashlight, 9, onWall: true);
        squirtGun = GameScenes.BuildItem("Squirt Gun", Items.SquirtGun, 1);
        // Fixes Unity's random sequence so the picks, and with them the counts, are the same every
        // run.
        Random.InitState(3);
        GameScenes.StartLevel("Level 0", waitForTheStart: true);

        var items = All();
        Assert.InRange(items.Length, 5, 6);                           // five picks, plus items[0] when no exit was picked
        Assert.Single(items, i => i.isExit);
        // No two items share a position while there are enough free points.
        Assert.Equal(items.Length, items.Select(i => i.transform.position).Distinct().Count());
        Assert.All(items, i => Assert.NotEqual(Vector3.zero, i.transform.GetChild(0).localPosition)); // spread off the point
        Assert.All(items.Where(i => i.onWall), i => Assert.Equal(new Vector3(0, 2, 30), i.transform.position));   // one wall point
        Assert.True(items.Count(i => i.onWall) <= 1 && items.Count(i => i.itemName == Items.SquirtGun) <= 1);      // squirt gun: maximum 1
        // Chips charges fall in 2 to 9, and flashlight and squirt gun charges in 20 to 69.
        Assert.All(items.Where(i => i.itemName == Items.Chips), i => Assert.InRange(i.charge, 2, 9));
        Assert.All(items.Where(i => i.itemName is Items.Flashlight or Items.SquirtGun), i => Assert.InRange(i.charge, 20, 69));
    }

    // More picks than free points: ground items share a point; once the one wall point is used and only wall items are left,
    // spawning stops (and items[0], spawned as the exit, shares the wall point).
    [Theory, InlineData(false), InlineData(true)]
    public void Placement_MorePicksThanPoints_SharesAPointOrStops(bool onlyWallItems)
    {
        Item picture = null;
        GameScenes.Register(scene =>
        {
            if (scene != "Level 0") return;
            Spawner().Set("maximumNumberOfItems", 5).Set("itemSpawnPoints", Points(new Vector3(10, 0, 10), new Vector3(13, 0, 10)))
                .Set("itemWallSpawnPoints", Points(new Vector3(0, 2, 30)));
            if (onlyWallItems) Spawner().Set("items", new List<Item> { picture });
        });
        picture = GameScenes.BuildItem("Picture", Items.Flashlight, 9, onWall: true);
        Random.InitState(3);
        GameScenes.StartLevel("Level 0", waitForTheStart: true);
        // Shared ground points allow all five picks. With only wall items, one picture takes the
        // wall point and the exit joins it there, which makes 2.
        Assert.Equal(onlyWallItems ? 2 : 5, All().Length);
    }

    [Fact]
    public void Placement_InLevel3LocksTheDoorsOfEmptyCarRooms()
    {
        GameScenes.Register();
        GameScenes.StartLevel("Level 3", waitForTheStart: true, car: GameScenes.CarName);
        var doors = Spawner().Get<Item[]>("level3CarRoomDoors");
        // Finds the car's room by matching our car's position to a vehicle spawn point.
        int room = System.Array.FindIndex(Spawner().Get<Transform[]>("vehicleSpawnPoints"), t => t.position == CommonVars.ourCar.transform.position);
        // Every door is locked except the one for the room holding the car.
        Assert.Equal(doors.Select((d, i) => i != room), doors.Select(d => d.locked));

        CommonVars.ourCar.GetComponentInChildren<Item>().despawnMe = true;   // the car leaves: its room locks again
        Host.Step();
        Assert.All(doors, d => Assert.True(d.locked));
    }

    [Fact]
    public void TheStart_ChipsShowTheirChargeAndExitsWaitOneSecond()
    {
        GameScenes.Register();
        var player = GameScenes.StartLevel("Level 0", waitForTheStart: true);
        player.transform.position = Exit().transform.position;
        Host.Step(2);
        // For the first ticks every item still has cooldownOver false.
        Assert.All(All(), i => Assert.False(i.cooldownOver));
        Assert.False(UIStuff.winPanel.activeSelf);                    // the exit ignores the player in its first second

        Host.StepSeconds(1);
        Assert.All(All().Where(i => i.itemName == Items.Chips), chips =>
        {
            Assert.True(chips.cooldownOver);
            // The number of active chip visuals, and of their backgrounds, equals the whole
            // charge.
            Assert.Equal((int)chips.charge, chips.Get<GameObject[]>("chipsVisual").Count(v => v.activeSelf));
            Assert.Equal((int)chips.charge, chips.Get<GameObject[]>("chipsVisualBG").Count(v => v.activeSelf));
        });
    }

    [Fact]
    public void Falling_ItemWithoutGroundSinksAndComesBack()
    {
        GameScenes.Register();
        GameScenes.StartLevel("Level 0", waitForTheStart: true);
        var chips = All().First(i => i.itemName == Items.Chips);
        var exit = Exit();
        var spawnedAt = chips.transform.position;
        // Both are moved 150 m away and 3 m up, where there is no floor.
        chips.transform.position = exit.transform.position = new Vector3(150, 3, 150);   // off the floor

        Host.StepSeconds(0.9f);
        Assert.Equal(3f, chips.transform.position.y, 3);              // nothing falls in the first second
        Host.StepSeconds(0.1f + 10 / 60f);
        // Ten ticks of falling at 0.02 each drop about 0.2 m, to roughly 2.8.
        Assert.InRange(chips.transform.position.y, 2.75f, 2.85f);     // 0.02 a tick
        Assert.Equal(3f, exit.transform.position.y, 3);               // exits never fall
        // 8 / 0.02 gives 400 ticks, about 6.7 s at 60 a second, enough to pass below -5 from 2.8.
        Host.StepSeconds(8 / 0.02f / 60);
        Assert.Equal(spawnedAt, chips.transform.position);            // below -5: back where it spawned
    }

    [Fact]
    public void ExitDestination_RolledForTheSceneAndUnlockedAfter60sInLevel12()
    {
        GameScenes.Register();
        GameScenes.StartLevel("Level 12", waitForTheStart: true);
        var exit = Exit();
        exit.locked = true;

        // The exit's destination in Level 12 is expected to be Level 3.
        Assert.Equal("Level 3", exit.theLevelIWouldBringToOnLevel12);
        // Still locked at 59.5 s and open by 60.1 s.
        Host.StepSeconds(59.5f);
        Assert.True(exit.locked);
        Host.StepSeconds(0.6f);
        Assert.False(exit.locked);
    }

    [Fact]
    public void ExitDestination_AnExitThatAlreadyRolledKeepsItsLevel()
    {
        Item exit = null;
        GameScenes.Register(scene =>
        {
            if (scene == "Level 0")
                exit = Obj.Instantiate(GameScenes.ExitPrefab).Set("_exitLevelisSet", true).Set("_theLevelIWouldBringToOnLevel0", "Level 69");
        });
        GameScenes.StartLevel("Level 0");
        exit.ExitThePlayerFromThisLevel();

        Assert.Equal("Level 69", CommonVars.nextLevel);
    }

    [Fact]
    public void Leaving_PlayerEnteringTheExitWinsUploadsAndIsDespawnedAfter2s()
    {
        GameScenes.Register();
        var player = GameScenes.StartLevel("Level 0", waitForTheStart: true);
        // Waits out the exit's first second, during which it ignores the player.
        Host.StepSeconds(1);
        player.transform.position = Exit().transform.position;
        Host.Step();
        float wonAt = Time.time;

        Assert.Equal("Level 1", CommonVars.nextLevel);
        Assert.True(UIStuff.winPanel.activeSelf);
        // Steps to 1.9 s after the winning tick; the player must still exist then and be gone by
        // 2.1 s.
        Host.StepSeconds(1.9f - (Time.time - wonAt));
        Assert.True(player);
        Host.StepSeconds(0.2f);
        Assert.False(player);
        Assert.Equal("Level 0", SceneManager.GetActiveScene().name);  // no money flag: the win panel stays
    }

    [Fact]
    public void Leaving_UnknownSceneShowsUnidentifiedLevel()
    {
        // Social Space is not a level the exit can send the player on from, so leaving shows the
        // error.
        GameScenes.Register(scene => { if (scene == "Social Space") Obj.Instantiate(GameScenes.ExitPrefab); });
        GameScenes.StartLevel("Social Space");
        Exit().ExitThePlayerFromThisLevel();

        Assert.True(UIStuff.errorPanel.activeSelf);
        Assert.Equal("Unidentified Level", UIStuff.code.Get<TMPro.TextMeshProUGUI>("_errorTitle").text);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Leaving_ACarPointTakesOnlyTheCarThePlayerIsIn(bool inThisCar)
    {
        Item point = null;
        GameScenes.Register(scene =>
        {
            if (scene != "Level 0") return;
            point = Obj.Instantiate(GameScenes.ExitPrefab, new Vector3(-40, 0, -40), Quaternion.identity);
            // The name Car Exit makes this exit take cars, not players on foot.
            point.name = "Car Exit";
        });
        var player = GameScenes.StartLevel("Level 0", waitForTheStart: true);
        var car = CommonVars.netRunner.Spawn(GameScenes.CarPrefab).GetComponentInChildren<Item>();
        Host.StepSeconds(1);
        player.inAVehicle = "Driver Seat";
        // Only a player whose theCarImIn is this car wins; sitting in a vehicle alone is not
        // enough.
        if (inThisCar) player.theCarImIn = car;
        // The car's item sits under its root, so the parent is what gets moved onto the point.
        car.transform.parent.position = point.transform.position;
        Host.Step(2);

        Assert.Equal(inThisCar ? "Level 1" : "", CommonVars.nextLevel);
        Assert.Equal(inThisCar, UIStuff.winPanel.activeSelf);
    }

    [Fact]
    public void Terminal_ToggleOpensAndCancelCloses()
    {
        GameScenes.Register();
        var player = GameScenes.StartLevel("Level 1", waitForTheStart: true);
        var terminal = All().Single(i => i.itemName == Items.OfficeTerminal);

        terminal.ToggleTerminal();
        // Opening turns on the terminal camera, frees the cursor and hides the player.
        Assert.True(CommonVars.usingTerminal && terminal.cinematicCamera.activeSelf && Cursor.visible);
        Assert.False(terminal.GetComponent<BoxCollider>().enabled || player.gameObject.activeSelf);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);

        Host.PressButton("Cancel");
        Host.Step();
        Assert.False(CommonVars.usingTerminal || terminal.cinematicCamera.activeSelf || Cursor.visible);
        Assert.True(terminal.GetComponent<BoxCollider>().enabled && player.gameObject.activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.Empty(GameScenes.Exceptions());
    }

    [Fact]
    public void Drops_DeadEntityDropsChips_AKnifeHitLeavesItsEffectTillItStops_NotWhereAnItemStands()
    {
        GameScenes.Register();
        var player = GameScenes.StartLevel("Level 0", waitForTheStart: true);
        Host.Step();
        var hound = Obj.FindObjectOfType<Entity>();
        // A zero damage hit kills the Hound, and its chips are expected about 5 s later.
        hound.RPC_Hit(0, player.Object);
        Host.StepSeconds(4.9f);
        var corpse = hound.transform.position + Vector3.up;
        int before = All().Length;
        Host.StepSeconds(0.2f);

        // The dropped chips stand 1 m above the corpse with a charge from 20 to 99.
        Assert.InRange(All().Single(i => i.transform.position == corpse).charge, 20, 99);
        var spawner = Spawner();
        spawner.SpawnKnifeEffect(new Vector3(3, 1, 3), Vector3.left);
        var effect = All().Single(i => i.itemName == Items.ParticleEffect);
        // The knife effect faces along the direction it was given.
        Assert.True(Vector3.left == effect.transform.forward);

        // Chips at the corpse and an effect at the same point both land where an item already
        // stands, so neither spawns. That leaves only the drop and the first effect.
        spawner.SpawnEntityChips(corpse);
        spawner.SpawnKnifeEffect(new Vector3(3, 1, 3), Vector3.right);
        Assert.Equal(before + 2, All().Length);
        // The effect lasts about a second: present at 0.95 s and gone by 1.05 s.
        Host.StepSeconds(0.95f);                                      // the effect plays for a second
        Assert.True(effect);
        Host.StepSeconds(0.1f);
        Assert.False(effect);
        Assert.Empty(GameScenes.Exceptions());
    }

    [Theory]
    [InlineData(false, false)]
    [InlineData(true, false)]
    [InlineData(false, true)]
    public void Despawn_DespawnMeOrTheKillRpcRemovesTheItemOrItsParent(bool underAParent, bool rpc)
    {
        GameScenes.Register();
        GameScenes.StartLevel("Level 0");
        // With a parent, a car is spawned, whose item sits on a child, and the whole root must go.
        // Without one, a chips item is its own root.
        var root = CommonVars.netRunner.Spawn(underAParent ? GameScenes.CarPrefab : GameScenes.ChipsPrefab.GetComponent<NetworkObject>(), new Vector3(5, 0, 5));
        var item = root.GetComponentInChildren<Item>();

        if (rpc) item.RPC_KillYourselfRightNow(); else item.despawnMe = true;
        Host.Step();
        Assert.False(root || item);
    }
}
