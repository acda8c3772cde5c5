// The host surface for the animation and audio stand-ins (not Unity's API): animator controllers and audio clips.
using UnityEngine;

namespace Stubs
{
    public static partial class Host
    {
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

        public static AudioClip Clip(string name, float length = 1f) => new AudioClip(name, length);
    }
}
