// Stand-in for the Unity engine's player loop: object registry, lifecycle messages, cloning, destroy and the frame step (Unity engine, not available from a registry).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static partial class Engine
    {
        internal enum Phase { Fixed, Update, EndOfFrame }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour mb, string method, double due)> invokes = new List<(MonoBehaviour, string, double)>();
        static readonly List<(Object obj, double due)> pendingDestroy = new List<(Object, double)>();
        internal static int deferDepth;
        internal static bool creatingAsset;
        static double fixedAccumulator;

        // Subsystems hook into the frame here (each is implemented beside its stand-in).
        static partial void NetworkFixedStep();
        static partial void PhysicsStep();
        static partial void AnimateStep();
        static partial void TweenStep();
        static partial void NetworkRender();
        static partial void RenderStep();
        static partial void ResetNetwork();
        static partial void ResetPhysics();
        static partial void ResetRendering();
        static partial void ResetOthers();

        internal static void Register(Component c)
        {
            if (c is MonoBehaviour mb) { behaviours.Add(mb); ordered = null; }
        }

        internal static IEnumerable<GameObject> SceneObjects() =>
            objects.Where(g => !g.destroyed && !g.IsAssetObject);

        internal static IEnumerable<T> FindAll<T>(bool includeInactive) =>
            SceneObjects().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.Live.OfType<T>());

        internal static int RootIndex(Transform t) =>
            objects.Where(g => !g.destroyed && g.transform.parent == null && g.sceneHandle == t.gameObject.sceneHandle).ToList().IndexOf(t.gameObject);

        // ----- Lifecycle -----
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo FindMessage(Type type, string name)
        {
            if (messageCache.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name);
            return messageCache[(type, name)] = m;
        }

        internal static object Send(MonoBehaviour mb, string message, params object[] args)
        {
            var m = FindMessage(mb.GetType(), message);
            if (m == null) return null;
            try
            {
                var p = m.GetParameters();
                return m.Invoke(mb, p.Length == 0 ? null : args.Length == p.Length ? args : p.Select(x => x.DefaultValue).ToArray());
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }

        /// <summary>Brings Awake, OnEnable and OnDisable up to date for a hierarchy.</summary>
        internal static void Sync(GameObject go)
        {
            if (deferDepth > 0 || go == null) return;
            bool live = go.IsLive;
            foreach (var c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                if (live && !mb.awoken) { mb.awoken = true; Send(mb, "Awake"); }
                bool shouldEnable = go.IsLive && mb.enabled && !mb.destroyed;
                if (shouldEnable && !mb.onEnableCalled) { mb.onEnableCalled = true; Send(mb, "OnEnable"); }
                else if (!shouldEnable && mb.onEnableCalled) { mb.onEnableCalled = false; Send(mb, "OnDisable"); }
                if (!go.activeInHierarchy) foreach (var co in mb.coroutines.ToArray()) co.Stop();
            }
            foreach (var child in go.transform.children.ToArray()) Sync(child.gameObject);
        }

        internal static void SyncAll()
        {
            foreach (var g in objects.ToArray())
                if (!g.destroyed && g.transform.parent == null) Sync(g);
        }

        internal static void EndDefer()
        {
            if (--deferDepth == 0) SyncAll();
        }

        static readonly Dictionary<Type, int> executionOrder = new Dictionary<Type, int>();
        static int OrderOf(Type t) =>
            executionOrder.TryGetValue(t, out var o) ? o : executionOrder[t] = t.GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0;
        static MonoBehaviour[] ordered;
        static MonoBehaviour[] Ordered() => ordered ??= behaviours.OrderBy(b => OrderOf(b.GetType())).ToArray();

        static void RunStarts()
        {
            foreach (var mb in Ordered())
                if (!mb.started && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    if (Send(mb, "Start") is IEnumerator e) mb.StartCoroutine(e);
                }
        }

        internal static void CallAll(string message, params object[] args)
        {
            foreach (var mb in Ordered())
                if (mb.started && mb.isActiveAndEnabled) Send(mb, message, args);
        }

        internal static void Broadcast(string message, params object[] args)
        {
            foreach (var mb in Ordered())
                if (mb.isActiveAndEnabled) Send(mb, message, args);
        }

        // ----- Coroutines and Invoke -----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            if (!owner.gameObject.activeInHierarchy) { Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!"); return co; }
            owner.coroutines.Add(co);
            coroutines.Add(co);
            co.Advance();
            return co;
        }

        static void ResumeCoroutines(Phase phase)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done || !co.owner || !co.owner.gameObject.activeInHierarchy) { co.done = true; coroutines.Remove(co); continue; }
                if (co.Ready(phase)) co.Advance();
                if (co.done) coroutines.Remove(co);
            }
        }

        internal static void AddInvoke(MonoBehaviour mb, string method, float delay) => invokes.Add((mb, method, Time.timeAsDouble + delay));

        static void ProcessInvokes()
        {
            foreach (var inv in invokes.ToArray())
            {
                if (!inv.mb) { invokes.Remove(inv); continue; }
                if (Time.timeAsDouble + 1e-6 < inv.due) continue;
                invokes.Remove(inv);
                // A method name that no message matches is skipped silently in this stub, while
                // Unity logs an error that the invoked method couldn't be called.
                Send(inv.mb, inv.method);
            }
        }

        // ----- Destroy -----
        internal static void ScheduleDestroy(Object obj, float delay) => pendingDestroy.Add((obj, Time.timeAsDouble + delay));

        static void ProcessDestroys()
        {
            foreach (var p in pendingDestroy.ToArray())
                if (Time.timeAsDouble + 1e-6 >= p.due)
                {
                    pendingDestroy.Remove(p);
                    if (p.obj) DestroyNow(p.obj);
                }
        }

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go:
                    foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                    foreach (var c in go.components.ToArray().Reverse()) DestroyComponent(c);
                    go.transform.parentT?.children.Remove(go.transform);
                    go.transform.parentT = null;
                    go.destroyed = true;
                    objects.Remove(go);
                    break;
                case Transform t:
                    DestroyNow(t.gameObject);
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb)
            {
                if (mb.onEnableCalled) { mb.onEnableCalled = false; Send(mb, "OnDisable"); }
                if (mb.awoken) Send(mb, "OnDestroy");
                foreach (var co in mb.coroutines.ToArray()) co.Stop();
                behaviours.Remove(mb);
                ordered = null;
                invokes.RemoveAll(i => i.mb == mb);
            }
            c.destroyed = true;
            if (!(c is Transform)) c.gameObject.components.Remove(c);
        }

        // ----- Scenes -----
        internal static void LoadScene(int buildIndex)
        {
            foreach (var go in objects.ToArray())
                if (!go.destroyed && go.transform.parent == null && !go.isAsset && go.sceneHandle != SceneManager.DontDestroyOnLoadHandle)
                    DestroyNow(go);
            pendingDestroy.RemoveAll(p => !p.obj);
            SceneManager.SetActive(buildIndex);
            deferDepth++;
            try { SceneManager.Builder(buildIndex)?.Invoke(); }
            finally { EndDefer(); }
            SceneManager.RaiseLoaded(buildIndex);
        }

        // ----- Frame -----
        internal static void Step()
        {
            SceneManager.ProcessPendingLoad();
            Time.Advance();
            Input.BeginFrame();
            RunStarts();
            fixedAccumulator += Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.BeginFixed();
                CallAll("FixedUpdate");
                NetworkFixedStep();
                PhysicsStep();
                ResumeCoroutines(Phase.Fixed);
                Time.EndFixed();
            }
            RunStarts();
            CallAll("Update");
            ResumeCoroutines(Phase.Update);
            ProcessInvokes();
            AnimateStep();
            TweenStep();
            CallAll("LateUpdate");
            NetworkRender();
            RenderStep();
            foreach (var e in Input.TakeEvents().Prepend(new Event { type = EventType.Layout })) // the layout pass comes first, as in Unity
            {
                Event.current = e;
                CallAll("OnGUI");
            }
            Event.current = null;
            ResumeCoroutines(Phase.EndOfFrame);
            ProcessDestroys();
        }

        internal static void Reset()
        {
            ResetNetwork();
            ResetPhysics();
            ResetRendering();
            ResetOthers();
            deferDepth = 0;
            foreach (var go in objects.ToArray())
                if (!go.destroyed && go.transform.parent == null) DestroyNow(go);
            objects.Clear();
            behaviours.Clear();
            ordered = null;
            coroutines.Clear();
            invokes.Clear();
            pendingDestroy.Clear();
            fixedAccumulator = 0;
            SceneManager.ResetScenes();
            Time.ResetTime();
            Random.InitState(0);
            Input.ResetInput();
            PlayerPrefs.DeleteAll();
            Application.ResetApplication();
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }
}
