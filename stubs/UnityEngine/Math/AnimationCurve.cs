// Stand-in for UnityEngine.AnimationCurve (Unity engine, not available from a registry).
using System;

namespace UnityEngine;

[Serializable]
public class AnimationCurve
{
    private Keyframe[] m_Keys;

    public AnimationCurve(params Keyframe[] keys)
    {
        this.keys = keys;
    }

    // Reading gives a copy; writing stores a copy sorted by time.
    public Keyframe[] keys
    {
        get => (Keyframe[])m_Keys.Clone();
        set
        {
            m_Keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
            Array.Sort(m_Keys, (p, q) => p.time.CompareTo(q.time));
        }
    }

    public int length => m_Keys.Length;

    // Cubic Hermite between neighbouring keys; before the first or after the last key the end value holds.
    public float Evaluate(float time)
    {
        if (m_Keys.Length == 0)
            return 0f;
        Keyframe first = m_Keys[0];
        Keyframe last = m_Keys[m_Keys.Length - 1];
        if (time <= first.time)
            return first.value;
        if (time >= last.time)
            return last.value;

        int i = 1;
        while (m_Keys[i].time < time)
            i++;
        Keyframe k0 = m_Keys[i - 1];
        Keyframe k1 = m_Keys[i];

        float dt = k1.time - k0.time;
        if (dt <= 0f || float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
            return k0.value;

        float s = (time - k0.time) / dt;
        float s2 = s * s;
        float s3 = s2 * s;
        float h00 = 2f * s3 - 3f * s2 + 1f;
        float h10 = s3 - 2f * s2 + s;
        float h01 = -2f * s3 + 3f * s2;
        float h11 = s3 - s2;
        return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
    }

    public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
    {
        if (timeStart == timeEnd)
            return new AnimationCurve(new Keyframe(timeStart, valueStart));
        return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
    }
}
