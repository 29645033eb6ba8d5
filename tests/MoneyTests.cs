/*
 * Plays the money features end to end. Each test starts the game through GameRun against a Server,
 * sends host commands such as click, item, wait and show, and reads both the game's printed output
 * and the server's request log. The helpers work on output positions: a position taken before
 * sending is passed to WaitFor so that only later output counts, and a WaitFor result can serve as
 * the start of the next wait. Tests that check what survives a restart keep one data folder and
 * start the game twice on it. The second start only waits and closes the sign-in page.
 */
using System.Text.RegularExpressions;
using Xunit;

// Red packets, novice withdrawal, tasks, withdraw, withdrawal chances and the turntable.
public class MoneyTests
{
    // Answers the questions of levels from..to-1 right, closing each win panel once the server has answered.
    private static void AnswerRight(Proc game, int from, int to)
    {
        for (var level = from; level < to; level++)
        {
            // The position taken before each answer makes WaitFor ignore the submissions of
            // earlier levels. The win panel is closed only after the server has answered, so the
            // next answer is not sent over it.
            var at = game.Output.Length;
            game.Send(GameRun.Answer(level));
            game.WaitFor("/question/submitQuestion", at);
            game.Send("click AnswerResultPage.ClosePanel");
        }
    }

    // Runs the commands, then "show"; returns what was printed from the commands to the end of that show.
    private static string Show(Proc game, params string[] commands)
    {
        var at = game.Output.Length;
        game.Send(commands);
        game.Send("show", "wait 0");
        // The "> wait 0" echo is searched for only after the "> show" echo. The returned text
        // therefore runs from before the commands up to where that echo was found, and the
        // trailing "wait 0" marks the end of the show's printout.
        var end = game.WaitFor("> wait 0", game.WaitFor("> show", at));
        return game.Output.Substring(at, end - at);
    }

    // Receives the first task on tab 2 (after the carve-up) once the server has answered.
    private static void ReceiveTask(Proc game)
    {
        var at = game.Output.Length;
        game.Send("item TaskPage.TaskItemCollection 1 RewardOnclick");
        // The request is searched for only after the click, so the receive of an earlier task does
        // not satisfy the wait.
        game.WaitFor("/task/receiveQuestionTaskPoint", at);
    }

    /// <summary>
    /// Reads the first "&lt;text&gt; = digits" value in a show, by default the gold, e.g. "GoldText
    /// = 4000" gives 4000. If no such line exists the group is empty and int.Parse throws, which
    /// fails the test.
    /// </summary>
    private static int Gold(string show, string text = "GoldText") => int.Parse(Regex.Match(show, text + @" = (\d+)").Groups[1].Value);

    /// <summary>
    /// Builds the line the game prints for an Android toast with the given text, with 0 as the
    /// duration argument.
    /// </summary>
    private static string Toast(string text) => "Toast.makeText(com.unity3d.player.UnityPlayer.currentActivity, " + text + ", 0)";

    /// <summary>
    /// Counts non-overlapping literal occurrences. Escape keeps characters such as "?" or "[" from
    /// acting as regex syntax, as in the count of "???" tiers.
    /// </summary>
    private static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

