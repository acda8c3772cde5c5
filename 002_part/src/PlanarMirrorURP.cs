/*
 * Renders a planar reflection for the attached renderer under URP and hands it to the renderer's
 * material through a property block. On enable it creates a hidden, disabled reflection camera,
 * binds a black texture, and subscribes to the pipeline's per-camera begin event. On disable it
 * unsubscribes and destroys the camera and render texture. For each camera about to render, the
 * handler keeps only the resolved source camera whose frustum touches the mirror bounds. It then
 * sizes the texture, copies camera settings, mirrors the view across the plane with an oblique
 * near plane, and submits a single-camera render into the texture. A reentrancy flag and a camera
 * identity check stop the reflection render from starting another reflection.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

[ExecuteAlways]
[DisallowMultipleComponent]
[RequireComponent(typeof(Renderer))]
public class PlanarMirrorURP : MonoBehaviour
{
    /// <summary>
    /// Picks which axis of the transform is the mirror normal. Custom rotates customNormalLocal
    /// into world space.
    /// </summary>
    public enum NormalAxis
    {
        Forward,
        Up,
        Right,
        Custom
    }

    [Tooltip("If null, uses Camera.main or the current game camera.")]
    public Camera sourceCamera;

    [Tooltip("Quad usually = Forward (+Z). Plane primitive usually = Up (+Y).")]
    public NormalAxis normalAxis = NormalAxis.Forward;

    [Tooltip("Used only when NormalAxis = Custom. Interpreted in local space.")]
    public Vector3 customNormalLocal = Vector3.forward;

    [Tooltip("If the pivot is not on the mirror plane, set this to a local-space point on the plane.")]
    public Vector3 planePointLocalOffset = Vector3.zero;

    /// <summary>
    /// Multiplies the source camera's pixel size, with rounding. For example, 1920x1080 at 0.5
    /// gives a 960x540 texture.
    /// </summary>
    public float resolutionScale = 0.5f;

    [Tooltip("Exclude the mirror layer here to prevent recursive rendering.")]
    public LayerMask reflectionMask = ~0;

    [Tooltip("Pushes the clip plane slightly to avoid z-fighting near the mirror surface.")]
    public float clipPlaneOffset = 0.02f;

    public bool reflectSkybox = true;
    public bool disablePostProcessing = true;
    public bool disableShadows = true;

    [Tooltip(">= 0 forces a specific URP Renderer index. -1 tries to match the source camera, else uses URP default.")]
    public int rendererIndexOverride = -1;

    /// <summary>
    /// Converted to a property ID only in OnEnable, so a change takes effect after the component is
    /// re-enabled.
    /// </summary>
    public string textureProperty = "_MirrorTex";

    private Renderer _renderer;
    /// <summary>
    /// Reused for every bind, so the texture is set per renderer without writing to the shared
    /// material.
    /// </summary>
    private MaterialPropertyBlock _mpb;
    private Camera _reflectionCam;
    private UniversalAdditionalCameraData _reflectionCamData;
    private RenderTexture _rt;
    private int _texId;
    /// <summary>
    /// True only while RenderReflection submits its request, so begin events raised during that
    /// render return early.
    /// </summary>
    private bool _isRenderingReflection;

    private void OnEnable()
    {
        _renderer = GetComponent<Renderer>();
        if (_mpb == null)
        {
            _mpb = new MaterialPropertyBlock();
        }

        _texId = Shader.PropertyToID(textureProperty);
        EnsureReflectionCamera();
        // The material samples black until the first reflection has been rendered into _rt.
        ApplyMaterialTexture(Texture2D.blackTexture);

        // Paired with the removal in OnDisable. With ExecuteAlways this also runs in edit mode.
        RenderPipelineManager.beginCameraRendering += OnBeginCameraRendering;
    }

    private void OnDisable()
    {
        RenderPipelineManager.beginCameraRendering -= OnBeginCameraRendering;
        Cleanup();
    }

    private void OnBeginCameraRendering(ScriptableRenderContext context, Camera currentCamera)
    {
        if (_isRenderingReflection)
        {
            return;
        }

        // The reflection camera raises the same begin event when its request renders, so it must
        // be ignored here.
        if (_reflectionCam != null && currentCamera == _reflectionCam)
        {
            return;
        }

        if (currentCamera == null || _renderer == null)
        {
            return;
        }

        Camera src = ResolveSourceCamera(currentCamera);
        if (src == null)
        {
            return;
        }

        // Only the resolved source camera drives a render. Other cameras, such as the scene view,
        // see whatever _rt last held.
        if (currentCamera != src)
        {
            return;
        }

        // If the renderer's world bounds lie outside the source frustum, no render happens and the
        // texture keeps its previous contents.
        Plane[] planes = GeometryUtility.CalculateFrustumPlanes(src);
        if (!GeometryUtility.TestPlanesAABB(planes, _renderer.bounds))
        {
            return;
        }

        // Repeated here because the Unity null check is also true after the camera object has been
        // destroyed since OnEnable.
        EnsureReflectionCamera();
        EnsureRenderTexture(src);
        CopyCameraSettings(src);
        RenderReflection(src);
    }

    /// <summary>
    /// Lookup order is the explicit field, then Camera.main, then the current camera if it is a
    /// game camera. Otherwise it returns null and nothing renders.
    /// </summary>
    private Camera ResolveSourceCamera(Camera currentCamera)
    {
        if (sourceCamera != null)
        {
            return sourceCamera;
        }

        Camera main = Camera.main;
        if (main != null)
        {
            return main;
        }

        if (currentCamera.cameraType == CameraType.Game)
        {
            return currentCamera;
        }

        return null;
    }

    /// <summary>
    /// Not normalized here. RenderReflection normalizes the result and rejects a near-zero vector.
    /// </summary>
    private Vector3 GetPlaneNormalWS()
    {
        switch (normalAxis)
        {
            case NormalAxis.Forward:
                return transform.forward;
            case NormalAxis.Up:
                return transform.up;
            case NormalAxis.Right:
                return transform.right;
            default:
                return transform.TransformDirection(customNormalLocal);
        }
    }

    private Vector3 GetPlanePointWS()
    {
        // TransformPoint applies scale as well as rotation and position to the offset.
        return transform.TransformPoint(planePointLocalOffset);
    }

    private void EnsureReflectionCamera()
    {
        if (_reflectionCam != null)
        {
            return;
        }

        GameObject camGO = new GameObject(name + "_PlanarMirrorCamera");
        // Hidden and not saved with the scene, so Cleanup must destroy it explicitly.
        camGO.hideFlags = HideFlags.HideAndDontSave;

        _reflectionCam = camGO.AddComponent<Camera>();
        // Kept disabled so Unity never renders it on its own. It renders only through the request
        // in RenderReflection.
        _reflectionCam.enabled = false;

        _reflectionCamData = camGO.AddComponent<UniversalAdditionalCameraData>();
        _reflectionCamData.renderType = CameraRenderType.Base;
        _reflectionCamData.renderPostProcessing = !disablePostProcessing;
        _reflectionCamData.renderShadows = !disableShadows;
        _reflectionCamData.antialiasing = AntialiasingMode.None;
        _reflectionCamData.allowXRRendering = false;
    }

    private void EnsureRenderTexture(Camera src)
    {
        int width = Mathf.Max(1, Mathf.RoundToInt(src.pixelWidth * resolutionScale));
        int height = Mathf.Max(1, Mathf.RoundToInt(src.pixelHeight * resolutionScale));

        // The texture is reused while the scaled size is unchanged. A resize of the source view
        // releases and recreates it.
        if (_rt != null && _rt.width == width && _rt.height == height)
        {
            return;
        }

        if (_rt != null)
        {
            _rt.Release();
            DestroySafe(_rt);
            _rt = null;
        }

        // The 16-bit depth buffer lets the reflected scene depth-test correctly.
        RenderTextureDescriptor desc = new RenderTextureDescriptor(width, height, RenderTextureFormat.ARGB32, 16);
        desc.msaaSamples = 1;
        desc.useMipMap = false;
        desc.autoGenerateMips = false;
        desc.sRGB = QualitySettings.activeColorSpace == ColorSpace.Linear;
        desc.dimension = TextureDimension.Tex2D;
        desc.volumeDepth = 1;

        _rt = new RenderTexture(desc);
        _rt.name = name + "_PlanarMirrorRT";
        _rt.filterMode = FilterMode.Bilinear;
        _rt.wrapMode = TextureWrapMode.Clamp;
        _rt.Create();

        // Rebinds at once so the material never points at the destroyed texture.
        ApplyMaterialTexture(_rt);
    }

    private void CopyCameraSettings(Camera src)
    {
        // CopyFrom also copies enabled and targetTexture, so both are overwritten right after.
        _reflectionCam.CopyFrom(src);
        _reflectionCam.enabled = false;
        _reflectionCam.targetTexture = null;
        _reflectionCam.cullingMask = reflectionMask.value;
        _reflectionCam.useOcclusionCulling = false;

        // With reflectSkybox true, the clear flags copied from the source camera are kept.
        if (!reflectSkybox)
        {
            _reflectionCam.clearFlags = CameraClearFlags.SolidColor;
            _reflectionCam.backgroundColor = Color.black;
        }

        UniversalAdditionalCameraData srcData = src.GetUniversalAdditionalCameraData();
        if (srcData != null && _reflectionCamData != null)
        {
            _reflectionCamData.renderType = CameraRenderType.Base;

            UniversalRenderPipelineAsset urpAsset = GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;
            int rendererIndex = -1;

            // Renderer choice order is the override, then the source camera's own renderer, then
            // the asset default. If all fail, the current renderer is left as is.
            if (rendererIndexOverride >= 0)
            {
                rendererIndex = rendererIndexOverride;
            }
            else if (urpAsset != null)
            {
                rendererIndex = FindRendererIndex(urpAsset, srcData.scriptableRenderer);
            }

            if (rendererIndex < 0 && urpAsset != null)
            {
                rendererIndex = GetDefaultRendererIndex(urpAsset);
            }

            if (rendererIndex >= 0)
            {
                _reflectionCamData.SetRenderer(rendererIndex);
            }

            _reflectionCamData.volumeLayerMask = srcData.volumeLayerMask;
            _reflectionCamData.volumeTrigger = srcData.volumeTrigger;
            _reflectionCamData.renderPostProcessing = !disablePostProcessing;
            _reflectionCamData.renderShadows = !disableShadows;
            _reflectionCamData.allowXRRendering = false;
        }
    }

    private void RenderReflection(Camera src)
    {
        Vector3 planePoint = GetPlanePointWS();
        Vector3 planeNormal = GetPlaneNormalWS();

        // This guards against a zero customNormalLocal, which has no plane.
        if (planeNormal.sqrMagnitude < 1e-6f)
        {
            return;
        }

        planeNormal.Normalize();

        // Plane equation n·x + d = 0. For a normal of (0,1,0) through (0,2,0), d is -2.
        float d = -Vector3.Dot(planeNormal, planePoint);
        Vector4 plane = new Vector4(planeNormal.x, planeNormal.y, planeNormal.z, d);

        Matrix4x4 reflection = CalculateReflectionMatrix(plane);

        // The transform gets a proper rotation built from reflected axes. The mirror flip itself
        // exists only in the matrix below.
        Vector3 reflectedPos = ReflectPoint(src.transform.position, planePoint, planeNormal);
        Vector3 reflectedForward = Vector3.Reflect(src.transform.forward, planeNormal);
        Vector3 reflectedUp = Vector3.Reflect(src.transform.up, planeNormal);

        _reflectionCam.transform.SetPositionAndRotation(
            reflectedPos,
            Quaternion.LookRotation(reflectedForward, reflectedUp));

        // World points are mirrored first, then viewed by the source camera. This explicit matrix
        // overrides the transform for this render.
        Matrix4x4 worldToCameraMatrix = src.worldToCameraMatrix * reflection;

        // The plane is moved into mirrored camera space and shifted clipPlaneOffset along the
        // normal. A sideSign of 1 keeps the side the normal points to.
        Vector4 clipPlaneCameraSpace = CameraSpacePlane(
            worldToCameraMatrix,
            planePoint,
            planeNormal,
            1.0f,
            clipPlaneOffset);

        Matrix4x4 projectionMatrix = src.projectionMatrix;
        // The near plane is replaced by the mirror plane, so geometry behind the mirror is clipped
        // from the reflection.
        projectionMatrix = CalculateObliqueMatrix(projectionMatrix, clipPlaneCameraSpace);

        // The reflection matrix reverses triangle winding, so culling is inverted for this render
        // and restored in finally.
        bool oldInvert = GL.invertCulling;
        GL.invertCulling = !oldInvert;

        _isRenderingReflection = true;

        try
        {
            _reflectionCam.worldToCameraMatrix = worldToCameraMatrix;
            _reflectionCam.projectionMatrix = projectionMatrix;
            _reflectionCam.cullingMatrix = projectionMatrix * worldToCameraMatrix;

            UniversalRenderPipeline.SingleCameraRequest request = new UniversalRenderPipeline.SingleCameraRequest();
            request.destination = _rt;

            // If the pipeline rejects the request, _rt keeps its previous image.
            if (RenderPipeline.SupportsRenderRequest(_reflectionCam, request))
            {
                RenderPipeline.SubmitRenderRequest(_reflectionCam, request);
            }

            ApplyMaterialTexture(_rt);
        }
        finally
        {
            // These run even on an exception, so the camera follows its transform again and the
            // global culling flag is not left inverted.
            _reflectionCam.ResetWorldToCameraMatrix();
            _reflectionCam.ResetProjectionMatrix();
            _reflectionCam.ResetCullingMatrix();
            GL.invertCulling = oldInvert;
            _isRenderingReflection = false;
        }
    }

    private void ApplyMaterialTexture(Texture texture)
    {
        if (_renderer == null)
        {
            return;
        }

        // Reading the block first preserves any other properties already set on this renderer.
        _renderer.GetPropertyBlock(_mpb);
        _mpb.SetTexture(_texId, texture != null ? texture : Texture2D.blackTexture);
        _renderer.SetPropertyBlock(_mpb);
    }

    /// <summary>
    /// Needs a unit normal. With point (0,5,0), plane point at the origin and normal up, distance
    /// is 5 and the result is (0,-5,0).
    /// </summary>
    private static Vector3 ReflectPoint(Vector3 point, Vector3 planePoint, Vector3 planeNormal)
    {
        float distance = Vector3.Dot(planeNormal, point - planePoint);
        return point - 2.0f * distance * planeNormal;
    }

    /// <summary>
    /// Needs unit xyz. For plane (0,1,0,-2), m11 is -1 and m13 is 4, so y=5 maps to -1, mirrored
    /// about y=2.
    /// </summary>
    private static Matrix4x4 CalculateReflectionMatrix(Vector4 plane)
    {
        Matrix4x4 reflectionMat = Matrix4x4.identity;

        reflectionMat.m00 = 1f - 2f * plane.x * plane.x;
        reflectionMat.m01 = -2f * plane.x * plane.y;
        reflectionMat.m02 = -2f * plane.x * plane.z;
        reflectionMat.m03 = -2f * plane.w * plane.x;

        reflectionMat.m10 = -2f * plane.y * plane.x;
        reflectionMat.m11 = 1f - 2f * plane.y * plane.y;
        reflectionMat.m12 = -2f * plane.y * plane.z;
        reflectionMat.m13 = -2f * plane.w * plane.y;

        reflectionMat.m20 = -2f * plane.z * plane.x;
        reflectionMat.m21 = -2f * plane.z * plane.y;
        reflectionMat.m22 = 1f - 2f * plane.z * plane.z;
        reflectionMat.m23 = -2f * plane.w * plane.z;

        reflectionMat.m30 = 0f;
        reflectionMat.m31 = 0f;
        reflectionMat.m32 = 0f;
        reflectionMat.m33 = 1f;

        return reflectionMat;
    }

    private static Vector4 CameraSpacePlane(
        Matrix4x4 worldToCamera,
        Vector3 position,
        Vector3 normal,
        float sideSign,
        float offset)
    {
        Vector3 offsetPos = position + normal * offset;
        Vector3 cameraPosition = worldToCamera.MultiplyPoint(offsetPos);
        // Normalized after transforming, so the w term is a true signed distance in camera space.
        Vector3 cameraNormal = worldToCamera.MultiplyVector(normal).normalized * sideSign;

        return new Vector4(
            cameraNormal.x,
            cameraNormal.y,
            cameraNormal.z,
            -Vector3.Dot(cameraPosition, cameraNormal));
    }

    private static float Sign(float value)
    {
        // Zero counts as positive, so a component of exactly zero still picks a valid corner in
        // CalculateObliqueMatrix.
        return value >= 0f ? 1f : -1f;
    }

    // Unity's oblique projection formula.
    private static Matrix4x4 CalculateObliqueMatrix(Matrix4x4 projection, Vector4 clipPlaneCameraSpace)
    {
        // q is the frustum corner opposite the clip plane, taken back into camera space. Scaling
        // the plane by 2/(plane·q) makes that corner land on the far plane.
        Vector4 q = projection.inverse * new Vector4(
            Sign(clipPlaneCameraSpace.x),
            Sign(clipPlaneCameraSpace.y),
            1f,
            1f);

        Vector4 c = clipPlaneCameraSpace * (2.0f / Vector4.Dot(clipPlaneCameraSpace, q));

        // Indices 2, 6, 10 and 14 form the third row of the column-major matrix. Indices 3, 7, 11
        // and 15 form the fourth.
        projection[2] = c.x - projection[3];
        projection[6] = c.y - projection[7];
        projection[10] = c.z - projection[11];
        projection[14] = c.w - projection[15];

        return projection;
    }

    /// <summary>
    /// Reads a non-public field by reflection. It returns 0 if the field is missing or not an int.
    /// </summary>
    private static int GetDefaultRendererIndex(UniversalRenderPipelineAsset asset)
    {
        FieldInfo field = typeof(UniversalRenderPipelineAsset).GetField(
            "m_DefaultRendererIndex",
            BindingFlags.NonPublic | BindingFlags.Instance);

        if (field != null)
        {
            object value = field.GetValue(asset);
            if (value is int)
            {
                return (int)value;
            }
        }

        return 0;
    }

    private static int GetRendererCount(UniversalRenderPipelineAsset asset)
    {
        FieldInfo field = typeof(UniversalRenderPipelineAsset).GetField(
            "m_RendererDataList",
            BindingFlags.NonPublic | BindingFlags.Instance);

        if (field != null)
        {
            object value = field.GetValue(asset);
            ScriptableRendererData[] list = value as ScriptableRendererData[];
            if (list != null)
            {
                return list.Length;
            }
        }

        // Falls back to 1 so FindRendererIndex still checks index 0.
        return 1;
    }

    private static int FindRendererIndex(UniversalRenderPipelineAsset asset, ScriptableRenderer target)
    {
        if (asset == null || target == null)
        {
            return -1;
        }

        int count = Mathf.Max(1, GetRendererCount(asset));
        for (int i = 0; i < count; i++)
        {
            // Compares renderer instances by reference against the source camera's renderer.
            if (asset.GetRenderer(i) == target)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Nulls every field it frees, so the next OnEnable builds a fresh camera and texture.
    /// </summary>
    private void Cleanup()
    {
        if (_reflectionCam != null)
        {
            DestroySafe(_reflectionCam.gameObject);
            _reflectionCam = null;
            _reflectionCamData = null;
        }

        if (_rt != null)
        {
            _rt.Release();
            DestroySafe(_rt);
            _rt = null;
        }
    }

    private static void DestroySafe(Object obj)
    {
        if (obj == null)
        {
            return;
        }

        // Destroy is deferred and allowed only in play mode. In edit mode the object is destroyed
        // immediately.
        if (Application.isPlaying)
        {
            Destroy(obj);
        }
        else
        {
            DestroyImmediate(obj);
        }
    }
}
