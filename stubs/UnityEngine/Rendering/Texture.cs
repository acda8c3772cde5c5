// Stand-in for Unity's Texture, Texture2D, RenderTexture and Sprite (Unity engine, not available from a registry).
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum RenderTextureFormat { ARGB32 = 0 }

    public class Texture : Object
    {
        int w, h;
        public virtual int width { get => w; set => w = value; }
        public virtual int height { get => h; set => h = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    public class Texture2D : Texture
    {
        static Texture2D black;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public static Texture2D blackTexture => black ??= new Texture2D(4, 4) { name = "BlackTexture" };
    }

    public class RenderTexture : Texture
    {
        RenderTextureDescriptor desc;
        [NonSerialized] bool created;

        public RenderTexture(RenderTextureDescriptor desc)
        {
            this.desc = desc;
        }

        /// <summary>
        /// Width and height can be changed at any time here; Unity refuses to resize a
        /// RenderTexture that is already created.
        /// </summary>
        public override int width { get => desc.width; set => desc.width = value; }
        public override int height { get => desc.height; set => desc.height = value; }

        /// <summary>
        /// Create only sets a flag and Release only clears it here; Unity's RenderTexture allocates
        /// and frees the texture on the GPU.
        /// </summary>
        public bool Create() => created = true;
        public void Release() => created = false;
        public bool IsCreated() => created;
    }

    public struct RenderTextureDescriptor
    {
        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits)
        {
            this.width = width;
            this.height = height;
            this.colorFormat = colorFormat;
            this.depthBufferBits = depthBufferBits;
            msaaSamples = 1;
            volumeDepth = 1;
            dimension = TextureDimension.Tex2D;
            useMipMap = false;
            autoGenerateMips = true;
            sRGB = false;
        }

        public int width { get; set; }
        public int height { get; set; }
        public RenderTextureFormat colorFormat { get; set; }
        public int depthBufferBits { get; set; }
        public int msaaSamples { get; set; }
        public int volumeDepth { get; set; }
        public TextureDimension dimension { get; set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; }
        public bool sRGB { get; set; }
    }

    public sealed class Sprite : Object { }
}

namespace UnityEngine.Rendering
{
    public enum TextureDimension { Tex2D = 2 }
}
