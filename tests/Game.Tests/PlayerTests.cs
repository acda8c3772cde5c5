/*
 * Drives a player through the game's own one-player start in Level 0 and checks what happens
 * around it: taking on the account and joining the leaderboard, the start countdown, damage and
 * its health effects, falling, a remote peer leaving, cameras, crosshair hints, animator states
 * and the intro camera. Remote spawns another peer's player with input authority 2 and its
 * networked fields set at spawn, so local and remote copies can be compared. Host.Step and
 * StepSeconds advance the stubbed engine between each action and its checks.
 */
using System;
using System.Linq;
using Fusion;
using Fusion.Addons.SimpleKCC;
using Stubs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The player in a level, driven through the game's own start of a one-player session in Level 0.</summary>
public class PlayerTests
{
    /// <summary>
    /// The optional per-scene callback is registered before the level starts, so it can set account
    /// data that Spawned reads; logs are kept out of the test output.
    /// </summary>
    static Player Start(bool waitForTheStart = false, Action<string> extra = null)
    {
        GameScenes.Register(extra);
        Host.EchoLogs = false;
        return GameScenes.StartLevel("Level 0", waitForTheStart);
    }

    // Another peer's player: its networked fields arrive set, its input authority is player 2.
    static Player Remote(Vector3 at, float hp = 100) => CommonVars.netRunner.Spawn(GameScenes.PlayerPrefab, at, Quaternion.identity, PlayerRef.FromIndex(2),
        (runner, obj) => { var p = obj.GetComponent<Player>(); p.username = "Bob"; p.rank = "VIP"; p.hp = hp; });

    /// <summary>
    /// A bare box collider on a chosen layer, used as a crosshair target or as a wall that blocks
    /// the ray.
    /// </summary>
    static GameObject Box(string name, int layer, Vector3 at)
    {
        var box = GameScenes.Obj(name, null, typeof(BoxCollider));
        box.layer = layer;
        box.transform.position = at;
        return box;
    }

    /// <summary>
    /// Reads the text of one named cell in leaderboard row i.
    /// </summary>
    static string Row(int i, string part) => UIStuff.leaderboard.GetChild(i).Find(part).GetComponent<Text>().text;

    /// <summary>
    /// Rows pair an account rank and inventory with the hp and special title expected at spawn;
    /// rank "0" is shown as a red E in the Rank cell instead of the raw value.
    /// </summary>
    [Theory]
    [InlineData("A", "1&2&3&4&5&40", 40f, "Administrator")]
    [InlineData("$", "1&2&3&4&5", 100f, "Donor")]
    [InlineData("3", "", 100f, "")]
    [InlineData("0", "", 100f, "")]
    public void Spawned_LocalPlayerTakesTheAccountAndJoinsTheLeaderboard(string rank, string inventory, float hp, string title)
    {
        // Setting the account from the callback puts the values in place before the player spawns.
        var p = Start(extra: s => { AccountInfo.rank = rank; AccountInfo.inventory = inventory; });
        Assert.Same(p, CommonVars.ourPlayer);
        Assert.Equal((hp, "Tester", rank, GameScenes.DefaultAvatar, 4), (p.hp, p.username, p.rank, p.avatar, p.platform));
        Assert.Equal(("Tester", rank == "0" ? "<color=red>E</color>" : rank, title), (Row(0, "Username"), Row(0, "Rank"), Row(0, "Special Rank")));
        var colour = UIStuff.leaderboard.GetChild(0).Find("Rank BG").GetComponent<Image>().color;
        // The rank background is red for "A", green for "$" and white for every other rank.
        Assert.Equal(rank == "A" ? Color.red : rank == "$" ? Color.green : Color.white, colour);
        Assert.Contains(GameScenes.Notifications(), t => t.text == "<color=yellow><b>Tester</color> joined the game!");

        // Only the local player carries a Local HUD; the remote peer takes row 1 and raises the
        // player count to 2.
        var remote = Remote(new Vector3(0, 0, 5));
        Host.Step();
        Assert.False(remote.transform.Find("Local HUD"));
        Assert.True(p.transform.Find("Local HUD"));
        Assert.Equal(("Players: 2", "Bob", "Very Important Player"), (UIStuff.playersListText.text, Row(1, "Username"), Row(1, "Special Rank")));
    }

