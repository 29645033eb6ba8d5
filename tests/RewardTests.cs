/*
 * Checks the reward page, the daily sign-in and the novice red packet through whole game runs,
 * reading show printouts with Shown.Value and Shown.Coins. Output is split at each "> show" echo,
 * so shows[n] holds what followed the n-th show, and values are compared between consecutive
 * shows. The first test runs two games at once on one server, so both reach the same task in step.
 */
using System.Text.RegularExpressions;
using Xunit;

// The reward page, the daily sign-in and the novice red packet, through the host and the server stand-in.
public class RewardTests
{
    [Fact]
    public void RewardPageCountsDownBeforeReceivingAndATaskRewardIsDoubledViaAnAdOrClosedWithAnInterstitial()
    {
        // Goes to the task tab, receives the task at index 1 and shows the reward page 0.5 s
        // later.
        const string ToTask = "click BottomPage.ChangeMainPage 2\nitem TaskPage.TaskItemCollection 1 RewardOnclick\nwait 0.5\nshow";
        using (var server = new Server())
        using (var a = GameRun.Start(server))
        using (var b = GameRun.Start(server))
        {
            // Two players at once reach the task of 10 right answers: a doubles its reward, b closes the page.
            a.Send(GameRun.ToAnswerPage);
            b.Send(GameRun.ToAnswerPage);
            // Both players answer levels 0 to 9 in step. Each waits for its own submission after
            // its own output position before closing its win panel.
            for (var level = 0; level < 10; level++)
            {
                var atA = a.Output.Length;
                var atB = b.Output.Length;
                a.Send(GameRun.Answer(level));
                b.Send(GameRun.Answer(level));
                a.WaitFor("/question/submitQuestion", atA);
                b.WaitFor("/question/submitQuestion", atB);
                a.Send("click AnswerResultPage.ClosePanel", "wait 0.4");
                b.Send("click AnswerResultPage.ClosePanel", "wait 0.4");
            }
            // For a, shows[1] holds the task reward and shows[2] the state after doubling.
            // shows[3] to shows[5] are a red-packet reward page at 1.4, 2.4 and 4.9 s, and
            // shows[6] follows its receive.
            a.Send(ToTask, "click GetRewardPage.GetDoubleRewardOnclick", "wait 2", "show",
                "click MainPage.OpenRedPanel", "click RedItem1.GetRewardOnclick", "wait 1.4", "show", "wait 1", "show", "wait 2.5", "show",
                "click GetRewardPage.GetRewardOnclick", "wait 0.8", "show");
            b.Send(ToTask, "wait 3", "show", "click GetRewardPage.CloseOnclick", "wait 0.8", "show");
            var outA = a.Finish();
            var outB = b.Finish();
            Assert.Contains("POST /task/receiveQuestionTaskPoint totalNum=10", server.Output);

            // From a task (openType 2), doubled: a reward ad, the sum shown, the balance grows by twice the reward.
            var shows = outA.Split("> show");
            Assert.Equal("2", Shown.Value(shows[1], "ActiveType"));
            var task = Shown.Value(shows[1], "RewardCountText");
            var before = int.Parse(Shown.Value(shows[1], "GoldText"));
            Assert.Contains("[AD] show reward video", outA.Substring(outA.IndexOf("GetDoubleRewardOnclick")));
            // The double request carries a 32-character lowercase hex secret.
            Assert.Matches("POST /point/receiveDoublePoint doublePointSecret=[0-9a-f]{32}", server.Output);
            Assert.Equal(task.TrimStart('+'), Shown.Value(shows[2], "RewardText"));
            // Doubling adds twice the task reward's coins to the balance held before it.
            Assert.Equal((before + 2 * Shown.Coins(task)).ToString(), Shown.Value(shows[2], "GoldText"));
            Assert.DoesNotContain("[GetRewardPage]", shows[2]);

            // From a red packet (openType 1): "开心领取(n)" counts down, then "开心领取" receives the sum.
            Assert.Equal("1", Shown.Value(shows[3], "ActiveType"));
            var first = Regex.Match(Shown.Value(shows[3], "GetRewardBtnText"), @"^开心领取\((\d)\)$");
            var second = Regex.Match(Shown.Value(shows[4], "GetRewardBtnText"), @"^开心领取\((\d)\)$");
            // The button's one-digit countdown must be lower in the later show, while its image is
            // still off.
            Assert.True(first.Success && second.Success && int.Parse(second.Groups[1].Value) < int.Parse(first.Groups[1].Value), shows[3] + shows[4]);
            Assert.Equal("False", Shown.Value(shows[4], "GetRewardImage"));
            Assert.Equal("开心领取", Shown.Value(shows[5], "GetRewardBtnText"));
            Assert.Equal("True", Shown.Value(shows[5], "GetRewardImage"));
            var packet = Shown.Coins(Shown.Value(shows[5], "RewardCountText"));
            Assert.DoesNotContain("[GetRewardPage]", shows[6]);
            // Receiving adds the packet's coins to the balance shown just before.
            Assert.Equal((int.Parse(Shown.Value(shows[5], "GoldText")) + packet).ToString(), Shown.Value(shows[6], "GoldText"));

            // From a task, closed once its button shows: an interstitial, the reward kept.
            shows = outB.Split("> show");
            // Half a second after opening, b's close button is still hidden; after 3 more seconds
            // it shows.
            Assert.Equal("False", Shown.Value(shows[1], "CloseBtnActive"));
            Assert.Equal("True", Shown.Value(shows[2], "CloseBtnActive"));
            Assert.Contains("[AD] show interstitial", outB.Substring(outB.IndexOf("> click GetRewardPage.CloseOnclick")));
            Assert.DoesNotContain("[GetRewardPage]", shows[3]);
            var reward = Shown.Coins(Shown.Value(shows[1], "RewardCountText"));
            // Closing keeps the plain reward: the balance grows by it once.
            Assert.Equal((int.Parse(Shown.Value(shows[1], "GoldText")) + reward).ToString(), Shown.Value(shows[3], "GoldText"));
        }
    }

