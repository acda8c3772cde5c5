/*
 * Drives the Entity enemy through whole level runs. Each test registers scene hooks with Register,
 * starts a level, advances the simulation with Host.Step, StepSeconds or StepUntil, then checks
 * state, animator, audio, NavMeshAgent and player fields. Register has to come before StartLevel,
 * because its hook edits the spawner or scene objects as the named scene loads. Private fields are
 * read and written by name through Get and Set, so renaming a field in Entity or ObjectSpawner
 * breaks these tests at run time rather than at compile time. Player positions treat x -20 as the
 * Hound's line, with +z ahead of it and -z behind.
 */
using System;
using System.Linq;
using Fusion;
using Stubs;
using UnityEngine;
using UnityEngine.AI;
using Xunit;
using Object = UnityEngine.Object;
using S = Entity.EntityState;

// Entities, from a level where UnFreeze has run ObjectSpawner.SpawnItemsAndEntities.
public class EntityTests
{
    /// <summary>
    /// Returns whichever Entity Unity finds first, so it only means something where the level holds
    /// one entity.
    /// </summary>
    static Entity TheEntity => Object.FindObjectOfType<Entity>();
    /// <summary>
    /// Reads the private myAnimator field by name instead of calling GetComponent.
    /// </summary>
    static Animator Anim(Entity e) => e.Get<Animator>("myAnimator");
    /// <summary>
    /// Expects the AudioSource on the entity's first child; reordering that hierarchy makes this
    /// return the wrong component or null.
    /// </summary>
    static AudioSource Source(Entity e) => e.transform.GetChild(0).GetComponent<AudioSource>();

    /// <summary>
    /// The optional hook gets every loaded scene's name, so each hook checks the name before it
    /// changes anything.
    /// </summary>
    static void Register(Action<string> extra = null) => GameScenes.Register(extra);

    // With two wander points left, the Hound alternates between them.
    static readonly Action<string> TwoWanderPoints = s => { if (s == "Level 0") GameObject.Find("Point 0").transform.SetParent(null); };

    // Starts Level 0, lets the Hound's Start run and the player settle on the floor, and moves the player to x, z.
    static Player StartWithPlayerAt(float x, float z, string level = "Level 0")
    {
        var p = GameScenes.StartLevel(level, waitForTheStart: true);
        Host.Step(3);
        // Moving a player who is still airborne would skew the distance and hearing checks that
        // follow, so landing is asserted first.
        Assert.True(p.GetComponent<Fusion.Addons.SimpleKCC.SimpleKCC>().IsGrounded);
        // Only x and z change, and y is kept, so the player stays on the floor it landed on.
        p.transform.position = new Vector3(x, p.transform.position.y, z);
        return p;
    }

    // Level 0 with the player out of the Hound's sight and hearing.
    static (Player, Entity) StartUnseen()
    {
        Register();
        return (StartWithPlayerAt(10, 0), TheEntity);
    }

    [Fact]
    public void Spawning_FillsTheMaximumAtSpawnPoints_RedrawsFullKinds_StopsWhenEveryKindIsFull_ReleasesAuthority()
    {
        Entity smiler = null;
        Vector3[] points = { new Vector3(-20, 0, 0), new Vector3(-30, 0, 20) };
        // The hook captures smiler by reference, and smiler is built after Register but before
        // StartLevel, so it is set by the time the hook runs.
        Register(s =>
        {
            if (s != "Level 0") return;
            // Each entry creates a fresh Spawn object at one of the two points, so every entity
            // must stand exactly on one of them.
            var spawns = points.Select(v => { var t = GameScenes.Obj("Spawn").transform; t.position = v; return t; }).ToArray();
            Object.FindObjectOfType<ObjectSpawner>().Set("maximumNumberOfEntities", 8)
                .Set("entities", new[] { GameScenes.EntityPrefab, smiler }).Set("entitySpawnPoints", spawns);
        });
        smiler = GameScenes.BuildEntity("Smiler", EntityType.Smiler, 6);
        GameScenes.StartLevel("Level 0", true, GameMode.Shared);

        var all = Object.FindObjectsOfType<Entity>();
        Assert.Equal(1, all.Count(e => e.entityName == EntityType.Hound)); // Hound max 1: drawn again
        // Hound 1 plus Smiler 6 makes 7, below the maximum of 8, so spawning stops because every
        // kind is full, not because the cap was reached.
        Assert.Equal(6, all.Count(e => e.entityName == EntityType.Smiler)); // 1 + 6 kinds' maxima: the eighth is not spawned
        Assert.All(all, e =>
        {
            Assert.Contains(e.transform.position, points);
            Assert.Equal(PlayerRef.None, e.Object.StateAuthority);
        });
    }

