/*
 * Samples arrive from three hooks: Fusion's FixedUpdateNetwork and Render, and Unity's
 * FixedUpdate. Only FixedUpdate advances _fixedFrame, the counter that ends monitoring. Each
 * sample builds a PhysicsState. LogState prints it when forced, or when SuspiciousStateDiffers
 * finds a change from the last printed state, and labels the first differing field. Spawned resets
 * the counter and records the spawn position. From frozenCheckFrame on, a separate check logs one
 * error if a dynamic, gravity-using body has not left that position.
 */
using Fusion;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Diagnostic logger for spawned car physics.
///
/// It samples the rigidbody, colliders, network authority and NetworkTransform state of the car
/// while it is running in Fusion.
///
/// The logger reports a snapshot on selected fixed frames and otherwise only suspicious state
/// changes during the first monitored fixed frames, which keeps the logs small.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(NetworkObject))]
public sealed class SpawnedCarPhysicsLogger : NetworkBehaviour
{
    /// <summary>
    /// Once FixedUpdate has counted past this many frames, every hook stops logging. The counter
    /// itself keeps rising until the next Spawned.
    /// </summary>
    [SerializeField, Min(10)] int monitorFixedFrames = 120;
    /// <summary>
    /// The frozen check begins on this frame and repeats each frame until it reports or monitoring
    /// ends.
    /// </summary>
    [SerializeField, Min(1)] int frozenCheckFrame = 20;
    /// <summary>
    /// Above this distance between the transform and rigidbody positions, PositionMismatch is true.
    /// Only a flip of that flag counts as a change, not the distance itself.
    /// </summary>
    [SerializeField] float positionMismatchThreshold = 0.05f;
    /// <summary>
    /// The body counts as not having moved while it stays within this distance of its spawn
    /// position.
    /// </summary>
    [SerializeField] float frozenMovementThreshold = 0.005f;

    Rigidbody _rigidbody;
    NetworkTransform _networkTransform;
    Collider[] _colliders;
    /// <summary>
    /// Holds the last printed state, not the last sampled one. _hasPreviousState stays false until
    /// the first print.
    /// </summary>
    PhysicsState _previousState;
    bool _hasPreviousState;
    Vector3 _spawnRigidbodyPosition;
    int _fixedFrame;
    bool _reportedFrozen;

    void Awake()
    {
        _rigidbody = GetComponent<Rigidbody>();
        _networkTransform = GetComponent<NetworkTransform>();
        // Inactive children are included because CaptureState checks each collider's enabled and
        // active state on every sample.
        _colliders = GetComponentsInChildren<Collider>(true);
    }

    public override void Spawned()
    {
        _fixedFrame = 0;
        _reportedFrozen = false;
        _spawnRigidbodyPosition = _rigidbody.position;
        // Spawned always prints, so the first comparison has a baseline.
        LogState("Spawned", force: true);
    }

    public override void FixedUpdateNetwork()
    {
        // Not forced, so this hook prints only suspicious changes.
        if (_fixedFrame <= monitorFixedFrames)
            LogState("FixedUpdateNetwork", force: false);
    }

    void FixedUpdate()
    {
        // Before spawn or after despawn, the counter does not advance.
        if (Object == null || !Object.IsValid)
            return;

        _fixedFrame++;
        if (_fixedFrame > monitorFixedFrames)
            return;

        // With the default 120, snapshots are forced on 8 frames: 1, 2, 3, 5, 10, 20, 60 and 120.
        // A value equal to one of the listed frames, or below 60, gives fewer.
        bool force =
            _fixedFrame == 1 ||
            _fixedFrame == 2 ||
            _fixedFrame == 3 ||
            _fixedFrame == 5 ||
            _fixedFrame == 10 ||
            _fixedFrame == 20 ||
            _fixedFrame == 60 ||
            _fixedFrame == monitorFixedFrames;

        LogState($"FixedUpdate #{_fixedFrame}", force);
        CheckForFrozenDynamicBody();
    }

    public override void Render()
    {
        // Render prints only changes and stops with the FixedUpdate counter.
        if (_fixedFrame <= monitorFixedFrames)
            LogState("Render", force: false);
    }

