/*
 * Exercises the planar mirror against the stubbed render host. MirrorScene builds a main camera
 * and a mirror in the Startup scene, and each test steps the host and reads the render requests it
 * has recorded. Shown reads back which texture the mirror's renderer was handed through its
 * property block. The tests cover the mirrored camera pose, the oblique near plane, which camera
 * the mirror renders for, the normal axis and resolution scale, and teardown when the mirror is
 * disabled.
 */
using System.Linq;
using Stubs;
using UnityEngine;
using Xunit;
using Axis = PlanarMirrorURP.NormalAxis;

// The planar mirror on the render pipeline stand-in.
public class MirrorTests
{
    // A 4 x 3 m mirror on the plane z = 5, facing the main camera, which stands in front of it.
    static (PlanarMirrorURP, Camera) MirrorScene()
    {
        PlanarMirrorURP mirror = null;
        Camera cam = null;
        // The callback builds the objects only when the Startup scene loads, so they exist once
        // LoadScene(0) returns and the locals are captured for the return value.
        GameScenes.Register(scene =>
        {
            if (scene != "Startup") return;
            cam = GameScenes.Obj("Eye", null, typeof(Camera)).GetComponent<Camera>();
            cam.tag = "MainCamera";
            // The camera is both pitched and yawed, so a mirrored forward that is right for every
            // component, not just an axis-aligned one, is needed to pass.
            cam.transform.SetPositionAndRotation(new Vector3(1, 1.5f, 0), Quaternion.Euler(10, 20, 0));
            mirror = GameScenes.Obj("Mirror", null, typeof(MeshRenderer), typeof(PlanarMirrorURP)).GetComponent<PlanarMirrorURP>();
            // A yaw of 180 points the mirror's local forward at world -z, toward the camera at z =
            // 0, so its plane is z = 5.
            mirror.transform.SetPositionAndRotation(new Vector3(0, 1, 5), Quaternion.Euler(0, 180, 0));
            mirror.transform.localScale = new Vector3(4, 3, 0.01f);
        });
        Host.LoadScene(0);
        return (mirror, cam);
    }

    static Texture Shown(PlanarMirrorURP mirror)
    {
        // The texture is read from the renderer's property block, where the mirror sets it per
        // renderer, and not from a shared material.
        var block = new MaterialPropertyBlock();
        mirror.GetComponent<Renderer>().GetPropertyBlock(block);
        return block.GetTexture(mirror.textureProperty);
    }

    static bool Near(Vector3 a, Vector3 b) => Vector3.Distance(a, b) < 1e-3f;

    [Fact]
    public void Mirror_RendersTheReflectionForTheCameraInFrontOfIt_EachFrame_UntilDisabled()
    {
        var (mirror, cam) = MirrorScene();
        var reflectionCam = mirror.Get<Camera>("_reflectionCam");
        // The reflection camera stays disabled and hidden, so it renders only through the explicit
        // requests the host records, never in the normal camera loop.
        Assert.False(reflectionCam.enabled);
        Assert.Equal(HideFlags.HideAndDontSave, reflectionCam.gameObject.hideFlags);
        Assert.Same(Texture2D.blackTexture, Shown(mirror));

        // Two steps give two requests, one per frame; the second is inspected.
        Host.Step(2);
        Assert.Equal(2, Host.RenderRequests.Count);
        var r = Host.RenderRequests[1];
        Assert.Same(reflectionCam, r.Camera);
        Assert.Same(r.Destination, Shown(mirror));
        // The default texture is half of a 1920 x 1080 screen; the scale theory below gives 480 x
        // 270 at 0.25 and the full size at 1.
        Assert.Equal((960, 540), (r.Destination.width, r.Destination.height));
        // Mirrored across z = 5: the position, forward and up flip their z.
        Vector3 f = cam.transform.forward, u = cam.transform.up;
        // Mirroring across z = 5 sends the camera's z of 0 to 2 * 5 - 0 = 10, with x and y
        // unchanged.
        Assert.True(Near(new Vector3(1, 1.5f, 10), r.Position), $"{r.Position}");
        Assert.True(Near(new Vector3(f.x, f.y, -f.z), r.Rotation * Vector3.forward));
        Assert.True(Near(new Vector3(u.x, u.y, -u.z), r.Rotation * Vector3.up));
        // The mirrored view sees a point where the camera sees its mirror image, and the oblique
        // near plane lies on the mirror, pushed out by clipPlaneOffset.
        Assert.True(Near(cam.worldToCameraMatrix.MultiplyPoint(new Vector3(2, 0.3f, 9)), r.WorldToCamera.MultiplyPoint(new Vector3(2, 0.3f, 1))));
        // A point on the mirror plane, moved clipPlaneOffset toward the camera side, taken into
        // the reflection camera's view space.
        var v = r.WorldToCamera.MultiplyPoint(new Vector3(0.5f, 1.2f, 5 - mirror.clipPlaneOffset));
        var clip = r.Projection * new Vector4(v.x, v.y, v.z, 1);
        // An NDC depth of -1, to three places, puts that point exactly on the near plane, so the
        // oblique projection clips at the offset mirror plane.
        Assert.Equal(-1f, clip.z / clip.w, 3);
        // Culling is inverted only on the request, because mirroring flips triangle winding; the
        // global GL flag is left off once the render is done.
        Assert.True(r.InvertCulling && !GL.invertCulling);

        // Disabling stops further requests, destroys the reflection camera (so it compares equal
        // to null) and releases its render texture.
        mirror.enabled = false;
        Host.Step();
        Assert.Equal(2, Host.RenderRequests.Count);
        Assert.True(reflectionCam == null);
        Assert.False(r.Destination.IsCreated());
    }

