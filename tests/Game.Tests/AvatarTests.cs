/*
 * Runs the game's avatar code on the test host and checks what the player would see. Each test
 * calls GameScenes.Register, sometimes with a hook that receives each scene's name. It then loads
 * the menu or a level and advances simulated frames with Host.Step, StepSeconds or StepUntil.
 * Finally it checks positions, active objects, animator parameters and blend-shape weights. The
 * account values the skin loader reads, such as AccountInfo.equipped_skins, are static, so each
 * test sets the ones it needs before or while its scene loads.
 */
using System.Linq;
using Stubs;
using TMPro;
using UnityEngine;
using Xunit;

// The avatar's SkinLoader (menu and level), RandomRandomness and IdleAnimation.
public class AvatarTests
{
    /// <summary>
    /// Any equipped skin URL other than the default makes the skin loader download; the file name
    /// abc is the name the tests later find on the avatar object.
    /// </summary>
    const string OtherUrl = "https://models.example/v1/avatars/abc.glb";
    /// <summary>
    /// Where HideAvatar parks the menu avatar; ShowAvatar moves it to the origin instead.
    /// </summary>
    static readonly Vector3 HidePos = new Vector3(0, 5, 0);

    // The menu's avatar, waiting at the hidden place.
    static SkinLoader ToMenu()
    {
        GameScenes.Register();
        GameScenes.ToMenu();
        return Object.FindObjectOfType<SkinLoader>();
    }

    /// <summary>
    /// Angle in degrees between the bone's local rotation and identity, so 0 means the bone is
    /// untouched.
    /// </summary>
    static float Turn(Transform bone) => Quaternion.Angle(Quaternion.identity, bone.localRotation);
    /// <summary>
    /// Looks only at direct children; if no child has that name, Find gives null and this throws,
    /// so a wrong name fails loudly.
    /// </summary>
    static GameObject Child(Component c, string name) => c.transform.Find(name).gameObject;

    [Fact]
    public void MenuSkinLoader_ShowsDefault_MovesBetweenShownAndHidden_AndRefusesAnEmptyUrl()
    {
        var skin = ToMenu();
        var body = skin.Get<GameObject>("defaultCharacter");
        // With the default skin, the built-in character is shown with the menuMale controller, but
        // its animator stays off until ShowAvatar.
        skin.LoadMyFuckingAvatar();
        Assert.True(body.activeSelf);
        Assert.Same(body.GetComponent<Animator>(), skin.myAnimator);
        Assert.Same(skin.Get<RuntimeAnimatorController>("menuMale"), skin.myAnimator.runtimeAnimatorController);
        Assert.False(skin.myAnimator.enabled);           // still while hidden

        skin.ShowAvatar(false);
        Assert.Equal(Vector3.zero, skin.transform.position);
        Assert.True(skin.myAnimator.enabled && skin.myAnimator.GetCurrentAnimatorStateInfo(0).IsName("Special"));
        skin.HideAvatar();
        Assert.Equal(HidePos, skin.transform.position);
        Assert.False(body.activeSelf || skin.myAnimator.enabled);

        // An empty URL must end in the error panel with this title, and Exceptions() checks that
        // nothing was thrown on the way.
        AccountInfo.equipped_skins[0] = "";
        skin.LoadMyFuckingAvatar();
        Assert.True(UIStuff.errorPanel.activeSelf);
        Assert.Equal("Failed Loading Avatar", UIStuff.code.Get<TMP_Text>("_errorTitle").text);
        Assert.Empty(GameScenes.Exceptions());
    }

    [Fact]
    public void MenuSkinLoader_CustomUrl_ShowsThatAvatarInPlaceOfTheLoadingCharacter()
    {
        var skin = ToMenu();
        // Setting the URL before ShowAvatar makes the show start a download instead of using the
        // default body.
        AccountInfo.equipped_skins[0] = OtherUrl;
        skin.ShowAvatar(false);
        var loading = Child(skin, "Loading Character");
        Assert.True(loading.activeSelf && Child(skin, "Canvas").activeSelf);
        Assert.False(Child(skin, "Default").activeSelf);
        // Five frames in, the download must be under way but unfinished, so the bar's fill must
        // sit between 0.1 and 0.9.
        Host.Step(5);
        Assert.InRange(skin.Get<UnityEngine.UI.Image>("loadingBar").fillAmount, 0.1f, 0.9f);

        // StepUntil gives false if doneDownloading is still unset when its limit runs out, so a
        // stalled download fails the test instead of hanging.
        Assert.True(Host.StepUntil(() => skin.doneDownloading, 2));
        var avatar = Child(skin, "abc");
        Assert.Same(avatar.GetComponent<Animator>(), skin.myAnimator);
        Assert.Same(skin.Get<RuntimeAnimatorController>("menuFemale"), skin.myAnimator.runtimeAnimatorController);
        Assert.True(avatar.activeInHierarchy && skin.myAnimator.enabled);
        Assert.False(loading.activeSelf || Child(skin, "Canvas").activeSelf || UIStuff.errorPanel.activeSelf);
        Assert.Equal("no", skin.Get<string>("downloading"));
        Assert.Empty(GameScenes.Exceptions());
    }

