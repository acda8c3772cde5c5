// The host surface of the stand-ins (not Unity's API): register scenes, build objects, step frames, set the next frame's input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Stubs
{
    public static partial class Host
    {
        /// <summary>Destroys every object and clears scenes, time, input, prefs and the subsystems.</summary>
        public static void Reset() => Engine.Reset();

        /// <summary>Adds a scene to the build list; its builder creates its objects when it loads.</summary>
        public static int RegisterScene(string name, Action build)
        {
            SceneManager.names.Add(name);
            SceneManager.builders.Add(build);
            return SceneManager.names.Count - 1;
        }

        /// <summary>Loads a scene now, as the engine does at start-up.</summary>
        public static void LoadScene(int buildIndex) => Engine.LoadScene(buildIndex);

        /// <summary>Creates objects with Awake and OnEnable held back until the whole block has run, as a loading scene does.</summary>
        public static void Build(Action create)
        {
            Engine.deferDepth++;
            try { create(); }
            finally { Engine.EndDefer(); }
        }

        /// <summary>Creates a prefab asset: it lives in no scene, gets no messages, and is what Instantiate copies.</summary>
        public static GameObject Prefab(string name, Action<GameObject> build = null)
        {
            bool was = Engine.creatingAsset;
            Engine.creatingAsset = true;
            Engine.deferDepth++;
            try
            {
                var go = new GameObject(name);
                build?.Invoke(go);
                return go;
            }
            finally
            {
                Engine.creatingAsset = was;
                Engine.EndDefer();
            }
        }

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) Engine.Step();
        }

        public static void StepSeconds(float seconds) => Step(Mathf.CeilToInt(seconds / Time.frameTime - 1e-4f));

        /// <summary>Steps frames until the condition holds; false if it still fails after maxSeconds.</summary>
        public static bool StepUntil(Func<bool> condition, float maxSeconds = 30f)
        {
            for (int i = 0; i < Mathf.CeilToInt(maxSeconds / Time.frameTime); i++)
            {
                if (condition()) return true;
                Engine.Step();
            }
            return condition();
        }

        public static float FrameTime { get => Time.frameTime; set => Time.frameTime = value; }

        // ----- Next frame's input -----
        public static void SetAxis(string axis, float value) => Input.next.axes[axis] = value;
        public static void HoldButton(string button) => Input.next.buttons.Add(button);
        public static void PressButton(string button) { Input.next.buttons.Add(button); Input.next.buttonsDown.Add(button); }
        public static void HoldKey(KeyCode key) => Input.next.keys.Add(key);
        public static void PressKey(KeyCode key)
        {
            Input.next.keys.Add(key);
            Input.next.keysDown.Add(key);
            Input.next.events.Add(new Event { type = EventType.KeyDown, keyCode = key });
        }

        // ----- Platform -----
        public static RuntimePlatform Platform { get => Application.platform; set => Application.platform = value; }
        public static void SetFocus(bool focus)
        {
            Application.isFocused = focus;
            Engine.Broadcast("OnApplicationFocus", focus);
        }
        public static bool QuitRequested => Application.quitRequested;
        public static IReadOnlyList<string> OpenedUrls => Application.openedUrls;
        public static IReadOnlyList<string> Logs => Debug.logs;
        public static bool EchoLogs { get => Debug.echo; set => Debug.echo = value; }

        // ----- Fields the inspector would set -----
        public static T Set<T>(this T target, string field, object value)
        {
            FindField(target.GetType(), field).SetValue(target, value);
            return target;
        }
        public static T Get<T>(this object target, string field) => (T)FindField(target.GetType(), field).GetValue(target);

        static FieldInfo FindField(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     ?? t.GetField($"<{name}>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            throw new MissingFieldException(type.Name, name);
        }
    }
}