    [Fact]
    public void RedPacketPaysThroughARewardAdCountsDownOpensAgainAndEndsWithTheRedDotCount()
    {
        using (var server = new Server())
        using (var game = GameRun.Start(server))
        {
            game.Send(GameRun.ToAnswerPage.Split('\n'));
            var start = Show(game, "click MainPage.OpenRedPanel", "wait 0.3");
            Assert.Contains("[OpenRedPage]", start);
            // At the start six packets are open.
            Assert.Contains("OpenRedDot = 6", start);
            var at = game.Output.Length;
            game.Send("click RedItem1.GetRewardOnclick");
            // The remove request is searched for only after the reward ad's line, so the ad must
            // come first.
            game.WaitFor("/removeRedPacket/removeRedPacket", game.WaitFor("[AD] show reward video", at));
            var paid = Show(game, "click MainPage.OpenRedPanel");
            // The \1 back-reference requires the yuan shown after the coin count to be the same
            // text as the reward sum.
            var sum = Regex.Match(paid, @"\[GetRewardPage\]\s+OffsetActive = True[^\[]*RewardCountText = \+(\S+)元\s+CashText = (\d+)金币≈\1元");
            Assert.True(sum.Success, paid);
            var reward = int.Parse(sum.Groups[2].Value);
            Assert.Contains("OpenRedDot = 5", paid);
            // After one receive, packet 1 counts down its interval, read as somewhere between 3
            // and 5 seconds, and the red dot drops to 5.
            Assert.Matches(@"RedItem1/TimerText: 00:0[3-5]", paid);
            // Receiving on the reward page adds its coins to the balance. After 5.3 s packet 1 is
            // open again, with no timer line and six packets counted.
            var open = Show(game, "click GetRewardPage.GetRewardOnclick", "wait 5.3");
            Assert.Equal(Gold(start) + reward, Gold(open));
            Assert.Contains("OpenRedDot = 6", open);
            Assert.DoesNotContain("RedItem1/TimerText", open);
            // Two more receives follow. After the second, a 5.3 s wait reopens the packet; the
            // third needs no wait, since it is the last receive.
            for (var i = 2; i <= 3; i++)
            {
                at = game.Output.Length;
                game.Send("click RedItem1.GetRewardOnclick");
                game.WaitFor("/removeRedPacket/removeRedPacket", at);
                if (i == 2)
                {
                    game.Send("wait 5.3");
                }
            }
            // After three receives packet 1 has ended: it is not counted in the red dot and shows
            // no timer.
            var ended = Show(game, "click MainPage.OpenRedPanel", "wait 0.3");
            Assert.Contains("OpenRedDot = 5", ended);
            Assert.DoesNotContain("RedItem1/TimerText", ended);
            game.Finish();
            // There must be exactly three remove requests for packet 1. At least three reward ads
            // must appear, but only the first receive waited for its ad, so the count is a lower
            // bound.
            Assert.Equal(3, Count(server.Output, "POST /removeRedPacket/removeRedPacket number=1"));
            Assert.True(Count(game.Output, "[AD] show reward video") >= 3);
        }
    }

    [Fact]
    public void NoviceWithdrawalOpensAtTheFifthRightAnswerWithTheCashAndGoesToTheMyTab()
    {
        using (var server = new Server())
        using (var game = GameRun.Start(server))
        {
            game.Send(GameRun.ToAnswerPage.Split('\n'));
            // Four right answers open no novice withdrawal; the fifth does.
            AnswerRight(game, 0, 4);
            Assert.DoesNotContain("[NoviceWithdrawalPage]", Show(game, "wait 0.3"));
            AnswerRight(game, 4, 5);
            var page = Show(game, "wait 0.6");
            // The page shows the cash sum with two decimals. After the click, the same sum must
            // appear beside the coin balance on MyPage.
            var cash = Regex.Match(page, @"\[NoviceWithdrawalPage\]\s+OffsetActive = True\s+WithdrawalText = (\d+\.\d\d)").Groups[1].Value;
            Assert.NotEqual("", cash);
            var my = Show(game, "click NoviceWithdrawalPage.WithdrawalOnclick");
            Assert.Contains("BottomSelect = 3", my);
            Assert.Contains("[MyPage]", my);
            Assert.Contains("金币≈" + cash + "元", my);
            Assert.DoesNotContain("[NoviceWithdrawalPage]", my);
        }
    }

