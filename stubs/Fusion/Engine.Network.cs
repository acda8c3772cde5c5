// Stand-in for Photon Fusion's place in the Unity player loop: network ticks, render callbacks and reset (not available from a registry).
using Fusion;

namespace UnityEngine
{
    internal static partial class Engine
    {
        static partial void NetworkFixedStep() => NetworkRunner.FixedStep();
        static partial void NetworkRender() => NetworkRunner.RenderAll();
        static partial void ResetNetwork() => NetworkRunner.ResetAll();
    }
}