    [Fact]
    public void Mirror_RendersOnlyForTheSourceCamera_AndOnlyWhenItSeesTheMirror()
    {
        var (mirror, cam) = MirrorScene();
        // Looking away, the main camera, which is the source, never sees the mirror, and the other
        // camera is not the source, so the frame makes no request.
        cam.transform.rotation = Quaternion.Euler(0, 180, 0);          // the main camera looks away
        var other = GameScenes.Obj("Other", null, typeof(Camera)).GetComponent<Camera>();
        other.transform.position = new Vector3(-1, 1, 2);               // sees it, but is not the source
        Host.Step();
        Assert.Empty(Host.RenderRequests);
        Assert.Same(Texture2D.blackTexture, Shown(mirror));

        // An explicit sourceCamera wins over the main camera: the other camera at z = 2 mirrors to
        // z = 8.
        mirror.sourceCamera = other;
        Host.Step();
        Assert.True(Near(new Vector3(-1, 1, 8), Host.RenderRequests.Single().Position));

        mirror.sourceCamera = null;
        // RenderRequests accumulates across frames, so the count going from 1 to 2 is one new
        // request: only the other camera sees the mirror, and the main camera still looks away.
        cam.tag = "Untagged";                                           // no main camera: each game camera is its own source
        Host.Step();
        Assert.Equal(2, Host.RenderRequests.Count);
        // A scene view camera is never a source, so this frame adds nothing.
        other.cameraType = CameraType.SceneView;
        Host.Step();
        Assert.Equal(2, Host.RenderRequests.Count);
    }

    /// <summary>
    /// Each row turns the mirror so that its chosen normal points along world -z on the same plane
    /// z = 5: forward with a yaw of 180, up with a pitch of -90, and the custom back vector with no
    /// rotation. The scale then sizes the texture, and a scale of 0 still yields a 1 x 1 texture.
    /// </summary>
    [Theory]
    [InlineData(Axis.Forward, 0f, 180f, 0.25f, 480, 270)]
    [InlineData(Axis.Up, -90f, 0f, 0f, 1, 1)]
    [InlineData(Axis.Custom, 0f, 0f, 1f, 1920, 1080)]
    public void Mirror_PlaneFollowsTheNormalAxis_AndTextureTheResolutionScale(Axis axis, float ex, float ey, float scale, int w, int h)
    {
        var (mirror, _) = MirrorScene();
        mirror.normalAxis = axis;
        mirror.customNormalLocal = Vector3.back;
        mirror.resolutionScale = scale;
        mirror.transform.rotation = Quaternion.Euler(ex, ey, 0);
        Host.Step();
        var r = Host.RenderRequests.Single();
        Assert.True(Near(new Vector3(1, 1.5f, 10), r.Position), $"{r.Position}");
        Assert.Equal((w, h), (r.Destination.width, r.Destination.height));
    }
}
