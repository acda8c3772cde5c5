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
    static NetworkObject[] cars;

    /// <summary>A car: root with body physics and engine sound, an Item child with two seats (two visuals each) and doors.</summary>
    static NetworkObject Car(string name) => Host.Prefab(name, c =>
    {
        foreach (var t in new[] { typeof(NetworkObject), typeof(Rigidbody), typeof(NetworkTransform), typeof(BuggyControl), typeof(AudioSource), typeof(CarStuffSyncer), typeof(SpawnedCarPhysicsLogger) }) c.AddComponent(t);
        var engine = c.GetComponent<AudioSource>();
        engine.clip = Host.Clip("Engine");
        engine.playOnAwake = false;
        engine.loop = true;
        c.GetComponent<CarStuffSyncer>().Set("engineSound", engine);
        var body = Obj("Body", c.transform, typeof(NetworkObject), typeof(Item), typeof(AudioSource), typeof(BoxCollider));
        body.GetComponent<BoxCollider>().size = new Vector3(2, 1.5f, 4);
        body.GetComponent<AudioSource>().clip = Host.Clip("Door");
        body.GetComponent<AudioSource>().playOnAwake = false;
        Obj("Model", body.transform);
        var item = body.GetComponent<Item>();
        item.itemName = Items.Vehicle;
        item.seats = new[] { -0.4f, 0.4f }.Select((x, i) =>
        {
            var seat = Obj("Seat " + i, body.transform).transform;
            seat.localPosition = new Vector3(x, 0.5f, 0);
            Obj("Legs", seat);
            Obj("Torso", seat);
            return seat;
        }).ToArray();
        item.doors = new[] { Obj("Door 0", body.transform, typeof(Animation)).transform, Obj("Door 1", body.transform, typeof(Animation)).transform };
        item.cinematicCamera = Obj("Cinematic Camera", body.transform, typeof(Camera));
        item.cinematicCamera.SetActive(false);
        Obj("Lights", c.transform, typeof(Animation), typeof(RPCPlayMyAnimation));
    }).GetComponent<NetworkObject>();

    /// <summary>
    /// Starts a car level with the player on (40,0,0), vehicle points at z 3, 10 and 30 (height y) and
    /// the account's car; Level 3 and 0 run until the car the start spawns is there.
    /// </summary>
    internal static Player Go(string level, string accountCar = "Citista", float y = 0, byte seat = 0, string model = null, bool sceneCar = false)
    {
        Host.EchoLogs = false;
        Register(s =>
        {
            if (s == "Startup") return;
            foreach (Transform point in GameObject.FindWithTag("Respawn").transform) point.position = new Vector3(40, 0, 0);
            if (s == "Level 0") return;
            AccountInfo.equipped_skins[3] = accountCar;
            var points = new[] { 3, 10, 30 }.Select(z => { var t = Obj("Vehicle Point").transform; t.position = new Vector3(40, y, z); return t; }).ToArray();
            Object.FindObjectOfType<ObjectSpawner>().Set("vehicles", cars).Set("vehicleSpawnPoints", points).Set("level3CarRoomDoors", points.Select(t => Obj("Car Room Door", t, typeof(Item)).GetComponent<Item>()).ToArray());
            var sleep = Obj("Sleep Position").transform;
            sleep.position = new Vector3(60, 0, 60);
            Object.FindObjectOfType<GameManager>().Set("sleepPos", sleep);
            if (sceneCar) Object.Instantiate(cars[0]).GetComponentInChildren<Item>().Set("_ownerName", "Driver");
        });
        cars = new[] { Car("Citista"), Car("Free Ehsan Motors Citista") };
        (CommonVars.carSeatISleptIn, CommonVars.carModelISleptIn, CommonVars.carOwnerISleptIn) = (seat, model, "Driver");
        var p = StartLevel(level);
        if (level != "Level 69") Host.StepUntil(() => p.gameStarted && !UIStuff.gameReadyText.activeSelf, 10);
        return p;
    }

    static Item OurCar => CommonVars.ourCar.GetComponentInChildren<Item>();

    /// <summary>Another peer's player, seated in the given seat as that peer's call shows it here.</summary>
    static Player Other(int seat)
    {
        var other = CommonVars.netRunner.Spawn(PlayerPrefab, Vector3.zero, Quaternion.identity, PlayerRef.FromIndex(2));
        other.username = "Other";
        other.myPassengerNum = seat;
        other.RPC_EnterOrExitVehicle(true, OurCar, (byte)seat, false);
        return other;
    }

    internal static void Enter(Player p, byte seat = 0)
    {
        p.RPC_EnterOrExitVehicle(true, OurCar, seat, true);
        Host.StepSeconds(1.1f);
    }

    [Fact]
    public void CarKeys_SpawnLockKickAndRemoveTheAccountsCar()
    {
        var p = Go("Level 3");
        var ui = Object.FindObjectOfType<UICaller>();
        var keys = ui.Get<Button[]>("carKeysOtherThanSpawn");
        var lockImage = ui.Get<Image>("carLock");
        var first = CommonVars.ourCar;

        ui.CarSpawn();
        Host.StepSeconds(3.1f);
        Assert.True(first == null);
        Assert.Equal(new Vector3(40, 0, 10), CommonVars.ourCar.transform.position);
        Assert.Equal(("Tester", "Tester"), (OurCar.access, OurCar.ownerName));
        Assert.All(keys, k => Assert.True(k.interactable));
        Assert.True(CommonVars.ourCar.GetComponentInChildren<RPCPlayMyAnimation>().GetComponent<Animation>().isPlaying);
        Assert.Equal("Unlocked", lockImage.sprite.name);

        Enter(p);
        var other = Other(1);
        ui.CarKickPeopleOut();
        Host.StepSeconds(1.1f);
        Assert.Equal(CommonVars.playersParent, other.transform.parent);
        Assert.Equal("", other.inAVehicle);
        Assert.Equal("Seat 0", p.inAVehicle);

        ui.CarLockUnlock();
        Host.StepSeconds(1.1f);
        Assert.Equal(("Unlocked", "Locked", "Vehicle unlocked"), (OurCar.access, lockImage.sprite.name, GameScenes.LastNotification()));
        ui.CarLockUnlock();
        Host.StepSeconds(1.1f);
        Assert.Equal(("Tester", "Unlocked", "Vehicle locked"), (OurCar.access, lockImage.sprite.name, GameScenes.LastNotification()));

        ui.CarRemove();
        Host.Step(2);
        Assert.All(keys, k => Assert.False(k.interactable));
        Assert.True(CommonVars.ourCar == null);
        Assert.Equal("", p.inAVehicle);
    }

    [Fact]
    public void GettingIn_TurnsOnTheEngineAndSeatsThePlayer()
    {
        var p = Go("Level 3");
        var car = CommonVars.ourCar;
        Host.StepSeconds(3.1f);
        foreach (var n in car.GetComponentsInChildren<NetworkObject>()) n.AssignInputAuthority(PlayerRef.None);

        p.RPC_EnterOrExitVehicle(true, OurCar, 0, true);
        Host.StepSeconds(3.1f);
        var camera = Object.FindObjectOfType<VehicleCamera>();
        Assert.True(camera.enabled && camera.GetComponent<Camera>().enabled && camera.GetComponent<AudioListener>().enabled);
        Assert.Equal(OurCar.transform, camera.target);
        Assert.False(p.myCamera.gameObject.activeSelf);
        Assert.True(UIStuff.speedometer.gameObject.activeSelf);
        Assert.False(p.GetComponent<CapsuleCollider>().enabled || p.GetComponent<ControllerKCC>().enabled);
        Assert.True(OurCar.hasADriver && car.GetComponent<BuggyControl>().activeControl && car.GetComponent<AudioSource>().isPlaying);
        Assert.All(car.GetComponentsInChildren<NetworkObject>(), n => Assert.Equal(p.myRef, n.InputAuthority));
        Assert.Equal(OurCar.seats[0], p.transform.parent);
        Assert.Equal(("Seat 0", "Tester", 0), (p.inAVehicle, p.whoseVehicle, p.myPassengerNum));

        var other = Other(1);
        Assert.True(OurCar.doors[1].GetComponent<Animation>().isPlaying && OurCar.carDoor.isPlaying);
        Assert.Same(other.transform, OurCar.seats[1].GetChild(2));
    }

    [Fact]
    public void Driving_ShowsTheSpeedAndTheUseKeyGetsOut()
    {
        var p = Go("Level 3");
        Enter(p);
        OurCar.carSpeed = 30;
        Host.Step();
        Assert.Equal("40 KM/H", UIStuff.speedometer.text);

        Host.PressButton("Fire");
        Host.Step(2);
        Assert.Equal("", p.inAVehicle);
        Assert.Equal(CommonVars.playersParent, p.transform.parent);
    }

    [Theory]
    [InlineData(10, true)]
    [InlineData(0, false)]
    public void GettingOut_PlacesThePlayerOnTheGroundAndReleasesTheCar(float height, bool groundHit)
    {
        var p = Go("Level 3", y: height);
        Enter(p);
        var seat = OurCar.seats[0].position;
        p.RPC_EnterOrExitVehicle(false, OurCar, 0, false);
        Host.Step();
        Assert.Equal(new Vector3(seat.x, groundHit ? 0.49f : 0.5f, seat.z), p.transform.position); // the floor's top is at -0.01
        Assert.True(p.GetComponent<CapsuleCollider>().enabled && p.GetComponent<ControllerKCC>().enabled);
        Assert.Equal(groundHit, !CommonVars.ourCar.GetComponent<BuggyControl>().activeControl);
        Assert.Equal(groundHit, p.myCamera.gameObject.activeSelf);
        Assert.Equal(groundHit, !Object.FindObjectOfType<VehicleCamera>(true).enabled);
        if (groundHit) Assert.Equal(("", "Unlocked"), (OurCar.ownerName, OurCar.access));

        Host.StepSeconds(1.1f);
        Enter(p);
        Assert.True(UIStuff.speedometer && UIStuff.speedometer.gameObject.activeSelf);
        Assert.Equal("Seat 0", p.inAVehicle);
    }

    [Fact]
    public void EnteringIsRefusedOnCooldownAndWhereCarsAreNotSupported()
    {
        var p = Go("Level 3");
        int from = Host.Logs.Count;
        Enter(p);
        p.RPC_EnterOrExitVehicle(false, OurCar, 0, false);
        p.RPC_EnterOrExitVehicle(true, OurCar, 0, false);
        Assert.Contains("Enter failed: cooldown", Host.Logs.Skip(from));
        Assert.Equal("", p.inAVehicle);

        p = Go("Level 0");
        CommonVars.ourCar = CommonVars.netRunner.Spawn(cars[0]);
        Host.Step();
        p.RPC_EnterOrExitVehicle(true, OurCar, 0, true);
        Assert.Contains("Enter failed: vehicle reference was null", Host.Logs.Skip(from));
        Assert.Equal("", p.inAVehicle);
    }

    [Fact]
    public void APassengerGettingOutLeavesTheDriversCarOwned()
    {
        var p = Go("Level 3", y: 10);
        Other(0);
        Enter(p, 1);
        p.RPC_EnterOrExitVehicle(false, OurCar, 1, false);
        Assert.Equal(("Tester", "Tester"), (OurCar.ownerName, OurCar.access));
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    public void SleepingInACar_TheDriversHornTakesTheCarToSleep(byte seat)
    {
        var p = Go("Level 3");
        Enter(p, seat);
        Host.PressButton("Horn");
        Host.StepSeconds(0.6f);
        if (seat == 0)
        {
            Assert.Equal(new Vector3(60, 0, 60), p.transform.position);
            Assert.Equal((0, "Citista(Clone)", "Tester"), (CommonVars.carSeatISleptIn, CommonVars.carModelISleptIn, CommonVars.carOwnerISleptIn));
            Host.StepSeconds(0.6f);
            Assert.Equal(Color.clear, UIStuff.fade.color);
        }
        else
        {
            Assert.True(UIStuff.errorPanel.activeSelf);
            Assert.Equal("Cannot Sleep", UIStuff.errorPanel.transform.Find("Title").GetComponent<TMPro.TMP_Text>().text);
        }
    }

    [Theory]
    [InlineData(0, "Citista(Clone)", "No Car Default", false, "Citista(Clone)", 0)]
    [InlineData(0, null, "Citista", false, "Citista(Clone)", 0)]
    [InlineData(0, null, "No Car Default", false, "Free Ehsan Motors Citista(Clone)", 0)]
    [InlineData(1, "Citista(Clone)", "No Car Default", true, "Citista(Clone)", 1)]
    [InlineData(1, "Citista(Clone)", "No Car Default", false, "Free Ehsan Motors Citista(Clone)", 0)]
    public void Level69Start_ThePlayerWakesInTheCarItSleptIn(byte seat, string model, string accountCar, bool driverThere, string car, int wakeSeat)
    {
        var p = Go("Level 69", accountCar, seat: seat, model: model, sceneCar: driverThere);
        Assert.True(Host.StepUntil(() => p.theCarImIn && p.theCarImIn.cinematicCamera.activeSelf, 13));
        Assert.True(Host.StepUntil(() => p.gameStarted && !p.theCarImIn.cinematicCamera.activeSelf, 7));
        Assert.Equal(car, p.theCarImIn.transform.parent.name);
        Assert.Equal(("Seat " + wakeSeat, wakeSeat), (p.inAVehicle, p.myPassengerNum));
        Assert.False(UIStuff.gameReadyText.activeSelf);
        Assert.True(UIStuff.speedometer.gameObject.activeSelf);
        Assert.Equal(wakeSeat == 0, p.theCarImIn.hasADriver);
    }

    [Fact]
    public void Authority_GoesOnlyToTheLocalPlayer_AndAFallenCarGoesBack()
    {
        var p = Go("Level 3");
        var car = CommonVars.ourCar;
        Host.StepSeconds(3.1f);
        foreach (var n in car.GetComponentsInChildren<NetworkObject>()) n.AssignInputAuthority(PlayerRef.None);
        OurCar.AssignProperAuthority(PlayerRef.FromIndex(2));
        Host.StepSeconds(3.1f);
        Assert.All(car.GetComponentsInChildren<NetworkObject>(), n => Assert.Equal(PlayerRef.None, n.InputAuthority));
        OurCar.AssignProperAuthority(p.myRef);
        Host.StepSeconds(3.1f);
        Assert.All(car.GetComponentsInChildren<NetworkObject>(), n => Assert.Equal(p.myRef, n.InputAuthority));

        car.transform.position = new Vector3(40, -20, 10);
        Host.Step();
        Assert.Equal(new Vector3(40, 0, 10), car.transform.position);

        Enter(p);
        var other = Other(1);
        OurCar.KickEveryoneAndDespawn();
        Host.Step(2);
        Assert.True(car == null);
        Assert.Equal((CommonVars.playersParent, CommonVars.playersParent), (p.transform.parent, other.transform.parent));
    }

    [Fact]
    public void PhysicsLogger_SnapshotsChosenFramesChangesAndAFrozenBody()
    {
        int from = Host.Logs.Count;
        Go("Level 3");
        string prefix = $"[CarPhysics:Citista(Clone):{CommonVars.ourCar.Id}]";
        var body = CommonVars.ourCar.GetComponent<Rigidbody>();
        Host.Step(7);
        body.isKinematic = true;
        Host.Step();
        body.isKinematic = false;
        Host.Step(130);
        var lines = Host.Logs.Skip(from).Where(l => l.Contains(prefix)).ToList();
        Assert.Equal(new[] { "Spawned", "FixedUpdate #1", "FixedUpdate #2", "FixedUpdate #3", "FixedUpdate #5", "FixedUpdate #10", "FixedUpdate #20", "FixedUpdate #60", "FixedUpdate #120" },
            lines.Select(l => Regex.Match(l, @"tick=\d+ (.*) \[snapshot\]").Groups[1].Value).Where(v => v != ""));
        Assert.Equal(2, lines.Count(l => l.Contains("[KINEMATIC")));
        Assert.Contains("FROZEN DYNAMIC BODY after 20 fixed frames", Assert.Single(lines, l => l.Contains("FROZEN")));
    }
}
