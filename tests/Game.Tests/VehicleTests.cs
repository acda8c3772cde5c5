/*
 * Covers the account's car from spawning to carrying it into another level. Go starts a level with
 * the car the scenes hold, and Enter and Other seat the local player or a remote one through
 * RPC_EnterOrExitVehicle. The tests follow the car keys, seating, driving, getting out, refused
 * entries, sleeping in a car and waking in it in Level 69, input authority and the physics logger.
 * CommonVars.ourCar holds the current car object, and OurCar finds its Item again on every use
 * because the car can be despawned or replaced. Most actions are given 1.1 or 3.1 s of steps
 * before they are checked.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Fusion;
using Stubs;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static GameScenes;
using Object = UnityEngine.Object;

public class VehicleTests
{
    /// <summary>Starts a level logged in with the car the scenes hold; the start of Level 3 spawns it.</summary>
    internal static Player Go(string level = "Level 3")
    {
        Host.EchoLogs = false;
        Register();
        // The start of Level 3 spawns the named car for the account, and waitForTheStart lets the
        // countdown finish first.
        var p = StartLevel(level, waitForTheStart: true, car: CarName);
        Host.Step();   // the level's entity starts while the player is still on foot
        return p;
    }

    // Level 3 a few seconds on, its car's input held by nobody.
    static Player GoWithAFreeCar()
    {
        // After 3.1 s every network object of the car loses its input authority, so getting in
        // must hand it out again.
        var p = Go();
        Host.StepSeconds(3.1f);
        foreach (var n in CommonVars.ourCar.GetComponentsInChildren<NetworkObject>()) n.AssignInputAuthority(PlayerRef.None);
        return p;
    }

    static Item OurCar => CommonVars.ourCar.GetComponentInChildren<Item>();

    /// <summary>Another peer's player, seated in the given seat as that peer's call shows it here.</summary>
    static Player Other(int seat)
    {
        // The seat is set before the RPC runs, since the call depicts what another peer has
        // already chosen.
        var other = CommonVars.netRunner.Spawn(PlayerPrefab, Vector3.zero, Quaternion.identity, PlayerRef.FromIndex(2));
        other.username = "Other";
        other.myPassengerNum = seat;
        other.RPC_EnterOrExitVehicle(true, OurCar, (byte)seat, false);
        return other;
    }

    internal static void Enter(Player p, byte seat = 0)
    {
        p.RPC_EnterOrExitVehicle(true, OurCar, seat, true);
        // 1.1 s covers the time getting in takes before anything is checked.
        Host.StepSeconds(1.1f);
    }

    [Fact]
    public void CarKeys_SpawnLockKickAndRemoveTheAccountsCar()
    {
        var p = Go();
        var ui = Object.FindObjectOfType<UICaller>();
        // Private fields of the UI holding the key buttons and the lock icon.
        var keys = ui.Get<Button[]>("carKeysOtherThanSpawn");
        var lockImage = ui.Get<Image>("carLock");
        var first = CommonVars.ourCar;

        // Spawning replaces the first car: after 3.1 s the old one is destroyed and the new one
        // stands on one of the spawner's vehicle points, with the account as access and owner.
        ui.CarSpawn();
        Host.StepSeconds(3.1f);
        Assert.True(first == null);
        Assert.Contains(CommonVars.ourCar.transform.position, Object.FindObjectOfType<ObjectSpawner>().Get<Transform[]>("vehicleSpawnPoints").Select(t => t.position));
        Assert.Equal(("Tester", "Tester"), (OurCar.access, OurCar.ownerName));
        Assert.All(keys, k => Assert.True(k.interactable));
        var lights = CommonVars.ourCar.GetComponentInChildren<RPCPlayMyAnimation>();
        Assert.True(lights.GetComponent<Animation>().isPlaying && lights.GetComponent<AudioSource>().isPlaying);
        Assert.Equal("Unlocked", lockImage.sprite.name);

        Enter(p);
        var other = Other(1);
        // Kicking removes only the passengers; the driver stays in seat 0.
        ui.CarKickPeopleOut();
        Host.StepSeconds(1.1f);
        Assert.Equal(CommonVars.playersParent, other.transform.parent);
        Assert.Equal("", other.inAVehicle);
        Assert.Equal("Seat 0", p.inAVehicle);

        // Each press toggles access between Unlocked and the owner's name, and the icon shows the
        // other word, Locked while unlocked and Unlocked while locked.
        ui.CarLockUnlock();
        Host.StepSeconds(1.1f);
        Assert.Equal(("Unlocked", "Locked", "Vehicle unlocked"), (OurCar.access, lockImage.sprite.name, GameScenes.LastNotification()));
        ui.CarLockUnlock();
        Host.StepSeconds(1.1f);
        Assert.Equal(("Tester", "Unlocked", "Vehicle locked"), (OurCar.access, lockImage.sprite.name, GameScenes.LastNotification()));

        // Removing the car turns the key buttons off again, destroys the car and leaves the driver
        // on foot, all without an exception.
        ui.CarRemove();
        Host.Step(2);
        Assert.All(keys, k => Assert.False(k.interactable));
        Assert.True(CommonVars.ourCar == null);
        Assert.Equal("", p.inAVehicle);
        Assert.Empty(Exceptions());
    }

    [Fact]
    public void GettingIn_TurnsOnTheEngineAndSeatsThePlayer()
    {
        var p = GoWithAFreeCar();
        var car = CommonVars.ourCar;

        // Getting in swaps the player camera for the vehicle camera, turns on the speedometer and
        // engine sound, disables the player's collider and controller, and parents the player to
        // seat 0.
        p.RPC_EnterOrExitVehicle(true, OurCar, 0, true);
        Host.StepSeconds(3.1f);
        var camera = Object.FindObjectOfType<VehicleCamera>();
        Assert.True(camera.enabled && camera.GetComponent<Camera>().enabled && camera.GetComponent<AudioListener>().enabled);
        Assert.Equal(OurCar.transform, camera.target);
        Assert.False(p.myCamera.gameObject.activeSelf);
        Assert.True(UIStuff.speedometer.gameObject.activeSelf);
        Assert.False(p.GetComponent<CapsuleCollider>().enabled || p.GetComponent<ControllerKCC>().enabled);
        Assert.True(OurCar.hasADriver && car.GetComponent<BuggyControl>().activeControl && car.GetComponent<AudioSource>().isPlaying);
        // Every network object of the car takes the driver's input authority.
        Assert.All(car.GetComponentsInChildren<NetworkObject>(), n => Assert.Equal(p.myRef, n.InputAuthority));
        Assert.Equal(OurCar.seats[0], p.transform.parent);
        Assert.Equal(("Seat 0", "Tester", 0), (p.inAVehicle, p.whoseVehicle, p.myPassengerNum));

        // A remote getting in plays its door and the door sound, and its player becomes the third
        // child of seat 1.
        var other = Other(1);
        Assert.True(OurCar.doors[1].GetComponent<Animation>().isPlaying && OurCar.carDoor.isPlaying);
        Assert.Same(other.transform, OurCar.seats[1].GetChild(2));
    }

    [Fact]
    public void Driving_ShowsTheSpeedAndTheUseKeyGetsOut()
    {
        var p = Go();
        Enter(p);
        // A car speed of 30 is shown as 40 KM/H.
        OurCar.carSpeed = 30;
        Host.Step();
        Assert.Equal("40 KM/H", UIStuff.speedometer.text);

        // The use key gets the driver out and back under the players parent.
        Host.PressButton("Fire");
        Host.Step(2);
        Assert.Equal("", p.inAVehicle);
        Assert.Equal(CommonVars.playersParent, p.transform.parent);
    }

    /// <summary>
    /// Raised 10 m, the car leaves room for the exit ray to find the ground, so the player is
    /// released; at height 0 the car keeps control, its camera stays on and the player camera stays
    /// off.
    /// </summary>
    [Theory]
    [InlineData(10, true)]
    [InlineData(0, false)]
    public void GettingOut_PlacesThePlayerOnTheGroundAndReleasesTheCar(float height, bool groundHit)
    {
        var p = Go();
        CommonVars.ourCar.transform.position += Vector3.up * height;
        Enter(p);
        var seat = OurCar.seats[0].position;
        p.RPC_EnterOrExitVehicle(false, OurCar, 0, false);
        // Exact equality: 0.49 when the ground is hit, 0.5 when it is not.
        Assert.True(new Vector3(seat.x, groundHit ? 0.49f : 0.5f, seat.z) == p.transform.position); // the floor's top is at -0.01
        Host.Step();
        Assert.True(p.GetComponent<CapsuleCollider>().enabled && p.GetComponent<ControllerKCC>().enabled);
        Assert.Equal(groundHit, !CommonVars.ourCar.GetComponent<BuggyControl>().activeControl);
        Assert.Equal(groundHit, p.myCamera.gameObject.activeSelf);
        Assert.Equal(groundHit, !Object.FindObjectOfType<VehicleCamera>(true).enabled);
        if (groundHit) Assert.Equal(("", "Unlocked"), (OurCar.ownerName, OurCar.access));

        // After 1.1 s, entering again works and brings back the speedometer.
        Host.StepSeconds(1.1f);
        Enter(p);
        Assert.True(UIStuff.speedometer && UIStuff.speedometer.gameObject.activeSelf);
        Assert.Equal("Seat 0", p.inAVehicle);
    }

    [Fact]
    public void EnteringIsRefusedOnCooldownAndWhereCarsAreNotSupported()
    {
        var p = Go();
        // Logs before this point are skipped, so only messages from this test are searched.
        int from = Host.Logs.Count;
        Enter(p);
        p.RPC_EnterOrExitVehicle(false, OurCar, 0, false);
        // Getting straight back in after leaving is refused with a cooldown message.
        p.RPC_EnterOrExitVehicle(true, OurCar, 0, false);
        Assert.Contains("Enter failed: cooldown", Host.Logs.Skip(from));
        Assert.Equal("", p.inAVehicle);

        p = Go("Level 0");
        // Level 0 does not support cars, so a car spawned there by hand is refused with a null
        // vehicle reference message.
        CommonVars.ourCar = CommonVars.netRunner.Spawn(CarPrefab);
        Host.Step();
        p.RPC_EnterOrExitVehicle(true, OurCar, 0, true);
        Assert.Contains("Enter failed: vehicle reference was null", Host.Logs.Skip(from));
        Assert.Equal("", p.inAVehicle);
    }

    [Fact]
    public void APassengerGettingOutLeavesTheDriversCarLocked()
    {
        var p = Go();
        // Raised so that the exit finds the ground; the passenger's exit still leaves access with
        // the driver in seat 0.
        CommonVars.ourCar.transform.position += Vector3.up * 10;
        Other(0);
        Enter(p, 1);
        p.RPC_EnterOrExitVehicle(false, OurCar, 1, false);
        Assert.Equal("Tester", OurCar.access);
    }

    [Fact]
    public void SleepingInACarInLevel3_WakesInItInLevel69()
    {
        using var server = new GameServer().Start();
        // The game server stub runs with one account for the duration of the test.
        server.Accounts.Add("7");
        var p = Go();
        Enter(p);
        // The horn key sleeps: after 0.6 s the player is at the sleep position, after another 0.6
        // s the fade is clear.
        Host.PressButton("Horn");
        Host.StepSeconds(0.6f);
        Assert.Equal(CommonVars.sleepPos.position, p.transform.position);
        Host.StepSeconds(0.6f);
        Assert.Equal(Color.clear, UIStuff.fade.color);

        // Leaving Level 3 by its exit, then a public game, carries the car into Level 69, first
        // under a cinematic camera and then with the player driving in seat 0.
        Object.FindObjectsOfType<Item>().Single(i => i.isExit).ExitThePlayerFromThisLevel();   // Level 3's way out leads to Level 69
        Object.FindObjectOfType<UICaller>().PlayPublicGame();
        Assert.True(Host.StepUntil(() => CommonVars.ourPlayer && CommonVars.ourPlayer.theCarImIn && CommonVars.ourPlayer.theCarImIn.cinematicCamera.activeSelf, 5));
        p = CommonVars.ourPlayer;
        Assert.Equal("Level 69", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.True(Host.StepUntil(() => p.gameStarted && !p.theCarImIn.cinematicCamera.activeSelf, 7));
        Assert.Equal((CarName + "(Clone)", "Seat 0", true), (p.theCarImIn.transform.parent.name, p.inAVehicle, p.theCarImIn.hasADriver));
        Assert.False(UIStuff.gameReadyText.activeSelf);
        Assert.True(UIStuff.speedometer.gameObject.activeSelf);
        Assert.Empty(Exceptions());
    }

    [Fact]
    public void SleepingInACar_OnlyTheDriverMaySleep()
    {
        var p = Go();
        Enter(p, 1);
        Host.PressButton("Horn");
        Host.Step(2);
        Assert.Equal("Cannot Sleep", UIStuff.errorPanel.activeSelf ? UIStuff.errorPanel.transform.Find("Title").GetComponent<TMPro.TMP_Text>().text : null);
    }

    // A passenger of the car slept in wakes in its driver's car when it comes within ten seconds, else alone in a free car.
    [Theory]
    [InlineData(true, 1)]
    [InlineData(false, 0)]
    public void Level69Start_APassengerWakesInTheDriversCar(bool driverThere, int wakeSeat)
    {
        Host.EchoLogs = false;
        Register();
        (CommonVars.carSeatISleptIn, CommonVars.carModelISleptIn, CommonVars.carOwnerISleptIn) = (1, CarName + "(Clone)", "Driver");
        var p = StartLevel("Level 69");
        // Only one row spawns a car owned by Driver; without it the player wakes alone in seat 0
        // as driver.
        if (driverThere) CommonVars.netRunner.Spawn(CarPrefab).GetComponentInChildren<Item>().ownerName = "Driver";
        // Up to 13 s for the car and its cinematic camera, then up to 7 s for the game to start.
        Assert.True(Host.StepUntil(() => p.theCarImIn && p.theCarImIn.cinematicCamera.activeSelf, 13));
        Assert.True(Host.StepUntil(() => p.gameStarted && !p.theCarImIn.cinematicCamera.activeSelf, 7));
        Assert.Equal(("Seat " + wakeSeat, wakeSeat, wakeSeat == 0), (p.inAVehicle, p.myPassengerNum, p.theCarImIn.hasADriver));
    }

    [Fact]
    public void Authority_GoesOnlyToTheLocalPlayer_AndAFallenCarGoesBack()
    {
        var p = GoWithAFreeCar();
        var car = CommonVars.ourCar;
        // Authority offered to another peer is refused, so it stays None; the local player's ref
        // is accepted after 3.1 s.
        OurCar.AssignProperAuthority(PlayerRef.FromIndex(2));
        Host.StepSeconds(3.1f);
        Assert.All(car.GetComponentsInChildren<NetworkObject>(), n => Assert.Equal(PlayerRef.None, n.InputAuthority));
        OurCar.AssignProperAuthority(p.myRef);
        Host.StepSeconds(3.1f);
        Assert.All(car.GetComponentsInChildren<NetworkObject>(), n => Assert.Equal(p.myRef, n.InputAuthority));

        var home = car.transform.position;
        // A car that falls 30 m is put back at its position on the next frame.
        car.transform.position += Vector3.down * 30;
        Host.Step();
        Assert.Equal(home, car.transform.position);

        Enter(p);
        var other = Other(1);
        // Despawning first kicks both players out, back under the players parent, then destroys
        // the car.
        OurCar.KickEveryoneAndDespawn();
        Host.Step(2);
        Assert.True(car == null);
        Assert.Equal((CommonVars.playersParent, CommonVars.playersParent), (p.transform.parent, other.transform.parent));
    }

    [Fact]
    public void PhysicsLogger_SnapshotsChosenFramesChangesAndAFrozenBody()
    {
        // Logs before this point are skipped so that only this car's lines are counted.
        int from = Host.Logs.Count;
        Go();
        string prefix = $"[CarPhysics:{CarName}(Clone):{CommonVars.ourCar.Id}]";
        var body = CommonVars.ourCar.GetComponent<Rigidbody>();
        // The body is frozen as kinematic for one frame and released, which gives two KINEMATIC
        // lines.
        Host.Step(6);
        body.isKinematic = true;
        Host.Step();
        body.isKinematic = false;
        Host.Step(130);
        var lines = Host.Logs.Skip(from).Where(l => l.Contains(prefix)).ToList();
        // Snapshots are taken on spawn and on fixed frames 1, 2, 3, 5, 10, 20, 60 and 120; the
        // pattern keeps the text between the tick and the snapshot tag.
        Assert.Equal(new[] { "Spawned", "FixedUpdate #1", "FixedUpdate #2", "FixedUpdate #3", "FixedUpdate #5", "FixedUpdate #10", "FixedUpdate #20", "FixedUpdate #60", "FixedUpdate #120" },
            lines.Select(l => Regex.Match(l, @"tick=\d+ (.*) \[snapshot\]").Groups[1].Value).Where(v => v != ""));
        Assert.Equal(2, lines.Count(l => l.Contains("[KINEMATIC")));
        // Exactly one line reports a frozen dynamic body, after 20 fixed frames.
        Assert.Contains("FROZEN DYNAMIC BODY after 20 fixed frames", Assert.Single(lines, l => l.Contains("FROZEN")));
    }
}
