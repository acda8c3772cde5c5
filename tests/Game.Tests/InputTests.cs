/*
 * Drives InputManager, UICaller, Screensaver with TellInput, and QuickChat through loaded scenes,
 * simulated keys, axes and buttons. Settings travel through PlayerPrefs, and each test writes them
 * before loading the scene so the components read them when they start. Results are read from
 * static state such as CommonVars and UIStuff, and from private fields fetched by name with Get.
 * Screen objects the scenes lack are built in Register hooks and wired into the components'
 * private fields with Set.
 */
using System.Linq;
using FiveMinuteChat;
using FiveMinuteChat.UI;
using RaldeNor.Helpers;
using RaldeNor.Model.Messages.Client;
using RTLTMPro;
using Stubs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// InputManager, pause and emotes in UICaller, TellInput and Screensaver, QuickChat.
public class InputTests
{
    static InputManager Im => CommonVars.inputManager;
    /// <summary>
    /// Each binding label is a private field named after the binding plus KeyName.
    /// </summary>
    static string Label(string key) => Im.Get<RTLTextMeshPro>(key + "KeyName").text;
    static GameObject Ui(string field) => Object.FindObjectOfType<UICaller>().Get<GameObject>(field);

    [Fact]
    public void InputManager_ShowsSavedKeys_PollsThem_AndSavesARebind()
    {
        GameScenes.Register();
        // The saved Forward key only takes effect because CustomInput is 1; backward keeps its
        // default S.
        PlayerPrefs.SetString("CustomInput_Forward", "UpArrow");
        PlayerPrefs.SetInt("CustomInput", 1);
        GameScenes.StartLevel("Level 0", true);
        Assert.Equal(("UpArrow", "S"), (Label("forward"), Label("backward")));
        Host.HoldKey(KeyCode.UpArrow);
        Host.Step();
        Assert.True(Im.forward && !Im.backward);

        // SetCustomInput waits for the next key press and then stores it under a capitalised
        // CustomInput_ key.
        Im.SetCustomInput("jump");
        Assert.Equal("Waiting for input...", Label("jump"));
        Host.PressKey(KeyCode.K);
        Host.Step();
        Assert.Equal(("K", "K"), (Label("jump"), PlayerPrefs.GetString("CustomInput_Jump")));
    }

    [Theory]
    [InlineData("Vertical", 0.2f, "")]
    [InlineData("Vertical", 0.25f, "forward")]
    [InlineData("Horizontal", -0.25f, "left")]
    [InlineData("Run", 0.5f, "run")]
    public void InputManager_Axes_HaveA02DeadZone(string axis, float value, string on)
    {
        GameScenes.Register();
        Host.LoadScene(0);
        Host.SetAxis(axis, value);
        Host.Step();
        var m = Im;
        // Joins the names of the flags that are on, in a fixed order, so an empty string means
        // nothing is pressed.
        Assert.Equal(on, string.Join(",", new[] { ("forward", m.forward), ("backward", m.backward), ("left", m.left), ("right", m.right), ("run", m.run) }.Where(b => b.Item2).Select(b => b.Item1)));
    }

    [Fact]
    public void InputManager_ScreenInput_WaitsForTheStart_ThenJoystickAndButtonsDrive()
    {
        GameScenes.Register();
        PlayerPrefs.SetInt("OnScreenInput", 1);
        var p = GameScenes.StartLevel("Level 0");
        Host.Step();
        // Before the game starts, neither on-screen input nor the mobile controls are shown.
        Assert.False(Im.onScreenInput || Im.showWhenMobile[0].activeSelf);
        Host.StepUntil(() => p.gameStarted, 10);
        Host.Step();
        Assert.True(Im.onScreenInput && Im.showWhenMobile[0].activeSelf && Im.onFootInput); // on foot: walking stays on
        var joystick = Im.Get<bl_Joystick>("walkingJoystick");
        joystick.Vertical = 1f;
        joystick.Horizontal = -1.5f;
        Host.Step();
        // With Vertical 1 and Horizontal -1.5, only left is reported.
        Assert.Equal((false, true), (Im.forward, Im.left));

        // The two true arguments show the car controls for a passenger, which hides the pedals and
        // the walking input.
        Im.ShowOrHideVehicleInput(true, true); // a passenger's car pedals
        Assert.False(Im.onFootInput || Im.transform.Find("Car Input/Pedals").gameObject.activeSelf);
        Im.ForwardOrBackward(-1);
        Im.RightOrLeft(1);
        Im.Run();
        Im.Handbrake(1);
        Host.Step();
        // The test expects Handbrake to set jump alongside the direction and run flags.
        Assert.True(Im.backward && !Im.forward && Im.right && !Im.left && Im.run && Im.jump);
    }