    [Fact]
    public void TasksShowServerProgressAndAReachedTaskPaysThenTheNextTargetIsAppendedAlsoAfterARestart()
    {
        using (var server = new Server())
        {
            var data = GameRun.NewDataFolder();
            using (var game = GameRun.Start(server, data))
            {
                game.Send(GameRun.ToAnswerPage.Split('\n'));
                var list = Show(game, "click BottomPage.ChangeMainPage 2");
                // Before any answer, the carve-up task has a goal of 1000, the first task of 10
                // pays 0.50, and the task of 30 is also listed.
                Assert.Contains("TitleText=答题瓜分<color=red>100</color>万金币 ProgressCountText=<color=red>0</color>/1000 CanReceive=False", list);
                Assert.Contains("TaskItemCollection[1] Progress=0 RewardCountText=×0.50元 TitleText=累计答对<color=red>10</color>道题 ProgressCountText=<color=red>0</color>/10 CanReceive=False", list);
                Assert.Contains("TitleText=累计答对<color=red>30</color>道题", list);
                game.Send("click BottomPage.ChangeMainPage 1");
                AnswerRight(game, 0, 10);
                var reached = Show(game, "wait 0.6", "click BottomPage.ChangeMainPage 2");
                // After 10 right answers the task of 10 can be received, while the task of 20
                // shows 10/20.
                Assert.Contains("ProgressCountText=<color=red>10</color>/10 CanReceive=True", reached);
                Assert.Contains("ProgressCountText=<color=red>10</color>/20 CanReceive=False", reached);
                ReceiveTask(game);
                var paid = Show(game);
                // Receiving opens the reward page with ActiveType 2, paying 0.50 as 5000 coins.
                // The received task's "/10 " line is gone, and a task of 40 is appended at index 3
                // with progress 10/40 = 0.25.
                Assert.Matches(@"\[GetRewardPage\]\s+OffsetActive = True[^\[]*RewardCountText = \+0.50元\s+CashText = 5000金币≈0.50元\s+ActiveType = 2", paid);
                Assert.DoesNotContain("/10 ", paid);
                Assert.Contains("TaskItemCollection[3] Progress=0.25 RewardCountText=×0.50元 TitleText=累计答对<color=red>40</color>道题", paid);
                // Closing the reward page shows an interstitial, and the balance rises by the 5000
                // coins.
                var closed = Show(game, "click GetRewardPage.CloseOnclick", "wait 0.6");
                Assert.Contains("[AD] show interstitial", closed);
                Assert.DoesNotContain("[GetRewardPage]", closed);
                Assert.Equal(Gold(reached) + 5000, Gold(closed));
                Assert.Contains("POST /task/receiveQuestionTaskPoint totalNum=10", server.Output);
                // tasks 20 and 30 received too
                game.Send("click BottomPage.ChangeMainPage 1");
                // Answers continue from level 10 to 30. The loop then receives the tasks of 20 and
                // 30, each one sitting at index 1 when it is received.
                AnswerRight(game, 10, 30);
                game.Send("wait 0.6", "click BottomPage.ChangeMainPage 2");
                for (var i = 0; i < 2; i++)
                {
                    ReceiveTask(game);
                    game.Send("click GetRewardPage.CloseOnclick", "wait 0.6");
                }
                game.Finish();
                Assert.Contains("POST /task/receiveQuestionTaskPoint totalNum=30", server.Output);
            }
            using (var game = GameRun.Start(server, data))
            {
                // after a restart the server lists the next targets past the received ones
                game.Send("wait 3", "click SignPage.CloseOnclick", "wait 1.5");
                // After the restart the list starts at 40, 50 and 60, with 30 right answers giving
                // 30/40 = 0.75, 30/50 = 0.6 and 30/60 = 0.5.
                var list = Show(game, "click BottomPage.ChangeMainPage 2");
                Assert.Matches(@"TaskItemCollection\[1\] Progress=0.75 RewardCountText=\S+ TitleText=累计答对<color=red>40</color>道题 ProgressCountText=<color=red>30</color>/40", list);
                Assert.Matches(@"TaskItemCollection\[2\] Progress=0.6 RewardCountText=\S+ TitleText=累计答对<color=red>50</color>道题", list);
                Assert.Matches(@"TaskItemCollection\[3\] Progress=0.5 RewardCountText=\S+ TitleText=累计答对<color=red>60</color>道题", list);
                game.Send("click BottomPage.ChangeMainPage 1");
                // Ten more right answers reach 40, and receiving that task appends the task of 70.
                AnswerRight(game, 30, 40);
                game.Send("wait 0.6", "click BottomPage.ChangeMainPage 2");
                ReceiveTask(game);
                var paid = Show(game);
                Assert.Matches(@"\[GetRewardPage\]\s+OffsetActive = True", paid);
                Assert.Contains("TitleText=累计答对<color=red>70</color>道题", paid);
            }
            // The receive of the task of 40 must have reached the server.
            Assert.Contains("POST /task/receiveQuestionTaskPoint totalNum=40", server.Output);
        }
    }

