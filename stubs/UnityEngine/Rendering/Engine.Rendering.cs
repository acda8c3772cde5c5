// Stand-in for Unity's per-frame camera rendering: announces each enabled camera to the render pipeline (Unity engine, not available from a registry).
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    internal static partial class Engine
    {
        static partial void RenderStep()
        {
            var cameras = FindAll<Camera>(false).Where(c => c.isActiveAndEnabled).OrderBy(c => c.depth).ToList();
            foreach (var camera in cameras)
                if (camera.isActiveAndEnabled) RenderPipelineManager.BeginCamera(camera);
        }

        static partial void ResetRendering()
        {
            RenderPipeline.requests.Clear();
            RenderPipelineManager.ClearSubscribers();
            GL.invertCulling = false;
            GraphicsSettings.currentRenderPipeline = null;
            Gizmos.color = Color.white;
            Gizmos.matrix = Matrix4x4.identity;
        }
    }
}