    [Theory]
    [InlineData(0, "[F] Sleep in this vehicle\n[E] Get out of the vehicle")]
    [InlineData(1, "[G] Sleep in this vehicle\n[E] Get out of the vehicle")]
    public void InputManager_VehicleInputInLevel3_ShowsTheKeyHint(int customInput, string hint)
    {
        GameScenes.Register();
        PlayerPrefs.SetInt("CustomInput", customInput);
        PlayerPrefs.SetString("CustomInput_Horn", "G");
        Host.LoadScene(3);
        Host.Step();
        Im.ShowOrHideVehicleInput(true, false);
        Assert.Equal(hint, UIStuff.actionText.text);
    }

    [Fact]
    public void UICaller_PauseFocusEmotePanelAndDoEmote()
    {
        GameScenes.Register();
        var p = GameScenes.StartLevel("Level 0", true);
        var emotes = UIStuff.emotePanel;
        // Only the Wave and Dance entries of the emote panel are active.
        Assert.Equal("Wave,Dance", string.Join(",", emotes.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name)));
        Host.PressButton("Cancel");
        Host.Step(2);
        Assert.True(Ui("pausePanel").activeSelf && CommonVars.paused && Cursor.visible);
        // Losing focus closes the pause panel, unpauses and hides the cursor again.
        Host.SetFocus(false);
        Assert.False(Ui("pausePanel").activeSelf || CommonVars.paused || Cursor.visible);

