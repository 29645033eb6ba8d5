/*
 * Drives the game's money components directly in this process. Each test builds the GameObjects
 * and fields a component needs and points the engine at a fresh data folder. It then calls
 * handlers by reflection or broadcasts messages, and advances time with Run. Engine state, the
 * UserInfo singleton and the Messenger are shared between tests, so these classes belong to the
 * xUnit collection "InProcess", whose tests never run in parallel with each other. MoneyNoAdsTests
 * instead plays the whole game through the host, against a server started with advertising off.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The rules under red packets, tasks and withdrawal chances, with the game's components driven in this process.
[Collection("InProcess")]
public class MoneyRuleTests
{
    /// <summary>
    /// Creates a child GameObject with the given name under parent and adds T to it, so a
    /// component's Image or Text fields hold real components that sit under it by name.
    /// </summary>
    private static T Part<T>(GameObject parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go.AddComponent<T>();
    }

    // Calls a handler as the host does: by name, public or private.
    private static void Call(object target, string method)
    {
        // GetMethod returns null for an unknown name, so a misspelled handler fails the test with
        // a NullReferenceException. Invoke passes no arguments, so only parameterless handlers can
        // be called this way.
        target.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, null);
    }

    /// <summary>
    /// Advances the engine for at least the given wall-clock time. The do-while runs one frame
    /// before it checks the clock, so even Run(0) runs a frame. Each frame is followed by a 15 ms
    /// sleep, so Run(0.3) gives roughly twenty frames.
    /// </summary>
    internal static void Run(double seconds)
    {
        var clock = Stopwatch.StartNew();
        do
        {
            Engine.Frame();
            Thread.Sleep(15);
        } while (clock.Elapsed.TotalSeconds < seconds);
    }

    /// <summary>
    /// Each row holds the target of the last listed task, the target AddTask must append next, and
    /// that task's reward text: after 30 comes 40 at 0.50, after 100 comes 120 at 0.30, after 300
    /// comes 420 at 0.15.
    /// </summary>
    [Theory]
    [InlineData(30, 40, "×0.50元")]
    [InlineData(100, 120, "×0.30元")]
    [InlineData(300, 420, "×0.15元")]
    public void AfterAReceivedTaskTheNextTargetAndRewardFollowTheTaskTable(int last, int next, string reward)
    {
        // A fresh data folder, a zero balance and a zero right-answer count keep stored progress
        // from an earlier test out of the appended item.
        Engine.SetDataPath(GameRun.NewDataFolder());
        UserInfo.GetUserInfo().SurplusMoney = 0;
        UserInfo.GetUserInfo().CorrectAnswer = 0;
        var go = new GameObject("TaskPage");
        var page = go.AddComponent<TaskPage>();
        // The broadcast list holds one task with the given target. After AddTask the collection
        // has two entries, and the one at index 1 is the appended task, shown with zero progress.
        Messenger<JToken>.Broadcast("MSG_TaskListInitOver", JArray.Parse("[{totalNum:" + last + ",completeNum:0,rewardPoint:3000}]"));
        Call(page, "AddTask");
        Assert.Equal(2, page.TaskItemCollection.Count);
        var added = page.TaskItemCollection.GetItem(1);
        Assert.Equal("累计答对<color=red>" + next + "</color>道题", added.TitleText);
        Assert.Equal("<color=red>0</color>/" + next, added.ProgressCountText);
        Assert.Equal(reward, added.RewardCountText);
        UnityEngine.Object.Destroy(go);
    }

    [Fact]
    public void LoopTaskCountsDownToEach20RightAnswersAndGivesOneChanceEach20AlsoAfterARestart()
    {
        // The same folder is set again at the restart below, so the second item reads what the
        // first one stored.
        var data = GameRun.NewDataFolder();
        Engine.SetDataPath(data);
        var chances = new List<(int type, float reward)>();
        // Every chance granted is recorded with its type and reward, so the assertions can check
        // both how many there are and their values.
        Messenger<int, float>.AddListener("MSG_AddOpportunityItem", (type, reward) => chances.Add((type, reward)));
        var go = new GameObject("LoopTaskItem");
        LoopTaskItem item = null;
        // Sets the right-answer count, runs the item's UpdateProgress handler and returns the
        // description line the item then shows.
        Func<int, string> progress = right =>
        {
            UserInfo.GetUserInfo().CorrectAnswer = right;
            Call(item, "UpdateProgress");
            return item.Desc.text;
        };
        // Builds a new LoopTaskItem on the same object, with its Progress image and Desc text;
        // calling it a second time models a restarted game.
        Action start = () =>
        {
            item = go.AddComponent<LoopTaskItem>();
            item.Progress = Part<Image>(go, "Progress");
            item.Desc = Part<Text>(go, "Desc");
        };
        start();
        var line = "距离下次<color=red>提现</color>机会还差<color=red>{0}</color>道题";
        // The first goal is 5: at 3 right answers 2 remain and the bar is 3/5 = 0.6 full. At 5 the
        // goal moves to 20, so 15 remain, and at 19 only 1 remains.
        Assert.Equal(string.Format(line, 2), progress(3));
        Assert.Equal(0.6f, item.Progress.fillAmount, 3);
        Assert.Equal(string.Format(line, 15), progress(5));
        Assert.Equal(string.Format(line, 1), progress(19));
        // Passing the first goal of 5 grants no chance.
        Assert.Empty(chances);
        // At 20 the countdown starts again at 20, and exactly one chance of type 1 with reward 0
        // is broadcast. At 21, 19 remain and nothing more is granted.
        Assert.Equal(string.Format(line, 20), progress(20));
        Assert.Equal(new[] { (1, 0f) }, chances);
        Assert.Equal(string.Format(line, 19), progress(21));
        Assert.Single(chances);

        // a restart: stored settings read again, a new item
        Engine.SetDataPath(data);
        start();
        // After the restart the item again shows 20 at 20 right answers but grants no second
        // chance, so the already rewarded multiple is kept in the stored settings. At 39 one
        // answer remains, and at 40 the next chance is granted.
        Assert.Equal(string.Format(line, 20), progress(20));
        Assert.Single(chances);
        Assert.Equal(string.Format(line, 1), progress(39));
        Assert.Equal(string.Format(line, 20), progress(40));
        Assert.Equal(2, chances.Count);
        UnityEngine.Object.Destroy(go);
    }

    [Fact]
    public void ChanceItemIsStoredCountsDownAndOnExpiryIsRemovedFromTheListAndTheStoreAndReported()
    {
        var data = GameRun.NewDataFolder();
        Engine.SetDataPath(data);
        var game = new GameObject("GameMgr").AddComponent<GameMgr>();
        game.enabled = false; // only its PassTurntable is used here
        var root = new GameObject("TaskRoot");
        var item = Part<MyTaskOpportunityItem>(root, "MyTaskOpportunityItem");
        item.Progress = Part<Image>(item.gameObject, "Progress");
        item.TimerText = Part<Text>(item.gameObject, "TimerText");
        item.ButtonText = Part<Text>(item.gameObject, "ButtonText");
        // Counted before the item runs, so the final check sees exactly one new turntable_pass
        // event however many earlier tests sent one.
        var passes = UMeng.Analytics.Events.Count(e => e == "turntable_pass");
        Engine.Frame();
        // A chance of type 2 worth 1.5 with 3 seconds left; the store read back below shows
        // InitItem saves it at once.
        item.InitItem(new MyTaskOpportunityItem.ItemData { lastTimer = 3, type = 2, reward = 1.5f });

        Engine.SetDataPath(data); // what a restart reads
        // Single fails unless exactly one chance is stored.
        var stored = MyTaskOpportunityItem.GetLastDic().Values.Single();
        Assert.Equal((3, 2, 1.5f), (stored.lastTimer, stored.type, stored.reward));
        // After 0.3 s the timer still reads 00:03, and after 1.5 s in all it reads 00:02, so the
        // shown seconds are the remaining time with the fraction dropped. The item is still under
        // the root at that point.
        Run(0.3);
        Assert.Equal("可以提现1.5元，剩余<color=red>00:03</color>", item.TimerText.text);
        Assert.Equal("立即提现", item.ButtonText.text);
        Run(1.2);
        Assert.Equal("可以提现1.5元，剩余<color=red>00:02</color>", item.TimerText.text);
        Assert.Equal(1, root.transform.childCount);

        // At 3.5 s the 3 seconds have run out: the item's object is gone from the root, the store
        // is empty and one turntable_pass event was sent.
        Run(2);
        Assert.Equal(0, root.transform.childCount);
        Assert.Empty(MyTaskOpportunityItem.GetLastDic());
        Assert.Equal(passes + 1, UMeng.Analytics.Events.Count(e => e == "turntable_pass"));
        UnityEngine.Object.Destroy(root);
        UnityEngine.Object.Destroy(game);
        Engine.Frame();
    }

    [Fact]
    public void RedPacketsFromTheServerListAreOpenCountingDownOrEndedAndTheRedDotCountsTheOpenOnes()
    {
        var main = new GameObject("MainPage").AddComponent<MainPage>();
        var go = new GameObject("OpenRedPage");
        // The page's object starts inactive, so Unity defers the page's Awake and RedItems can be
        // set before the page uses them.
        go.SetActive(false);
        var page = go.AddComponent<OpenRedPage>();
        page.RedItems = Enumerable.Range(1, 3).Select(i =>
        {
            var red = new GameObject("RedItem" + i).AddComponent<RedItem>();
            red.BGSprites = new Sprite[3];
            red.BottomSprites = new Sprite[3];
            red.BGImage = Part<Image>(red.gameObject, "BGImage");
            red.BottomImage = Part<Image>(red.gameObject, "BottomImage");
            red.TimerText = Part<Text>(red.gameObject, "TimerText");
            red.OpenText = new GameObject("OpenText");
            return red;
        }).ToArray();
        // The second packet opens at this Unix time in milliseconds, 2.5 s from now.
        var opensAt = DateTimeOffset.UtcNow.AddSeconds(2.5).ToUnixTimeMilliseconds();
        Engine.Frame();
        // Three packets: number 1 with status 1; number 2 with status 2 and a countdown to
        // opensAt; number 3 with status -1 and no receives left.
        page.InitRedItem(JArray.Parse("[{number:1,status:1,maxReceiveNum:3,intervalCountdown:5}," +
            "{number:2,status:2,maxReceiveNum:2,intervalCountdown:5,countdown:" + opensAt + "}," +
            "{number:3,status:-1,maxReceiveNum:0,intervalCountdown:5}]"));
        Run(0.3);
        var items = page.RedItems;
        // After 0.3 s the red dot counts only the open packet. The first packet shows its open
        // text, the second counts down 2.2 s shown as 00:02, and the third shows neither its open
        // text nor a timer.
        Assert.Equal("1", main.OpenRedDot);
        Assert.Equal((true, false), (items[0].OpenText.activeSelf, items[0].TimerText.gameObject.activeSelf));
        Assert.Equal((false, true), (items[1].OpenText.activeSelf, items[1].TimerText.gameObject.activeSelf));
        Assert.Equal("00:02", items[1].TimerText.text);
        Assert.Equal((false, false), (items[2].OpenText.activeSelf, items[2].TimerText.gameObject.activeSelf));

        // At about 2.6 s the second packet's time has passed, so it shows as open and the red dot
        // reads 2, while the third stays hidden.
        Run(2.3);
        Assert.Equal("2", main.OpenRedDot);
        Assert.Equal((true, false), (items[1].OpenText.activeSelf, items[1].TimerText.gameObject.activeSelf));
        Assert.Equal((false, false), (items[2].OpenText.activeSelf, items[2].TimerText.gameObject.activeSelf));
        foreach (var red in items)
        {
            UnityEngine.Object.Destroy(red.gameObject);
        }
        UnityEngine.Object.Destroy(go);
        UnityEngine.Object.Destroy(main.gameObject);
        // Unity's Destroy takes effect only after the current frame, so a frame is run before the
        // next test.
        Engine.Frame();
    }
}

// The "my" tab of the no-ads mode, through the host.
public class MoneyNoAdsTests
{
    [Fact]
    public void MyTabIsInHiddenModeWithoutTiersWhenTheServerTurnsAdsOff()
    {
        // With advertising off the run switches to tab 3. The text after the show echo must have
        // that tab selected, MyPage in hidden mode and no withdraw tier list, and the server must
        // never get a withdraw record query.
        using (var server = new Server("--advertising 0"))
        {
            var output = GameRun.Play(server, null, "wait 2", "click BottomPage.ChangeMainPage 3", "show");
            var my = output.Split("> show")[1];
            Assert.Contains("BottomSelect = 3", my);
            Assert.Matches(@"\[MyPage\]\s+HideModeActive = True\s+OffsetActive = 3", my);
            Assert.DoesNotContain("WithdrawItemCollection", my);
            Assert.DoesNotContain("/center/queryWithdrawRecord", server.Output);
        }
    }
}