    [Fact]
    public void Patrol_WalksToAWanderPointAtWanderSpeedFacingItsWay_ThenPicksAnother()
    {
        Register(TwoWanderPoints);
        StartWithPlayerAt(10, 0);
        var e = TheEntity;
        var first = e.Get<Vector3>("target");
        var from = e.transform.position;
        Host.StepSeconds(1);
        // One second of walking covers 2 m, which is the wander speed; precision 1 compares after
        // rounding to one decimal.
        Assert.Equal(2f, Vector3.Distance(from, e.transform.position), 1);

        // Gives the Hound up to 15 simulated seconds to reach its first point and choose a new
        // target.
        Assert.True(Host.StepUntil(() => e.Get<Vector3>("target") != first, 15));
        var next = e.Get<Vector3>("target");
        Assert.True(Vector3.Distance(e.transform.position, first) < 2.1f); // picked within 2.05 m, then one step on
        // These are the two wander points that stay after Point 0 is detached.
        Assert.Contains(next, new[] { new Vector3(-20, 0, 10), new Vector3(-20, 0, 20) });
        Host.StepSeconds(2); // turned round at the agent's angular speed
        // Within one degree of the direction to the new target, so the turn must have finished
        // within the two seconds.
        Assert.True(Vector3.Angle(e.transform.forward, next - e.transform.position) < 1f);
        Assert.Equal(S.Patrolling, e.myState);
    }

    [Fact]
    public void Pursuit_ASeenPlayerIsPursued_EyeAndQuickHelpShow_SpeedGrowsWithDistance()
    {
        Register();
        var p = StartWithPlayerAt(-20, 15); // ahead, 15 m: seen, not heard
        Host.Step(2);
        var e = TheEntity;
        var agent = e.GetComponent<NavMeshAgent>();
        Assert.Equal(S.Pursuiting, e.myState);
        Assert.Equal(EyeState.Pursuit, p.GetComponent<Eye>().currentState);
        Assert.Equal("Hide behind the pillars!", UIStuff.actionText.text);
        Assert.Equal(4f + 0.25f * agent.remainingDistance, agent.speed, 0.1f);
        Assert.True(agent.speed > 7f);
    }

    [Theory]
    [InlineData(-20, -4, false, true)]   // behind, within hearingRange
    [InlineData(-20, -10, false, false)] // behind, out of hearing
    [InlineData(-20, 25, false, false)]  // ahead, beyond eyesightDistance
    [InlineData(-8, 10, false, false)]   // 50 degrees off its forward (eyesightRadius 45)
    [InlineData(-20, 15, true, false)]   // ahead, but a wall cuts the line
    public void Pursuit_NeedsHearingOrSightOverAClearLine(float x, float z, bool wall, bool pursues)
    {
        Register();
        StartWithPlayerAt(x, z);
        // The wall sits at z 8, between the Hound and the player at z 15, and is on GroundLayer.
        // Without it the same position is pursued in the sight test above, so only the wall
        // changes the outcome.
        if (wall)
        {
            var w = GameScenes.Obj("Wall", null, typeof(BoxCollider));
            w.layer = GameScenes.GroundLayer;
            w.transform.position = new Vector3(-20, 1, 8);
            w.GetComponent<BoxCollider>().size = new Vector3(4, 2, 0.5f);
        }
        // Three ticks give the sensing a chance to run before the state is read.
        Host.Step(3);
        Assert.Equal(pursues, TheEntity.myState == S.Pursuiting);
    }

