using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

// Right and wrong answers, doubled rewards, the first-answer hint and the loading page, through the host and the server stand-in.
public class AnswerTests
{
    /// <summary>
    /// Questions are listed by level from zero, so Q1, Q2 and Q6 belong to levels one, two and six.
    /// answerId is the position (1 or 2) of the right answer, and 3 − answerId is the position of
    /// the wrong one.
    /// </summary>
    private static readonly GameRun.Question Q1 = GameRun.Questions[0], Q2 = GameRun.Questions[1], Q6 = GameRun.Questions[5];

    [Fact]
    public void RightAnswerPlaysTheQuestionShowsTheWinPanelAndClosingAddsCoinsAndLoadsTheNextQuestion()
    {
        using (var server = new Server())
        {
            var output = GameRun.Play(server, null, GameRun.ToAnswerPage, "show", GameRun.Answer(0), "wait 0.5", "show",
                "click AnswerResultPage.ClosePanel", "wait 0.8", "show");
            // Each part that follows a "> show" echo holds one screen. shows[1] is the answer
            // page, shows[2] is the win panel after the right answer, and shows[3] is the screen
            // after that panel is closed.
            var shows = output.Split("> show");
            // The first question's audio is requested under this name, and on the answer page it
            // is already playing.
            Assert.Contains("GET /answer/q001.mp3", server.Output);
            Assert.Contains("AudioMgr/QuestionAudioSource: playing", shows[1]);
            Assert.Contains("POST /question/submitQuestion questionId=1 answer=" + Q1.answer, server.Output);
            Assert.Equal("1", Shown.Value(shows[2], "PanelIndex"));
            var reward = Shown.Coins(Shown.Value(shows[2], "WinReward"));
            // The reward is at least 1000 coins, which is 0.1元 at the 10000 coins per yuan that
            // Shown.Coins assumes.
            Assert.True(reward >= 1000, "reward " + reward);
            Assert.Equal("2000", Shown.Value(shows[2], "GoldText"));
            // The win panel still shows the starting 2000, and only closing it adds the reward. A
            // +0.1元 win, for example, gives 2000 + 1000 = 3000.
            Assert.Equal((2000 + reward).ToString(), Shown.Value(shows[3], "GoldText"));
            // The red packet animation appears only after the win panel closes. The level-two
            // question is then laid out with its right and wrong answers in their positions.
            Assert.DoesNotContain("[RedAnimationPage]", shows[2]);
            Assert.Contains("[RedAnimationPage]", shows[3]);
            Assert.DoesNotContain("[AnswerResultPage]", shows[3]);
            Assert.Contains("AnswerItem" + Q2.answerId + "/AnswerText: " + Q2.answer, shows[3]);
            Assert.Contains("AnswerItem" + (3 - Q2.answerId) + "/AnswerText: " + Q2.error_answer, shows[3]);
        }
    }

    [Fact]
    public void WrongAnswerShowsTheLosePanelNextSubmitsAndMovesOnWithAFullScreenAdEachFifthSkipAndResurrectKeepsTheQuestion()
    {
        using (var server = new Server())
        using (var game = GameRun.Start(server))
        {
            // The first show catches the lose panel (PanelIndex 2). Next is then clicked on the
            // lose panels of levels one to five, and level six is answered wrong and resurrected.
            game.Send(GameRun.ToAnswerPage, GameRun.Answer(0, false), "wait 0.3", "show");
            for (var level = 0; level < 5; level++)
            {
                if (level > 0)
                {
                    game.Send(GameRun.Answer(level, false), "wait 0.3");
                }
                // The host prints the request path. Waiting from the current end of the output
                // makes WaitFor match only this click's submit, not one from an earlier level.
                var at = game.Output.Length;
                game.Send("click AnswerResultPage.NextLevelOnclick");
                game.WaitFor("/question/submitQuestion", at);
                game.Send("wait 0.4");
            }
            game.Send(GameRun.Answer(5, false), "wait 0.3", "click AnswerResultPage.ResurrectionOnclick", "wait 1.8", "show");
            var output = game.Finish();
            var shows = output.Split("> show");
            Assert.Equal("2", Shown.Value(shows[1], "PanelIndex"));
            for (var level = 0; level < 5; level++)
            {
                var q = GameRun.Questions[level];
                Assert.Contains("POST /question/submitQuestion questionId=" + q.question_id + " answer=" + q.error_answer, server.Output);
            }
            var resurrect = output.IndexOf("> click AnswerResultPage.ResurrectionOnclick");
            var fullAd = output.IndexOf("[AD] show full screen video");
            // Exactly one full-screen ad is printed, and it falls after the last (fifth) Next
            // click and before the resurrection.
            Assert.Single(Regex.Matches(output, Regex.Escape("[AD] show full screen video")));
            Assert.InRange(fullAd, output.LastIndexOf("> click AnswerResultPage.NextLevelOnclick"), resurrect);
            // Resurrect: a reward ad, then the same (sixth) question again, not submitted.
            Assert.Contains("[AD] show reward video", output.Substring(resurrect));
            // After resurrection the sixth question is back on screen with its wrong answer
            // disabled.
            Assert.DoesNotContain("[AnswerResultPage]", shows[2]);
            Assert.Contains("AnswerItem" + Q6.answerId + "/AnswerText: " + Q6.answer, shows[2]);
            Assert.Contains("AnswerItem" + (3 - Q6.answerId) + ": disabled", shows[2]);
            // The trailing space stops an id such as 6 from matching a longer one such as 60.
            Assert.DoesNotContain("questionId=" + Q6.question_id + " ", server.Output);
        }
    }

