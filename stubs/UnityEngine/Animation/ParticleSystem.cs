// Stand-in for Unity's ParticleSystem: no particles, but play state, duration and emission are kept (Unity engine, not available from a registry).
using System;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        // Main-module settings, as a scene would set them (host: Host.Set(ps, "looping", false)).
        bool playOnAwake = true;
        bool looping = true;
        float duration = 5f;
        bool emissionEnabled = true;
        [NonSerialized] bool? playing;
        [NonSerialized] double since = Time.timeAsDouble;

        public struct EmissionModule
        {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }
            public bool enabled { get => system.emissionEnabled; set => system.emissionEnabled = value; }
        }

        public EmissionModule emission => new EmissionModule(this);

        // A system plays from creation when it plays on awake, and stops by itself after its duration unless it loops.
        public bool isPlaying => (playing ?? playOnAwake) && (looping || Time.timeAsDouble - since < duration);
        public bool isStopped => !isPlaying;

        public void Play()
        {
            playing = true;
            since = Time.timeAsDouble;
        }
        public void Stop() => playing = false;
    }
}
