// Stand-in for Unity's trigger detection: OnTriggerEnter when a collider first overlaps a trigger (Unity engine, not available from a registry).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    internal static partial class Engine
    {
        static readonly HashSet<(int, int)> triggerOverlaps = new HashSet<(int, int)>();

        static partial void PhysicsStep()
        {
            var all = FindAll<Collider>(false).Where(c => c.enabled).ToList();
            var now = new HashSet<(int, int)>();
            var entered = new List<(Collider trigger, Collider other)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    // This needs no Rigidbody on either object and, below, tests only bounding
                    // boxes, whereas Unity sends trigger messages only when one of the two has a
                    // Rigidbody and tests the exact collider shapes.
                    if (!a.isTrigger && !b.isTrigger || a.gameObject == b.gameObject) continue;
                    if (!a.isTrigger) (a, b) = (b, a);
                    if (!a.bounds.Intersects(b.bounds)) continue;
                    var key = a.GetInstanceID() < b.GetInstanceID() ? (a.GetInstanceID(), b.GetInstanceID()) : (b.GetInstanceID(), a.GetInstanceID());
                    now.Add(key);
                    if (!triggerOverlaps.Contains(key)) entered.Add((a, b));
                }
            triggerOverlaps.Clear();
            triggerOverlaps.UnionWith(now);
            foreach (var (trigger, other) in entered)
            {
                SendTriggerEnter(trigger, other);
                SendTriggerEnter(other, trigger);
            }
        }

        static void SendTriggerEnter(Collider to, Collider other)
        {
            if (!to || !other) return;
            foreach (var mb in to.gameObject.GetComponents<MonoBehaviour>())
                if (mb) Send(mb, "OnTriggerEnter", other);
        }

        static partial void ResetPhysics() => triggerOverlaps.Clear();
    }
}
