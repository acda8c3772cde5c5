// Stand-in for Unity's scriptable render pipeline core: RenderPipelineManager, RenderPipeline, GraphicsSettings (Unity engine, not available from a registry).
using System;
using System.Collections.Generic;
using Stubs;

namespace UnityEngine.Rendering
{
    public struct ScriptableRenderContext { }

    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;

        // Each subscriber runs on its own, so one that throws is logged and the rest still run.
        internal static void BeginCamera(Camera camera)
        {
            var handlers = beginCameraRendering;
            if (handlers == null) return;
            foreach (Action<ScriptableRenderContext, Camera> h in handlers.GetInvocationList())
            {
                try { h(default, camera); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static void ClearSubscribers() => beginCameraRendering = null;
    }

    public abstract class RenderPipelineAsset : ScriptableObject { }

    public static class GraphicsSettings
    {
        public static RenderPipelineAsset currentRenderPipeline { get; internal set; }
    }

    public abstract class RenderPipeline
    {
        internal static readonly List<RenderRequest> requests = new List<RenderRequest>();

        public static bool SupportsRenderRequest<RequestData>(Camera camera, RequestData data) =>
            camera != null && data is Universal.UniversalRenderPipeline.SingleCameraRequest;

        // Nothing is drawn: the request is recorded with the camera's pose and matrices of this moment,
        // and the camera's rendering is announced as a render pipeline does.
        public static void SubmitRenderRequest<RequestData>(Camera camera, RequestData data)
        {
            if (!SupportsRenderRequest(camera, data))
            {
                Debug.LogError($"The render pipeline does not support the request {typeof(RequestData).Name}.");
                return;
            }
            requests.Add(new RenderRequest
            {
                Camera = camera,
                Request = data,
                Destination = (data as Universal.UniversalRenderPipeline.SingleCameraRequest)?.destination,
                Frame = Time.frameCount,
                Position = camera.transform.position,
                Rotation = camera.transform.rotation,
                WorldToCamera = camera.worldToCameraMatrix,
                Projection = camera.projectionMatrix,
                Culling = camera.cullingMatrix,
                CullingMask = camera.cullingMask,
                InvertCulling = GL.invertCulling,
            });
            RenderPipelineManager.BeginCamera(camera);
        }
    }
}
