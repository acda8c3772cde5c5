// The host surface of the rendering stand-ins (not Unity's API): recorded render requests, camera pixel size, meshes with blend shapes, the active pipeline asset.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Stubs
{
    // What RenderPipeline.SubmitRenderRequest was asked to render, with the camera as it was then.
    public sealed class RenderRequest
    {
        public Camera Camera;
        public object Request;
        public RenderTexture Destination;
        public int Frame;
        public Vector3 Position;
        public Quaternion Rotation;
        public Matrix4x4 WorldToCamera, Projection, Culling;
        public int CullingMask;
        public bool InvertCulling;
    }

    public static partial class Host
    {
        public static IReadOnlyList<RenderRequest> RenderRequests => RenderPipeline.requests;

        public static void SetPixelSize(Camera camera, int width, int height)
        {
            camera.pixelW = width;
            camera.pixelH = height;
        }

        public static Mesh BlendShapeMesh(string name, params string[] blendShapeNames)
        {
            var mesh = new Mesh { name = name };
            mesh.blendShapes.AddRange(blendShapeNames);
            return mesh;
        }

        public static RenderPipelineAsset PipelineAsset
        {
            get => GraphicsSettings.currentRenderPipeline;
            set => GraphicsSettings.currentRenderPipeline = value;
        }
    }
}
