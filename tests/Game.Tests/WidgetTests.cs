/*
 * Tests small MonoBehaviours, two animator helpers and the InputData struct, each advanced frame
 * by frame with Host. Make builds one object inside Host.Build, so a test's setup writes inspector
 * fields before Awake. Subtitles instead registers a callback that builds the manager when the
 * "Startup" scene loads. Private fields are written with Set and read with Get. Each test then
 * checks transforms, texts, colours, audio and animator parameters at chosen moments or over a
 * counted run of frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using RTLTMPro;
using Stubs;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using Xunit;
using static GameScenes;

/// <summary>Speech and subtitles, the small widgets, the animator behaviours, InputData.</summary>
public class WidgetTests
{
    // One object with its components, the inspector's fields set before Awake as a loading scene does.
    static T Make<T>(Action<T> setup = null, params Type[] more) where T : Component
    {
        T c = null;
        // T is appended after the extra types, so the components in `more` precede it in the list
        // given to Obj; setup runs inside the same Build call.
        Host.Build(() => { c = Obj(typeof(T).Name, null, more.Append(typeof(T)).ToArray()).GetComponent<T>(); setup?.Invoke(c); });
        return c;
    }

    // A subtitle manager in the start-up scene (its UIStuff picks the font): sub 0 is three lines (2 s, 3 s, 1 s), sub 1 one line.
    static (SubtitleManager, RTLTextMeshPro) Subtitles(int subOff)
    {
        SubtitleManager m = null;
        Register(scene =>
        {
            // The callback runs for every registered scene, but the manager is built only in
            // "Startup".
            if (scene != "Startup") return;
            m = UiObj("Subtitles", null, typeof(Animation), typeof(SubtitleManager)).GetComponent<SubtitleManager>();
            // The dialogue text and the Animation are private fields wired the way the inspector
            // would.
            m.Set("dialogue", Ui<RTLTextMeshPro>("Dialogue", m.transform)).Set("dialogueAnimator", m.GetComponent<Animation>());
            // Each line is a LocalizedString in the "Subs" table keyed by its name; wait[i] is how
            // long line i stays shown.
            Subtitle Sub(string[] lines, float[] wait) => new Subtitle { dialogue = lines.Select(l => new LocalizedString("Subs", l)).ToArray(), wait = wait };
            m.subs = new[] { Sub(new[] { "One", "Two", "Three" }, new[] { 2f, 3f, 1f }), Sub(new[] { "Four" }, new[] { 1f }) };
        });
        // Each entry localizes to its key in upper case, so "ONE" on screen proves the text went
        // through localization.
        foreach (string entry in new[] { "One", "Two", "Three", "Four" }) Host.SetLocalizedString("Subs", entry, entry.ToUpper());
        // Written before the scene loads, so the manager reads it when it starts.
        PlayerPrefs.SetInt("SubOFF", subOff);
        Host.LoadScene(0);
        return (m, m.Get<RTLTextMeshPro>("dialogue"));
    }

    [Fact]
    public void SpeechBubble_Say_ShowsTheLineFor7s_ANewLineRestartsTheTime()
    {
        Register();
        GameObject bubble = null;
        var sb = Make<SpeechBubble>(s => s.Set("speechBubble", bubble = Obj("Bubble", s.transform)).Set("speech", Ui<RTLTextMeshPro>("Speech", s.transform)));
        // The bubble starts hidden, so the first Say must show it.
        bubble.SetActive(false);
        Host.Step();
        sb.Say("Hello");
        Assert.True(bubble.activeSelf);
        // Said at 0 s and again at 5 s. At 11.5 s it is still shown, past the first line's 7 s, so
        // the second Say restarted the timer. It is hidden by 12.1 s, just after 5 + 7.
        Host.StepSeconds(5);
        sb.Say("Again");
        Host.StepSeconds(6.5f);
        Assert.True(bubble.activeSelf);
        Assert.Equal("Again", sb.Get<RTLTextMeshPro>("speech").text);
        Host.StepSeconds(0.6f);
        Assert.False(bubble.activeSelf);
    }

    [Fact]
    public void SubtitleManager_ShowsEachLineForItsWait_GoToNextSubStepsThrough()
    {
        var (m, text) = Subtitles(0);
        m.GoToNextSub();
        Host.Step();
        Assert.Equal("ONE", text.text);
        Assert.True(m.GetComponent<Animation>().isPlaying);
        // Times add up to 1.9, 2.1, 4.9, 5.1 and 8.1 s. ONE lasts its 2 s, TWO its 3 s, and THREE
        // stays shown after its 1 s wait.
        foreach (var (seconds, line) in new[] { (1.9f, "ONE"), (0.2f, "TWO"), (2.8f, "TWO"), (0.2f, "THREE"), (3f, "THREE") })
        {
            Host.StepSeconds(seconds);
            Assert.Equal(line, text.text);
        }
        // The next call moves on to sub 1.
        m.GoToNextSub();
        Host.Step();
        Assert.Equal("FOUR", text.text);
    }

    // A new subtitle during the second line cuts the running one short; with "SubOFF" = 1 nothing is shown at all.
    [Theory, InlineData(0, "FOUR"), InlineData(1, "")]
    public void SubtitleManager_ANewSubCutsTheOldOne_SubOFFShowsNothing(int subOff, string last)
    {
        var (m, text) = Subtitles(subOff);
        m.GoToNextSub();
        // At 2.2 s sub 0 is on its second line, TWO.
        Host.StepSeconds(2.2f);
        m.GoToNextSub();
        var shown = new List<string>();
        // 400 frames is about 6.7 s, longer than sub 0 would still need, so THREE would appear if
        // the old sub kept running.
        for (int i = 0; i < 400; i++) { Host.Step(); shown.Add(text.text); }
        Assert.Equal(last, shown.Last());
        Assert.DoesNotContain("THREE", shown);
    }

    [Fact]
    public void Tips_ShowsARandomTip()
    {
        Register();
        // A fixed seed makes the sequence of picks repeatable.
        UnityEngine.Random.InitState(11);
        string[] tips = { "Hide", "Run", "Drink almond water" };
        var t = Make<Tips>(x => x.Set("tips", tips), typeof(Text));
        var seen = new HashSet<string>();
        // Each off/on cycle picks a tip; over 40 cycles all three must appear and nothing else.
        for (int i = 0; i < 40; i++) { t.gameObject.SetActive(false); t.gameObject.SetActive(true); seen.Add(t.GetComponent<Text>().text); }
        Assert.Equal(tips.OrderBy(s => s), seen.OrderBy(s => s));
    }

    // At each change the slide that fades out is the one that was showing, and a different one fades in.
    [Theory, InlineData(false), InlineData(true)]
    public void SlideShow_CrossFadesItsSlides_InOrderOrAtRandom(bool random)
    {
        Register();
        Texture[] slides = { new Texture2D(1, 1) { name = "A" }, new Texture2D(1, 1) { name = "B" }, new Texture2D(1, 1) { name = "C" } };
        RawImage cur = null, next = null;
        Make<SlideShow>(s => s.Set("waitTime", 1.5f).Set("slides", slides).Set("random", random)
            .Set("currentSlide", cur = Ui<RawImage>("Current", s.transform)).Set("nextSlide", next = Ui<RawImage>("Next", s.transform)));
        // Both images start on slide A, so the first change must fade A out.
        cur.texture = next.texture = slides[0];
        var fadedIn = new List<Texture>();
        int last = 0;
        // 1200 frames is 20 s at 60 frames a second.
        for (int f = 0; f < 60 * 20; f++)
        {
            var showing = cur.texture;
            float alpha = next.color.a;
            Host.Step();
            // A rising alpha on nextSlide marks the start of a change. nextSlide now holds the
            // slide that was showing and fades it out, while currentSlide already holds the new
            // one.
            if (next.color.a <= alpha) continue;
            Assert.Same(showing, next.texture);
            Assert.NotSame(showing, cur.texture);
            // The ±3 frames absorb rounding at the start and end of the fade.
            if (fadedIn.Count > 0) Assert.InRange(f - last, 60 * 2.5f - 3, 60 * 2.5f + 3); // a one-second fade, then the 1.5 s wait
            last = f;
            fadedIn.Add(cur.texture);
        }
        Assert.True(fadedIn.Count >= 6);
        // In order, the slides fading in run B, C, A, B, … which is slides[i % 3] for i from 1.
        if (!random) Assert.Equal(Enumerable.Range(1, fadedIn.Count).Select(i => slides[i % 3]), fadedIn);
    }

    [Theory, InlineData(false), InlineData(true)]
    public void SwingTween_SwingsBetweenMinusAndPlusMax(bool rect)
    {
        Register();
        // The RectTransform row puts a RectTransform on the object.
        var s = Make<SwingTween>(x => x.Set("max", 2f).Set("speed", 0.5f), rect ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
        // Starts at x 5; after one frame x is -2, so the swing sets x outright rather than adding
        // to it.
        s.transform.localPosition = new Vector3(5, 3, 0);
        Host.Step();
        Assert.Equal(-2f, s.transform.localPosition.x, 1);
        // With speed 0.5 and max 2 the swing takes 4 s: -2 at the start, +2 after 2 s, -2 after 4
        // s, with y left at 3.
        Host.StepSeconds(2);
        Assert.Equal(2f, s.transform.localPosition.x, 1);
        Host.StepSeconds(2);
        Assert.Equal(-2f, s.transform.localPosition.x, 1);
        Assert.Equal(3f, s.transform.localPosition.y);
    }

    // Scale 1 pulses between about 1.0 and 1.2; a scale of 0.05 between its own size and the growth limit, never through zero.
    [Theory, InlineData(true, false, 1f), InlineData(false, true, 1f), InlineData(false, false, 0.05f)]
    public void PopJiggle_PopsUpThenPulsesNearTwiceItsMagnitude(bool growFirst, bool flipZ, float scale)
    {
        Register();
        // Speed is scaled along with size, so the 0.05 object pulses at the same relative rate.
        var p = Make<PopJiggle>(x => { x.Set("growFirst", growFirst).Set("flipZ", flipZ).Set("speed", 2f * scale).Set("rotate", true); x.transform.localScale = Vector3.one * scale; });
        Host.Step();
        // After one frame a growFirst object is still under 0.1; otherwise it is no larger than
        // its own scale.
        Assert.True(p.transform.localScale.x < (growFirst ? 0.1f : 1.01f * scale));
        var xs = new List<float>();
        for (int i = 0; i < 180; i++) { Host.Step(); xs.Add(p.transform.localScale.x); }
        // The first 60 frames are the pop-up and are skipped; after that x stays between the
        // listed minimum and about 1.2 times the scale.
        Assert.InRange(xs.Skip(60).Min(), scale == 1 ? 1f : 0.5f * scale, 1.1f * scale);
        Assert.InRange(xs.Skip(60).Max(), 1.15f * scale, 1.25f * scale);
        // flipZ leaves the z scale negative.
        Assert.Equal(flipZ ? -1 : 1, Math.Sign(p.transform.localScale.z));
        // With rotate set the object has turned to a y angle between 250 and 350 degrees after
        // these 181 frames.
        Assert.InRange(p.transform.eulerAngles.y, 250f, 350f);
    }

    [Fact]
    public void KeepGoingForward_PushesItTwoUnitsASecondAlongItsForward()
    {
        Register();
        var k = Make<KeepGoingForward>();
        // Turned 90 degrees about y, its forward points along +x, so one second moves x by 2 and
        // leaves z at 0.
        k.transform.rotation = Quaternion.Euler(0, 90, 0);
        Host.StepSeconds(1);
        Assert.Equal(2f, k.transform.position.x, 3);
        Assert.Equal(0f, k.transform.position.z, 3);
    }

    // Text that fits keeps its rect (200 x 40); text wider than the rect takes the rect's width and its own height.
    [Theory, InlineData("Hi", 52f), InlineData("A long line of speech", 55.2f)]
    public void ResizeImageBasedOnText_SizesTheImageToTheTextPlusPadding(string line, float height)
    {
        Register();
        Image image = null;
        Make<ResizeImageBasedOnText>(x =>
        {
            var text = Ui<RTLTextMeshPro>("Text", x.transform);
            text.text = line;
            text.rectTransform.sizeDelta = new Vector2(200, 40);
            x.Set("textComponent", text).Set("imageComponent", image = Ui<Image>("Image", x.transform));
        });
        Host.Step();
        // 200 wide plus 30 padding gives 230 in both rows.
        Assert.Equal(230f, image.rectTransform.sizeDelta.x, 3);
        // "Hi" keeps the rect's 40 plus 12 padding, 52; the long line's own height of 43.2 plus 12
        // gives 55.2.
        Assert.Equal(height, image.rectTransform.sizeDelta.y, 3);
    }

    [Fact]
    public void ToggleMyEmission_SwitchesTheEmissionColourAndTheLight()
    {
        Register();
        GameObject light = null;
        var t = Make<ToggleMyEmission>(x => x.Set("turnedOnColor", Color.yellow).Set("light", light = Obj("Light", x.transform)), typeof(MeshRenderer));
        // A Standard-shader material supplies _EmissionColor and the _EMISSION keyword.
        t.GetComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
        light.SetActive(false);
        // The light starts off, so the first toggle turns everything on and the second turns it
        // back off to black.
        foreach (bool on in new[] { true, false })
        {
            t.ToggleEmission();
            var mat = t.GetComponent<MeshRenderer>().material;
            Assert.Equal(on, light.activeSelf);
            Assert.Equal(on ? Color.yellow : Color.black, mat.GetColor("_EmissionColor"));
            Assert.Equal(on, mat.IsKeywordEnabled("_EMISSION"));
        }
    }

    [Theory, InlineData(false), InlineData(true)]
    public void RandomSoundPlayer2000_PlaysARandomClip_WithARandomPitchWhenAsked(bool randomizePitch)
    {
        Register();
        var clips = new[] { Host.Clip("Oof 1"), Host.Clip("Oof 2"), Host.Clip("Oof 3") };
        // playOnAwake is off, yet the source is playing right after Make, so the component starts
        // a clip itself.
        var r = Make<RandomSoundPlayer2000>(x => { x.sounds = clips; x.Set("randomizePitch", randomizePitch).GetComponent<AudioSource>().playOnAwake = false; }, typeof(AudioSource));
        var source = r.GetComponent<AudioSource>();
        Assert.True(source.isPlaying);
        var seen = new HashSet<AudioClip>();
        var pitches = new HashSet<float>();
        // Forty picks must hit all three clips.
        for (int i = 0; i < 40; i++) { r.RandomIt(); seen.Add(source.clip); pitches.Add(source.pitch); }
        Assert.Equal(3, seen.Count);
        Assert.All(pitches, p => Assert.InRange(p, 0.75f, 1.5f));
        // With random pitch every pick differs (40 values); without it the pitch stays one value,
        // also inside 0.75–1.5.
        Assert.Equal(randomizePitch ? 40 : 1, pitches.Count);
    }

    static Animator Animated(RuntimeAnimatorController controller)
    {
        // The controller is assigned before Awake, and one step lets the animator start.
        var a = Make<Animator>(x => x.runtimeAnimatorController = controller);
        Host.Step();
        return a;
    }

    [Fact]
    public void DisableBoolOnEnd_ClearsItsBoolWhenItsStateExits()
    {
        Register();
        var end = ScriptableObject.CreateInstance<DisableBoolOnEnd>();
        end.boolName = "Sitting";
        // The controller has two states, and only "Sit" carries the DisableBoolOnEnd behaviour.
        var a = Animated(Host.Controller().State("Idle").State("Sit", end));
        a.SetBool("Sitting", true);
        a.Play("Sit");
        Host.Step();
        Assert.True(a.GetBool("Sitting"));
        a.Play("Idle");
        // No frame is stepped after Play("Idle"), so the bool is cleared as soon as "Sit" is left.
        Assert.False(a.GetBool("Sitting"));
    }

    [Fact]
    public void AnimatorDebug_ScrollWheelSetsGoAndBack()
    {
        Register();
        var a = Make<AnimatorDebug>(null, typeof(Animator)).GetComponent<Animator>();
        Host.Step();
        // A positive scroll sets Go and leaves Back false; a negative scroll then sets Back.
        Host.SetAxis("Mouse ScrollWheel", 0.1f);
        Host.Step();
        Assert.True(a.GetBool("Go"));
        Assert.False(a.GetBool("Back"));
        Host.SetAxis("Mouse ScrollWheel", -0.1f);
        Host.Step();
        Assert.True(a.GetBool("Back"));
    }

    // Raw Horn on three ticks, then none: the changed actions are Horn (pressed), nothing (held), nothing, Horn (released).
    [Fact]
    public void InputData_GetActionGetState_PreprocessKeepsTheChangedActions()
    {
        Register();
        var d = new InputData { Actions = InputAction.Horn | InputAction.Use, States = InputState.Forward | InputState.Run };
        // A combined mask is true only when every bit is set: Horn|Use holds, while Horn|Pause
        // fails for lack of Pause.
        Assert.True(d.GetAction(InputAction.Horn | InputAction.Use));
        Assert.False(d.GetAction(InputAction.Horn | InputAction.Pause));
        Assert.True(d.GetState(InputState.Run));
        Assert.False(d.GetState(InputState.Jump));
        var previous = InputAction.None;
        var changed = new[] { InputAction.Horn, InputAction.Horn, InputAction.Horn, InputAction.None }.Select(raw =>
        {
            var tick = new InputData { Actions = raw };
            // Preprocess takes the previous tick's raw actions and returns the value passed to the
            // next tick, leaving in Actions only the actions that changed.
            previous = tick.Preprocess(previous);
            // Every preprocessed tick sets its _isPreprocessed flag.
            Assert.True(tick.Get<NetworkBool>("_isPreprocessed"));
            return tick.GetAction(InputAction.Horn);
        });
        Assert.Equal(new[] { true, false, false, true }, changed);
    }
}
