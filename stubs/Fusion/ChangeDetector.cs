// Stand-in for Photon Fusion's ChangeDetector: reports which [Networked] properties changed since the last look (not available from a registry).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Fusion
{
    public struct NetworkBehaviourBuffer { }

    public class ChangeDetector
    {
        public enum Source { SimulationState, SnapshotFrom, SnapshotTo }

        static readonly Dictionary<Type, PropertyInfo[]> propertyCache = new Dictionary<Type, PropertyInfo[]>();

        NetworkBehaviour owner;
        PropertyInfo[] properties = Array.Empty<PropertyInfo>();
        object[] snapshot = Array.Empty<object>();

        public void Init(NetworkBehaviour behaviour, Source source = Source.SimulationState, bool copyInitial = true)
        {
            owner = behaviour;
            properties = NetworkedProperties(behaviour.GetType());
            // The source argument is ignored here; Fusion uses it to compare against render
            // snapshots.
            snapshot = copyInitial
                ? properties.Select(p => p.GetValue(behaviour)).ToArray()
                : properties.Select(p => p.PropertyType.IsValueType ? Activator.CreateInstance(p.PropertyType) : null).ToArray();
        }

        public string[] DetectChanges(NetworkBehaviour behaviour) => DetectChanges(behaviour, out _, out _);

        public string[] DetectChanges(NetworkBehaviour behaviour, out NetworkBehaviourBuffer previous, out NetworkBehaviourBuffer current)
        {
            // Here previous and current are always empty, unlike Fusion, whose buffers hold the
            // compared states for reading old and new values.
            previous = current = default;
            if (!ReferenceEquals(behaviour, owner))
            {
                Init(behaviour);
                return Array.Empty<string>();
            }
            var changed = new List<string>();
            for (int i = 0; i < properties.Length; i++)
            {
                var value = properties[i].GetValue(behaviour);
                if (Equals(value, snapshot[i])) continue;
                changed.Add(properties[i].Name);
                snapshot[i] = value;
            }
            return changed.ToArray();
        }

        static PropertyInfo[] NetworkedProperties(Type type)
        {
            if (propertyCache.TryGetValue(type, out var found)) return found;
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(NetworkBehaviour); t = t.BaseType) chain.Insert(0, t);
            return propertyCache[type] = chain
                .SelectMany(t => t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(p => p.IsDefined(typeof(NetworkedAttribute), true) && p.CanRead && p.GetIndexParameters().Length == 0)
                .ToArray();
        }
    }
}
