// The host surface of the stand-ins (not Unity's API): register scenes, build objects, step frames, set the next frame's input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Fusion;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

namespace Stubs
{
    public static class Host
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

        // ----- Next frame's input -----
        public static void SetAxis(string axis, float value) => Input.next.axes[axis] = value;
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
        // ----- Fusion -----
        /// <summary>The args of the runner's last StartGame, or null if it was never started.</summary>
        public static StartGameArgs LastStartArgs(NetworkRunner runner) => runner.startArgs;

        /// <summary>Tells the runner's live IPlayerLeft behaviours that a player left the session.</summary>
        public static void PlayerLeft(NetworkRunner runner, PlayerRef player) => runner.RaisePlayerLeft(player);

        // ----- Animation and audio -----
        /// <summary>An animator controller; add its states with State(...). The first state is the default.</summary>
        public static RuntimeAnimatorController Controller(string name = "Controller") => new RuntimeAnimatorController { name = name };

        public static RuntimeAnimatorController State(this RuntimeAnimatorController controller, string state, params StateMachineBehaviour[] behaviours) =>
            controller.State(state, 1f, behaviours);

        /// <summary>Adds a state lasting length seconds at speed 1, with the behaviours that run while it plays.</summary>
        public static RuntimeAnimatorController State(this RuntimeAnimatorController controller, string state, float length, params StateMachineBehaviour[] behaviours)
        {
            controller.states.Add(new RuntimeAnimatorController.State { name = state, length = length, behaviours = behaviours });
            return controller;
        }

        /// <summary>
        /// Adds a transition from a state, or from "Any State", to another. With no conditions it is taken when the state
        /// ends (exit time); else once every condition holds: a bool or trigger at the given value, an int equal to it.
        /// The first declared that holds is taken, and it uses up the triggers it needs.
        /// </summary>
        public static RuntimeAnimatorController Transition(this RuntimeAnimatorController controller, string from, string to, params (string parameter, object value)[] when)
        {
            controller.transitions.Add(new RuntimeAnimatorController.Transition { from = from, to = to, when = when });
            return controller;
        }

        public static AudioClip Clip(string name, float length = 1f) => new AudioClip(name, length);

        /// <summary>
        /// A humanoid avatar: an Animator over Armature/Hips. Hips holds the spine up to Spine2 first, then a leg, as a
        /// full body has; Spine2 holds Neck/Head (with the eyes) first, then the right arm down to RightHand.
        /// </summary>
        public static GameObject AvatarRig(string name)
        {
            var avatar = new GameObject(name, typeof(Animator));
            Transform hips = Chain(avatar.transform, "Armature", "Hips");
            Transform spine2 = Chain(hips, "Spine", "Spine1", "Spine2");
            Transform head = Chain(spine2, "Neck", "Head");
            Chain(head, "LeftEye");
            Chain(head, "RightEye");
            Chain(spine2, "RightShoulder", "RightArm", "RightForeArm", "RightHand");
            Chain(hips, "LeftUpLeg");
            return avatar;
        }

        /// <summary>A chain of new objects, each the child of the one before, under parent; gives back the last.</summary>
        public static Transform Chain(Transform parent, params string[] names)
        {
            foreach (string n in names)
            {
                var t = new GameObject(n).transform;
                t.SetParent(parent, false);
                parent = t;
            }
            return parent;
        }

        // ----- Rendering -----
        public static IReadOnlyList<RenderRequest> RenderRequests => RenderPipeline.requests;

        public static Mesh BlendShapeMesh(string name, params string[] blendShapeNames)
        {
            var mesh = new Mesh { name = name };
            mesh.blendShapes.AddRange(blendShapeNames);
            return mesh;
        }

        // ----- Localization -----
        public static void SetLocalizedString(string table, string entry, string text, string locale = "English (en)") =>
            LocalizedString.Strings[(locale, table, entry)] = text;

    }

    // What RenderPipeline.SubmitRenderRequest was asked to render, with the camera as it was then.
    public sealed class RenderRequest
    {
        public Camera Camera;
        public object Request;
        public RenderTexture Destination;
        public int Frame;
        public Vector3 Position;
        public Quaternion Rotation;
        public Matrix4x4 WorldToCamera, Projection, Culling;
        public int CullingMask;
        public bool InvertCulling;
    }
}