    [Fact]
    public void WithdrawShowsTiersHiddenUnder20AndPaysATierThroughARewardAdAfterItsChecks()
    {
        using (var server = new Server())
        {
            var data = GameRun.NewDataFolder();
            string first;
            int left;
            using (var game = GameRun.Start(server, data))
            {
                game.Send(GameRun.ToAnswerPage.Split('\n'));
                var tiers = Show(game, "click BottomPage.ChangeMainPage 3");
                // Tier 0 (0.3) starts selected with ImageIndex 0, and its description is shown.
                // Five tiers show "???" instead of their sum.
                Assert.Contains("WithdrawItemCollection[0] ImageIndex=0 WithdrawCountText=0.3元", tiers);
                Assert.Equal(5, Count(tiers, "WithdrawCountText=??? "));
                Assert.Contains("DescText = <b>0.3元提现说明：</b>", tiers);
                // Selecting tier 1 swaps the indexes, so 0 marks the selected tier and 1 the
                // others. The hidden tier's description shows question marks.
                var hidden = Show(game, "item MyPage.WithdrawItemCollection 1");
                Assert.Contains("WithdrawItemCollection[1] ImageIndex=0", hidden);
                Assert.Contains("WithdrawItemCollection[0] ImageIndex=1", hidden);
                Assert.Contains("？？？元提现说明", hidden);
                // the balance (1000 coins when the config came) is under the 0.3 tier
                game.Send("item MyPage.WithdrawItemCollection 0", "click MyPage.WithdrawalBtnOnclick", "click BottomPage.ChangeMainPage 1");
                AnswerRight(game, 0, 1);
                // Finish returns the run's whole output, which must contain the low-balance toast.
                first = game.Finish();
                Assert.Contains(Toast("余额不足"), first);
            }
            using (var game = GameRun.Start(server, data))
            {
                // a restart fetches the config again: now the balance reaches the 0.3 tier, but WeChat is not bound
                game.Send("wait 3", "click SignPage.CloseOnclick", "wait 1.5");
                // Withdrawing while WeChat is not bound opens the WeChat login page instead.
                Assert.Contains("[WXLoginPage]", Show(game, "click BottomPage.ChangeMainPage 3", "click MyPage.WithdrawalBtnOnclick"));
                var at = game.Output.Length;
                game.Send("click SettingPage.WXLogin");
                game.WaitFor("/login/doBindWechat", at);
                game.Send("click MyPage.WithdrawalBtnOnclick");
                // Once bound, the withdrawal is refused until there are 5 right answers in total;
                // only 1 was answered so far.
                game.WaitFor(Toast("需满足累计答对5道题"), at);
                game.Send("click BottomPage.ChangeMainPage 1");
                AnswerRight(game, 1, 5);
                // 3000 coins is what the 0.3 tier takes from the balance, so left is the expected
                // balance after the withdrawal.
                left = Gold(Show(game, "wait 0.6", "click BottomPage.ChangeMainPage 3"), "UserSurplusText") - 3000;
                at = game.Output.Length;
                game.Send("click MyPage.WithdrawalBtnOnclick");
                // The success toast is searched for only after the reward ad, so the ad must come
                // first.
                game.WaitFor(Toast("提现成功"), game.WaitFor("[AD] show reward video", at));
                var withdrawn = Show(game);
                // ImageIndex 2 marks a withdrawn tier. Both the top balance and the MyPage surplus
                // drop to left.
                Assert.Contains("WithdrawItemCollection[0] ImageIndex=2 WithdrawCountText=0.3元", withdrawn);
                Assert.Equal((left, left), (Gold(withdrawn), Gold(withdrawn, "UserSurplusText")));
                game.Send("click MyPage.WithdrawalBtnOnclick");
                // A second withdrawal of the same tier is refused with its own toast, not the
                // low-balance one.
                game.WaitFor(Toast("该档位金额已经体现过"), at);
                Assert.DoesNotContain(Toast("余额不足"), game.Output);
            }
            // Across both runs there must be exactly one applyWithdraw request for tier w0.3.
            Assert.Single(Regex.Matches(server.Output, "POST /center/applyWithdraw uniqueCode=w0.3"));
            // after a restart the withdrawn tier is not the one selected
            var again = GameRun.Play(server, data, "wait 3", "click SignPage.CloseOnclick", "wait 1.5", "click BottomPage.ChangeMainPage 3", "wait 1", "show");
            Assert.Contains("WithdrawItemCollection[0] ImageIndex=2", again);
            Assert.Contains("WithdrawItemCollection[1] ImageIndex=0", again);
            Assert.Equal((left, left), (Gold(again), Gold(again, "UserSurplusText")));
        }
    }

