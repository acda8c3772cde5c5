/*
 * Runs a networked enemy that moves with a NavMeshAgent and a SimpleKCC. Entities other than
 * Smiler patrol between wander points, pursue a player they see or hear, attack at close range,
 * react to hits, cool down and die. Smiler entities stay still until smilerAttack is set, then
 * chase one target and strike it on a timer. The agent only plans a path: FixedUpdateNetwork reads
 * its desired velocity, moves the KCC, and writes the new position back into the agent. Update
 * hands state authority to the peer whose player is closest. The networked hp and myState drive
 * sound and death effects through a change detector and RPCs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Fusion;
using Fusion.Addons.SimpleKCC;
using TMPro;
using UnityEngine.Localization;

/// <summary>
/// Needs a NavMeshAgent and a SimpleKCC on the same object, and an AudioSource on its first child,
/// which Start and RPC_SetEntitySound both fetch.
/// </summary>
public class Entity : NetworkBehaviour
{
    /// <summary>
    /// Sent over the network in myState and RPC_SetEntitySound. SetEntityState, the fade in Update,
    /// FixedUpdateNetwork and RPC_SetEntitySound each switch on it, so a new value needs a case in
    /// all four.
    /// </summary>
    public enum EntityState
    {
        Patrolling,
        Pursuiting,
        Attacking,
        GettingHit,
        Cooldown,
        Died
    }

    /// <summary>
    /// EntityType.Smiler selects the chase-on-demand mode: no wander points, no sound fade and no
    /// sight or hearing checks.
    /// </summary>
    public EntityType entityName;
    public LocalizedString displayName;
    [SerializeField] private LocalizedString quickHelp;
    [SerializeField] private GameObject smilerFace;
    public int maximumNumber;
    /// <summary>
    /// Passed to Player.RPC_Hit when an attack starts and on each Smiler strike.
    /// </summary>
    [SerializeField] private float damage;
    /// <summary>
    /// Colliders on these layers block the linecast in CanSeeOrHearAPlayer, which cuts off both
    /// hearing and sight.
    /// </summary>
    [SerializeField] private LayerMask ignoreLinecast;
    /// <summary>
    /// Seconds between Smiler strikes; Start caches it once as smilerWait.
    /// </summary>
    [SerializeField] private float smilerAttackCooldownTime;
    /// <summary>
    /// The three pursuit ranges apply when CanSeeOrHearAPlayer is called with true, which happens
    /// in Pursuiting and Cooldown.
    /// </summary>
    [SerializeField] private float pursuitEyesightDistance;
    [SerializeField] private float pursuitEyesightRadius;
    [SerializeField] private float pursuitHearingRange;
    /// <summary>
    /// Patrol ranges. The two radius fields are compared with Vector3.Angle, so they are degrees
    /// off the forward axis rather than distances.
    /// </summary>
    [SerializeField] private float eyesightDistance;
    [SerializeField] private float eyesightRadius;
    [SerializeField] private float hearingRange;
    [SerializeField] private float wanderSpeed;
    [SerializeField] private float pursuitSpeed;
    /// <summary>
    /// Seconds a pursuit may go without contact before it turns into Cooldown.
    /// </summary>
    [SerializeField] private float toCooldownTime;
    /// <summary>
    /// Cooldown counts down to -0.5 before it returns to patrol, so it lasts about cooldownTime +
    /// 0.5 seconds. For example, 3 gives about 3.5 seconds.
    /// </summary>
    [SerializeField] private float cooldownTime;
    [SerializeField] private Animator myAnimator;
    [SerializeField] private AudioClip patrolClip;
    [SerializeField] private AudioClip pursuitClip;
    [SerializeField] private AudioClip attackClip;
    [SerializeField] private AudioClip dieClip;
    /// <summary>
    /// One clip is picked at random for GettingHit, so the array must hold at least one clip.
    /// </summary>
    [SerializeField] private AudioClip[] hitClips;
    [SerializeField] private Transform deathEffect;
    /// <summary>
    /// Above 0 means alive. -1 marks a killing hit that FixedUpdateNetwork has not handled yet, and
    /// 0 means dead. Each change reaches RPC_hpChanged through the change detector.
    /// </summary>
    [Networked] public float hp { get; set; }
    private NavMeshAgent myAgent;
    /// <summary>
    /// Wander point while patrolling or cooling down, the player's last position while pursuing,
    /// and smilerTarget's position for a Smiler.
    /// </summary>
    [SerializeField] private Vector3 target;
    /// <summary>
    /// Scratch value for ClosestPlayer, reset at the start of each call.
    /// </summary>
    private float closestDistance;
    /// <summary>
    /// Player last seen or heard, whose Eye component receives the state changes.
    /// CanSeeOrHearAPlayer and Alert set it, and Update clears it when this peer lacks state
    /// authority.
    /// </summary>
    public NetworkObject inViewPlayer;
    private AudioSource mySource;
    /// <summary>
    /// Each change replays the matching sound on every peer through the change detector and
    /// RPC_SetEntitySound.
    /// </summary>
    [Networked] public EntityState myState { get; set; }
    private Vector3 nextWanderPoint;
    private float cooldownTimer;
    /// <summary>
    /// Set by each authoritative transition. Update then fades the current clip out and plays the
    /// clip for the new state.
    /// </summary>
    private bool fade;
    /// <summary>
    /// Networked chase switch for Smilers. RPC_SetSmilerAttackState sets it, and a zero-damage
    /// RPC_Hit clears it.
    /// </summary>
    [Networked] public NetworkBool smilerAttack { get; set; }
    /// <summary>
    /// Not networked. It holds a value only on the peer that ran RPC_SetSmilerAttackState.
    /// </summary>
    private NetworkObject smilerTarget;
    private WaitForSeconds smilerWait;
    /// <summary>
    /// True while SmilerAttackIfClose waits between strikes, which stops FixedUpdateNetwork from
    /// starting a second coroutine.
    /// </summary>
    private bool smilerAttackCooldown;
    /// <summary>
    /// True while GiveMeStateAuth runs, so Update cannot queue another authority request.
    /// </summary>
    private bool stateAuthSwitchCooldown;
    /// <summary>
    /// Starts empty. Start fills it for entities other than Smiler, and Smilers keep it empty.
    /// </summary>
    private Transform[] wanderPoints = new Transform[0];
    /// <summary>
    /// -1 means the pursuit grace timer is idle. Any value other than -1 that is not above zero
    /// sends a pursuit without contact straight to Cooldown. The starting -2 does that until a
    /// pursuit tick with contact, or Alert, resets it to -1.
    /// </summary>
    private float toCooldownTimer = -2f;
    private SimpleKCC myKCC;
    private ChangeDetector changeDetectorFFS;
    /// <summary>
    /// Keeps RPC_hpChanged from playing the death effect on the first hp change it sees.
    /// </summary>
    private bool firstTimeHPChange = true;

    /// <summary>
    /// FixedUpdateNetwork polls this detector every tick for changes to hp and myState.
    /// </summary>
    public override void Spawned()
    {
        changeDetectorFFS = GetChangeDetector(ChangeDetector.Source.SimulationState, true);
        changeDetectorFFS.Init(this, ChangeDetector.Source.SimulationState, true);
    }

    /// <summary>
    /// The agent is told not to move or turn the transform, because SimpleKCC does the moving and
    /// the agent only supplies paths and velocities.
    /// </summary>
    private void Start()
    {
        myAgent = GetComponent<NavMeshAgent>();
        myAgent.updatePosition = false;
        myAgent.updateRotation = false;
        myAgent.isStopped = false;
        myKCC = GetComponent<SimpleKCC>();
        target = Vector3.zero;
        if (entityName != EntityType.Smiler)
        {
            mySource = transform.GetChild(0).GetComponent<AudioSource>();
            
            // Needs an object tagged WanderPoints with at least one child, because Patrolling
            // picks a random index into this array.
            wanderPoints = new Transform[GameObject.FindWithTag("WanderPoints").transform.childCount];
            for (int i = 0; i < GameObject.FindWithTag("WanderPoints").transform.childCount; i++)
            {
                wanderPoints[i] = GameObject.FindWithTag("WanderPoints").transform.GetChild(i);
            }
            SetEntityState(EntityState.Patrolling);
        }
        else
        {
            // A Smiler starts with its face hidden and its agent stopped. It moves only after
            // smilerAttack is set.
            smilerFace.SetActive(false);
            smilerWait = new WaitForSeconds(smilerAttackCooldownTime);
            myAgent.isStopped = true;
        }
    }

    /// <summary>
    /// Strikes the target if it is within 2.05 m and smilerAttack is still set. It then waits
    /// smilerWait and restarts itself, so strikes repeat while the target stays close. Once the
    /// target leaves range the coroutine ends with smilerAttackCooldown false, and
    /// FixedUpdateNetwork may start a new one.
    /// </summary>
    private IEnumerator SmilerAttackIfClose()
    {
        if (myAgent.remainingDistance < 2.05f && smilerAttack)
        {
            smilerTarget.gameObject.GetComponent<Player>().RPC_Hit(damage, transform.position);
            smilerAttackCooldown = true;
            yield return smilerWait;
            smilerAttackCooldown = false;
            StartCoroutine(SmilerAttackIfClose());
        }
    }

    /// <summary>
    /// Every state change passes through here: FixedUpdateNetwork, Alert, GiveMeStateAuth, RPC_Die
    /// and RPC_Hit all call it.
    /// </summary>
    private void SetEntityState(EntityState toWhat)
    {
        // Only the peer whose player is closest runs the full transition (agent, targets, eye UI),
        // or every peer while no player stands under playersParent (seated players ride under the
        // seat). Other peers only mirror the animator parameters in the else branch.
        if (ClosestPlayer() == null || ClosestPlayer().StateAuthority == CommonVars.ourPlayer.Object.StateAuthority)
        {
            myState = toWhat;
            // Starts the local fade in Update. RPC_SetEntitySound, which runs when myState
            // changes, clears it and plays the new clip at once.
            fade = true;
            switch (toWhat)
            {
                case EntityState.Patrolling:
                    myAgent.speed = wanderSpeed;
                    if (inViewPlayer)
                    {
                        inViewPlayer.gameObject.GetComponent<Eye>().Be(EyeState.Normal);
                    }
                    // A fresh random wander point each time patrol starts, including a return from
                    // Cooldown or an attack without a target.
                    target = wanderPoints[Random.Range(0, wanderPoints.Length)].position;
                    if (myAgent.enabled)
                    {
                        myAgent.isStopped = false;
                    }
                    myAnimator.applyRootMotion = false;
                    myAnimator.SetBool("Walking", true);
                    myAnimator.SetBool("Pursuing", false);
                    myAnimator.SetBool("Attack", false);
                    myAnimator.SetBool("Taunt", false);
                    break;
                case EntityState.Pursuiting:
                    UIStuff.actionText.text = quickHelp.GetLocalizedString();
                    myAgent.speed = pursuitSpeed;
                    // Leaves the Eye alone when it is already in Pursuit and the shared eye
                    // animator is in its Scared state. In every other case with a player in view
                    // it calls Be(EyeState.Pursuit).
                    if (inViewPlayer && !(inViewPlayer.gameObject.GetComponent<Eye>().currentState == EyeState.Pursuit && UIStuff.eyeAnimator.GetCurrentAnimatorStateInfo(0).IsName("Scared")))
                    {
                        inViewPlayer.gameObject.GetComponent<Eye>().Be(EyeState.Pursuit);
                    }
                    if (inViewPlayer)
                    {
                        target = inViewPlayer.transform.position;
                    }
                    // Without a player in view, target keeps its previous value and the agent
                    // heads there.
                    myAgent.SetDestination(target);
                    myAgent.isStopped = false;
                    myAnimator.applyRootMotion = false;
                    myAnimator.SetBool("Walking", false);
                    myAnimator.SetBool("Pursuing", true);
                    myAnimator.SetBool("Attack", false);
                    myAnimator.SetBool("Taunt", false);
                    break;
                case EntityState.Attacking:
                    // Damage is dealt once, when the state is entered. It is skipped while the
                    // player's damageCooldown is set or in the scene named "Entity Test".
                    // FixedUpdateNetwork goes back to pursuit once the animator reaches "Attack
                    // Cooldown".
                    myAgent.isStopped = true;
                    if (inViewPlayer)
                    {
                        if (!inViewPlayer.gameObject.GetComponent<Player>().damageCooldown)
                        {
                            if(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "Entity Test")
                            {
                                inViewPlayer.gameObject.GetComponent<Player>().RPC_Hit(damage, transform.position);
                            }
                        }
                        myAnimator.applyRootMotion = false;
                        myAnimator.SetBool("Walking", false);
                        myAnimator.SetBool("Pursuing", true);
                        myAnimator.SetBool("Attack", true);
                        myAnimator.SetBool("Taunt", false);
                    }
                    else if (myState != EntityState.Patrolling)
                    {
                        SetEntityState(EntityState.Patrolling);
                    }
                    break;
                case EntityState.GettingHit:
                    myAgent.isStopped = true;
                    myAnimator.applyRootMotion = false;
                    myAnimator.SetBool("Walking", false);
                    myAnimator.SetBool("Pursuing", true);
                    myAnimator.SetBool("Attack", false);
                    myAnimator.SetBool("Taunt", false);
                    // FixedUpdateNetwork waits for the animator to reach "Running" before pursuing
                    // again.
                    myAnimator.SetTrigger("Getting Hit");
                    break;
                // In the code shown, Cooldown is entered only from the pursuit branch, which has
                // already required inViewPlayer. The agent walks to target, the player's last
                // known position.
                case EntityState.Cooldown:
                    UIStuff.actionText.text = "";
                    cooldownTimer = cooldownTime;
                    inViewPlayer.gameObject.GetComponent<Eye>().Be(EyeState.Cooldown);
                    myAgent.speed = wanderSpeed;
                    myAgent.SetDestination(target);
                    myAgent.isStopped = false;
                    myAnimator.applyRootMotion = false;
                    myAnimator.SetBool("Walking", true);
                    myAnimator.SetBool("Pursuing", false);
                    myAnimator.SetBool("Attack", false);
                    myAnimator.SetBool("Taunt", false);
                    break;
                case EntityState.Died:
                    if (inViewPlayer)
                    {
                        inViewPlayer.gameObject.GetComponent<Eye>().Be(EyeState.Normal);
                    }
                    myAgent.isStopped = true;
                    // Root motion is switched on for the death animation, while FixedUpdateNetwork
                    // moves the KCC by zero.
                    myAnimator.applyRootMotion = true;
                    myAnimator.SetBool("Walking", false);
                    myAnimator.SetBool("Pursuing", false);
                    myAnimator.SetBool("Attack", false);
                    myAnimator.SetBool("Taunt", false);
                    myAnimator.SetTrigger("Die");
                    break;
            }
        }
        else
        {
            switch (toWhat)
            {
                case EntityState.Patrolling:
                    myAnimator.applyRootMotion = false;
                    myAnimator.SetBool("Walking", true);
                    myAnimator.SetBool("Pursuing", false);
                    myAnimator.SetBool("Attack", false);
                    myAnimator.SetBool("Taunt", false);
                    break;
                case EntityState.Pursuiting:
                    myAnimator.applyRootMotion = false;
                    myAnimator.SetBool("Walking", false);
                    myAnimator.SetBool("Pursuing", true);
                    myAnimator.SetBool("Attack", false);
                    myAnimator.SetBool("Taunt", false);
                    break;
                case EntityState.Attacking:
                    myAnimator.applyRootMotion = false;
                    myAnimator.SetBool("Walking", false);
                    myAnimator.SetBool("Pursuing", true);
                    myAnimator.SetBool("Attack", true);
                    myAnimator.SetBool("Taunt", false);
                    break;
                case EntityState.GettingHit:
                    myAnimator.applyRootMotion = false;
                    myAnimator.SetBool("Walking", false);
                    myAnimator.SetBool("Pursuing", true);
                    myAnimator.SetBool("Attack", false);
                    myAnimator.SetBool("Taunt", false);
                    myAnimator.SetTrigger("Getting Hit");
                    break;
                case EntityState.Cooldown:
                    myAnimator.applyRootMotion = false;
                    myAnimator.SetBool("Walking", true);
                    myAnimator.SetBool("Pursuing", false);
                    myAnimator.SetBool("Attack", false);
                    myAnimator.SetBool("Taunt", false);
                    break;
                case EntityState.Died:
                    myAnimator.applyRootMotion = true;
                    myAnimator.SetBool("Walking", false);
                    myAnimator.SetBool("Pursuing", false);
                    myAnimator.SetBool("Attack", false);
                    myAnimator.SetBool("Taunt", false);
                    myAnimator.SetTrigger("Die");
                    break;
            }
        }
    }

    /// <summary>
    /// Runs on every peer each frame. A peer without state authority asks for it when its own
    /// player is the closest. It also resets its player's Eye and disables the agent, so only the
    /// authority plans paths.
    /// </summary>
    private void Update()
    {
        if (Object.StateAuthority != CommonVars.ourPlayer.myRef)
        {
            if(ClosestPlayer() == CommonVars.ourPlayer.Object && Object.StateAuthority != ClosestPlayer().StateAuthority && !stateAuthSwitchCooldown)
            {
                StartCoroutine(GiveMeStateAuth());
            }
            // This peer no longer drives the entity, so its player's eye goes back to Normal and
            // the entity forgets that player.
            if(inViewPlayer == CommonVars.ourPlayer.Object && CommonVars.ourPlayer.gameObject.GetComponent<Eye>().currentState != EyeState.Normal)
            {
                CommonVars.ourPlayer.gameObject.GetComponent<Eye>().Be(EyeState.Normal);
                inViewPlayer = null;
            }
            if (myAgent.enabled)
            {
                myAgent.isStopped = true;
                myAgent.enabled = false;
            }
        }

        // Sound switch: the current clip fades at 1 volume per second, then the clip for the
        // current state starts at full volume. A fade from 1 to 0 takes about one second. A new
        // state's RPC_SetEntitySound starts its clip at once and ends the fade, so the fade
        // replays the clip when a state is set again.
        if (fade && entityName != EntityType.Smiler)
        {
            // Volume drops by the frame time. At 60 frames per second that is about 1/60 per
            // frame.
            if (mySource.volume > 0)
            {
                mySource.volume -= Time.deltaTime;
            }
            else
            {
                // The clip is chosen from myState when the fade ends, so a state set during the
                // fade still gets its own clip.
                switch (myState)
                {
                    case EntityState.Patrolling:
                        mySource.clip = patrolClip;
                        mySource.loop = true;
                        break;
                    case EntityState.Pursuiting:
                        mySource.clip = pursuitClip;
                        mySource.loop = true;
                        break;
                    case EntityState.Attacking:
                        mySource.clip = attackClip;
                        mySource.loop = false;
                        break;
                    case EntityState.GettingHit:
                        mySource.clip = hitClips[Random.Range(0, hitClips.Length)];
                        mySource.loop = false;
                        break;
                    case EntityState.Cooldown:
                        mySource.clip = patrolClip;
                        mySource.loop = true;
                        break;
                    case EntityState.Died:
                        mySource.clip = dieClip;
                        mySource.loop = false;
                        break;
                }
                mySource.volume = 1;
                mySource.Play();
                fade = false;
            }
        }
    }

    /// <summary>
    /// RPC_Die targets the state authority, so this runs there. After 5 seconds the peer with input
    /// authority spawns chips 1 unit above the body, and the object is despawned.
    /// </summary>
    public IEnumerator DieAfter5Seconds()
    {
        yield return new WaitForSeconds(5);
        if (HasInputAuthority)
        {
            FindObjectOfType<ObjectSpawner>().SpawnEntityChips(new Vector3(transform.position.x, transform.position.y + 1, transform.position.z));
        }
        CommonVars.netRunner.Despawn(Object);
    }

    /// <summary>
    /// Change detection runs before the early return, so sound and hp RPCs still fire before Start
    /// has cached the agent and KCC.
    /// </summary>
    public override void FixedUpdateNetwork()
    {
        // React to networked property changes
        foreach (var change in changeDetectorFFS.DetectChanges(this, out var previousBuffer, out var currentBuffer))
        {
            switch (change)
            {
                case nameof(hp):
                    RPC_hpChanged();
                    break;
                case nameof(myState):
                    RPC_SetEntitySound(myState);
                    break;
            }
        }

        // Start has not run yet, so there is nothing to move.
        if (!myAgent || !myKCC)
        {
            return;
        }

        // Keeps the agent's internal position on the KCC's position each tick, so paths are
        // planned from where the body actually is.
        if (myAgent.enabled)
        {
            myAgent.updatePosition = false;
            myAgent.updateRotation = false;
            myAgent.nextPosition = transform.position;
        }

        if (entityName != EntityType.Smiler)
        {
            // hp of exactly -1 is the sentinel set by a killing hit in RPC_Hit; it starts the death
            // sequence once, and hp 0 then keeps the body still until it is despawned.
            if (hp == -1)
            {
                RPC_Die();
                hp = 0;
                return;
            }
            else if (hp <= 0)
            {
                // Dead: the body holds still until DieAfter5Seconds despawns it.
                myKCC.Move(Vector3.zero);
                return;
            }
            // Update disables the agent on peers without authority. The agent comes back here,
            // warped to the body, once this peer drives the entity again.
            if (!myAgent.enabled)
            {
                myAgent.enabled = true;
                myAgent.updatePosition = false;
                myAgent.updateRotation = false;
                if (myAgent.isOnNavMesh)
                {
                    myAgent.Warp(transform.position); // keep aligned
                }
            }

            // Off the NavMesh no path can be computed, so the entity stands still.
            if (!myAgent.isOnNavMesh)
            {
                myKCC.Move(Vector3.zero);
                return;
            }

            myAgent.nextPosition = transform.position;

            switch (myState)
            {
                case EntityState.Patrolling:
                {
                    // Restores the walk parameters when the animator has left its Walking state,
                    // for example after another peer set different ones.
                    if (!myAnimator.GetCurrentAnimatorStateInfo(0).IsName("Walking"))
                    {
                        myAnimator.SetBool("Walking", true);
                        myAnimator.SetBool("Pursuing", false);
                        myAnimator.SetBool("Attack", false);
                        myAnimator.SetBool("Taunt", false);
                    }

                    // Within 2.05 m of the wander point, picks a different point. A
                    // remainingDistance of 0 is skipped, as before a path is computed. The loop
                    // needs at least two wander points at different positions to end.
                    if (!myAgent.pathPending
                        && myAgent.remainingDistance != Mathf.Infinity
                        && myAgent.remainingDistance < 2.05f
                        && myAgent.remainingDistance != 0)
                    {
                        do
                        {
                            nextWanderPoint = wanderPoints[Random.Range(0, wanderPoints.Length)].position;
                        } while (target == nextWanderPoint);
                        target = nextWanderPoint;
                    }

                    if (CanSeeOrHearAPlayer(false))
                    {
                        SetEntityState(EntityState.Pursuiting);
                    }
                    else
                    {
                        // Movement: the agent's desired velocity, flattened and rescaled to
                        // wanderSpeed, drives the KCC. For example, (3,1,4) flattens to (3,0,4),
                        // which normalises to (0.6,0,0.8); with wanderSpeed 2 that gives
                        // (1.2,0,1.6).
                        myAgent.isStopped = false;
                        myAgent.speed = wanderSpeed;
                        myAgent.SetDestination(target);
                        Vector3 velW = myAgent.desiredVelocity;
                        velW.y = 0f;
                        // With no usable desired velocity, it heads toward the next path corner,
                        // and if that is on top of the body, straight toward target.
                        if (velW.sqrMagnitude < 0.001f)
                        {
                            Vector3 toNext = myAgent.steeringTarget - transform.position;
                            toNext.y = 0f;
                            if (toNext.sqrMagnitude < 0.001f)
                            {
                                toNext = target - transform.position;
                                toNext.y = 0f;
                            }
                            if (toNext.sqrMagnitude > 0.001f)
                            {
                                velW = toNext.normalized * wanderSpeed;
                            }
                        }
                        else
                        {
                            velW = velW.normalized * wanderSpeed;
                        }
                        myKCC.Move(velW);
                        // Face movement direction smoothly
                        if (velW.sqrMagnitude > 0.001f)
                        {
                            Quaternion lookW = Quaternion.LookRotation(velW.normalized, Vector3.up);
                            // Turns at most angularSpeed degrees per second. For example, 120 at a
                            // 1/60 s tick gives 2 degrees per tick.
                            Quaternion newRotW = Quaternion.RotateTowards(transform.rotation, lookW, myAgent.angularSpeed * Runner.DeltaTime);
                            myKCC.SetLookRotation(newRotW);
                        }
                        myAgent.nextPosition = transform.position;
                    }
                    break;
                }
                case EntityState.Pursuiting:
                {
                    if (!myAnimator.GetCurrentAnimatorStateInfo(0).IsName("Running"))
                    {
                        myAnimator.SetBool("Walking", false);
                        myAnimator.SetBool("Pursuing", true);
                        myAnimator.SetBool("Attack", false);
                        myAnimator.SetBool("Taunt", false);
                    }

                    // Follows the player's current position. A pursuit without a player falls back
                    // to patrol.
                    if (inViewPlayer)
                    {
                        target = inViewPlayer.transform.position;
                    }
                    else
                    {
                        SetEntityState(EntityState.Patrolling);
                        break;
                    }

                    myAgent.isStopped = false;
                    myAgent.SetDestination(target);

                    // Path length when the agent has one, otherwise straight-line distance.
                    float remainingPath = Vector3.Distance(transform.position, target);
                    if (!myAgent.pathPending
                        && myAgent.remainingDistance != Mathf.Infinity
                        && myAgent.remainingDistance > 0)
                    {
                        remainingPath = myAgent.remainingDistance;
                    }
                    // Speed rises by 0.25 per metre of distance so the entity closes large gaps
                    // faster. For example, pursuitSpeed 4 at 12 m gives 7.
                    float effectiveSpeed = pursuitSpeed + (remainingPath * 0.25f);
                    myAgent.speed = effectiveSpeed;

                    Vector3 vel = myAgent.desiredVelocity;
                    vel.y = 0f;
                    if (vel.sqrMagnitude < 0.001f)
                    {
                        Vector3 toNext = myAgent.steeringTarget - transform.position;
                        toNext.y = 0f;
                        if (toNext.sqrMagnitude < 0.001f)
                        {
                            toNext = target - transform.position;
                            toNext.y = 0f;
                        }
                        if (toNext.sqrMagnitude > 0.001f)
                        {
                            vel = toNext.normalized * effectiveSpeed;
                        }
                    }
                    else
                    {
                        vel = vel.normalized * effectiveSpeed;
                    }

                    myKCC.Move(vel);
                    // Face movement direction smoothly
                    if (vel.sqrMagnitude > 0.001f)
                    {
                        Quaternion lookP = Quaternion.LookRotation(vel.normalized, Vector3.up);
                        Quaternion newRotP = Quaternion.RotateTowards(transform.rotation, lookP, myAgent.angularSpeed * Runner.DeltaTime);
                        myKCC.SetLookRotation(newRotP);
                    }
                    myAgent.nextPosition = transform.position;

                    // Without contact, -1 arms the grace timer with toCooldownTime. It counts down
                    // each tick, and at zero the state becomes Cooldown with the timer idle again.
                    // Any contact disarms it.
                    if (!CanSeeOrHearAPlayer(true))
                    {
                        if (toCooldownTimer == -1)
                        {
                            toCooldownTimer = toCooldownTime;
                        }
                        if (toCooldownTimer > 0)
                        {
                            toCooldownTimer -= Runner.DeltaTime;
                        }
                        else
                        {
                            SetEntityState(EntityState.Cooldown);
                            toCooldownTimer = -1;
                        }
                    }
                    else
                    {
                        toCooldownTimer = -1;
                    }

                    // Within 2.05 m of the player the attack starts. This test runs after the
                    // cooldown check in the same tick.
                    if (Vector3.Distance(transform.position, target) < 2.05f)
                    {
                        SetEntityState(EntityState.Attacking);
                    }

                    break;
                }
                case EntityState.Attacking:
                {
                    // Holds still until the animator reaches "Attack Cooldown". If the player is
                    // still within 2.05 m, the next pursuit tick enters Attacking again, which
                    // repeats the hit.
                    myAgent.isStopped = true;
                    myKCC.Move(Vector3.zero);
                    if (myAnimator.GetCurrentAnimatorStateInfo(0).IsName("Attack Cooldown"))
                    {                        
                        SetEntityState(EntityState.Pursuiting);
                    }
                    break;
                }
                case EntityState.GettingHit:
                {
                    // Holds still until the hit animation hands back to "Running".
                    myAgent.isStopped = true;
                    myKCC.Move(Vector3.zero);
                    if (myAnimator.GetCurrentAnimatorStateInfo(0).IsName("Running"))
                    {
                        SetEntityState(EntityState.Pursuiting);
                    }
                    break;
                }
                case EntityState.Cooldown:
                {
                    // Keeps the walk animation on while the remaining path is longer than 2.05 m.
                    if (!myAgent.pathPending && myAgent.remainingDistance != Mathf.Infinity && myAgent.remainingDistance > 2.05f)
                    {
                        if (!myAnimator.GetCurrentAnimatorStateInfo(0).IsName("Walking"))
                        {
                            myAnimator.SetBool("Walking", true);
                        }
                    }
                    myAgent.isStopped = false;
                    myAgent.speed = wanderSpeed;
                    myAgent.SetDestination(target);
                    Vector3 velC = myAgent.desiredVelocity;
                    velC.y = 0f;
                    if (velC.sqrMagnitude < 0.001f)
                    {
                        Vector3 toNext = myAgent.steeringTarget - transform.position;
                        toNext.y = 0f;
                        if (toNext.sqrMagnitude < 0.001f)
                        {
                            toNext = target - transform.position;
                            toNext.y = 0f;
                        }
                        if (toNext.sqrMagnitude > 0.001f)
                        {
                            velC = toNext.normalized * wanderSpeed;
                        }
                    }
                    else
                    {
                        velC = velC.normalized * wanderSpeed;
                    }
                    myKCC.Move(velC);
                    // Face movement direction smoothly
                    if (velC.sqrMagnitude > 0.001f)
                    {
                        Quaternion lookC = Quaternion.LookRotation(velC.normalized, Vector3.up);
                        Quaternion newRotC = Quaternion.RotateTowards(transform.rotation, lookC, myAgent.angularSpeed * Runner.DeltaTime);
                        myKCC.SetLookRotation(newRotC);
                    }
                    myAgent.nextPosition = transform.position;
                    // Contact during Cooldown resumes the pursuit at once, using the pursuit
                    // ranges.
                    if (CanSeeOrHearAPlayer(true))
                    {
                        SetEntityState(EntityState.Pursuiting);
                    }
                    else
                    {
                        // Counts down to -0.5 and then returns to patrol, which picks a new wander
                        // point.
                        if (cooldownTimer > -0.5f)
                        {
                            cooldownTimer -= Runner.DeltaTime;
                        }
                        else if (myState != EntityState.Patrolling)
                        {
                            SetEntityState(EntityState.Patrolling);
                        }

                        // Near the last known position the walk animation stops, while the timer
                        // keeps running.
                        if (!myAgent.pathPending && myAgent.remainingDistance != Mathf.Infinity && myAgent.remainingDistance < 2.05f && myAnimator.GetCurrentAnimatorStateInfo(0).IsName("Walking"))
                        {
                            myAnimator.SetBool("Walking", false);
                        }
                    }
                    break;
                }

                case EntityState.Died:
                {
                    myAgent.isStopped = true;
                    myKCC.Move(Vector3.zero);
                    break;
                }
            }
        }
        else
        {
            // Smiler logic
            if (smilerAttack)
            {
                // No target is known on this peer, so the Smiler stands still.
                if (!smilerTarget)
                {
                    myKCC.Move(Vector3.zero);
                }
                else if (!smilerTarget.HasInputAuthority)
                {
                    if (myAgent.enabled)
                    {
                        myAgent.isStopped = true;
                        myAgent.enabled = false;
                    }
                    myKCC.Move(Vector3.zero);
                }
                else
                {
                    if (!myAgent.enabled)
                    {
                        myAgent.enabled = true;
                        myAgent.updatePosition = false;
                        myAgent.updateRotation = false;
                        if (myAgent.isOnNavMesh)
                        {
                            myAgent.Warp(transform.position);
                        }
                    }

                    if (!myAgent.isOnNavMesh)
                    {
                        myKCC.Move(Vector3.zero);
                    }
                    else if (!Object.HasStateAuthority)
                    {
                        Object.RequestStateAuthority();
                        Object.AssignInputAuthority(smilerTarget.GetComponent<Player>().myRef);
                        myKCC.Move(Vector3.zero);
                    }
                    else
                    {
                        myAgent.nextPosition = transform.position;
                        target = smilerTarget.transform.position;
                        myAgent.isStopped = false;
                        myAgent.SetDestination(target);

                        float smilerRemaining = Vector3.Distance(transform.position, target);
                        if (!myAgent.pathPending
                            && myAgent.remainingDistance != Mathf.Infinity
                            && myAgent.remainingDistance > 0)
                        {
                            smilerRemaining = myAgent.remainingDistance;
                        }
                        float smilerSpeed = pursuitSpeed + (smilerRemaining * 0.25f);
                        myAgent.speed = smilerSpeed;

                        Vector3 velS = myAgent.desiredVelocity;
                        velS.y = 0f;
                        if (velS.sqrMagnitude < 0.001f)
                        {
                            Vector3 toNext = myAgent.steeringTarget - transform.position;
                            toNext.y = 0f;
                            if (toNext.sqrMagnitude < 0.001f)
                            {
                                toNext = target - transform.position;
                                toNext.y = 0f;
                            }
                            if (toNext.sqrMagnitude > 0.001f)
                            {
                                velS = toNext.normalized * smilerSpeed;
                            }
                        }
                        else
                        {
                            velS = velS.normalized * smilerSpeed;
                        }

                        myKCC.Move(velS);
                        // Face movement direction smoothly
                        if (velS.sqrMagnitude > 0.001f)
                        {
                            Quaternion lookS = Quaternion.LookRotation(velS.normalized, Vector3.up);
                            Quaternion newRotS = Quaternion.RotateTowards(transform.rotation, lookS, myAgent.angularSpeed * Runner.DeltaTime);
                            myKCC.SetLookRotation(newRotS);
                        }
                        myAgent.nextPosition = transform.position;

                        // Starts the strike coroutine when within 2.05 m and not already waiting
                        // between strikes.
                        if (!myAgent.pathPending
                            && myAgent.remainingDistance != Mathf.Infinity
                            && myAgent.remainingDistance < 2.05f
                            && !smilerAttackCooldown)
                        {
                            StartCoroutine(SmilerAttackIfClose());
                        }
                    }
                }
            }
            else
            {
                myKCC.Move(Vector3.zero);
            }
        }
    }

    /// <summary>
    /// An alert starts a pursuit as contact with the player does: the player in view and the grace
    /// timer idle, so losing the player cools it down only after toCooldownTime.
    /// </summary>
    public void Alert(NetworkObject player)
    {
        inViewPlayer = player;
        toCooldownTimer = -1;
        SetEntityState(EntityState.Pursuiting);
    }

    /// <summary>
    /// Asks for state authority, then waits three times on CommonVars.oneSec. If authority arrived,
    /// it restarts patrol so this peer sets its own agent speed and wander target. The flag blocks
    /// further requests in the meantime.
    /// </summary>
    private IEnumerator GiveMeStateAuth()
    {
        stateAuthSwitchCooldown = true;
        if (!Object.HasStateAuthority)
        {
            Object.RequestStateAuthority();
        }
        yield return CommonVars.oneSec;
        yield return CommonVars.oneSec;
        yield return CommonVars.oneSec;
        if (Object.HasStateAuthority)
        {
            SetEntityState(EntityState.Patrolling);
        }
        stateAuthSwitchCooldown = false;
    }

    private void OnDrawGizmosSelected()
    {
        if (entityName != EntityType.Smiler)
        {
            Gizmos.color = Color.magenta;
            // Gizmos are drawn from head height, the same origin the linecast in
            // CanSeeOrHearAPlayer uses.
            Gizmos.matrix = Matrix4x4.TRS(transform.position + transform.up, transform.rotation, transform.localScale);
            Gizmos.DrawFrustum(Vector3.zero, eyesightRadius, eyesightDistance, 0, 1);
            Gizmos.color = Color.black;
            Gizmos.DrawWireSphere(Vector3.zero, hearingRange);
        }
    }

    /// <summary>
    /// Returns the nearest child of playersParent whose Player.gameStarted is set. If children
    /// exist but none have started, it returns the first child, and it returns null when there are
    /// no children.
    /// </summary>
    private NetworkObject ClosestPlayer()
    {
        closestDistance = Mathf.Infinity;
        NetworkObject returned = CommonVars.playersParent.childCount > 0 ? CommonVars.playersParent.GetChild(0).gameObject.GetComponent<NetworkObject>() : null;
        for (int i = 0; i < CommonVars.playersParent.childCount; i++)
        {
            if (Vector3.Distance(transform.position, CommonVars.playersParent.GetChild(i).position) < closestDistance && CommonVars.playersParent.GetChild(i).GetComponent<Player>().gameStarted)
            {
                closestDistance = Vector3.Distance(transform.position, CommonVars.playersParent.GetChild(i).position);
                returned = CommonVars.playersParent.GetChild(i).gameObject.GetComponent<NetworkObject>();
            }
        }
        return returned;
    }

    /// <summary>
    /// Checks players in child order, and the first match becomes inViewPlayer. A player behind a
    /// blocking collider on the linecast is neither heard nor seen. Hearing ignores facing, while
    /// sight needs both distance and angle. On a false result inViewPlayer is left unchanged.
    /// </summary>
    private bool CanSeeOrHearAPlayer(bool inPursuit)
    {
        for (int i = 0; i < CommonVars.playersParent.childCount; i++)
        {
            if (!Physics.Linecast(transform.position + transform.up, CommonVars.playersParent.GetChild(i).position, ignoreLinecast))
            {
                if (Vector3.Distance(transform.position, CommonVars.playersParent.GetChild(i).position) < (inPursuit ? pursuitHearingRange : hearingRange))
                {
                    // Only the hearing path resets the previous player's Eye when the entity
                    // switches to a different player.
                    if(inViewPlayer && inViewPlayer != CommonVars.playersParent.GetChild(i).GetComponent<NetworkObject>())
                    {
                        inViewPlayer.gameObject.GetComponent<Eye>().Be(EyeState.Normal);
                    }
                    inViewPlayer = CommonVars.playersParent.GetChild(i).GetComponent<NetworkObject>();
                    return true;
                }
                if (Vector3.Distance(transform.position, CommonVars.playersParent.GetChild(i).position) < (inPursuit ? pursuitEyesightDistance : eyesightDistance))
                {
                    if (Vector3.Angle(CommonVars.playersParent.GetChild(i).position - transform.position, transform.forward) < (inPursuit ? pursuitEyesightRadius : eyesightRadius))
                    {
                        inViewPlayer = CommonVars.playersParent.GetChild(i).GetComponent<NetworkObject>();
                        return true;
                    }
                }
            }
        }
        return false;
    }

    // RPCs
    [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
    public void RPC_SetSmilerAttackState(NetworkObject newTarget, bool t)
    {
        smilerAttack = t;
        smilerTarget = newTarget;

        if (t == false)
        {
            GetComponent<CapsuleCollider>().enabled = true;
        }
        else
        {
            GetComponent<CapsuleCollider>().enabled = false;
        }
    }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    private void RPC_Die()
    {
        if (HasStateAuthority)
        {
            SetEntityState(EntityState.Died);
        }

        StartCoroutine(DieAfter5Seconds());
    }

    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    private void RPC_SetEntitySound(EntityState toWhat)
    {
        mySource = transform.GetChild(0).GetComponent<AudioSource>();
        fade = false;
        switch (toWhat)
        {
            case EntityState.Patrolling:
                mySource.clip = patrolClip;
                mySource.loop = true;
                break;
            case EntityState.Pursuiting:
                mySource.clip = pursuitClip;
                mySource.loop = true;
                break;
            case EntityState.Attacking:
                mySource.clip = attackClip;
                mySource.loop = false;
                break;
            case EntityState.GettingHit:
                mySource.clip = hitClips[Random.Range(0, hitClips.Length)];
                mySource.loop = false;
                break;
            case EntityState.Cooldown:
                mySource.clip = patrolClip;
                mySource.loop = true;
                break;
            case EntityState.Died:
                mySource.clip = dieClip;
                mySource.loop = false;
                break;
        }
        mySource.volume = 1;
        mySource.Play();
    }

    [Rpc(RpcSources.StateAuthority, RpcTargets.InputAuthority)]
    public void RPC_Hit(int passedDamage, NetworkObject passedShooter)
    {
        if(entityName == EntityType.Smiler)
        {
            if(passedDamage == 0)
            {
                smilerAttack = false;
                smilerTarget = null;
                GetComponent<CapsuleCollider>().enabled = true;
                displayName.TableEntryReference = "TheSilentOnes";
            }
            return;
        }

        // A zero-damage hit plays a hit sound at once, even though it kills.
        if (passedDamage == 0)
        {
            RPC_SetEntitySound(EntityState.GettingHit);
        }

        if (hp > 0)
        {
            // A passedDamage of 0 means an instant kill, and damage that takes hp to 0 or below
            // kills too: hp is set to the -1 sentinel instead of being reduced. For example, hp 30
            // hit for 10 becomes 20, while hp 30 hit for 0 or for 30 becomes -1.
            hp = passedDamage == 0 || passedDamage >= hp ? -1 : hp - passedDamage;
            // A killing hit always leaves hp at -1, so this branch takes every killing hit, and
            // the else branch takes every surviving one.
            if (hp <= 0f)
            {
                SetEntityState(EntityState.Died);
            }
            else if (hp != -1f)
            {
                SetEntityState(EntityState.GettingHit);
                // Only a damaging hit that the entity survives makes the shooter's flashlight
                // flicker.
                if (passedDamage != 0)
                {
                    passedShooter.gameObject.GetComponent<Player>().myFlashlight.Flicker();
                }
            }
        }
    }

    [Rpc(RpcSources.StateAuthority, RpcTargets.InputAuthority)]
    public void RPC_hpChanged()
    {
        if(hp == -1 && !firstTimeHPChange)
        {
            Destroy(Instantiate(deathEffect, transform.position, Quaternion.identity).gameObject, 5);
        }

        firstTimeHPChange = false;
    }
}
