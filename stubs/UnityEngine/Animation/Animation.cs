// Stand-in for Unity's legacy Animation component: keeps whether it plays (Unity engine, not available from a registry).
using System;

namespace UnityEngine
{
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public class Animation : Behaviour
    {
        [NonSerialized] bool playing;

        public bool isPlaying => playing;

        public bool Play() => Play(PlayMode.StopSameLayer);
        public bool Play(PlayMode mode) => Play("");
        public bool Play(string animation)
        {
            playing = true;
            return true;
        }
        public void Stop() => playing = false;
    }
}
