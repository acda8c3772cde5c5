// Stand-in for Unity's Material, Shader and MaterialPropertyBlock (Unity engine, not available from a registry).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        internal static Shader Default => Find("Universal Render Pipeline/Lit");

        Shader(string shaderName) { name = shaderName; }

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out var id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }

        // Every name is found: shaders are not compiled here.
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            // Unity gives null for a shader that isn't available; here any non-empty name makes a
            // new Shader or reuses one, and only a null or empty name gives null.
            if (!shaders.TryGetValue(name, out var s) || !s) shaders[name] = s = new Shader(name);
            return s;
        }
    }

    public class Material : Object
    {
        [NonSerialized] readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
        [NonSerialized] readonly HashSet<string> keywords = new HashSet<string>();
        static readonly int ColorId = Shader.PropertyToID("_Color");

        public Material(Shader shader)
        {
            this.shader = shader;
            name = "";
            colors[ColorId] = Color.white;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var c in source.colors) colors[c.Key] = c.Value;
            keywords.UnionWith(source.keywords);
        }

        public Shader shader { get; set; }
        public Color color { get => GetColor(ColorId); set => SetColor(ColorId, value); }

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => colors[nameID] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => colors.TryGetValue(nameID, out var c) ? c : default;

        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();

        public void Clear() => textures.Clear();
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => textures[nameID] = value;
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => textures.TryGetValue(nameID, out var t) ? t : null;

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            textures.Clear();
            if (other != null) foreach (var t in other.textures) textures[t.Key] = t.Value;
        }
    }
}