    [Theory]
    [InlineData("Level 0", 80f)]
    [InlineData("Entity Test", 100f)] // no damage in the test scene
    public void Attack_WithinReachHitsThePlayer_PursuesAgainAtAttackCooldown(string level, float hpAfter)
    {
        Register();
        var p = StartWithPlayerAt(-20, 4, level);
        var e = TheEntity;
        // Five seconds is enough to close 4 m and reach the Attacking state.
        Assert.True(Host.StepUntil(() => e.myState == S.Attacking, 5));
        Assert.True(Vector3.Distance(e.transform.position, p.transform.position) < 2.05f);
        // In Level 0 one hit costs 20 hp, while the Entity Test scene keeps the player at 100.
        Assert.Equal(hpAfter, p.hp, 1);
        Assert.Equal(hpAfter < 100, p.damageCooldown); // a hit player is spared for half a second
        // 31 ticks outlast the half-second spare, so damageCooldown is already false while the
        // Hound is still in Attacking.
        Host.Step(31);
        Assert.Equal(S.Attacking, e.myState); // waits for the animator
        Assert.False(p.damageCooldown);
        p.transform.position += new Vector3(0, 0, 4); // steps back out of reach
        Assert.True(Host.StepUntil(() => e.myState == S.Pursuiting, 1));
        // Back in pursuit, the animator shows the attack cooldown clip, so the next attack waits
        // for it.
        Assert.True(Anim(e).GetCurrentAnimatorStateInfo(0).IsName("Attack Cooldown"));
        Assert.True(Host.StepUntil(() => e.myState == S.Attacking, 2)); // after it again
    }

    [Fact]
    public void LosingThePlayer_CoolsDownAfterToCooldownTime_PatrolsAfterCooldownTime()
    {
        Register();
        var p = StartWithPlayerAt(-20, 12);
        var e = TheEntity;
        var eye = p.GetComponent<Eye>();
        Assert.True(Host.StepUntil(() => e.myState == S.Pursuiting, 2));
        // Without this extra tick in contact, the Hound would cool down on its first pursuit tick,
        // and the timing below would be off.
        Host.Step(1); // seen while pursuing (a first pursuit tick without contact cools down at once)
        // Moves the player 80 m aside, far outside any sensing range.
        p.transform.position = e.transform.position + new Vector3(80, 0, 0);
        // Still pursuing after 2.5 s but cooling down by 3.5 s, so the time to lose a player falls
        // between the two.
        Host.StepSeconds(2.5f);
        Assert.Equal(S.Pursuiting, e.myState);
        Host.StepSeconds(1f);
        Assert.Equal(S.Cooldown, e.myState);
        Assert.Equal(EyeState.Cooldown, eye.currentState);
        Assert.Equal("", UIStuff.actionText.text);
        p.transform.position += new Vector3(80, 0, 0); // and keeps away while it walks to where it lost them
        // The cooldown outlasts 4 s and ends within the next second, and then the eye also returns
        // to Normal.
        Host.StepSeconds(4f);
        Assert.Equal(S.Cooldown, e.myState);
        Host.StepSeconds(1f);
        Assert.Equal(S.Patrolling, e.myState);
        Assert.Equal(EyeState.Normal, eye.currentState);
    }

    [Fact]
    public void HitsAndDeath_HitLowersHpAndReacts_ZeroDamageKills_ChipsDropAndItDespawns()
    {
        var (p, e) = StartUnseen();
        // A 30 damage hit from full 100 hp leaves 70 and starts the Getting Hit reaction.
        e.RPC_Hit(30, p.Object);
        Assert.Equal(70f, e.hp);
        Assert.Equal(S.GettingHit, e.myState);
        Assert.True(Anim(e).GetBool("Getting Hit"));
        Host.StepSeconds(0.9f);
        Assert.True(Anim(e).GetCurrentAnimatorStateInfo(0).IsName("Getting Hit"));
        // The reaction ends between 0.9 and 1.2 s after the hit.
        Assert.True(Host.StepUntil(() => e.myState == S.Pursuiting, 0.3f)); // the reaction ends in running
        Assert.True(Anim(e).GetCurrentAnimatorStateInfo(0).IsName("Running"));

        // A damage of exactly zero kills outright, and hp is then set to -1.
        e.RPC_Hit(0, p.Object);
        var fell = e.transform.position;
        Assert.Equal(-1f, e.hp);
        Assert.Equal(S.Died, e.myState);
        Host.Step(1);
        Assert.Contains(Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("Death Effect"));
        Host.StepSeconds(1.5f); // the death runs once, so its clip plays on at full volume
        Assert.Equal(("Die", 1f), (Source(e).clip.name, Source(e).volume));
        // Still present 4.8 s after death and gone within the next 0.3 s.
        Host.StepSeconds(3.3f);
        Assert.True(e);
        Assert.True(Host.StepUntil(() => !e, 0.3f));
        // The chips drop lands 1 m above the spot where the entity fell, to within 1 cm.
        Assert.Contains(Object.FindObjectsOfType<Item>(), i => i.itemName == Items.Chips && Vector3.Distance(i.transform.position, fell + Vector3.up) < 0.01f);
    }

