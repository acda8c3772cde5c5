// Stand-in for Unity's per-frame animator and navigation-agent updates (Unity engine, not available from a registry).
using System.Linq;
using UnityEngine.AI;

namespace UnityEngine
{
    internal static partial class Engine
    {
        static partial void AnimateStep()
        {
            foreach (var agent in FindAll<NavMeshAgent>(false).ToList())
                if (agent.isActiveAndEnabled) agent.Tick(Time.deltaTime);
            foreach (var animator in FindAll<Animator>(false).ToList())
                if (animator.isActiveAndEnabled) animator.Tick(Time.deltaTime);
        }
    }
}