    void CheckForFrozenDynamicBody()
    {
        // The check reports at most once per spawn.
        if (_reportedFrozen || _fixedFrame < frozenCheckFrame)
            return;

        float movedDistance = Vector3.Distance(_spawnRigidbodyPosition, _rigidbody.position);
        // A body that is dynamic, collides, uses gravity, is within frozenMovementThreshold of its
        // spawn position and has a speed below 0.01 (squared below 0.0001) counts as frozen.
        bool appearsFrozen =
            !_rigidbody.isKinematic &&
            _rigidbody.detectCollisions &&
            _rigidbody.useGravity &&
            movedDistance < frozenMovementThreshold &&
            _rigidbody.linearVelocity.sqrMagnitude < 0.0001f;

        if (!appearsFrozen)
            return;

        _reportedFrozen = true;
        Debug.LogError(
            $"{Prefix()} FROZEN DYNAMIC BODY " +
            $"after {_fixedFrame} fixed frames | " +
            $"movement={movedDistance:F6} | " +
            $"velocity={Format(_rigidbody.linearVelocity)} | " +
            $"sleeping={_rigidbody.IsSleeping()} | " +
            $"kinematic={_rigidbody.isKinematic} | " +
            $"detectCollisions={_rigidbody.detectCollisions}",
            this);
    }

    void LogState(string phase, bool force)
    {
        if (_rigidbody == null)
            return;

        PhysicsState state = CaptureState();

        // Movement and velocity alone never cause a print here. Only the fields in
        // SuspiciousStateDiffers do.
        if (!force && _hasPreviousState && !state.SuspiciousStateDiffers(_previousState))
            return;

        string reason = force ? "snapshot" : DescribeDifference(_previousState, state);
        Debug.Log(
            $"{Prefix()} {phase} [{reason}] | " +
            $"authority: state={state.HasStateAuthority}, " +
            $"input={state.HasInputAuthority}, " +
            $"proxy={state.IsProxy}, " +
            $"inSimulation={state.IsInSimulation} | " +
            $"rb: kinematic={state.IsKinematic}, " +
            $"detect={state.DetectCollisions}, " +
            $"gravity={state.UseGravity}, " +
            $"sleeping={state.IsSleeping}, " +
            $"constraints={state.Constraints}, " +
            $"velocity={Format(state.Velocity)} | " +
            $"positions: transform={Format(state.TransformPosition)}, " +
            $"rigidbody={Format(state.RigidbodyPosition)}, " +
            $"delta={state.TransformRigidbodyDelta:F4} | " +
            $"colliders: enabled={state.EnabledColliderCount}/" +
            $"{state.TotalColliderCount}, " +
            $"boundsCenter={Format(state.ColliderBoundsCenter)} | " +
            $"scene={state.SceneName}, " +
            $"defaultPhysicsScene={state.IsDefaultPhysicsScene} | " +
            $"proxyKinematicSetting={state.ProxyKinematicSetting}",
            this);

        _previousState = state;
        _hasPreviousState = true;
    }

    PhysicsState CaptureState()
    {
        int enabledColliders = 0;
        bool hasBounds = false;
        Bounds colliderBounds = default;

        // Only colliders that exist, are enabled and are active in the hierarchy are counted. One
        // Bounds grows from the first to cover the rest. With none, the center is NaN on every
        // axis.
        foreach (Collider c in _colliders)
        {
            if (c == null || !c.enabled || !c.gameObject.activeInHierarchy)
                continue;

            enabledColliders++;
            if (!hasBounds)
            {
                colliderBounds = c.bounds;
                hasBounds = true;
            }
            else
            {
                colliderBounds.Encapsulate(c.bounds);
            }
        }

        UnityEngine.SceneManagement.Scene scene = gameObject.scene;
        PhysicsScene physicsScene = scene.GetPhysicsScene();
        // Authority flags read false while the network object is missing or invalid.
        bool networkValid = Object != null && Object.IsValid;

        // The text "NO_NETWORK_TRANSFORM" stands in for the setting when the object has no
        // NetworkTransform.
        string proxySetting = _networkTransform == null
            ? "NO_NETWORK_TRANSFORM"
            : _networkTransform.PhysicsSettings.SetForecastDisabledProxyRigidbodiesToKinematic.ToString();

        return new PhysicsState
        {
            HasStateAuthority = networkValid && HasStateAuthority,
            HasInputAuthority = networkValid && HasInputAuthority,
            IsProxy = networkValid && IsProxy,
            IsInSimulation = networkValid && Object.IsInSimulation,
            IsKinematic = _rigidbody.isKinematic,
            DetectCollisions = _rigidbody.detectCollisions,
            UseGravity = _rigidbody.useGravity,
            IsSleeping = _rigidbody.IsSleeping(),
            Constraints = _rigidbody.constraints,
            TransformPosition = transform.position,
            RigidbodyPosition = _rigidbody.position,
            Velocity = _rigidbody.linearVelocity,
            TransformRigidbodyDelta = Vector3.Distance(
                transform.position,
                _rigidbody.position),
            TotalColliderCount = _colliders.Length,
            EnabledColliderCount = enabledColliders,
            ColliderBoundsCenter = hasBounds
                ? colliderBounds.center
                : new Vector3(
                    float.NaN,
                    float.NaN,
                    float.NaN),
            PositionMismatch = Vector3.Distance(
                transform.position,
                _rigidbody.position) > positionMismatchThreshold,
            SceneName = scene.name,
            SceneHandle = scene.handle,
            IsDefaultPhysicsScene = physicsScene.Equals(Physics.defaultPhysicsScene),
            ProxyKinematicSetting = proxySetting,
        };
    }