    [Fact]
    public void DoublingARewardPlaysARewardAdAndShowsTheDoubledSumAddedToTheBalance()
    {
        using (var server = new Server())
        {
            // The win panel offers doubling. After the click a reward ad runs, the server receives
            // a 32-hex-digit secret, and RewardText shows the won sum without its "+". The balance
            // rises by twice the win: for +0.1元, 2000 + 2 × 1000 = 4000.
            var output = GameRun.Play(server, null, GameRun.ToAnswerPage, GameRun.Answer(0), "wait 0.5", "show",
                "click AnswerResultPage.DoubleRewardOnclick", "wait 2.2", "show");
            var shows = output.Split("> show");
            Assert.Equal("True", Shown.Value(shows[1], "DoubleRewardBtnActive"));
            var won = Shown.Value(shows[1], "WinReward");
            Assert.Contains("[AD] show reward video", output.Substring(output.IndexOf("> click AnswerResultPage.DoubleRewardOnclick")));
            Assert.Matches("POST /point/receiveDoublePoint doublePointSecret=[0-9a-f]{32}", server.Output);
            Assert.Equal(won.TrimStart('+'), Shown.Value(shows[2], "RewardText"));
            Assert.Equal((2000 + 2 * Shown.Coins(won)).ToString(), Shown.Value(shows[2], "GoldText"));
            Assert.DoesNotContain("[AnswerResultPage]", shows[2]);
        }
    }

    [Fact]
    public void FirstAnswerHintShowsOnceAndAReturningPlayerKeepsTheStoredPlayerWithoutTheClosedNoviceRedPacketOrHint()
    {
        using (var server = new Server())
        {
            // Both runs share one data folder, so the second start finds the stored player. The
            // server sees two initialize calls but only one tourist registration.
            var data = GameRun.NewDataFolder();
            var first = GameRun.Play(server, data, GameRun.ToAnswerPage, "show", "click FirstAnswerPage.ClosePanel", "show").Split("> show");
            // A returning player closes only the sign-in page. The balance is still 2000, and
            // there is no novice red packet. The player lands on the answer tab (BottomSelect 1)
            // at the first question, with no first-answer hint.
            var again = GameRun.Play(server, data, "wait 3", "show", "click SignPage.CloseOnclick", "wait 1", "show").Split("> show");
            // The hint's section header is followed directly by its OffsetActive line, which means
            // the hint is shown and open.
            Assert.Contains("[FirstAnswerPage]\n  OffsetActive = True", first[1]);
            Assert.DoesNotContain("[FirstAnswerPage]", first[2]);
            Assert.Equal(2, Regex.Matches(server.Output, "POST /common/initialize/info").Count);
            Assert.Single(Regex.Matches(server.Output, "POST /login/doRegisterTourist"));
            Assert.Equal("2000", Shown.Value(again[1], "GoldText"));
            Assert.DoesNotContain("[NoviceRedPage]", again[1]);
            Assert.Contains("[SignPage]", again[1]);
            Assert.Contains("BottomSelect = 1", again[2]);
            Assert.Contains("AnswerItem" + Q1.answerId + "/AnswerText: " + Q1.answer, again[2]);
            Assert.DoesNotContain("[FirstAnswerPage]", again[2]);
        }
    }

