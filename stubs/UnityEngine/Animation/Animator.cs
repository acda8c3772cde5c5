// Stand-in for Unity's Animator, AnimatorStateInfo, RuntimeAnimatorController and StateMachineBehaviour: named states and the transitions a controller declares (Unity engine, not available from a registry).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class RuntimeAnimatorController : Object
    {
        internal sealed class State
        {
            internal string name;
            internal float length = 1f;
            internal StateMachineBehaviour[] behaviours;
        }

        // From a state (or "Any State") to another: with no conditions at the end of the state, else once all hold.
        internal sealed class Transition
        {
            internal string from, to;
            internal (string parameter, object value)[] when;
        }

        internal readonly List<State> states = new List<State>();
        internal readonly List<Transition> transitions = new List<Transition>();

        internal RuntimeAnimatorController() { }

        internal int IndexOf(string stateName)
        {
            if (stateName != null && stateName.StartsWith("Base Layer.")) stateName = stateName.Substring("Base Layer.".Length);
            return states.FindIndex(s => s.name == stateName);
        }
    }

    public struct AnimatorStateInfo
    {
        readonly string stateName;
        internal AnimatorStateInfo(string name, float normalizedTime, float length)
        {
            stateName = name;
            this.normalizedTime = normalizedTime;
            this.length = length;
        }
        public float normalizedTime { get; }
        public float length { get; }
        public bool IsName(string name) => stateName != null && (name == stateName || name == "Base Layer." + stateName);
    }

    public class Animator : Behaviour
    {
        RuntimeAnimatorController controller;
        [NonSerialized] readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        [NonSerialized] readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        [NonSerialized] readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        [NonSerialized] readonly HashSet<string> triggers = new HashSet<string>();
        [NonSerialized] RuntimeAnimatorController bound;
        [NonSerialized] List<StateMachineBehaviour>[] stateBehaviours;
        [NonSerialized] int current = -1;
        [NonSerialized] float time;
        [NonSerialized] string pendingState;
        [NonSerialized] float pendingTime;

        public bool applyRootMotion { get; set; }
        public float speed { get; set; } = 1f;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => controller;
            set
            {
                if (ReferenceEquals(controller, value)) return;
                controller = value;
                bound = null;
                current = -1;
                pendingState = null;
            }
        }

        /// <summary>
        /// Any parameter name is accepted and stored, and unknown names read as false, 0 or 0f;
        /// Unity logs a warning when a name is not a parameter of the controller.
        /// </summary>
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out var v) && v;
        public void SetTrigger(string name)
        {
            bools[name] = true;
            triggers.Add(name);
        }
        public void SetInteger(string name, int value) => ints[name] = value;
        public int GetInteger(string name) => ints.TryGetValue(name, out var v) ? v : 0;
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0f;

        // Switches state now (exit, then enter); an animator that is off takes the state when it next updates.
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            int index = controller ? controller.IndexOf(stateName) : -1;
            if (index < 0) { Debug.LogWarning($"Animator.GotoState: State could not be found: {stateName}"); return; }
            if (!isActiveAndEnabled) { pendingState = stateName; pendingTime = normalizedTime; return; }
            Bind();
            Enter(index, normalizedTime);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            // Only layer 0 is modelled; any other index gives a default state info, and the layer
            // argument of Play is ignored.
            if (layerIndex != 0 || !controller || controller.states.Count == 0) return default;
            var s = controller.states[Math.Max(current, 0)];
            return new AnimatorStateInfo(s.name, current >= 0 ? time : 0f, s.length);
        }

        internal void Tick(float deltaTime)
        {
            if (!controller || controller.states.Count == 0) return;
            Bind();
            if (pendingState != null)
            {
                int index = controller.IndexOf(pendingState);
                pendingState = null;
                if (index >= 0) Enter(index, pendingTime);
            }
            if (current < 0) Enter(0, 0f);
            if (current < 0 || !controller) return;
            var state = controller.states[current];
            time += deltaTime * speed / (state.length > 0f ? state.length : 1f);
            // The first declared transition out of this state that holds is taken; it uses up its triggers.
            var next = controller.transitions.FirstOrDefault(t => (t.from == "Any State" || t.from == state.name)
                && (t.when.Length == 0 ? time >= 1f : t.when.All(c => c.value is int i ? GetInteger(c.parameter) == i : GetBool(c.parameter) == (bool)c.value)));
            if (next != null)
            {
                foreach (var c in next.when)
                    if (triggers.Contains(c.parameter)) bools[c.parameter] = false;
                // The switch happens at once in this stub; Unity blends over the transition's
                // duration and uses its exit-time settings, not a fixed end of state.
                Enter(controller.IndexOf(next.to), 0f);
            }
            var info = Info();
            foreach (var b in stateBehaviours[current].ToArray())
                Call(() => b.OnStateUpdate(this, info, 0));
        }

        AnimatorStateInfo Info() => new AnimatorStateInfo(controller.states[current].name, time, controller.states[current].length);

        void Enter(int index, float normalizedTime)
        {
            if (current >= 0)
            {
                var exitInfo = Info();
                foreach (var b in stateBehaviours[current].ToArray())
                    Call(() => b.OnStateExit(this, exitInfo, 0));
            }
            current = index;
            time = normalizedTime;
            var info = Info();
            foreach (var b in stateBehaviours[current].ToArray())
                Call(() => b.OnStateEnter(this, info, 0));
        }

        // Each animator runs its own copies of the controller's behaviours, woken once.
        void Bind()
        {
            if (ReferenceEquals(bound, controller)) return;
            bound = controller;
            current = -1;
            var copies = new Dictionary<StateMachineBehaviour, StateMachineBehaviour>();
            stateBehaviours = controller.states.Select(s => (s.behaviours ?? Array.Empty<StateMachineBehaviour>())
                .Where(b => b != null)
                .Select(b => copies.TryGetValue(b, out var c) ? c : copies[b] = (StateMachineBehaviour)b.ShallowCopy())
                .ToList()).ToArray();
            foreach (var copy in copies.Values)
            {
                var awake = Engine.FindMessage(copy.GetType(), "Awake");
                if (awake != null && awake.GetParameters().Length == 0) Call(() => awake.Invoke(copy, null));
            }
        }

        static void Call(Action action)
        {
            try { action(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
        }

    }
}