    string Prefix()
    {
        // The tag shows the object name and network id, or "unspawned", plus the Unity frame and
        // the Fusion tick, or "none" without a runner.
        string tick = Runner != null ? Runner.Tick.ToString() : "none";
        string objectId = Object != null && Object.IsValid
            ? Object.Id.ToString()
            : "unspawned";

        return
            $"[CarPhysics:{name}:{objectId}] " +
            $"frame={Time.frameCount} tick={tick}";
    }

    /// <summary>
    /// Returns only the first difference in this order. Changes to UseGravity,
    /// IsDefaultPhysicsScene or ProxyKinematicSetting have no branch and fall to the generic text.
    /// The scene is compared by handle but printed by name.
    /// </summary>
    static string DescribeDifference(PhysicsState previous, PhysicsState current)
    {
        if (previous.IsKinematic != current.IsKinematic)
            return $"KINEMATIC {previous.IsKinematic}->{current.IsKinematic}";
        if (previous.DetectCollisions != current.DetectCollisions)
            return $"DETECT {previous.DetectCollisions}->{current.DetectCollisions}";
        if (previous.HasStateAuthority != current.HasStateAuthority)
            return $"STATE_AUTHORITY {previous.HasStateAuthority}->{current.HasStateAuthority}";
        if (previous.HasInputAuthority != current.HasInputAuthority)
            return $"INPUT_AUTHORITY {previous.HasInputAuthority}->{current.HasInputAuthority}";
        if (previous.IsProxy != current.IsProxy)
            return $"PROXY {previous.IsProxy}->{current.IsProxy}";
        if (previous.IsInSimulation != current.IsInSimulation)
            return $"IN_SIMULATION {previous.IsInSimulation}->{current.IsInSimulation}";
        if (previous.EnabledColliderCount != current.EnabledColliderCount)
            return $"ENABLED_COLLIDERS {previous.EnabledColliderCount}->{current.EnabledColliderCount}";
        if (previous.PositionMismatch != current.PositionMismatch)
            return $"TRANSFORM_RB_MISMATCH {previous.PositionMismatch}->{current.PositionMismatch}";
        if (previous.SceneHandle != current.SceneHandle)
            return $"SCENE {previous.SceneName}->{current.SceneName}";
        if (previous.IsSleeping != current.IsSleeping)
            return $"SLEEPING {previous.IsSleeping}->{current.IsSleeping}";
        if (previous.Constraints != current.Constraints)
            return $"CONSTRAINTS {previous.Constraints}->{current.Constraints}";
        return "suspicious state changed";
    }

    /// <summary>
    /// Each axis is printed with three decimals.
    /// </summary>
    static string Format(Vector3 value) =>
        $"({value.x:F3},{value.y:F3},{value.z:F3})";

    /// <summary>
    /// SuspiciousStateDiffers ignores positions, velocity, delta, bounds center, total collider
    /// count and scene name, so those can change without triggering a print.
    /// </summary>
    struct PhysicsState
    {
        public bool HasStateAuthority;
        public bool HasInputAuthority;
        public bool IsProxy;
        public bool IsInSimulation;
        public bool IsKinematic;
        public bool DetectCollisions;
        public bool UseGravity;
        public bool IsSleeping;
        public RigidbodyConstraints Constraints;
        public Vector3 TransformPosition;
        public Vector3 RigidbodyPosition;
        public Vector3 Velocity;
        public float TransformRigidbodyDelta;
        public bool PositionMismatch;
        public int TotalColliderCount;
        public int EnabledColliderCount;
        public Vector3 ColliderBoundsCenter;
        public string SceneName;
        public int SceneHandle;
        public bool IsDefaultPhysicsScene;
        public string ProxyKinematicSetting;

        public bool SuspiciousStateDiffers(PhysicsState other) =>
            HasStateAuthority != other.HasStateAuthority ||
            HasInputAuthority != other.HasInputAuthority ||
            IsProxy != other.IsProxy ||
            IsInSimulation != other.IsInSimulation ||
            IsKinematic != other.IsKinematic ||
            DetectCollisions != other.DetectCollisions ||
            UseGravity != other.UseGravity ||
            IsSleeping != other.IsSleeping ||
            Constraints != other.Constraints ||
            EnabledColliderCount != other.EnabledColliderCount ||
            PositionMismatch != other.PositionMismatch ||
            SceneHandle != other.SceneHandle ||
            IsDefaultPhysicsScene != other.IsDefaultPhysicsScene ||
            ProxyKinematicSetting != other.ProxyKinematicSetting;
    }
}
