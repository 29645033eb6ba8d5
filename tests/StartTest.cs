/*
 * Plays a scripted session against a local server and checks that a new player is registered,
 * shown the splash ad, then the novice red packet, sign-in and answer screens, in that order.
 */
using Xunit;

public class StartTest
{
    [Fact]
    public void NewPlayerIsRegisteredAndGoesThroughSplashNoviceRedPacketAndSignInToTheAnswerPage()
    {
        using (var server = new Server())
        {
            var output = GameRun.Play(server, null, "wait 3", "show", "click NoviceRedPage.CloseBtnOnclick", "wait 1.5", "show",
                "click SignPage.CloseOnclick", "wait 1.5", "show");
            Assert.Contains("POST /login/doRegisterTourist", server.Output);
            Assert.Contains("[AD] show splash", output);
            // Text before the first "> show" lands at index 0, so shows[1] to shows[3] hold the
            // three show outputs in script order.
            var shows = output.Split("> show");
            Assert.Contains("GoldText = 1000", shows[1]);
            Assert.Contains("CashText = 0.10", shows[1]);
            Assert.Contains("[NoviceRedPage]", shows[1]);
            Assert.DoesNotContain("[SplashPage]", shows[1]);
            Assert.Contains("[SignPage]", shows[2]);
            Assert.Contains("BottomSelect = 1", shows[3]);
            Assert.Contains("AnswerItem1/AnswerText: ", shows[3]);
        }
    }
}
