// Stand-in for Unity's post-processing volume framework: VolumeProfile, VolumeComponent and parameters (Unity engine, not available from a registry).
using System;

namespace UnityEngine.Rendering
{
    public class VolumeProfile : ScriptableObject { }

    /// <summary>
    /// Empty here; Unity's VolumeComponent also has an active flag and collects its parameters.
    /// </summary>
    public class VolumeComponent : ScriptableObject { }

    public abstract class VolumeParameter
    {
        public bool overrideState { get; set; }
    }

    [Serializable]
    public class VolumeParameter<T> : VolumeParameter
    {
        T current;

        public VolumeParameter(T value = default, bool overrideState = false)
        {
            current = value;
            this.overrideState = overrideState;
        }

        public virtual T value { get => current; set => current = value; }

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }
    }

    [Serializable]
    public class ClampedFloatParameter : VolumeParameter<float>
    {
        public float min, max;

        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState)
        {
            this.min = min;
            this.max = max;
        }

        public override float value { get => base.value; set => base.value = Mathf.Clamp(value, min, max); }
    }

    [Serializable]
    public class Vector4Parameter : VolumeParameter<Vector4>
    {
        public Vector4Parameter(Vector4 value, bool overrideState = false) : base(value, overrideState) { }
    }
}
