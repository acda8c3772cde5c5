// Stand-in for Photon Fusion's NetworkRunner: one local peer that loads the game's scene, spawns, despawns, and ticks with the local player's input (not available from a registry).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Fusion
{
    public class NetworkRunner : MonoBehaviour
    {
        public delegate void OnBeforeSpawned(NetworkRunner runner, NetworkObject obj);

        internal static readonly List<NetworkRunner> runners = new List<NetworkRunner>();
        static uint lastId;
        internal static PlayerRef LocalPeer => PlayerRef.FromIndex(1);

        [NonSerialized] internal StartGameArgs startArgs;
        [NonSerialized] readonly List<NetworkObject> attached = new List<NetworkObject>();
        [NonSerialized] readonly Dictionary<PlayerRef, NetworkObject> playerObjects = new Dictionary<PlayerRef, NetworkObject>();
        [NonSerialized] readonly List<INetworkRunnerCallbacks> callbacks = new List<INetworkRunnerCallbacks>();
        [NonSerialized] internal INetworkInput localInput;

        [field: NonSerialized] public bool IsRunning { get; private set; }
        [field: NonSerialized] public GameMode GameMode { get; private set; }
        [field: NonSerialized] public PlayerRef LocalPlayer { get; private set; }
        [field: NonSerialized] public int Tick { get; private set; }
        /// <summary>
        /// Here this is Unity's fixed step; Fusion derives it from the tick rate.
        /// </summary>
        public float DeltaTime => Time.fixedDeltaTime;

        public Task<StartGameResult> StartGame(StartGameArgs args)
        {
            if (IsRunning) return Task.FromResult(Failed("StartGame called on a runner that is already running"));
            args ??= new StartGameArgs();
            startArgs = args;
            GameMode = args.GameMode;
            LocalPlayer = LocalPeer;
            Tick = 0;
            IsRunning = true;
            if (!runners.Contains(this)) runners.Add(this);

            if (!(args.Scene is SceneRef scene) || !scene.IsValid)
            {
                AttachScene(SceneManager.GetActiveScene());
                return Task.FromResult(new StartGameResult { Ok = true });
            }
            int index = scene.AsIndex;
            if (index >= SceneManager.sceneCountInBuildSettings)
            {
                IsRunning = false;
                return Task.FromResult(Failed($"Scene {index} is not in the build"));
            }

            var done = new TaskCompletionSource<StartGameResult>();
            Action<Scene, LoadSceneMode> loaded = null;
            loaded = (s, mode) =>
            {
                if (s.buildIndex != index) return;
                SceneManager.sceneLoaded -= loaded;
                if (!this || !IsRunning || !ReferenceEquals(startArgs, args)) { done.TrySetResult(Failed("The runner was shut down while the scene loaded")); return; }
                AttachScene(s);
                done.TrySetResult(new StartGameResult { Ok = true });
            };
            SceneManager.sceneLoaded += loaded;
            SceneManager.LoadScene(index);
            return done.Task;
        }

        static StartGameResult Failed(string message)
        {
            Debug.LogError(message);
            return new StartGameResult { Ok = false, ShutdownReason = ShutdownReason.Error };
        }

        /// <summary>
        /// Here destroyGameObject and shutdownReason are ignored and no OnShutdown callback runs.
        /// Fusion reports the shutdown to its callbacks and by default destroys the runner's
        /// GameObject.
        /// </summary>
        public Task Shutdown(bool destroyGameObject = true, ShutdownReason shutdownReason = ShutdownReason.Ok, bool forceShutdownProcedure = false)
        {
            if (!IsRunning) return Task.CompletedTask;
            IsRunning = false;
            Detach(attached.Where(o => o && o.IsValid).ToList());
            attached.Clear();
            playerObjects.Clear();
            return Task.CompletedTask;
        }

        public T Spawn<T>(T prefab, Vector3? position = null, Quaternion? rotation = null, PlayerRef? inputAuthority = null, OnBeforeSpawned onBeforeSpawned = null) where T : MonoBehaviour
        {
            if (prefab == null) throw new ArgumentNullException(nameof(prefab), "Spawn needs a prefab");
            if (!IsRunning) { Debug.LogError($"Spawn of {prefab.name} on a runner that is not running"); return null; }
            var clone = Instantiate(prefab, position ?? prefab.transform.position, rotation ?? prefab.transform.rotation);
            var objects = clone.GetComponentsInChildren<NetworkObject>(true);
            if (objects.Length == 0) { Debug.LogError($"Spawned {prefab.name} has no NetworkObject"); return clone; }
            var root = clone.GetComponent<NetworkObject>() ?? objects[0];
            Attach(objects, inputAuthority ?? PlayerRef.None, onBeforeSpawned, root);
            return clone;
        }

        public void Despawn(NetworkObject networkObject)
        {
            if (networkObject == null || !networkObject.IsValid) return;
            Detach(networkObject.GetComponentsInChildren<NetworkObject>(true).Where(o => o.IsValid).ToList());
            Destroy(networkObject.gameObject);
        }

        public void AddCallbacks(params INetworkRunnerCallbacks[] add) => callbacks.AddRange(add);
        public void RemoveCallbacks(params INetworkRunnerCallbacks[] remove) => callbacks.RemoveAll(remove.Contains);

        public void SetPlayerObject(PlayerRef player, NetworkObject networkObject) => playerObjects[player] = networkObject;

        void AttachScene(Scene scene)
        {
            var objects = scene.GetRootGameObjects().SelectMany(g => g.GetComponentsInChildren<NetworkObject>(true)).Where(o => !o.IsValid).ToArray();
            Attach(objects, PlayerRef.None, null, null);
        }

        void Attach(IList<NetworkObject> objects, PlayerRef inputAuthority, OnBeforeSpawned onBeforeSpawned, NetworkObject root)
        {
            foreach (var o in objects)
            {
                o.Attach(this, new NetworkId { Raw = ++lastId }, inputAuthority);
                attached.Add(o);
            }
            if (onBeforeSpawned != null) Guard(() => onBeforeSpawned(this, root));
            var behaviours = BehavioursOf(objects).ToList();
            foreach (var b in behaviours) Guard(() => b.CopyBackingFieldsToState(true));
            foreach (var b in behaviours)
                if (b && b.Object != null && b.Object.IsValid) Guard(b.Spawned);
        }

        void Detach(IList<NetworkObject> objects)
        {
            var set = new HashSet<NetworkObject>(objects, ReferenceEqualityComparer.Instance);
            var seen = new HashSet<Component>(ReferenceEqualityComparer.Instance);
            foreach (var o in objects)
                foreach (var c in o.GetComponentsInChildren<Component>(true))
                {
                    if (!seen.Add(c)) continue;
                    if (c is NetworkBehaviour nb) { if (set.Contains(nb.Object)) Guard(() => nb.Despawned(this, false)); }
                    else if (c is IDespawned d) Guard(() => d.Despawned(this, false));
                }
            foreach (var o in objects)
            {
                o.Detach();
                attached.Remove(o);
            }
        }

        static IEnumerable<NetworkBehaviour> BehavioursOf(IList<NetworkObject> objects)
        {
            var set = new HashSet<NetworkObject>(objects, ReferenceEqualityComparer.Instance);
            var seen = new HashSet<NetworkBehaviour>(ReferenceEqualityComparer.Instance);
            return objects.SelectMany(o => o.GetComponentsInChildren<NetworkBehaviour>(true)).Where(b => set.Contains(b.Object) && seen.Add(b));
        }

        static void Guard(Action call)
        {
            try { call(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // ----- Called from the frame loop and the host -----
        internal static void FixedStep()
        {
            foreach (var runner in runners.ToArray())
            {
                if (!runner || !runner.IsRunning) continue;
                runner.Tick++;
                var input = new NetworkInput();
                foreach (var c in runner.callbacks.ToArray()) Guard(() => c.OnInput(runner, input));
                runner.localInput = input.data;
                foreach (var nb in Engine.FindAll<NetworkBehaviour>(false).ToArray())
                    if (nb.isActiveAndEnabled && nb.Object != null && nb.Object.Runner == runner && nb.Object.IsInSimulation)
                        Guard(nb.FixedUpdateNetwork);
            }
        }

        internal static void RenderAll()
        {
            foreach (var nb in Engine.FindAll<NetworkBehaviour>(false).ToArray())
                if (nb.isActiveAndEnabled && nb.Object != null && nb.Object.IsValid && nb.Object.Runner && nb.Object.Runner.IsRunning)
                    Guard(nb.Render);
        }

        internal void RaisePlayerLeft(PlayerRef player)
        {
            foreach (var listener in Engine.FindAll<IPlayerLeft>(false).ToArray())
            {
                if (listener is Behaviour b && !b.isActiveAndEnabled) continue;
                if (listener is NetworkBehaviour nb && !(nb.Object != null && nb.Object.IsValid && nb.Object.Runner == this)) continue;
                Guard(() => listener.PlayerLeft(player));
            }
            playerObjects.Remove(player);
        }

        internal static void ResetAll()
        {
            runners.Clear();
            lastId = 0;
        }
    }
}
