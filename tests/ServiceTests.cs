/*
 * Plays the service features through whole game runs and checks both the game's printout and the
 * server's request log. Most tests give GameRun.Play a fixed command list and split its output at
 * each "> show" echo. The network-failure test instead drives a running game and server step by
 * step, and the ad test repeats under a comma-decimal locale. The player's id is read from the
 * head image the server served, and expected lines are built from it. WXLoginPageTests drives the
 * login page in this process, in the same InProcess collection as the in-process money tests.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// WeChat binding, settings, feedback, tabs, network failure, hot splash, ads, bullet comments and the no-ads mode, through the host and the server stand-in.
public class ServiceTests
{
    /// <summary>
    /// The id is the digits of the first head image path the server served. If no such request was
    /// made, the result is an empty string and the checks built from it fail.
    /// </summary>
    private static string PlayerId(Server server) => Regex.Match(server.Output, @"GET /answer/head_(\d+)\.png").Groups[1].Value;

    [Fact]
    public void WeChatLoginBindsAndTheNicknameAndHeadImageAreStoredAcrossARestart()
    {
        using (var server = new Server())
        {
            var data = GameRun.NewDataFolder();
            // Opens the login page and shows it, logs in, then shows again after 1 s.
            var output = GameRun.Play(server, data, "wait 2.5", "click WXLoginPage.OpenPanel", "show", "click WXLoginPage.LoginWX", "wait 1", "show");
            var id = PlayerId(server);
            var shows = output.Split("> show");
            Assert.Contains("[WXLoginPage]", shows[1]);
            // The login gets code wxcode-1, and the bind request must send exactly that code. The
            // WeChat head image is then fetched for this player id.
            Assert.Contains("[WeChat] login app wx-standin-app -> wxcode-1", output);
            Assert.Contains("POST /login/doBindWechat code=wxcode-1", server.Output);
            Assert.Contains("GET /answer/wx_" + id + ".png", server.Output);
            Assert.DoesNotContain("[WXLoginPage]", shows[2]);

            // A second run on the same data folder. The settings show the WeChat nickname with the
            // id and hide the login button, and the head image has now been fetched twice in all.
            output = GameRun.Play(server, data, "wait 2", "click MyPage.OpenSettingPanel", "wait 0.5", "show");
            Assert.Contains("UserNikename = 微信用户" + id, output);
            Assert.Contains("WXLoginActive = False", output.Split("> show")[1]);
            Assert.Equal(2, Regex.Matches(server.Output, "GET /answer/wx_" + id + @"\.png").Count);
            Assert.Contains("SettingPage/headImage: texture 64x64", output);
        }
    }

    [Fact]
    public void SettingsShowTheTouristAndSlideInAndOutAndOpenTheLinks()
    {
        using (var server = new Server())
        {
            // Opens the settings and shows them, opens both links, closes the panel, then shows
            // again after 0.5 s.
            var output = GameRun.Play(server, null, "wait 2.5", "click MyPage.OpenSettingPanel", "wait 0.5", "show",
                "click SettingPage.OpenPolicy", "click SettingPage.OpenService", "click SettingPage.ClosePanel", "wait 0.5", "show");
            var shows = output.Split("> show");
            Assert.Contains("UserIDText = ID:" + PlayerId(server), shows[1]);
            Assert.Contains("UserNikename = 游客", shows[1]);
            Assert.Contains("WXLoginActive = True", shows[1]);
            Assert.Contains("SettingPage/headImage: texture 64x64", shows[1]);
            // The panel's offset x is 0 while open and 850 once it has slid out.
            Assert.Contains("OffsetRTF.x = 0", shows[1]);
            Assert.Contains("[OpenURL] http://question.example/policy.html", output);
            Assert.Contains("[OpenURL] http://question.example/service.html", output);
            Assert.Contains("OffsetRTF.x = 850", shows[2]);
        }
    }

    [Fact]
    public void FeedbackWithTextToastsAndClosesAndEmptyFeedbackDoesNothing()
    {
        using (var server = new Server())
        {
            // The first submit has an empty field; the second follows typed text.
            var output = GameRun.Play(server, null, "wait 2", "click SettingPage.UserFeedback", "click UserFeedBack.SubmitOnclick", "show",
                "set UserFeedBack.InputField 很好玩", "click UserFeedBack.SubmitOnclick", "show");
            var shows = output.Split("> show");
            // An ordinal search finds the echo of the set command. The output before it must hold
            // no toast at all, so the empty submit did nothing.
            var typed = output.IndexOf("> set UserFeedBack", StringComparison.Ordinal);
            Assert.Contains("[UserFeedBack]", shows[1]);
            Assert.DoesNotContain("Toast", output.Substring(0, typed));
            Assert.Contains("Toast.makeText(com.unity3d.player.UnityPlayer.currentActivity, 已提交，感谢反馈！, 0)", output.Substring(typed));
            Assert.DoesNotContain("[UserFeedBack]", shows[2]);
        }
    }

    [Fact]
    public void TabsSwitchPagesPlayOrPauseTheQuestionAndHideTheTopBarOnTheMyTab()
    {
        using (var server = new Server())
        {
            var output = GameRun.Play(server, null, GameRun.ToAnswerPage, "show", "click BottomPage.ChangeMainPage 2", "show",
                "click BottomPage.ChangeMainPage 3", "show", "click BottomPage.ChangeMainPage 1", "show");
            var shows = output.Split("> show");
            // Pairs of show index and tab. The question audio plays only on tab 1, each tab shows
            // its own page, and the top bar hides only on tab 3.
            foreach (var (i, tab) in new[] { (1, 1), (2, 2), (3, 3), (4, 1) })
            {
                Assert.Contains("BottomSelect = " + tab, shows[i]);
                Assert.Contains("QuestionAudioSource: " + (tab == 1 ? "playing" : "paused"), shows[i]);
                Assert.Equal(tab == 2, shows[i].Contains("[TaskPage]"));
                Assert.Equal(tab == 3, shows[i].Contains("[MyPage]"));
                Assert.Contains("TopActive = " + (tab != 3), shows[i]);
            }
        }
    }

    [Fact]
    public void ALostServerOpensTheDisconnectionPageAndReconnectSendsTheSameRequestAgain()
    {
        using (var server = new Server())
        using (var game = GameRun.Start(server))
        {
            game.Send(GameRun.ToAnswerPage, "show");
            // The position of the first show echo is where the later waits start.
            var at = game.WaitFor("> show");
            // Disposing the server's process takes the server away before the answer is sent.
            server.Proc.Dispose();
            game.Send(GameRun.Answer(0), "wait 1", "show");
            // The answer then opens the disconnection page, and server.Start brings the server
            // back.
            at = game.WaitFor("[DisconnectionPage]", at);
            server.Start();
            game.Send("click DisconnectionPage.ReconnectionOnclick", "wait 1.5", "show");
            // The resent request must carry question 1 with the same answer as the lost one. The
            // answer result page then appears, and the disconnection page is absent for the rest
            // of the output.
            server.Proc.WaitFor("POST /question/submitQuestion questionId=1 answer=" + GameRun.Questions[0].answer);
            game.WaitFor("[AnswerResultPage]", at);
            Assert.DoesNotContain("[DisconnectionPage]", game.Finish().Substring(at));
        }
    }

    [Fact]
    public void HotSplashShowsAfterThirtySecondsAwayAndNotBefore()
    {
        using (var server = new Server())
        {
            // Away for 1 s, then away for 30.5 s, then a show 2.5 s after the second return.
            var output = GameRun.Play(server, null, "wait 3", "focus false", "wait 1", "focus true", "show",
                "focus false", "wait 30.5", "focus true", "show", "wait 2.5", "show");
            var shows = output.Split("> show");
            // The hot-splash condition line is printed exactly twice.
            Assert.Equal(2, Regex.Matches(output, "满足热开屏条件").Count);
            // From the first focus loss up to the first show no splash ad is shown, so a 1 s
            // absence is not enough.
            Assert.DoesNotContain("[AD] show splash", shows[0].Substring(shows[0].IndexOf("> focus false", StringComparison.Ordinal)));
            // Remove keeps shows[1] only up to the second focus loss, and no splash page may
            // appear there.
            Assert.DoesNotContain("[SplashPage]", shows[1].Remove(shows[1].IndexOf("> focus false", StringComparison.Ordinal)));
            Assert.Contains("[SplashPage]", shows[2]);
            Assert.Contains("[AD] show splash", shows[2]);
            Assert.Contains("SplashAd CLOSE", shows[2]);
            Assert.DoesNotContain("[SplashPage]", shows[3]);
            // Over the whole run, exactly two show reports for ad position 1 reach the server.
            Assert.Equal(2, Regex.Matches(server.Output, "REPORT requestType=2 adPosition=1 ").Count);
        }
    }

    // Also on a device whose locale writes decimals with a comma: the ad SDK's prices read and reported as they are.
    [Theory]
    [InlineData(null)]
    [InlineData("de_DE.UTF-8")]
    public void AdsShowAndCloseAndTheirLoadAndShowAreReportedWithARunningCpmTotal(string locale)
    {
        // A null locale leaves the default. The second row runs the game under a German locale,
        // whose decimal separator is a comma.
        using (var server = new Server())
        using (var game = GameRun.Start(server, null, locale))
        {
            game.Send("wait 3", "click NoviceRedPage.CloseBtnOnclick", "wait 2.5");
            var output = game.Finish();
            Assert.Contains("[AD] show splash", output);
            Assert.Contains("SplashAd CLOSE", output);
            Assert.Contains("[AD] load interstitial", output);
            Assert.Contains("[AD] show interstitial", output);
            Assert.Contains("InterstitialAd OnAdDismiss", output);
            foreach (var line in new[] { "requestType=1 adPosition=1 ", "requestType=2 adPosition=1 ", "requestType=1 adPosition=4 ", "requestType=2 adPosition=4 " })
            {
                // Each load (type 1) and show (type 2) report for positions 1 and 4 must carry cpm
                // 12.50, with a point, under either locale.
                Assert.Contains("REPORT " + line + "cpm=12.50", server.Output);
            }
            // The totalCpm values are parsed with the invariant culture and sorted, so the order
            // in which reports arrive does not matter. The n-th must be 12.5 × n: 12.5, 25, 37.5
            // and so on.
            var shown = Regex.Matches(server.Output, @"requestType=2 .*totalCpm=([\d.]+)").Select(m => double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)).OrderBy(t => t);
            Assert.Equal(shown.Select((t, i) => 12.5 * (i + 1)), shown);
        }
    }

    [Fact]
    public void BulletCommentsShowRandomUsersWithHeadImagesAndWithdrawalSums()
    {
        using (var server = new Server())
        {
            var output = GameRun.Play(server, null, GameRun.ToAnswerPage, "wait 0.5", "show");
            // A bullet line holds a user name and a withdrawn sum.
            var bullet = Regex.Match(output, @"MainPage/BulletRoot/BulletItem\(Clone\)/Text: (\S+) 成功提现([\d.]+)元");
            Assert.True(bullet.Success, output);
            var users = JArray.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "RandomUsers.json")));
            // Single requires exactly one user in the file with the shown name, and that user's
            // head image must have been fetched.
            var user = users.Single(u => u.Value<string>("user_name") == bullet.Groups[1].Value);
            Assert.Contains(bullet.Groups[2].Value, new[] { "0.3", "5", "10", "20", "50", "100" });
            Assert.Contains("GET /answer/" + user.Value<string>("head_image_url"), server.Output);
            Assert.Contains("MainPage/BulletRoot/BulletItem(Clone)/HeadImage: texture 64x64", output);
        }
    }

    [Fact]
    public void NoAdsModeSkipsTheNoviceAndSignPagesGivesRewardsWithoutAdsAndHidesTheMyTab()
    {
        using (var server = new Server("--advertising 0"))
        {
            // Waits 2 s and shows, opens the red panel and receives packet 1, shows, then switches
            // to tab 3 and shows.
            var output = GameRun.Play(server, null, "wait 2", "show", "click MainPage.OpenRedPanel", "wait 0.5",
                "click RedItem1.GetRewardOnclick", "wait 1", "show", "click BottomPage.ChangeMainPage 3", "show");
            var shows = output.Split("> show");
            // With ads off there is no ad line, no report and no sign-in request.
            Assert.DoesNotContain("[AD]", output);
            Assert.DoesNotContain("REPORT", server.Output);
            Assert.DoesNotContain("/point/doSign", server.Output);
            // The game starts on the answer tab with an answer shown, and with none of the novice,
            // sign-in or splash pages.
            Assert.Contains("BottomSelect = 1", shows[1]);
            Assert.Contains("AnswerItem1/AnswerText: ", shows[1]);
            Assert.DoesNotContain("[NoviceRedPage]", shows[1]);
            Assert.DoesNotContain("[SignPage]", shows[1]);
            Assert.DoesNotContain("[SplashPage]", shows[1]);
            // The packet is still received, and its reward page shows a 0.xx sum.
            Assert.Contains("POST /removeRedPacket/removeRedPacket number=1", server.Output);
            Assert.Contains("[GetRewardPage]", shows[2]);
            Assert.Matches(@"RewardCountText = \+0\.\d\d元", shows[2]);
            Assert.Contains("HideModeActive = True", shows[3]);
        }
    }
}

// The agreement branch of WeChat binding: the second panel is a plain object the host's show does not print.
[Collection("InProcess")]
public class WXLoginPageTests
{
    [Fact]
    public void AnUntickedAgreementShowsTheSecondPanelInsteadOfLoggingIn()
    {
        var go = new GameObject("WXLoginPage");
        // The object stays inactive while its fields are set, so Unity runs the page's Awake only
        // at SetActive(true), with every field filled.
        go.SetActive(false);
        var page = go.AddComponent<WXLoginPage>();
        page.OffsetGo = new GameObject("OffsetGo");
        page.PanelOne = new GameObject("PanelOne");
        page.PanelTwo = new GameObject("PanelTwo");
        page.toggle = new GameObject("toggle").AddComponent<Toggle>();
        go.SetActive(true);
        try
        {
            page.OpenPanel();
            // OpenPanel leaves the agreement ticked.
            Assert.True(page.toggleIsOn);
            page.toggle.isOn = false;
            // With the agreement unticked, LoginWX shows panel two instead of panel one and keeps
            // the page's offset object active.
            page.LoginWX();
            Assert.False(page.PanelOne.activeSelf);
            Assert.True(page.PanelTwo.activeSelf);
            Assert.True(page.OffsetGo.activeSelf);
        }
        finally
        {
            // Runs even when an assertion fails. Unity's Destroy takes effect only after the
            // current frame, hence the frame that follows it.
            UnityEngine.Object.Destroy(go);
            Engine.Frame();
        }
    }
}
