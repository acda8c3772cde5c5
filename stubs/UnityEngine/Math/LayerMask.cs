// Stand-in for UnityEngine.LayerMask (Unity engine, not available from a registry).
namespace UnityEngine;

public struct LayerMask
{
    // Built-in layer names by index; other indices have no name.
    private static readonly string[] LayerNames = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

    private int m_Mask;

    public int value
    {
        get => m_Mask;
        set => m_Mask = value;
    }

    public static implicit operator int(LayerMask mask) => mask.m_Mask;
    public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

    public static int NameToLayer(string layerName)
    {
        for (int i = 0; i < LayerNames.Length; i++)
            if (LayerNames[i] != null && LayerNames[i] == layerName)
                return i;
        return -1;
    }

    public static int GetMask(params string[] layerNames)
    {
        int mask = 0;
        foreach (string name in layerNames)
        {
            int layer = NameToLayer(name);
            if (layer != -1)
                mask |= 1 << layer;
        }
        return mask;
    }
}