    [Fact]
    public void Alert_AHitOnThePlayerSendsThePatrollingHoundAfterThem_ItCoolsDownOnlyByItsOwnTimer()
    {
        var (p, e) = StartUnseen();
        // The player stands out of the Hound's sight and hearing, so only the hit can set off the
        // pursuit.
        p.RPC_Hit(10, new Vector3(10, 0, 5));
        Host.Step(2);
        Assert.Equal(S.Pursuiting, e.myState);
        Assert.Equal(EyeState.Pursuit, p.GetComponent<Eye>().currentState);
        p.transform.position = new Vector3(90, 0, 90); // out of its sight and hearing
        // The cooldown starts in the same 2.5 to 3.5 s window as after losing a seen player; being
        // alerted buys no extra time.
        Host.StepSeconds(2.5f);
        Assert.Equal(S.Pursuiting, e.myState);
        Assert.True(Host.StepUntil(() => e.myState == S.Cooldown, 1));
    }

    [Fact]
    public void SeatedInACar_NoPlayerStands_TheHoundGivesUpWithoutThrowing()
    {
        var p = VehicleTests.Go("Level 3");
        var e = TheEntity;
        // Placing the Hound 4 m behind the player puts them within hearing.
        e.transform.position = p.transform.position + new Vector3(0, 0, -4); // behind the player, heard
        Assert.True(Host.StepUntil(() => e.myState == S.Pursuiting, 1));
        // Marks the log position so that only messages logged after entering the car are checked
        // for exceptions.
        int from = Host.Logs.Count;
        VehicleTests.Enter(p);
        Assert.Equal("Seat 0", p.inAVehicle);
        // With no standing player left to chase, the Hound has up to 10 s to fall back to
        // patrolling.
        Assert.True(Host.StepUntil(() => e.myState == S.Patrolling, 10));
        Assert.DoesNotContain(Host.Logs.Skip(from), l => l.StartsWith("Exception"));
    }

    [Fact]
    public void Hit_DamageDownToZeroKills_AndADeadEntityTakesNoMoreHits()
    {
        var (p, e) = StartUnseen();
        e.RPC_Hit(100, p.Object);
        Assert.Equal(S.Died, e.myState);
        // The second hit must leave hp at -1; the death is not run again.
        e.RPC_Hit(10, p.Object);
        Assert.Equal(-1f, e.hp);
        Assert.True(Host.StepUntil(() => !e, 5.3f));
    }

    [Fact]
    public void Smiler_HuntsItsTargetHittingEveryCooldown_AZeroDamageHitEndsItAndRenamesIt()
    {
        Entity smiler = null;
        // The spawner's list holds only the Smiler, so TheEntity finds it and no Hound.
        Register(s => { if (s == "Level 0") Object.FindObjectOfType<ObjectSpawner>().Set("entities", new[] { smiler }); });
        smiler = GameScenes.BuildEntity("Smiler", EntityType.Smiler, 1);
        var p = StartWithPlayerAt(0, 0);
        var e = TheEntity;
        var capsule = e.GetComponent<CapsuleCollider>();
        // Entering the attack turns the capsule collider off.
        e.RPC_SetSmilerAttackState(p.Object, true);
        Assert.False(capsule.enabled);
        Assert.True(Host.StepUntil(() => p.hp < 100, 10));
        Assert.True(Vector3.Distance(e.transform.position, p.transform.position) < 2.05f);
        e.RPC_Hit(30, p.Object); // other damage is ignored
        Assert.Equal(100f, e.hp);
        Host.StepSeconds(1.05f);
        Assert.Equal(60f, p.hp, 1);

        // A zero damage hit ends the attack, restores the collider and switches the display name's
        // table key.
        e.RPC_Hit(0, p.Object);
        Assert.False(e.smilerAttack);
        Assert.True(capsule.enabled);
        Assert.Equal("TheSilentOnes", e.displayName.TableEntryReference.Key);
        Host.StepSeconds(2);
        // No further hits land once the attack has ended.
        Assert.Equal(60f, p.hp, 1);
    }

