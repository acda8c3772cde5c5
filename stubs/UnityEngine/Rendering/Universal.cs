// Stand-in for Unity's Universal Render Pipeline (URP): pipeline asset, renderers, camera data and volume effects (Unity package, not available from a registry).
using System;

namespace UnityEngine.Rendering.Universal
{
    public enum CameraRenderType { Base, Overlay }
    public enum AntialiasingMode { None, FastApproximateAntialiasing, SubpixelMorphologicalAntiAliasing, TemporalAntiAliasing }

    public sealed class UniversalRenderPipeline : RenderPipeline
    {
        UniversalRenderPipeline() { }

        public class SingleCameraRequest
        {
            public RenderTexture destination;
        }
    }

    public class ScriptableRendererData : ScriptableObject
    {
        [NonSerialized] ScriptableRenderer renderer;
        /// <summary>
        /// Only a bare renderer holding its data is made here, once and then cached; URP builds a
        /// working renderer from the data's settings.
        /// </summary>
        internal ScriptableRenderer Renderer => renderer ??= new ScriptableRenderer(this);
    }

    public class ScriptableRenderer
    {
        internal ScriptableRenderer(ScriptableRendererData data) { this.data = data; }
        internal readonly ScriptableRendererData data;
    }

    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        int m_DefaultRendererIndex;
        ScriptableRendererData[] m_RendererDataList = new ScriptableRendererData[0];

        // A negative or out-of-range index gives the default renderer.
        public ScriptableRenderer GetRenderer(int index)
        {
            var list = m_RendererDataList;
            if (list == null || list.Length == 0) return null;
            // Any bad index falls back silently here; URP does that quietly only for -1 and logs a
            // warning for other bad indices.
            if (index < 0 || index >= list.Length) index = m_DefaultRendererIndex;
            if (index < 0 || index >= list.Length || list[index] == null) return null;
            return list[index].Renderer;
        }
    }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        int rendererIndex = -1;

        public CameraRenderType renderType { get; set; } = CameraRenderType.Base;
        public bool renderPostProcessing { get; set; }
        public bool renderShadows { get; set; } = true;
        public AntialiasingMode antialiasing { get; set; } = AntialiasingMode.None;
        public bool allowXRRendering { get; set; } = true;
        public LayerMask volumeLayerMask { get; set; } = 1;
        public Transform volumeTrigger { get; set; }

        public ScriptableRenderer scriptableRenderer =>
            (GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset)?.GetRenderer(rendererIndex);

        public void SetRenderer(int index) => rendererIndex = index;
    }

    public static class CameraExtensions
    {
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
        {
            var data = camera.GetComponent<UniversalAdditionalCameraData>();
            return data != null ? data : camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
        }
    }

    public sealed class Vignette : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
    }

    public sealed class LensDistortion : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, -1f, 1f);
    }

    public sealed class LiftGammaGain : VolumeComponent
    {
        public Vector4Parameter lift = new Vector4Parameter(new Vector4(1f, 1f, 1f, 0f));
    }
}