        Host.PressButton("Horn");
        Host.Step(2);
        Assert.True(emotes.activeSelf && Cursor.lockState == CursorLockMode.None);
        // Index 2 is expected to play Dance and close the panel, relocking the cursor.
        Object.FindObjectOfType<UICaller>().DoEmote(2);
        Host.Step(2);
        Assert.False(emotes.activeSelf || Im.horn);
        Assert.True(p.myAnimator.GetCurrentAnimatorStateInfo(0).IsName("Dance"));
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Theory]
    [InlineData(true, false)]
    [InlineData(false, true)]
    public void UICaller_Horn_OfflineShowsTheError_ChatOpenDoesNothing(bool offline, bool chatOpen)
    {
        GameScenes.Register();
        GameScenes.StartLevel("Level 0", true);
        AccountInfo.offlineMode = offline;
        CommonVars.chatOpen = chatOpen;
        Host.PressButton("Horn");
        Host.Step();
        Assert.False(UIStuff.emotePanel.activeSelf);
        Assert.Equal(offline ? new[] { LangStrings.errorFeatureNotAvailableInOfflineModeTitle } : new string[0],
            GameScenes.Notifications().Select(t => t.text).ToArray());
    }

    static GameObject Idle(int seconds)
    {
        // The hook does not check the scene name, since only scene 0 is loaded here.
        GameScenes.Register(s => GameScenes.Obj("Idle", null, typeof(Screensaver), typeof(TellInput)));
        // The idle time must be saved before the load so the Screensaver reads it at start.
        PlayerPrefs.SetInt("ScreensaverTime", seconds);
        Host.LoadScene(0);
        var idle = GameObject.Find("Idle");
        // TellInput's text and the Screensaver's target object are private fields that the scene
        // does not fill.
        idle.GetComponent<TellInput>().Set("what", GameScenes.Ui<Text>("Keys", idle.transform));
        idle.GetComponent<Screensaver>().Set("screensaver", GameScenes.Obj("Saver", idle.transform));
        return idle;
    }

    [Fact]
    public void TellInputListsKeys_ScreensaverComesOnWhenIdleAndGoesOffOnAKey()
    {
        var idle = Idle(1);
        var saver = idle.transform.Find("Saver").gameObject;
        // With 1 s set, the saver is still off after 50 ticks and on by 70.
        Host.Step(50);
        Assert.False(saver.activeSelf);
        Host.Step(20);
        Assert.True(saver.activeSelf);
        Host.PressKey(KeyCode.A);
        Host.Step();
        Host.PressKey(KeyCode.Space);
        Host.Step();
        Assert.False(saver.activeSelf);
        // Both keys pressed are listed, joined by a dash.
        Assert.Equal("A - Space", idle.GetComponentInChildren<Text>().text);
    }

    [Theory]
    [InlineData(0, "Mouse X", 0f)]
    [InlineData(1, "Mouse Y", -0.1f)]
    public void Screensaver_OffWhenTimeIs0_MouseMoveResetsIt(int seconds, string axis, float move)
    {
        var saver = Idle(seconds).transform.Find("Saver").gameObject;
        // With 0 seconds the saver never comes on, even without movement. With 1 second, a small
        // mouse move each tick keeps resetting the idle time.
        for (int i = 0; i < 70; i++) { Host.SetAxis(axis, move); Host.Step(); }
        Assert.False(saver.activeSelf);
    }

    /// <summary>
    /// Filled by the hook in StartWithQuickChat, so it is null until Level 0 has loaded.
    /// </summary>
    static QuickChat quick;
    static QuickChat StartWithQuickChat()
    {
        GameScenes.Register(s =>
        {
            if (s != "Level 0") return;
            // The phrase labels, one input field, the lock overlay and the cooldown text are built
            // under one Quick Chat object, and the scene's real chat field is reused.
            var go = GameScenes.UiObj("Quick Chat", null, typeof(QuickChat));
            GameScenes.UiObj("Phrases", go.transform);
            quick = go.GetComponent<QuickChat>()
                .Set("quickChatTexts", new[] { "Hi", "Help!" }.Select(t => { var l = GameScenes.Ui<RTLTextMeshPro>(t, go.transform); l.text = t; return l; }).ToArray())
                .Set("quickChatFields", new[] { GameScenes.Ui<TMP_InputField>("Field", go.transform) })
                .Set("chatField", Object.FindObjectOfType<ChatInputFieldBehavior>(true).GetComponent<TMP_InputField>())
                .Set("lockOverlay", GameScenes.Obj("Lock", go.transform))
                .Set("cooldownText", GameScenes.Ui<Text>("Cooldown", go.transform));
        });
        // Only slot 1 has a saved phrase, so slot 0 keeps its label's own text Hi.
        PlayerPrefs.SetString("Quick Chat 1", "Run!");
        // Clearing earlier sends lets the tests below check the messages of this test alone.
        ChatConnection.Sent.Clear();
        GameScenes.StartLevel("Level 0", true);
        return quick;
    }
    static string Phrase(int i) => quick.Get<RTLTextMeshPro[]>("quickChatTexts")[i].text;

    [Fact]
    public void QuickChat_SendsASavedPhraseThroughTheChat_ThenLocksFor10s()
    {
        var q = StartWithQuickChat();
        Assert.Equal(("Hi", "Run!"), (Phrase(0), Phrase(1)));
        q.SendQuickChat(1);
        // The single message sent is deserialised to check that the saved phrase went out
        // unchanged.
        var sent = (ClientChatMessage)Serializer.Deserialize(ChatConnection.Sent.Single());
        Assert.Equal(("Run!", ""), (sent.Content, q.Get<TMP_InputField>("chatField").text));
        Assert.False(q.transform.Find("Phrases").gameObject.activeSelf);
        Host.StepSeconds(2.5f);
        // 2.5 s into the 10 s lock, 7.50 seconds are shown, formatted with N2 in the current
        // culture.
        Assert.Equal("Cooldown\n" + 7.5f.ToString("N2"), q.Get<Text>("cooldownText").text);
        Assert.True(q.transform.Find("Lock").gameObject.activeSelf);
        // By 10.1 s the lock overlay is gone.
        Host.StepSeconds(7.6f);
        Assert.False(q.transform.Find("Lock").gameObject.activeSelf);
    }

    [Fact]
    public void QuickChat_IsLockedDuringTheCooldown_AndSavesOnlyNonEmptyPhrases()
    {
        var q = StartWithQuickChat();
        q.SendQuickChat(0);
        Host.StepSeconds(9.5f);
        // Sent at 9.5 s, still inside the lock, so no second message goes out.
        q.SendQuickChat(1);
        Assert.Single(ChatConnection.Sent);
        var field = q.Get<TMP_InputField[]>("quickChatFields")[0];
        // An empty field saves nothing, so no key is created.
        q.SaveCustomQuickChat(0);
        Assert.False(PlayerPrefs.HasKey("Quick Chat 0"));
        field.text = "Bye";
        q.SaveCustomQuickChat(0);
        Assert.Equal(("Bye", "Bye"), (Phrase(0), PlayerPrefs.GetString("Quick Chat 0")));
    }
}