    [Fact]
    public void SignInShowsTheDayAndCoinsSignsAndDoublesViaARewardAd()
    {
        using (var server = new Server())
        {
            // The novice red page is closed first. The sign-in page then shows day 1 with 1000
            // coins before doubling.
            var output = GameRun.Play(server, null, "wait 3", "click NoviceRedPage.CloseBtnOnclick", "wait 1.5", "show",
                "click SignPage.DoubleGetReward", "wait 1.8", "show");
            var shows = output.Split("> show");
            Assert.Equal("1", Shown.Value(shows[1], "SignDay"));
            Assert.Equal("1000", Shown.Value(shows[1], "GoldCountText"));
            Assert.Contains("POST /point/doSign", server.Output);
            Assert.Contains("[AD] show reward video", output.Substring(output.IndexOf("> click SignPage.DoubleGetReward")));
            Assert.Contains("POST /point/receiveDoubleSignPoint", server.Output);
            // Doubling runs a reward ad and a double-sign request, then leaves the sign-in page
            // for tab 1 with 3000 coins.
            Assert.Equal("0.10元", Shown.Value(shows[2], "RewardText"));
            Assert.Equal("3000", Shown.Value(shows[2], "GoldText"));
            Assert.DoesNotContain("[SignPage]", shows[2]);
            Assert.Contains("BottomSelect = 1", shows[2]);
        }
    }

    [Fact]
    public void NoviceRedPacketPaysItsSumAfterARewardAdThenGoesOnToTheSignIn()
    {
        using (var server = new Server())
        {
            // The novice red page shows before the sign-in page. Receiving runs an ad and a
            // request and shows 0.3; accepting then moves on to the sign-in page, with 4000 coins.
            var output = GameRun.Play(server, null, "wait 3", "show", "click NoviceRedPage.GetRewardOnclick", "wait 1.5", "show",
                "click NoviceRedPage.AcceptRewardOnclick", "wait 0.8", "show");
            var shows = output.Split("> show");
            Assert.Contains("[NoviceRedPage]", shows[1]);
            Assert.DoesNotContain("[SignPage]", shows[1]);
            Assert.Contains("[AD] show reward video", output.Substring(output.IndexOf("> click NoviceRedPage.GetRewardOnclick")));
            Assert.Contains("POST /point/receiveRedPacketPoint", server.Output);
            Assert.Contains("NoviceRedPage/Offset/RewardCountText: 0.3", shows[2]);
            Assert.DoesNotContain("[NoviceRedPage]", shows[3]);
            Assert.Contains("[SignPage]", shows[3]);
            Assert.Equal("4000", Shown.Value(shows[3], "GoldText"));
        }
    }
}