    [Fact]
    public void LoadingPageIsOpenWhileTheQuestionAudioLoadsThenClosed()
    {
        using (var server = new Server())
        {
            // These commands are ToAnswerPage without its last wait. The first show therefore
            // comes while the audio is still loading, and 1.5 later the loading page is gone and
            // the answers are shown.
            var shows = GameRun.Play(server, null, "wait 3", "click NoviceRedPage.CloseBtnOnclick", "wait 1.5", "click SignPage.CloseOnclick", "show",
                "wait 1.5", "show").Split("> show");
            Assert.Contains("[LoadingPage]", shows[1]);
            Assert.DoesNotContain("AnswerText", shows[1]);
            Assert.DoesNotContain("[LoadingPage]", shows[2]);
            Assert.Contains("AnswerItem" + Q1.answerId + "/AnswerText: " + Q1.answer, shows[2]);
        }
    }
}

// The streak bonus of the win panel (AnswerResultPage.JudgmentBonus), on the page built as the host builds it.
[Collection("InProcess")]
public class StreakBonusTests
{
    /// <summary>
    /// The rows mark out the bands. A streak below 5 gets nothing, 5–9 give 10%, 10–14 give 15%,
    /// 15–19 give 20%, and 20 and above give 25%. The bonus is written either in coins (金币) or in
    /// yuan (元). With a reward of 1, even a streak of 12 yields no text.
    /// </summary>
    [Theory]
    [InlineData(4, 3000, null, null)]
    [InlineData(5, 500, "10", "46金币")]
    [InlineData(10, 2000, "15", "0.03元")]
    [InlineData(15, 1000, "20", "0.02元")]
    [InlineData(19, 1000, "20", "0.02元")]
    [InlineData(20, 333, "25", "67金币")]
    [InlineData(27, 2999, "25", "0.06元")]
    [InlineData(12, 1, null, null)]
    public void WinPanelShowsTheBonusOfTheStreakFromFiveRightAnswersInARow(int streak, int reward, string percent, string bonus)
    {
        // Each case uses a new data folder with advertising off. The page is built bare: a
        // RectTransform object holding AnswerResultPage, with a child CanvasGroup set as its
        // alpha.
        UnityEngine.Engine.SetDataPath(GameRun.NewDataFolder());
        Script.ConfigInfo.Advertising = false;
        var go = new UnityEngine.GameObject("AnswerResultPage", typeof(UnityEngine.RectTransform));
        var page = go.AddComponent<AnswerResultPage>();
        var alpha = new UnityEngine.GameObject("alpha", typeof(UnityEngine.RectTransform));
        alpha.transform.SetParent(go.transform);
        page.alpha = alpha.AddComponent<UnityEngine.CanvasGroup>();
        // The streak is set on the shared user info before the panel opens, and the expected bonus
        // depends on it.
        UserInfo.GetUserInfo().ContinuousCorrectAnswer = streak;

        page.OpenWinPanel(reward.ToString(), true, "secret");

        Assert.Equal(1, page.PanelIndex);
        if (percent == null)
        {
            Assert.Null(page.AdditionText);
        }
        else
        {
            // The percent's format ("10%" or "10 %") follows the culture.
            Assert.StartsWith("连对<color=#ECB011> X" + streak + " </color>加成<color=#ECB011> " + percent, page.AdditionText);
            // The end of the text holds the bonus amount in full-width brackets, after the closing
            // colour tag.
            Assert.EndsWith("</color>（" + bonus + "）", page.AdditionText);
        }
    }
}

