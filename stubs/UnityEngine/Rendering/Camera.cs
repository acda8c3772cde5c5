// Stand-in for Unity's Camera, ReflectionProbe, GeometryUtility, GL and Gizmos (Unity engine, not available from a registry).
using System;
using System.Linq;

namespace UnityEngine
{
    public enum CameraType { Game = 1, SceneView = 2, Preview = 4, VR = 8, Reflection = 16 }
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        /// <summary>
        /// This stands for the screen size, which Unity takes from the display or game view; here
        /// it stays 1920 by 1080 unless copied from another camera.
        /// </summary>
        internal int pixelW = 1920, pixelH = 1080;
        [NonSerialized] Matrix4x4? worldToCamera, projection, culling;

        public static Camera main =>
            Engine.FindAll<Camera>(false).FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public bool useOcclusionCulling { get; set; } = true;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraType cameraType { get; set; } = CameraType.Game;
        public RenderTexture targetTexture { get; set; }

        public int pixelWidth => targetTexture ? targetTexture.width : pixelW;
        public int pixelHeight => targetTexture ? targetTexture.height : pixelH;
        public float aspect => pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight;

        // View space is right-handed: the camera looks down -Z.
        public Matrix4x4 worldToCameraMatrix
        {
            get => worldToCamera ?? Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
            set => worldToCamera = value;
        }
        public void ResetWorldToCameraMatrix() => worldToCamera = null;

        public Matrix4x4 projectionMatrix
        {
            get => projection ?? Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            set => projection = value;
        }
        public void ResetProjectionMatrix() => projection = null;

        public Matrix4x4 cullingMatrix
        {
            get => culling ?? projectionMatrix * worldToCameraMatrix;
            set => culling = value;
        }
        public void ResetCullingMatrix() => culling = null;

        // Copies the settings and the world pose; matrix overrides stay as they are.
        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane;
            depth = other.depth;
            cullingMask = other.cullingMask; useOcclusionCulling = other.useOcclusionCulling;
            clearFlags = other.clearFlags; backgroundColor = other.backgroundColor; cameraType = other.cameraType;
            pixelW = other.pixelW; pixelH = other.pixelH;
            targetTexture = other.targetTexture;
            enabled = other.enabled;
            transform.SetPositionAndRotation(other.transform.position, other.transform.rotation);
        }
    }

    /// <summary>
    /// This has an empty body and never captures anything, unlike Unity's probe, which renders a
    /// cubemap of its surroundings.
    /// </summary>
    public class ReflectionProbe : Behaviour { }

    public static class GeometryUtility
    {
        // Left, right, bottom, top, near, far; each normal points into the frustum.
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            var m = camera.cullingMatrix;
            Vector4 r0 = m.GetRow(0), r1 = m.GetRow(1), r2 = m.GetRow(2), r3 = m.GetRow(3);
            Vector4[] coeffs = { r3 + r0, r3 - r0, r3 + r1, r3 - r1, r3 + r2, r3 - r2 };
            var planes = new Plane[6];
            for (int i = 0; i < 6; i++)
            {
                var n = new Vector3(coeffs[i].x, coeffs[i].y, coeffs[i].z);
                float len = n.magnitude;
                planes[i] = len > 0f ? new Plane(n / len, coeffs[i].w / len) : new Plane(Vector3.zero, coeffs[i].w);
            }
            return planes;
        }

        // True when the box is inside or crosses the planes.
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 c = bounds.center, e = bounds.extents;
            foreach (var p in planes)
            {
                var n = p.normal;
                var corner = new Vector3(c.x + (n.x >= 0 ? e.x : -e.x), c.y + (n.y >= 0 ? e.y : -e.y), c.z + (n.z >= 0 ? e.z : -e.z));
                if (p.GetDistanceToPoint(corner) < 0f) return false;
            }
            return true;
        }
    }

    public static class GL
    {
        public static bool invertCulling { get; set; }
    }

    // Gizmos draw only in the editor; here they keep their state.
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawFrustum(Vector3 center, float fov, float maxRange, float minRange, float aspect) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