    [Fact]
    public void MenuSkinLoader_DownloadCancelledByHideAvatar_ShowsItsNotice_AndNeverFinalises()
    {
        var skin = ToMenu();
        AccountInfo.equipped_skins[0] = OtherUrl;
        skin.ShowAvatar(false);
        var loading = Child(skin, "Loading Character").GetComponent<Animator>();
        // Hiding during the download cancels it; two seconds later there is still no abc child,
        // and myAnimator is still the loading character's.
        skin.HideAvatar();
        Assert.Equal(HidePos, skin.transform.position);
        Assert.Equal("Avatar download is canceled", GameScenes.LastNotification());
        Host.StepSeconds(2);
        Assert.Null(skin.transform.Find("abc"));
        Assert.Same(loading, skin.myAnimator);
        Assert.Equal("no", skin.Get<string>("downloading")); // nothing is left downloading
    }

    [Fact]
    public void LevelSkinLoader_CustomUrl_BecomesThePlayersAnimator_AndTheCountdownEndsWithNoException()
    {
        // The hook sets the URL only once Level 0 is reached, so only the level's skin loader sees
        // the custom avatar.
        GameScenes.Register(scene => { if (scene == "Level 0") AccountInfo.equipped_skins[0] = OtherUrl; });
        var player = GameScenes.StartLevel("Level 0", waitForTheStart: true);
        Assert.True(player.gameStarted);
        Assert.Equal("abc", player.myAnimator.name);
        Assert.Equal("Player Camera", player.myAnimator.transform.parent.name);   // first person
        Assert.True(player.myAnimator.GetBool("female"));
        Assert.True(player.myAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"));   // "skip" ended the standing
        Assert.Empty(GameScenes.Exceptions());
    }

    [Fact]
    public void Pockets_ShowTheAccountsAlmondWater_FromTheFirstCall()
    {
        bool shownAsTheLevelLoads = false;   // FinalizeSkin's call, before the new player's Start
        GameScenes.Register(scene =>
        {
            if (scene != "Level 0") return;
            AccountInfo.inventory = "75&0&4&2&0&90";
            // Reads the pocket at the moment sceneLoaded fires, showing it is already right before
            // any later frame could fix it.
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += (s, m) =>
                shownAsTheLevelLoads = CommonVars.ourPlayer.GetComponent<Inventory>().almondWaterPocket.activeSelf;
        });
        var inventory = GameScenes.StartLevel("Level 0").GetComponent<Inventory>();
        Assert.True(shownAsTheLevelLoads);
        Assert.True(inventory.almondWaterPocket.activeSelf);
        Assert.False(inventory.flashlightPocket.activeSelf);
    }

    [Fact]
    public void LevelSkinLoader_LateJoinerInACar_SkipsStandingAndIsPutBackInItsCar()
    {
        GameScenes.Register();
        GameScenes.StartLevel("Level 0");
        GameScenes.Obj("Driver Seat");
        // The callback fills the player's fields as it spawns, so the joiner arrives already
        // started and sitting in the Driver Seat made just above.
        var other = CommonVars.netRunner.Spawn(GameScenes.PlayerPrefab, new Vector3(3, 0, 3), Quaternion.identity, Fusion.PlayerRef.FromIndex(2), (r, o) =>
        {
            var p = o.GetComponent<Player>();
            p.username = "Late"; p.rank = "2"; p.avatar = GameScenes.DefaultAvatar;
            p.gameStarted = true; p.inAVehicle = "Driver Seat";
        });
        var skin = other.GetComponentInChildren<SkinLoader>(true);
        Assert.True(other.myAnimator.GetBool("skip"));
        Assert.False(other.myAnimator.GetBool("female"));
        Assert.Same(skin.transform, skin.Get<GameObject>("defaultCharacter").transform.parent);   // third person
        // The vehicle is cleared at once and only restored after about two seconds, which the 2.1
        // second step covers.
        Assert.Null(other.inAVehicle);
        Host.StepSeconds(2.1f);
        Assert.Equal("Driver Seat", other.inAVehicle);
    }

    [Theory]
    [InlineData("Knife", 0f, 90f, 270f)]
    [InlineData("Flashlight", -0.25f, 0f, 0f)]
    public void ShowItem_PutsItInTheRightHand_AndDontShowItemBackUnderItems(string item, float x, float ey, float ez)
    {
        GameScenes.Register();
        var skin = GameScenes.StartLevel("Level 0").GetComponentInChildren<SkinLoader>(true);
        string f = item == "Knife" ? "knife" : "flashlight";
        // Set returns the component, so both in-hand fields are chained to values that differ from
        // the resting pose.
        skin.Set(f + "PosInHand", new Vector3(0.1f, 0.2f, 0.3f)).Set(f + "RotInHand", Quaternion.Euler(0, 0, 90));
        var t = skin.Get<Transform>(f);
        skin.ShowItem(item);
        Assert.True(skin.myAnimator.GetBool(item));
        Assert.Equal("RightHand", t.parent.name);
        Assert.Equal(new Vector3(0.1f, 0.2f, 0.3f), t.localPosition);
        Assert.Equal(90f, t.localEulerAngles.z, 2);
        skin.DontShowItem(item);
        Assert.False(skin.myAnimator.GetBool(item));
        Assert.Same(skin.Get<Transform>("itemsParent"), t.parent);
        // The inline data gives the resting pose under itemsParent: the knife at the origin turned
        // (0, 90, 270), the flashlight at x = -0.25 with no turn.
        Assert.Equal(new Vector3(x, 0, 0), t.localPosition);
        Assert.True(Vector3.Distance(new Vector3(0, ey, ez), t.localEulerAngles) < 0.01f);
    }

    [Fact]
    public void StraightMeUp_TurnsTheAvatarTo180_ReturnsItToTheOrigin_AndDropsStrays()
    {
        var skin = ToMenu();
        skin.ShowAvatar(false);
        var body = skin.myAnimator.transform;
        body.SetLocalPositionAndRotation(new Vector3(1, 0, 0.5f), Quaternion.Euler(0, 90, 0));
        var strays = new[] { "Avatar A", "Avatar B" }.Select(n => GameScenes.Obj(n, skin.transform, typeof(Animator))).ToArray();
        skin.straightMeUp = true;
        // straightMeUp clears itself when done; by then the body must face 180 degrees about y
        // within a degree and sit within 0.2 of the origin.
        Assert.True(Host.StepUntil(() => !skin.straightMeUp, 3));
        Assert.True(Quaternion.Angle(Quaternion.Euler(0, 180, 0), body.rotation) <= 1f);
        Assert.True(body.localPosition.magnitude <= 0.2f);
        // == null is true for a destroyed object, so both stray animators must be gone.
        Assert.All(strays, s => Assert.True(s == null));
    }

    [Fact]
    public void RandomRandomness_StraightensTheSkinLoaderOnExit()
    {
        var rr = ScriptableObject.CreateInstance<RandomRandomness>().Set("parentIsSkinLoader", true);
        // Only Special carries the behaviour, and parentIsSkinLoader makes leaving that state set
        // straightMeUp on the skin loader.
        var skin = ToMenu().Set("menuMale", Host.Controller().State("Idle").State("Special", rr));
        skin.ShowAvatar(false);                       // plays "Special"
        Assert.False(skin.straightMeUp);
        skin.myAnimator.Play("Idle");
        Assert.True(skin.straightMeUp);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void RandomRandomness_GivesEveryWholeNumberFrom1To9_AndRootMotionOnlyWhenAsked(bool rootMotion)
    {
        GameScenes.Register();
        Host.LoadScene(0);
        Random.InitState(1);
        var rr = ScriptableObject.CreateInstance<RandomRandomness>().Set("enableRootMotion", rootMotion);
        var animator = GameScenes.Obj("Dancer", null, typeof(Animator)).GetComponent<Animator>();
        animator.runtimeAnimatorController = Host.Controller().State("A", rr).State("B", rr);
        // Alternating A and B makes every Play enter a state carrying the behaviour; the values
        // seen over 300 plays must be exactly the whole numbers 1 to 9.
        var seen = Enumerable.Range(0, 300).Select(i => { animator.Play(i % 2 == 0 ? "A" : "B"); return animator.GetFloat("Randomness"); }).ToHashSet();
        Assert.Equal(Enumerable.Range(1, 9).Select(i => (float)i).ToHashSet(), seen);
        Assert.Equal(rootMotion, animator.applyRootMotion);
    }

    // A rigged head with blink shapes, with or without eye bones.
    static IdleAnimation IdleModel(bool eyes)
    {
        IdleAnimation idle = null;
        GameScenes.Register(scene =>
        {
            if (scene != "Startup") return;
            var model = GameScenes.Obj("Model");
            Transform t = model.transform;
            // t moves to each new object, so each bone nests under the one before it and t ends at
            // Head, which is where the eyes go.
            foreach (string n in new[] { "Armature", "Hips", "Spine", "Spine1", "Spine2", "Neck", "Head" }) t = GameScenes.Obj(n, t).transform;
            if (eyes) { GameScenes.Obj("LeftEye", t); GameScenes.Obj("RightEye", t); }
            // Blend shape 0 is mouthSmile and 1 and 2 are the left and right blinks, the indexes
            // the test reads.
            GameScenes.Obj("Body", model.transform, typeof(SkinnedMeshRenderer)).GetComponent<SkinnedMeshRenderer>().sharedMesh =
                Host.BlendShapeMesh("Body", "mouthSmile", "eyeBlinkLeft", "eyeBlinkRight");
            idle = model.AddComponent<IdleAnimation>();
        });
        // A fixed seed makes the blink timing the same on every run.
        Random.InitState(1);
        Host.LoadScene(0);
        Host.Step();
        return idle;
    }

    [Fact]
    public void IdleAnimation_Blinks_Breathes_MovesTheEyes_AndRestoresWhenDisabled()
    {
        var idle = IdleModel(eyes: true);
        // Neck is not among the spine bones; the expected order is head, both eyes, then Spine,
        // Spine1, Spine2.
        Assert.Equal(new[] { "Head", "LeftEye", "RightEye", "Spine", "Spine1", "Spine2" },
            new[] { idle.headBone, idle.leftEyeBone, idle.rightEyeBone }.Concat(idle.spineBones).Select(b => b.name));
        var body = idle.headRenderer;
        Assert.Equal("Body", body.name);
        float firstBlink = -1, peak = 0;
        var spineTurn = new System.Collections.Generic.List<float>();
        // Steps until the first blink has reopened or 6.5 seconds pass, noting when the lids first
        // move, their peak weight and the Spine2 turn on each frame.
        while (Time.time < 6.5f && (firstBlink < 0 || body.GetBlendShapeWeight(1) > 0))
        {
            Host.Step();
            float w = Mathf.Max(body.GetBlendShapeWeight(1), body.GetBlendShapeWeight(2));
            if (w > 0 && firstBlink < 0) firstBlink = Time.time;
            peak = Mathf.Max(peak, w);
            spineTurn.Add(Turn(idle.spineBones[2]));
        }
        Assert.InRange(firstBlink, 2.5f, 6.2f);
        Assert.Equal(100f, peak, 3);
        Assert.Equal(0f, body.GetBlendShapeWeight(1) + body.GetBlendShapeWeight(2));
        Assert.True(spineTurn.Max() > 1f && spineTurn.Min() < 0.3f);      // breathing in and out
        Assert.True(Turn(idle.leftEyeBone) < 0.001f);  // the eyes wait for the lids
        Host.StepSeconds(0.1f);
        Assert.True(Turn(idle.leftEyeBone) > 0.01f);

        // Disabling must restore the bones and open the lids at once, with no frame stepped in
        // between.
        idle.enabled = false;
        Assert.All(new[] { idle.headBone, idle.leftEyeBone, idle.spineBones[2] }, b => Assert.True(Turn(b) < 0.001f));
        Assert.Equal(0f, body.GetBlendShapeWeight(1));
        idle.enabled = true;
        Assert.True(Host.StepUntil(() => body.GetBlendShapeWeight(1) > 0, 7)); // blinking again
    }

    [Fact]
    public void IdleAnimation_RigWithoutEyeBones_LeavesTheEyesUnset_AndTheHeadBreathing()
    {
        var idle = IdleModel(eyes: false);
        Assert.Null(idle.leftEyeBone);
        Assert.Null(idle.rightEyeBone);
        Assert.Contains(Host.Logs, l => l.Contains("Assign leftEyeBone"));
        float headTurn = 0;
        // Over 120 frames the head must at some point turn more than 0.3 degrees, with no eye
        // bones present.
        for (int i = 0; i < 120; i++) { Host.Step(); headTurn = Mathf.Max(headTurn, Turn(idle.headBone)); }
        Assert.True(headTurn > 0.3f, $"head turned {headTurn}");
    }
}