    [Fact]
    public void Every20RightAnswersGiveAChanceKeptAcrossARestartWhoseTurntableDrawPays()
    {
        using (var server = new Server())
        {
            var data = GameRun.NewDataFolder();
            using (var game = GameRun.Start(server, data))
            {
                game.Send(GameRun.ToAnswerPage.Split('\n'));
                // The countdown has a first goal of 5, then a goal every 20, as in the in-process
                // test: 3 leaves 2, 5 leaves 15, 19 leaves 1, and 20 starts again at 20.
                var line = "LoopTaskItem/Desc: 距离下次<color=red>提现</color>机会还差<color=red>{0}</color>道题";
                var level = 0;
                foreach (var (to, left) in new[] { (3, 2), (5, 15), (19, 1), (20, 20) })
                {
                    AnswerRight(game, level, to);
                    level = to;
                    Assert.Contains(string.Format(line, left), Show(game, "wait 0.3"));
                }
                var my = Show(game, "click BottomPage.ChangeMainPage 3");
                // Exactly one chance item is shown, its timer reading 10:00 or 09:5x, that is, a
                // ten-minute window read within seconds of the grant.
                Assert.Single(Regex.Matches(my, @"MyTaskOpportunityItem\(Clone\)/TimerText: 本次提现即将失效，剩余<color=red>(10:00|09:5\d)</color>"));
                Assert.Contains("MyTaskOpportunityItem(Clone)/ButtonText: 抽取现金", my);
                // Tier 1, worth 5 yuan, is shown unselected.
                Assert.Contains("WithdrawItemCollection[1] ImageIndex=1 WithdrawCountText=5元", my);
                game.Finish();
            }
            using (var game = GameRun.Start(server, data))
            {
                game.Send("wait 3");
                var kept = Show(game, "click BottomPage.ChangeMainPage 3");
                // After the restart the same single chance remains, with under ten minutes left.
                // The countdown still needs 20, so no second chance was granted.
                Assert.Single(Regex.Matches(kept, @"MyTaskOpportunityItem\(Clone\)/TimerText: 本次提现即将失效，剩余<color=red>09:\d\d</color>"));
                Assert.Contains("还差<color=red>20</color>道题", kept);
                // Clicking the chance opens the turntable, sends turntable_pass and removes the
                // chance item from the page.
                var turntable = Show(game, "click MyTaskOpportunityItem(Clone).Onclick", "wait 0.1");
                Assert.Contains("[TurntablePage]", turntable);
                Assert.Contains("[UMeng] event turntable_pass", turntable);
                Assert.DoesNotContain("MyTaskOpportunityItem(Clone)/", turntable);
                var drawn = Show(game, "click TurntablePage.Draw", "wait 4");
                // The draw's result is looked for over up to 4 + 5 × 0.5 = 6.5 s of waits.
                for (var i = 0; i < 5 && !drawn.Contains("RewardTitle"); i++)
                {
                    drawn = Show(game, "wait 0.5");
                }
                var coins = Regex.Match(drawn, @"RewardTitle: 获取金币奖励<color=red>(\d+)</color>金币");
                var chance = Regex.Match(drawn, @"RewardTitle: 获取提现机会<color=red>([\d.]+)</color>元");
                // A draw pays either coins, which reach the balance once the turntable closes, or
                // a new withdrawal chance for the drawn sum.
                Assert.True(coins.Success || chance.Success, drawn);
                if (coins.Success)
                {
                    Assert.Equal(Gold(kept) + int.Parse(coins.Groups[1].Value), Gold(Show(game, "click TurntablePage.CloseOnclick", "wait 0.6")));
                }
                else
                {
                    Assert.Matches("MyTaskOpportunityItem\\(Clone\\)/TimerText: 可以提现" + Regex.Escape(chance.Groups[1].Value) + "元", Show(game, "wait 0.3"));
                }
                // the close button stops a turntable's countdown, which would else close the next turntable
                var next = Show(game, "click TurntablePage.CloseOnclick", "click TurntablePage.OpenPanel 2", "click TurntablePage.CloseOnclick",
                    "click TurntablePage.OpenPanel 60", "wait 2.5");
                // A 2 s countdown that was still running would have closed the turntable opened
                // for 60 s within the 2.5 s wait. In the next show, the 60 s opening likewise
                // replaces the 2 s one, so the page stays open there too.
                Assert.Contains("[TurntablePage]", next);
                // opening it again replaces the running countdown
                Assert.Contains("[TurntablePage]", Show(game, "click TurntablePage.OpenPanel 2", "click TurntablePage.OpenPanel 60", "wait 2.5"));
            }
            // At least one draw request must have reached the server.
            Assert.Contains("POST /turntable/draw", server.Output);
        }
    }
}
