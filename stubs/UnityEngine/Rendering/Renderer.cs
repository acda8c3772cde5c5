// Stand-in for Unity's Renderer, MeshRenderer, SkinnedMeshRenderer and Mesh (Unity engine, not available from a registry).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Renderer : Component
    {
        bool isEnabled = true;
        Material shared;
        [NonSerialized] bool instanced;
        [NonSerialized] MaterialPropertyBlock block;

        public bool enabled { get => isEnabled; set => isEnabled = value; }

        // The first access gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (!instanced || !shared)
                {
                    shared = shared ? new Material(shared) { name = shared.name + " (Instance)" } : new Material(Shader.Default);
                    instanced = true;
                }
                return shared;
            }
            set { shared = value; instanced = true; }
        }

        // World AABB of a unit cube centred on the transform.
        public Bounds bounds
        {
            get
            {
                // Unity takes a renderer's bounds from its mesh; here every renderer counts as
                // this unit cube, whatever mesh it has.
                var m = transform.localToWorldMatrix;
                var b = new Bounds(m.MultiplyPoint3x4(Vector3.zero), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(m.MultiplyPoint3x4(new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f)));
                return b;
            }
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyFrom(block);
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) { block = null; return; }
            block = new MaterialPropertyBlock();
            block.CopyFrom(properties);
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        List<float> weights = new List<float>();
        public Mesh sharedMesh { get; set; }

        public float GetBlendShapeWeight(int index) => index >= 0 && index < weights.Count ? weights[index] : 0f;
        public void SetBlendShapeWeight(int index, float value)
        {
            if (index < 0) return;
            while (weights.Count <= index) weights.Add(0f);
            weights[index] = value;
        }
    }

    public sealed class Mesh : Object
    {
        [NonSerialized] internal readonly List<string> blendShapes = new List<string>();

        public int blendShapeCount => blendShapes.Count;
        public string GetBlendShapeName(int shapeIndex)
        {
            if (shapeIndex < 0 || shapeIndex >= blendShapes.Count) throw new ArgumentOutOfRangeException(nameof(shapeIndex));
            return blendShapes[shapeIndex];
        }
    }
}