    [Fact]
    public void Countdown_UnFreezeStartsTheGameAfterSevenSeconds()
    {
        var p = Start();
        // At 6.5 s the game has not started: both character controllers are off and no entity
        // exists yet.
        Host.StepSeconds(6.5f);
        Assert.False(p.gameStarted);
        Assert.False(p.GetComponent<SimpleKCC>().enabled || p.GetComponent<ControllerKCC>().enabled);
        Assert.Empty(Object.FindObjectsOfType<Entity>());

        // The start falls within the next second of game time, between 7 and 7.1 s.
        Assert.True(Host.StepUntil(() => p.gameStarted, 1));
        Assert.InRange(Time.time, 7f, 7.1f);
        // Controllers, the camera, the level's entity and its items follow the start within 0.6 s,
        // and the cursor is locked by then.
        Host.StepSeconds(0.6f);
        Assert.True(p.GetComponent<SimpleKCC>().enabled && p.GetComponent<ControllerKCC>().enabled && p.myCamera.GetComponent<KCCCamera>().enabled);
        Assert.Single(Object.FindObjectsOfType<Entity>());
        Assert.True(Object.FindObjectsOfType<Item>().Length >= 2); // the two items, and an exit if none was drawn
        Assert.False(UIStuff.gameReadyText.activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    /// <summary>
    /// Rows of 20 and 50 damage land in different health bands, while 75 and 90 share the
    /// strongest; the last row leaves 10 hp, which regenerates to 11 a second later.
    /// </summary>
    [Theory]
    [InlineData(20f, 80f, 0f, 0.1f, 0f, 0f)]
    [InlineData(50f, 50f, 0.2f, 0.3f, -0.15f, -0.15f)]
    [InlineData(75f, 25f, 0.8f, 0.5f, -0.3f, -0.5f)]
    [InlineData(90f, 11f, 0.8f, 0.5f, -0.3f, -0.5f)] // under 20 it regenerates one hp a second
    public void Hit_LowersHpAndSetsTheHealthBands(float damage, float hpASecondLater, float heartBeat, float vignette, float distortion, float lift)
    {
        var p = Start();
        Host.Step();
        // A hit also raises the entity manager's alert to 1 at once.
        p.RPC_Hit(damage, Vector3.forward);
        Assert.Equal(100 - damage, p.hp);
        Assert.Equal(1, CommonVars.entityManager.alert);

        // The hp bar and effects update on the next frame: 50 damage gives a fill of 50 / 100 =
        // 0.5.
        Host.Step();
        Assert.Equal((100 - damage) / 100, p.Get<Image>("hpBar").fillAmount, 2);
        Assert.Equal((heartBeat, vignette, distortion, lift), (UIStuff.heartBeat.volume, UIStuff.vignette.intensity.value, UIStuff.lensDistortion.intensity.value, UIStuff.colorGrading.lift.value.y));
        Host.StepSeconds(1);
        // Above 20 hp nothing regenerates, so the hp a second later equals 100 minus the damage.
        Assert.Equal(hpASecondLater, p.hp, 1);
    }

    /// <summary>
    /// Once started, a fall sends the player back to the spawn point and raises 30 hp to 50 while
    /// 80 stays 80; before the start the player stays where it fell, with hp unchanged.
    /// </summary>
    [Theory]
    [InlineData(true, 30f, 50f)]
    [InlineData(true, 80f, 80f)]
    [InlineData(false, 30f, 30f)]
    public void Falling_TeleportsBackToTheSpawnPointOnceStarted(bool started, float hp, float hpAfter)
    {
        var p = Start(started);
        p.hp = hp;
        p.transform.position = new Vector3(3, -20, 3);
        Host.Step(3);
        Assert.True(Vector3.Distance(started ? p.posToSpawnTo.position : new Vector3(3, -20, 3), p.transform.position) < 0.02f); // then it stands on the floor, 0.01 below
        Assert.Equal(hpAfter, p.hp);
    }

    /// <summary>
    /// A remote leaving with 100 hp is announced and loses its row; one leaving at 0 hp goes
    /// unannounced, and its row count is not checked.
    /// </summary>
    [Theory]
    [InlineData(100f, true)]
    [InlineData(0f, false)]
    public void Leaving_RemotePlayerLeavesTheListAndIsAnnounced(float hp, bool announced)
    {
        var p = Start();
        var remote = Remote(new Vector3(0, 0, 5), hp);
        Host.Step();
        Assert.Equal(2, UIStuff.leaderboard.childCount);

        // Simulates the network runner's player-left callback for peer 2.
        Host.PlayerLeft(CommonVars.netRunner, PlayerRef.FromIndex(2));
        Host.Step();
        // The remote's object is destroyed, which makes it compare false, while the local player
        // remains.
        Assert.False(remote);
        Assert.True(p);
        Assert.Equal("Players: 1", UIStuff.playersListText.text);
        Assert.Equal(announced, GameScenes.Notifications().Any(t => t.text == "<color=yellow><b>Bob</b></color> left the game."));
        if (announced) Assert.Equal(1, UIStuff.leaderboard.childCount);
    }

    [Fact]
    public void Cameras_FollowTheLocalPlayerApplyPitchAndCycle()
    {
        // The sign carries LookAtMe, and it ends up facing the same way as the local player's
        // camera.
        var p = Start(true, s => GameScenes.Obj("Sign", null, typeof(NetworkObject), typeof(LookAtMe)));
        var spectator = Object.FindObjectOfType<PlayerCamera>();
        var sign = GameObject.Find("Sign").transform;
        // A pitch of 30 and a yaw of 90; after two frames the camera holds the pitch locally.
        p.GetComponent<SimpleKCC>().SetLookRotation(30, 90);
        Host.Step(2);
        Assert.Equal(30f, p.myCamera.localEulerAngles.x, 3);
        Assert.True(Vector3.Distance(sign.forward, p.myCamera.forward) < 1e-3f);

        // The spectator starts on the player, which then moves 10 units; after one frame the
        // spectator has closed only 1 of them.
        spectator.transform.position = p.transform.position;
        p.transform.position += new Vector3(10, 0, 0);
        Host.Step();
        Assert.Same(p.transform, spectator.cameraTarget);
        Assert.True(Vector3.Distance(spectator.transform.position, p.transform.position - new Vector3(9, 0, 0)) < 1e-3f);

        var remote = Remote(new Vector3(0, 0, 5));
        remote.myCamera.GetComponent<KCCCamera>().enabled = true;
        remote.GetComponent<SimpleKCC>().SetLookRotation(45, 0);
        Host.Step();
        Assert.Equal(0f, remote.myCamera.localEulerAngles.x); // only the input authority's pitch
        // NextPlayer wraps around the two players, local to remote and back; PreviousPlayer steps
        // back to the remote.
        spectator.NextPlayer();
        Assert.Same(remote.transform, spectator.cameraTarget);
        spectator.NextPlayer();
        Assert.Same(p.transform, spectator.cameraTarget);
        spectator.PreviousPlayer();
        Assert.Same(remote.transform, spectator.cameraTarget);
    }

    /// <summary>
    /// Rows: a remote player, a box on the safe entity layer, a hostile entity, and the same safe
    /// box behind a wall, which must show nothing.
    /// </summary>
    [Theory]
    [InlineData("player", "Player\nBob")]
    [InlineData("safe", "Safe Entity\nAlmond Guy")]
    [InlineData("hostile", "Hostile Entity\nHound")]
    [InlineData("wall", "")]
    public void Crosshair_ShowsWhatTheCameraLooksAt(string target, string hint)
    {
        var p = Start();
        Host.Step();
        Vector3 eye = p.myCamera.position, ahead = p.myCamera.forward;
        if (target == "player") Remote(eye + ahead * 4 - Vector3.up * 1.7f); // its SimpleKCC's KCCCollider, past our own
        else if (target == "hostile") Object.Instantiate(GameScenes.EntityPrefab, eye + ahead * 3 - Vector3.up, Quaternion.identity).enabled = false;
        else Box("Almond Guy", GameScenes.SafeEntityLayer, eye + ahead * 3);
        // At 1.5 m the wall is nearer than the box at 3 m, so the ray stops on it and the hint is
        // empty.
        if (target == "wall") Box("Wall", GameScenes.GroundLayer, eye + ahead * 1.5f);
        Host.Step();
        Assert.Equal(hint, UIStuff.actionText.text);
    }

    [Fact]
    public void Crosshair_ClearsOnlyItsOwnText()
    {
        // Text written by something else survives; the crosshair clears only a hint it set itself,
        // here once the safe box is hidden.
        var p = Start();
        Host.Step();
        UIStuff.actionText.text = "Press E";
        Host.Step();
        Assert.Equal("Press E", UIStuff.actionText.text);

        var safe = Box("Almond Guy", GameScenes.SafeEntityLayer, p.myCamera.position + p.myCamera.forward * 3);
        Host.Step();
        safe.SetActive(false);
        Host.Step();
        Assert.Equal("", UIStuff.actionText.text);
    }

    [Fact]
    public void OwnController_ShowsTheKnifeWhileItIsHeld()
    {
        var p = Start(true);
        // Searches inactive children too, since the skin loader may be inactive.
        var skin = p.GetComponentInChildren<SkinLoader>(true);
        var knife = p.GetComponent<CharacterCustomizationHandler>().knifeVisualFirstPerson;
        skin.ShowItem("Knife");
        Host.Step();
        Assert.True(knife.activeSelf); // our own player sees the first-person knife
        // Hiding the knife by hand does not last while the item's state keeps running.
        knife.SetActive(false);
        Host.Step();
        Assert.True(knife.activeSelf); // shown again while the state runs
        skin.DontShowItem("Knife");
        Host.Step();
        Assert.False(knife.activeSelf);
        Assert.True(p.myAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"));
    }

    [Fact]
    public void OwnController_AnEmotePlaysOnceAndResets()
    {
        var p = Start(true);
        // The emote integer is reset to 0 in the same frame as Wave starts, so it plays once and
        // is back in Idle within 1.1 s.
        Object.FindObjectOfType<UICaller>().DoEmote(1);
        Host.Step();
        Assert.True(p.myAnimator.GetCurrentAnimatorStateInfo(0).IsName("Wave"));
        Assert.Equal(0, p.myAnimator.GetInteger("emote"));
        Assert.True(Host.StepUntil(() => p.myAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"), 1.1f));
    }

    [Fact]
    public void OwnController_DeadFromAnyState_PutsTheItemAwayAndClearsTheBool()
    {
        // The dead bool is cleared once Dead is entered, and the first-person knife is hidden on
        // the way in.
        var p = Start(true);
        p.GetComponentInChildren<SkinLoader>(true).ShowItem("Knife");
        Host.Step();
        p.myAnimator.SetBool("dead", true);
        Host.Step(2);
        Assert.True(p.myAnimator.GetCurrentAnimatorStateInfo(0).IsName("Dead"));
        Assert.False(p.GetComponent<CharacterCustomizationHandler>().knifeVisualFirstPerson.activeSelf);
        Assert.False(p.myAnimator.GetBool("dead"));
    }

    /// <summary>
    /// After 20 frames of End the animator is still on in both rows; by 40 it has turned itself off
    /// unless Shake is non-zero.
    /// </summary>
    [Theory]
    [InlineData(0f, false)]
    [InlineData(1f, true)]
    public void Intro_EndTurnsTheCameraAnimatorOffHalfway_UnlessItShakes(float shake, bool stillOn)
    {
        var p = Start();
        var intro = p.myCamera.GetComponent<Animator>();
        intro.SetFloat("Shake", shake);
        intro.Play("End");
        Host.Step(20);
        Assert.True(intro.enabled);
        Host.Step(20);
        Assert.Equal(stillOn, intro.enabled);
    }
}