    [Fact]
    public void Sound_EachStateChangeStartsTheStatesClipAtFullVolume()
    {
        var (p, e) = StartUnseen();
        var source = Source(e);
        // The patrol clip is already playing at full volume 1.2 s after the start.
        Host.StepSeconds(1.2f);
        Assert.Equal(("Patrol", true, 1f), (source.clip.name, source.isPlaying, source.volume));
        // z 19 ahead of the Hound is close enough for it to see the player.
        p.transform.position = new Vector3(-20, 0, 19);
        Assert.True(Host.StepUntil(() => e.myState == S.Pursuiting, 1));
        Host.Step(1); // the change detector sees the new state on the next tick
        Assert.Equal(("Pursuit", true), (source.clip.name, source.isPlaying));
        Host.StepSeconds(0.5f);
        // A full volume half a second into pursuit shows the clip was started at once, not faded
        // out and restarted.
        Assert.Equal(1f, source.volume); // not faded out and restarted
        Host.StepSeconds(0.6f);
        // The pursuit clip loops, so it is still playing after 1.1 s.
        Assert.Equal(("Pursuit", true, true, 1f), (source.clip.name, source.loop, source.isPlaying, source.volume));
    }

    [Fact]
    public void Authority_WithoutItTheAgentIsOff_TheClosestPlayersPeerAsksForItAndPatrols()
    {
        Register(TwoWanderPoints);
        // In Shared mode the entity starts with no state authority, and its agent stays off until
        // it gets one.
        var p = GameScenes.StartLevel("Level 0", true, GameMode.Shared);
        var e = TheEntity;
        var agent = e.GetComponent<NavMeshAgent>();
        Host.Step(1);
        Assert.False(agent.enabled);
        // The only player is the closest one, so its own peer requested and was granted state
        // authority.
        Assert.Equal(p.myRef, e.Object.StateAuthority); // GiveMeStateAuth asked for it
        var at = e.transform.position;
        // By 3.1 s the switch cooldown has cleared, the agent is back on, and the Hound has moved
        // on patrol.
        Host.StepSeconds(3.1f);
        Assert.True(agent.enabled);
        Assert.Equal(S.Patrolling, e.myState);
        Assert.NotEqual(at, e.transform.position);
        Assert.False(e.Get<bool>("stateAuthSwitchCooldown"));
    }

    [Fact]
    public void Authority_IsNotAskedForWhenAnotherPeersPlayerIsCloser()
    {
        Register();
        GameScenes.StartLevel("Level 0", true, GameMode.Shared);
        // The second player stands 3 m behind the Hound, closer to it than the local player.
        var other = CommonVars.netRunner.Spawn(GameScenes.PlayerPrefab, new Vector3(-20, 0, -3), Quaternion.identity, PlayerRef.FromIndex(2));
        // Setting the private stateAuthority field makes this player belong to peer 2, not the
        // local peer.
        other.Object.Set("stateAuthority", PlayerRef.FromIndex(2));
        // Marks the second player as started so that it is taken into account as a player.
        other.gameStarted = true;
        var e = TheEntity;
        var at = e.transform.position;
        Host.StepSeconds(1);
        // Nobody requested authority, so the agent stays off and the entity does not move.
        Assert.Equal(PlayerRef.None, e.Object.StateAuthority);
        Assert.False(e.GetComponent<NavMeshAgent>().enabled);
        Assert.Equal(at, e.transform.position);
    }
}
