/*
 * Starts sessions through the game's own menu objects (UICaller, PrivateGame, JoinSessionOfMyName)
 * after a stubbed login. Each test then checks the StartGameArgs handed to the network runner, the
 * scene that loads and the player that spawns. A refused start shows as Args staying null or
 * unchanged and the scene staying put: bad room names, nobody logged in, a banned account, and a
 * public game from a level before dying. The yes/no dialogs for the menu, links, quitting and the
 * login menu are covered too.
 */
using System.Linq;
using Fusion;
using Stubs;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class SessionStartTests
{
    /// <summary>
    /// These read live state after each step; Args is null until a session has been started.
    /// </summary>
    static UICaller Caller => Object.FindObjectOfType<UICaller>();
    static StartGameArgs Args => Host.LastStartArgs(CommonVars.netRunner);
    static string Scene => SceneManager.GetActiveScene().name;

    /// <summary>
    /// Loads the first scene, logs in, then runs a frame so the startup code sees the login.
    /// </summary>
    static void StartInStartup(System.Action<string> extra = null)
    {
        GameScenes.Register(extra);
        Host.LoadScene(0);
        GameScenes.LogIn();
        Host.Step();
    }

    [Fact]
    public void SinglePlayerStartsLevelAndSpawnsThePlayer()
    {
        StartInStartup();
        Caller.PlaySinglePlayerGame();
        // The player exists within 3 s of the click.
        Assert.True(Host.StepUntil(() => CommonVars.ourPlayer, 3));

        Assert.Equal(GameMode.Single, Args.GameMode);
        Assert.Equal("Singleplayer", Args.SessionName);
        Assert.Equal("Level 0", Scene);
        // The children of the Respawn-tagged object are the spawn points, and the player stands
        // exactly on one of them.
        var points = GameObject.FindWithTag("Respawn").transform.Cast<Transform>().Select(t => t.position);
        Assert.Contains(CommonVars.ourPlayer.transform.position, points);
        Assert.Equal("Tester", CommonVars.ourPlayer.username);
        Assert.Contains("Tester</color> joined the game!", GameScenes.LastNotification());
        Assert.Equal("Players: 1", UIStuff.playersListText.text);
    }

    [Fact]
    public void SecondPlayerSpawnsAtAnotherRespawnPoint_AFifthSharesOneOfTheFour()
    {
        StartInStartup();
        Caller.PlaySinglePlayerGame();
        Host.StepUntil(() => CommonVars.ourPlayer, 3);
        var first = CommonVars.ourPlayer.transform.position;
        // The spawner is called directly for further peers; the second lands at least 2 m from the
        // first, and after five only 4 distinct positions remain, so the fifth reuses a point.
        Object.FindObjectOfType<ObjectSpawner>().SpawnAPlayer(PlayerRef.FromIndex(2));
        var second = Object.FindObjectsOfType<Player>().Single(p => p != CommonVars.ourPlayer).transform.position;
        Assert.True(Vector3.Distance(first, second) >= 2);
        for (int i = 3; i <= 5; i++) Object.FindObjectOfType<ObjectSpawner>().SpawnAPlayer(PlayerRef.FromIndex(i));
        Assert.Equal(4, Object.FindObjectsOfType<Player>().Select(p => p.transform.position).Distinct().Count());
        Assert.Equal(5, Object.FindObjectsOfType<Player>().Length);
    }

    [Theory]
    [InlineData(false, GameMode.Shared)]
    [InlineData(true, GameMode.Single)]
    public void SocialSpaceStartsSceneOneForSixteen(bool offline, GameMode mode)
    {
        StartInStartup();
        // Offline mode is set after the login and before the click, which switches only the game
        // mode; the name, the 16 players, build index 1 and the hidden hp bar stay the same.
        AccountInfo.offlineMode = offline;
        Caller.PlaySocialSpace();
        Host.StepUntil(() => CommonVars.ourPlayer, 3);
        Assert.Equal((mode, "#Social Space", 16, 1), (Args.GameMode, Args.SessionName, Args.PlayerCount, SceneManager.GetActiveScene().buildIndex));
        Assert.False(CommonVars.ourPlayer.Get<Image>("hpBar").transform.parent.gameObject.activeSelf);
    }

    [Fact]
    public void NewSessionIsNamedAfterItsScene()
    {
        StartInStartup();
        // The session is named after the number passed, and Level 1 is the scene that loads.
        Caller.LoadANewSession(5);
        Host.StepUntil(() => CommonVars.ourPlayer, 3);
        Assert.Equal(("New Session#5", "Level 1"), (Args.SessionName, Scene));
    }

    [Fact]
    public void PublicGameGoesToTheNextLevel()
    {
        StartInStartup();
        // The public game goes to nextLevel in Shared mode, names the session after that level
        // followed by '#', and passes the account's auth values through as the same object.
        CommonVars.nextLevel = "Level 1";
        Caller.PlayPublicGame();
        Host.StepUntil(() => CommonVars.ourPlayer, 3);
        Assert.Equal("Level 1", Scene);
        Assert.Equal(GameMode.Shared, Args.GameMode);
        Assert.StartsWith("Level 1#", Args.SessionName);
        Assert.Same(AccountInfo.authValues, Args.AuthValues);
    }

    [Fact]
    public void PublicGameInALevelNeedsDeath()
    {
        StartInStartup();
        Caller.PlaySinglePlayerGame();
        Host.StepUntil(() => CommonVars.ourPlayer, 3);
        // From inside a level the public game button does nothing; 10 frames later the session is
        // still the single player one.
        Caller.PlayPublicGame();
        Host.Step(10);
        Assert.Equal("Singleplayer", Args.SessionName);

        // Once died is set, the same button starts a public session, here in Level 0.
        CommonVars.died = true;
        Caller.PlayPublicGame();
        Host.StepUntil(() => Args.SessionName != "Singleplayer", 3);
        Assert.Equal("Level 0", Scene);
        Assert.StartsWith("Level 0#", Args.SessionName);
    }

    // The menu's private game panel with the room name typed in.
    static PrivateGame PrivatePanel(string roomName)
    {
        // Loads the Menu scene and types into the panel's private room name field.
        GameScenes.Register();
        GameScenes.ToMenu();
        var privateGame = Object.FindObjectOfType<PrivateGame>();
        privateGame.Get<InputField>("roomName").text = roomName;
        return privateGame;
    }

    [Theory]
    [InlineData("", "Enter a room name first!")]
    [InlineData("my#room", "Room names can't contain '#'!")]
    public void PrivateGameRefusesBadNames(string name, string error)
    {
        // Either bad name gives a notification and nothing else: no session starts and the menu
        // stays.
        PrivatePanel(name).JoinOrCreatePrivateGame();
        Host.Step(5);
        Assert.Equal(error, GameScenes.LastNotification());
        Assert.Null(Args);
        Assert.Equal("Menu", Scene);
    }

    [Fact]
    public void PrivateGameStartsSceneTwoUnderItsName()
    {
        // The room name is used unchanged as the session name, in Shared mode, loading Level 0,
        // and no exceptions are logged on the way.
        PrivatePanel("friends").JoinOrCreatePrivateGame();
        Host.StepUntil(() => CommonVars.ourPlayer, 3);
        Assert.Equal(("friends", GameMode.Shared, "Level 0"), (Args.SessionName, Args.GameMode, Scene));
        Assert.Empty(GameScenes.Exceptions());
    }

    [Fact]
    public void JoinSessionOfMyNameJoinsTheLevelInItsName()
    {
        // The object's name is the session to join; the test expects the part before '#' to choose
        // the scene, Level 1, which has build index 5.
        StartInStartup(s => { if (s == "Startup") GameScenes.Obj("Level 1#123", null, typeof(JoinSessionOfMyName)); });
        Object.FindObjectOfType<JoinSessionOfMyName>().JoinSession();
        Host.StepUntil(() => CommonVars.ourPlayer, 3);
        Assert.Equal(("Level 1#123", 5, "Level 1"), (Args.SessionName, ((SceneRef)Args.Scene).AsIndex, Scene));
    }

    [Fact]
    public void NobodyLoggedInStartsNothing()
    {
        StartInStartup();
        // An empty username makes the start refuse and open the error panel.
        AccountInfo.username = "";
        Caller.PlaySinglePlayerGame();
        Host.Step(5);
        Assert.Null(Args);
        Assert.True(UIStuff.errorPanel.activeSelf);
    }

    [Theory]
    [InlineData("Startup", "Cheating", false)]
    [InlineData("Menu", "Bad Username", true)]
    public void BannedAccountStartsNothing(string scene, string reason, bool appeal)
    {
        GameScenes.Register();
        // The login and the ban are set before any scene loads, so the check runs as each scene
        // starts.
        GameScenes.LogIn();
        AccountInfo.banned = reason;
        Host.LoadScene(0);
        Host.LoadScene(System.Array.IndexOf(GameScenes.Names, scene));
        Host.Step();
        Assert.Equal(!appeal, UIStuff.errorPanel.activeSelf);
        // Searching inactive objects too, with false when no Appeal exists, so the Startup row can
        // pass without one.
        Assert.Equal(appeal, Object.FindObjectOfType<Appeal>(true)?.gameObject.activeSelf ?? false);
        // The panel is closed by hand so that the checks after the three buttons reflect only
        // those buttons.
        UIStuff.errorPanel.SetActive(false);
        Caller.PlayPublicGame();
        Caller.PlaySocialSpace();
        Caller.PlaySinglePlayerGame();
        Host.Step(5);
        Assert.Null(Args);
        Assert.Equal(scene, Scene);
        // Only the Startup row shows the error panel, and it must name the ban reason.
        if (!appeal) Assert.Contains(reason, UIStuff.code.Get<TMP_Text>("_errorMessage").text);
        Assert.Empty(GameScenes.Exceptions());
    }

    [Fact]
    public void GoBackToMainMenuShutsDownAndLoadsTheMenu()
    {
        GameScenes.Register();
        GameScenes.StartLevel("Level 0");
        Caller.AskIfGoBackToMainMenu();
        // Yes marks the player as died, shuts the runner down and loads Menu.
        UIStuff.code.Yes();
        Host.Step(3);
        Assert.True(CommonVars.died);
        Assert.False(CommonVars.netRunner.IsRunning);
        Assert.Equal("Menu", Scene);
    }

    [Fact]
    public void LoginMenuQuitAndLinksRunOnYes()
    {
        GameScenes.Register();
        GameScenes.StartLevel("Level 1");
        // Both platform paths open the level's page once each, so two links in all.
        foreach (var platform in new[] { RuntimePlatform.LinuxPlayer, RuntimePlatform.WebGLPlayer })
        {
            Host.Platform = platform;
            Caller.AskIfOpenThisLink("This Level's wiki page");
            UIStuff.code.Yes();
            Assert.EndsWith("backrooms-wiki.wikidot.com/level-1", Host.OpenedUrls.Last());
        }
        Assert.Equal(2, Host.OpenedUrls.Count);

        Caller.AskIfQuitTheGame();
        UIStuff.code.Yes();
        Assert.True(Host.QuitRequested);

        // Coming soon only opens a titled dialog; no Yes is needed.
        Caller.ComingSoon();
        Assert.Equal("Coming Soon", UIStuff.code.Get<TMP_Text>("_errorTitle").text);

        Caller.AskIfGoBackToLoginMenu();
        UIStuff.code.Yes();
        // The loading text is set at once, while Startup loads two frames later.
        Assert.Equal("Loading login menu...", UIStuff.loadingState.text);
        Host.Step(2);
        Assert.Equal("Startup", Scene);
    }
}
