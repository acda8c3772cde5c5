/*
 * Drives a level, a scoreboard report panel and an admin commentary panel frame by frame through
 * Host. It then reads back the form fields GameServer received and the notifications or error
 * panel the game showed. Every test first builds a server with Server(mode), then calls
 * GameScenes.Register before starting a scene. WalkIntoTheExit, ReportRow and CommentaryPanel
 * bring the game to the moment a form is posted. The tests then step until a notification or the
 * error panel appears. Tests whose modes include "down" reset the server URL variable in a finally
 * block, because Server leaves it pointing at a closed port.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Fusion;
using Stubs;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The forms the scripts post reach the game-server stand-in through GAME_SERVER_URL.
public class WebFormTests
{
    /// <summary>
    /// Returns every current notification's text in order; tests compare it to an exact array, so
    /// one extra notification fails them.
    /// </summary>
    static string[] Notes() => GameScenes.Notifications().Select(t => t.text).ToArray();
    /// <summary>
    /// Null while the error panel is hidden, so the (note, error) tuples expect exactly one of the
    /// two to be set.
    /// </summary>
    static string ErrorTitle => UIStuff.errorPanel.activeSelf ? UIStuff.code.Get<TMP_Text>("_errorTitle").text : null;
    static AddGemsAndRank Win => UIStuff.winPanel.GetComponent<AddGemsAndRank>();

    // "up": the stand-in answers; "down": GAME_SERVER_URL points at a loopback port nobody listens on.
    static GameServer Server(string mode)
    {
        // Accounts are added to a started server before any mode applies, so "unknown user"
        // empties the set just filled and "down" disposes a server that did start.
        var server = new GameServer().Start();
        server.Accounts.UnionWith(new[] { "7", "Tester", "Bob" });
        // The server is disposed here and the URL variable is then redirected below, so no request
        // reaches it.
        if (mode == "down") server.Dispose();
        else if (mode == "404") foreach (var page in new[] { GameServer.ProgressPage, GameServer.ReportPage, GameServer.CommentaryPage }) server.RemovePage(page);
        else if (mode == "unknown user") server.Accounts.Clear();
        else if (mode == "logged out") server.LoggedOut.Add("7");
        else if (mode == "bad token") server.AppToken = "other";
        if (mode == "down")
        {
            // Binding to port 0 makes the OS pick a free loopback port; stopping the listener
            // right away leaves that port with no listener, so connections to it are refused.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // The tests that use "down" set this variable back to null in their finally blocks.
            Environment.SetEnvironmentVariable(UnityWebRequest.ServerUrlVariable, "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port);
            probe.Stop();
        }
        // In "down" mode the already disposed server is still returned, and the caller's using
        // statement disposes it again.
        return server;
    }

    /// <summary>
    /// The second StartLevel argument is passed as true; the score added with AddChips is what the
    /// payout later multiplies.
    /// </summary>
    static Player StartLevel(string level, int score)
    {
        var player = GameScenes.StartLevel(level, true);
        player.AddChips(score);
        return player;
    }

    static void WalkIntoTheExit(Player player)
    {
        Host.StepSeconds(1); // an exit fires only after its first second
        // Moves the player onto the first Item flagged isExit, so the level must contain one.
        player.transform.position = Object.FindObjectsOfType<Item>().First(i => i.isExit).transform.position;
        // Waits up to 15 seconds, which leaves room for the "down" mode's retries to give up and
        // post their notification.
        Assert.True(Host.StepUntil(() => Notes().Length > 0 || UIStuff.errorPanel.activeSelf, 15));
    }

    [Fact]
    public void Payout_WalkingIntoTheExit_PaysTripleChipsAndFillsTheRankBar()
    {
        using var server = Server("up");
        GameScenes.Register();
        // The player starts from 100 chips, so 10 collected at full hp gives 100 + 30 = 130.
        WalkIntoTheExit(StartLevel("Level 0", 10));

        // 10 gems x3 at full hp; rank 3500 + 100 hp * 30 gems / 2 = 5000.
        Assert.Equal((130, 5000, "5", "5", "6"), (AccountInfo.chips, AccountInfo.rankRaw, AccountInfo.rank, Win.Get<Text>("prevRank").text, Win.Get<Text>("nextRank").text));
        Host.StepSeconds(3); // the bar runs from 3500 up to 5000 at 700 a second
        // With 60 steps a second, 700 a second is about 12 per frame, so the animation may
        // overshoot 5000 by one frame's step.
        Assert.InRange(Win.animatedRank, 5000, 5012);
        // The slider shows progress inside the current rank: rank 5 starts at 5000 (5000 / 1000 =
        // 5), so its value sits near 0, with the same one-frame allowance.
        Assert.InRange(Win.Get<Slider>("rankSlider").value, 0, 12);
        Assert.StartsWith("You got 30 chips (x3 for full HP)\nRank: 5 (", Win.Get<TMP_Text>("payoutText").text);
    }

    [Fact]
    public void ProgressUpload_ExitOfLevel12_SendsTheFormAndStartsAPublicGame()
    {
        using var server = Server("up");
        GameScenes.Register();
        WalkIntoTheExit(StartLevel("Level 12", 10));

        // Holds the fields of the last form posted to the progress page.
        var form = server.LastForm(GameServer.ProgressPage);
        // Level 12's next level is "Level 3"; chips 130 and rank 5000 are the same payout as in
        // the test above, and the id is the "7" account added by Server.
        Assert.Equal(new[] { "7", "130", "5000", "Level 3", "50&3&2&1&1&100", "YOUR_APP_TOKEN" },
            new[] { "id", "chips", "rank", "level", "inventory", "token" }.Select(k => form[k]));
        Assert.Equal(new[] { LangStrings.notifProgressUploadedSuccessfully }, Notes());
        // The win panel was skipped, so the upload starts a public (shared) game in the next level.
        Assert.True(Host.StepUntil(() => SceneManager.GetActiveScene().name == "Level 3", 5));
        // Host.LastStartArgs gives the arguments of the runner's last game start, which must be
        // the shared mode.
        Assert.Equal(GameMode.Shared, Host.LastStartArgs(CommonVars.netRunner).GameMode);
        Assert.Empty(GameScenes.Exceptions());
    }

    [Theory]
    [InlineData(0, 100, "3", 3500, 100, "3500", "You didn't collect any chips this time.")]
    [InlineData(10, 50, "3", 3500, 110, "3750", "You got 10 chips (x1)\nRank: 3 (")]
    [InlineData(10, 80, "3", 3500, 120, "4300", "You got 20 chips (x2 for high HP)\nRank: 4 (")]
    [InlineData(10, 100, "1", 1500, 130, "6000", "You got 30 chips (x3 for full HP)\nRank: 6 (")]
    [InlineData(4, 100, "0", 600, 112, "2400", "You got 12 chips (x3 for full HP)\nRank: 2 (")]
    [InlineData(1000, 100, "3", 3500, 2100, "103500", "You got 3000 chips (x3 for full HP)\nRank: 103 (")]
    [InlineData(10, 100, "VIP", 3500, 130, "VIP", "You got 30 chips (x3 for full HP)\nYour rank doesn't need rank points.")]
    public void Payout_HpMultipliesGemsChipsAreCappedStaffNeedNoRank(int score, float hp, string rank, int rankRaw, int chips, string sentRank, string text)
    {
        using var server = Server("up");
        GameScenes.Register();
        var player = StartLevel("Level 0", score);
        (player.hp, AccountInfo.rank, AccountInfo.rankRaw, CommonVars.nextLevel) = (hp, rank, rankRaw, "Level 1");
        player.Won(false);
        // Waits for the upload notification, then steps one more second before reading the win
        // panel.
        Assert.True(Host.StepUntil(() => Notes().Length > 0, 5));
        Host.StepSeconds(1);

        // In the 1000 row the text reports 3000, but chips only go from 100 to 2100, a 2000 cap.
        // The rank rises by 100 * 2000 / 2 = 100000, so it too uses the capped amount. The "1" and
        // "0" rows expect three times hp * chips / 2 (4500 and 1800).
        Assert.Equal((chips, sentRank), (AccountInfo.chips, server.LastForm(GameServer.ProgressPage)["rank"]));
        Assert.StartsWith(text, Win.Get<TMP_Text>("payoutText").text);
        // The rank slider is shown only when something was collected and the rank is not "VIP".
        Assert.Equal(score > 0 && rank != "VIP", Win.Get<Slider>("rankSlider").gameObject.activeSelf);
    }

    [Theory]
    [InlineData("unknown user", "<color=red>ERROR</color>: This username does not exist!", null)]
    [InlineData("logged out", null, "Logged Out")]
    [InlineData("404", null, "Unknown Error")]
    [InlineData("bad token", null, "Unknown Error")]
    [InlineData("down", "<color=red>ERROR</color>: Could not reach the server after several tries!", null)]
    public void ProgressUpload_FailuresShowTheirErrors(string mode, string note, string error)
    {
        using var server = Server(mode);
        try
        {
            GameScenes.Register();
            WalkIntoTheExit(StartLevel("Level 0", 10));
            Assert.Equal((note, error), (Notes().SingleOrDefault(), ErrorTitle));
            // Only the "logged out" reply makes the game overwrite the stored auth parameters with
            // "password=wrong"; the other failures leave them as they were.
            Assert.Equal(mode == "logged out", AccountInfo.authValues.AuthGetParameters == "password=wrong");
            // Whatever the failure, the loading panel must be closed again.
            Assert.False(UIStuff.loadingPanel.activeSelf);
        }
        finally { Environment.SetEnvironmentVariable(UnityWebRequest.ServerUrlVariable, null); }
    }

    // Another player joins; its scoreboard row's report button opens the report panel, which reports cheating.
    static ReportPlayer ReportRow(string suspect)
    {
        GameScenes.Register();
        GameScenes.StartLevel("Level 0");
        // Spawns a second player for PlayerRef index 2. Username, rank and avatar are set in the
        // callback Spawn runs before the object is spawned, so the scoreboard row is built with
        // them.
        CommonVars.netRunner.Spawn(GameScenes.PlayerPrefab, new Vector3(3, 0, 3), Quaternion.identity, PlayerRef.FromIndex(2),
            (r, o) => (o.GetComponent<Player>().username, o.GetComponent<Player>().rank, o.GetComponent<Player>().avatar) = (suspect, "2", GameScenes.DefaultAvatar));
        // Five seconds let the join notifications expire, so Notes() is empty before the report is
        // sent.
        Host.StepSeconds(5); // the join notices go
        // Reads the second scoreboard row; passing true to GetComponentInChildren also finds the
        // ReportPlayer while its panel is inactive.
        var report = UIStuff.leaderboard.GetChild(1).GetComponentInChildren<ReportPlayer>(true);
        report.gameObject.SetActive(true);
        // Chooses the reason that is sent as for_what.
        report.ForWhat("Cheating");
        Host.Step();
        return report;
    }

    [Fact]
    public void ReportPlayer_SendsTheReportFormThenHidesThePanel()
    {
        using var server = Server("up");
        // "Tester" is the local player, so "Bob" is a different, registered account.
        var report = ReportRow("Bob");
        report.SendPlayerReport();
        Assert.True(Host.StepUntil(() => !report.gameObject.activeSelf, 5));

        var form = server.LastForm(GameServer.ReportPage);
        Assert.Equal(new[] { "Tester", "Bob", "Cheating", GameScenes.GameName, "YOUR_REPORT_TOKEN" },
            new[] { "reporter_username", "suspect_username", "for_what", "game_name", "token" }.Select(k => form[k]));
        Assert.Equal(new[] { LangStrings.notifReportSent }, Notes());
        Assert.Empty(GameScenes.Exceptions());
    }

    [Theory]
    [InlineData("Tester", "", "up", "You can't report yourself!", null)]
    [InlineData("Bob", "Cheating", "up", null, "You Are Banned")]
    [InlineData("Nobody", "", "up", null, "Unknown Error")]
    [InlineData("Bob", "", "404", null, "Unknown Error")]
    [InlineData("Bob", "", "down", "<color=red>ERROR</color>: Could not reach the server after several tries!", null)]
    public void ReportPlayer_RefusalsAndFailuresShowTheirErrors(string suspect, string banned, string mode, string note, string error)
    {
        using var server = Server(mode);
        try
        {
            var report = ReportRow(suspect);
            // Set after the panel is open; a non-empty value makes the report refused before any
            // request.
            AccountInfo.banned = banned;
            report.SendPlayerReport();
            Assert.True(Host.StepUntil(() => Notes().Length > 0 || UIStuff.errorPanel.activeSelf, 15));
            Host.Step();

            Assert.Equal((note, error), (Notes().SingleOrDefault(), ErrorTitle));
            // Refusals keep the panel open. The sixth row child's button is disabled only when the
            // player tried to report themselves.
            bool refused = suspect == "Tester" || banned != "";
            // Only the "Nobody" row posts a form that reaches the report page, which then rejects
            // it as an unknown account; the 404 and down rows record none.
            Assert.Equal((refused, suspect != "Tester", suspect == "Nobody"),
                (report.gameObject.activeSelf, report.transform.parent.GetChild(6).GetComponent<Button>().interactable, server.LastForm(GameServer.ReportPage) != null));
        }
        finally { Environment.SetEnvironmentVariable(UnityWebRequest.ServerUrlVariable, null); }
    }

    // An admin in the menu opens the commentary panel on the avatar showcase.
    static AdminCommentary CommentaryPanel(string text, string rank)
    {
        GameScenes.Register();
        GameScenes.ToMenu();
        // "A" is used as an admin rank; the "3" row shows that a non-admin rank ends in
        // "Catastrophic Error".
        AccountInfo.rank = rank;
        // Passing true also finds the panel while it is inactive.
        var panel = Object.FindObjectOfType<AdminCommentary>(true);
        panel.gameObject.SetActive(true);
        (panel.commentee, panel.commenteeID, panel.avatarURL) = ("Bob", "8", GameScenes.DefaultAvatar);
        panel.Get<TMP_InputField>("comment").text = text;
        Host.Step();
        return panel;
    }

    [Fact]
    public void AdminCommentary_SendsTheCommentAndWritesItToTheShowcase()
    {
        using var server = Server("up");
        var panel = CommentaryPanel("Great avatar, 10/10!", "A");
        panel.UpdateCharacterCount();
        // "Great avatar, 10/10!" is 20 characters, hence "20/500".
        Assert.Equal("20/500", panel.Get<TMP_Text>("characterCount").text);
        panel.SendComment();
        Assert.True(Host.StepUntil(() => !panel.gameObject.activeSelf, 5));

        // Today's short date in the current culture; the commentary field is this title and the
        // comment joined by "&", while the showcase shows them separately.
        string written = "Written by Tester on " + DateTime.Today.ToString("d");
        var form = server.LastForm(GameServer.CommentaryPage);
        Assert.Equal(new[] { "7", "Bob", "8", GameScenes.DefaultAvatar, written + "&Great avatar, 10/10!", "YOUR_APP_TOKEN" },
            new[] { "admin_id", "commentee", "commentee_id", "avatar_url", "commentary", "token" }.Select(k => form[k]));
        var showcase = Object.FindObjectOfType<AvatarShowcase>();
        Assert.Equal((written, "Great avatar, 10/10!"), (showcase.commentaryTitleShowcase.text, showcase.commentaryShowcase.text));
        Assert.Equal(new[] { "Success! Check the Discord Server for confirmation." }, Notes());
        Assert.Empty(GameScenes.Exceptions());
    }

    [Theory]
    [InlineData("Hi~there", "A", "up", "<color=red>ERROR</color>: Comment contains illegal character: <color=yellow>~</color>", null)]
    [InlineData("", "A", "up", "Enter a comment first!", null)]
    [InlineData("ab", "A", "up", "<color=red>ERROR</color>: Comment is too short! Must be greater than 2 characters.", null)]
    [InlineData("Nice one", "3", "up", null, "Catastrophic Error")]
    [InlineData("Nice one", "A", "404", null, "Unexpected Error")]
    [InlineData("Nice one", "A", "bad token", null, "Unknown Error")]
    public void AdminCommentary_RefusalsAndFailuresShowTheirErrors(string text, string rank, string mode, string note, string error)
    {
        using var server = Server(mode);
        var panel = CommentaryPanel(text, rank);
        panel.SendComment();
        Assert.True(Host.StepUntil(() => Notes().Length > 0 || UIStuff.errorPanel.activeSelf, 5));

        // Every refusal or failure leaves the panel open and the showcase text empty; "ab" fails
        // because the length must be greater than 2.
        Assert.Equal((note, error, true), (Notes().SingleOrDefault(), ErrorTitle, panel.gameObject.activeSelf));
        Assert.Equal("", Object.FindObjectOfType<AvatarShowcase>().commentaryShowcase.text);
    }
}