// The question audio's download, with the game's AudioMgr driven in this process against the server stand-in.
[Collection("InProcess")]
public class QuestionAudioTests
{
    [Fact]
    public void AFailingDownloadIsRetriedOnceAtATimeThenOffersAReconnectAndTheLastCachedOrAPastTheTableLevelStillLoads()
    {
        // The scene object stays inactive while DBMgr, AudioMgr and DisconnectionPage are added.
        // It is activated only once the question table, the audio source and the reconnect page's
        // Offset object are all set.
        using (var server = new Server())
        {
            UnityEngine.Engine.SetDataPath(GameRun.NewDataFolder());
            var scene = new UnityEngine.GameObject("Scene");
            scene.SetActive(false);
            var db = scene.AddComponent<DBMgr>();
            // The question table comes from the copy of MusicTables.json in the test output
            // folder. The random users list is left empty.
            db.MusicTablesJson = new UnityEngine.TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "MusicTables.json")));
            db.RandomUsersJson = new UnityEngine.TextAsset("[]");
            var audio = scene.AddComponent<AudioMgr>();
            audio.QuestionAudioSource = scene.AddComponent<UnityEngine.AudioSource>();
            var disconnection = scene.AddComponent<DisconnectionPage>();
            disconnection.OffsetGo = new UnityEngine.GameObject("Offset");
            scene.SetActive(true);
            // audioClipDic is AudioMgr's private clip cache, keyed by level. The test reaches it
            // by reflection so it can plant clips and inspect what was cached.
            var cache = (Dictionary<int, UnityEngine.AudioClip>) typeof(AudioMgr)
                .GetField("audioClipDic", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(audio);
            // A one-sample mono clip at 8000 Hz serves as the planted clip. It is later compared
            // by reference.
            var cached = UnityEngine.AudioClip.Create("cached", 1, 1, 8000, false);
            var loaded = 0;

            // level 4 cached, level 5's audio answered with 404: five tries, one after another, then the reconnect page
            Script.Mgr.HttpHandler.ResServerUrl = server.Url + "/gone/";
            cache[4] = cached;
            audio.LoadMusic(5, () => loaded++);
            MoneyRuleTests.Run(1.5);
            Assert.Equal(5, Regex.Matches(server.Output, "GET /gone/").Count);
            Assert.True(disconnection.OffsetGo.activeSelf);
            Assert.Equal(0, loaded);
            // While the reconnect page is open the callback has not run. Pointing the resource URL
            // back at /answer/ and clicking reconnect loads the audio, runs the callback once and
            // marks AudioMgr done.
            Script.Mgr.HttpHandler.ResServerUrl = server.Url + "/answer/";
            disconnection.ReconnectionOnclick();
            MoneyRuleTests.Run(1.5);
            Assert.Equal(1, loaded);
            Assert.True(audio.IsLoadDone);
            Assert.NotNull(audio.QuestionAudioSource.clip);

            // the last question of the table, the only cached clip: taken, and the next level starts the table again
            cache.Clear();
            cache[GameRun.Questions.Count - 1] = cached;
            UserInfo.GetUserInfo().NowLevel = GameRun.Questions.Count - 1;
            // With the only cached clip planted at the current level, LoadMusic hands that clip
            // over and runs the callback at once, before any further run time.
            audio.LoadMusic(GameRun.Questions.Count - 1, () => loaded++);
            Assert.Equal(2, loaded);
            Assert.Same(cached, audio.QuestionAudioSource.clip);
            MoneyRuleTests.Run(1);
            // After one more second the cache holds a clip keyed Questions.Count, the level one
            // past the table.
            Assert.Contains(GameRun.Questions.Count, cache.Keys);
            // The scene is destroyed and a frame is run so that its components are gone before the
            // next in-process test.
            UnityEngine.Object.Destroy(scene);
            UnityEngine.Engine.Frame();
        }
    }
}

// Values printed by the host's show.
public static class Shown
{
    // The value bound to name ("  name = value") on a screen.
    public static string Value(string screen, string name)
    {
        // The multiline anchors match a single screen line, and the lazy capture with the optional
        // \r keeps a Windows line ending out of the value. If the name is missing, the test fails
        // and prints the whole screen.
        var match = Regex.Match(screen, "^  " + name + " = (.*?)\r?$", RegexOptions.Multiline);
        Assert.True(match.Success, "no " + name + " in:\n" + screen);
        return match.Groups[1].Value;
    }

    // Coins of a sum shown in yuan ("+0.21元").
    public static int Coins(string yuan) => (int) Math.Round(decimal.Parse(yuan.Trim('+', '元'), System.Globalization.CultureInfo.InvariantCulture) * 10000);
}
