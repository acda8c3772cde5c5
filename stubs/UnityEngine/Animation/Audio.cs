// Stand-in for Unity's AudioClip, AudioSource and AudioListener: no sound, but play state and clip timing are kept (Unity engine, not available from a registry).
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        internal AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }
        public float length { get; }
    }

    public class AudioSource : Behaviour
    {
        float vol = 1f;
        [NonSerialized] bool? playing;
        [NonSerialized] double since = Time.timeAsDouble;

        public AudioClip clip { get; set; }
        public float volume { get => vol; set => vol = Mathf.Clamp01(value); }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;

        // Plays until stopped, or until the clip has run out at this pitch unless it loops.
        public bool isPlaying
        {
            get
            {
                if (!isActiveAndEnabled || !clip || !(playing ?? playOnAwake)) return false;
                return loop || (Time.timeAsDouble - since) * Math.Abs(pitch) < clip.length;
            }
        }

        public void Play()
        {
            playing = true;
            since = Time.timeAsDouble;
        }
        public void Stop() => playing = false;
    }

    public class AudioListener : Behaviour { }
}
