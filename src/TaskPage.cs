/*
 * Drives the task page. InitTask turns the server's task list into TaskItem view models bound to
 * the UI, and messages refresh their progress and reward text. Claiming a reward calls the server
 * and removes the item, and for ordinary tasks it appends the next one. Targets are kept in
 * maxProgressList and in each item's MaxProgress, and AddTask extends the last target with the
 * tables below. createdItemCount is shared by every JudgeOpportunity call, and InitTask must run
 * before any claim because AddTask reads the last entry of maxProgressList.
 */
using Newtonsoft.Json.Linq;
using Script.Mgr;

using System;

using System.Collections.Generic;
using System.Linq;

using UIBinding;


using UnityEngine;


public class TaskPage : MonoBehaviourContext
{
    readonly Collection<TaskItem> _privateTaskItemCollection = new Collection<TaskItem>();
    public Collection<TaskItem> TaskItemCollection
    {
        get { return _privateTaskItemCollection; }
    }

    private readonly Property<int> _privateOffsetActiveProperty = new Property<int>();

    /// <summary>
    /// 0关闭，1打开，2任务
    /// </summary>
    public int OffsetActive
    {
        set { _privateOffsetActiveProperty.SetValue(value, false); }
        get { return _privateOffsetActiveProperty.GetValue(); }
    }


    /// <summary>
    /// Step table for AddTask: a last target of at least questionArray[k] adds timesArray[k]
    /// questions, so a last target of 150 adds 20.
    /// </summary>
    List<int> questionArray = new List<int> { 0, 100, 300 };
    List<int> timesArray = new List<int> { 10, 20, 120 };
    /// <summary>
    /// Reward table: a new target of at least questionPointsArray[k] pays pointsArray[k], so 120
    /// pays 3000 and 600 pays 500.
    /// </summary>
    List<int> questionPointsArray = new List<int> { 0, 100, 200, 500 };
    List<int> pointsArray = new List<int> { 5000, 3000, 1500, 500 };
    List<int> maxProgressList = new List<int>();
    int createdItemCount;

    void Awake()
    {
        // Page switches always set OffsetActive, but only index 2 re-syncs every item's progress
        // with the stored correct-answer count.
        Messenger<int>.AddListener("MSG_ChangeMainPage", (i) =>
        {
            OffsetActive = i;
            if (i == 2)
            {
                UpdateTaskItemCount();
            }
        });

        // A balance change redraws each item's reward text, because UpdateReward depends on
        // SurplusMoney.
        Messenger.AddListener("MSG_AddPointUpdateUI", () =>
        {
            for (int i = 0; i < TaskItemCollection.Count; i++)
            {
                TaskItemCollection.GetItem(i).UpdateReward();
            }
        });

        Messenger<JToken>.AddListener("MSG_TaskListInitOver", InitTask);

    }

    void InitTask(JToken jToken)
    {
        // A new task list replaces the current items instead of merging with them.
        // createdItemCount is not reset, so the every-third pattern carries on across reloads.
        if (TaskItemCollection.Count > 0)
        {
            TaskItemCollection.Clear();
        }

        maxProgressList = new List<int>();

        foreach (var item in jToken.ToObject<JArray>())
        {
            TaskItem taskItem = new TaskItem();

            int totalNum = item.Value<int>("totalNum");
            int completeNum = item.Value<int>("completeNum");
            int rewardPoint = item.Value<int>("rewardPoint");

            // A reward of 1000000 marks the shared-prize task. SetReward(-1) stops UpdateReward
            // from overwriting its fixed text, and the item neither gets the opportunity flag nor
            // advances createdItemCount.
            if (rewardPoint == 1000000)
            {
                taskItem.SetReward(-1);
                taskItem.RewardCountText = "×100万金币";
                taskItem.OpportunityActive = false;
                taskItem.TitleText = "答题瓜分<color=red>100</color>万金币";
                taskItem.DesTextActive = true;
            }
            else
            {
                taskItem.TitleText = string.Format("累计答对<color=red>{0}</color>道题", totalNum);
                taskItem.SetReward(rewardPoint);
                taskItem.OpportunityActive = JudgeOpportunity();
            }

            // Progress starts from the server's completeNum, but later refreshes use the local
            // CorrectAnswer count.
            taskItem.SetProgress(completeNum, totalNum);
            taskItem.OnclickCallBack = ItemGetReward;

            TaskItemCollection.Add(taskItem);

            // maxProgressList keeps targets in server order and is never shortened when items are
            // claimed, so its last entry is the base that AddTask extends.
            maxProgressList.Add(totalNum);
        }
    }

    void UpdateTaskItemCount()
    {
        for (int i = 0; i < TaskItemCollection.Count; i++)
        {
            TaskItem taskItem = TaskItemCollection.GetItem(i);
            // Every item, the prize one included, is measured against the same global
            // correct-answer count.
            taskItem.SetProgress(UserInfo.GetUserInfo().CorrectAnswer, taskItem.MaxProgress);
        }
    }

    /// <summary>
    /// 添加10，20，120
    /// </summary>
    void AddTask()
    {
        if (TaskItemCollection.Count < 13)
        {
            // Example: a last target of 100 selects step index 1 and adds 20 to give 120, and the
            // points loop then picks index 1 for 3000. The new target follows the last entry in
            // maxProgressList, not the task that was claimed.
            int lastMaxProgress = maxProgressList.Last();
            int index = 0;

            // Later iterations overwrite index, so it ends at the highest band whose lower bound
            // is at most the target, and an exact boundary falls into the upper band.
            for (int i = 0; i < questionArray.Count - 1; i++)
            {
                if (questionArray[i] < lastMaxProgress && questionArray[i + 1] > lastMaxProgress)
                {
                    index = i;
                }
                else if (questionArray[i + 1] <= lastMaxProgress)
                {
                    index = i + 1;
                }
            }

            int addTimes = timesArray[index];
            int newMaxProgress = lastMaxProgress + addTimes;

            maxProgressList.Add(newMaxProgress);

            for (int i = 0; i < questionPointsArray.Count - 1; i++)
            {
                if (questionPointsArray[i] < newMaxProgress && questionPointsArray[i + 1] > newMaxProgress)
                {
                    index = i;
                }
                else if (questionPointsArray[i + 1] <= newMaxProgress)
                {
                    index = i + 1;
                }
            }

            int points = pointsArray[index];

            TaskItem taskItem = new TaskItem();
            taskItem.TitleText = string.Format("累计答对<color=red>{0}</color>道题", newMaxProgress);
            taskItem.SetReward(points);
            taskItem.SetProgress(UserInfo.GetUserInfo().CorrectAnswer, newMaxProgress);
            taskItem.OnclickCallBack = ItemGetReward;
            taskItem.OpportunityActive = JudgeOpportunity();

            TaskItemCollection.Add(taskItem);
        }
    }

    /// <summary>
    /// 计算提现机会的倍率
    /// </summary>
    /// <returns></returns>
    bool JudgeOpportunity()
    {
        // Every call is counted, and the third, sixth, ninth and so on return true and reset the
        // count to zero.
        createdItemCount++;

        if (createdItemCount >= 3)
        {
            createdItemCount = 0;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the first existing item when the list is not empty, and otherwise a new prize item
    /// with target 1000 that is not added to the collection.
    /// </summary>
    TaskItem SetMillionItem()
    {
        if (TaskItemCollection.Count > 0)
        {
            return TaskItemCollection.GetItem(0);
        }

        TaskItem millionItem = new TaskItem();
        int correctAnswer = UserInfo.GetUserInfo().CorrectAnswer;

        millionItem.RewardCountText = "×100万金币";
        millionItem.SetReward(-1);
        millionItem.OpportunityActive = false;
        millionItem.TitleText = "答题瓜分<color=red>100</color>万金币";
        millionItem.DesTextActive = true;

        millionItem.SetProgress(correctAnswer, 1000);

        return millionItem;
    }

    void ItemGetReward(TaskItem item)
    {
        Debug.Log("点击领取奖励");
        SDKMgr.Inst.UpdateUMengEvent("task_click");

        // A target of exactly 1000 goes to the shared-prize endpoint, and any other target is
        // claimed through the question-task endpoint by its MaxProgress.
        if (item.MaxProgress == 1000)
        {
            HttpHandler.ReceiveCarveUpPoint((token) =>
            {
                // The item is removed and the balance set only when this callback runs with the
                // server's reply, and setting SurplusMoney also saves UserInfo.
                TaskItemCollection.Remove(item);

                int receivePoint = token.Value<int>("receivePoint");
                UserInfo.GetUserInfo().SurplusMoney = token.Value<int>("point");
                string doublePointSecret = token.Value<string>("doublePointSecret");

                //打开提示框
                GetRewardPage.Inst.OpenPanel(2, receivePoint, doublePointSecret);
            });
        }
        else
        {
            HttpHandler.ReceiveQuestionTaskPoint(item.MaxProgress, (token) =>
            {
                SDKMgr.Inst.UpdateUMengEvent("task_receive");

                TaskItemCollection.Remove(item);

                int receivePoint = token.Value<int>("receivePoint");
                UserInfo.GetUserInfo().SurplusMoney = token.Value<int>("point");
                string doublePointSecret = token.Value<string>("doublePointSecret");

                //打开提示框
                GetRewardPage.Inst.OpenPanel(2, receivePoint, doublePointSecret);

                // Only ordinary task claims append a follow-up task, and claiming the prize task
                // does not.
                AddTask();
            });
        }
    }

    public class TaskItem : ItemContext
    {
        private readonly Property<float> _privateProgressProperty = new Property<float>();
        private readonly Property<string> _privateRewardCountTextProperty = new Property<string>();
        private readonly Property<string> _privateTitleTextProperty = new Property<string>();
        private readonly Property<string> _privateProgressCountTextProperty = new Property<string>();
        private readonly Property<bool> _privateCanReceiveProperty = new Property<bool>();
        private readonly Property<bool> _privateOpportunityActiveProperty = new Property<bool>();
        private readonly Property<bool> _privateDesTextActiveProperty = new Property<bool>();

        /// <summary>
        /// A value of -1 means the reward text is fixed and UpdateReward leaves it alone.
        /// </summary>
        private int originalReward;

        public int MaxProgress;
        public Action<TaskItem> OnclickCallBack;

        /// <summary>
        /// 进度
        /// </summary>
        public float Progress
        {
            set { _privateProgressProperty.SetValue(value, false); }
            get { return _privateProgressProperty.GetValue(); }
        }

        /// <summary>
        /// 计算奖励的文字
        /// </summary>
        public string RewardCountText
        {
            set { _privateRewardCountTextProperty.SetValue(value, false); }
            get { return _privateRewardCountTextProperty.GetValue(); }
        }

        /// <summary>
        /// 任务标题
        /// </summary>
        public string TitleText
        {
            set { _privateTitleTextProperty.SetValue(value, false); }
            get { return _privateTitleTextProperty.GetValue(); }
        }

        /// <summary>
        /// 进度文本
        /// </summary>
        public string ProgressCountText
        {
            set { _privateProgressCountTextProperty.SetValue(value, false); }
            get { return _privateProgressCountTextProperty.GetValue(); }
        }

        /// <summary>
        /// 可否领取
        /// </summary>
        public bool CanReceive
        {
            set { _privateCanReceiveProperty.SetValue(value, false); }
            get { return _privateCanReceiveProperty.GetValue(); }
        }

        /// <summary>
        /// 提现倍率
        /// </summary>
        public bool OpportunityActive
        {
            set { _privateOpportunityActiveProperty.SetValue(value, false); }
            get { return _privateOpportunityActiveProperty.GetValue(); }
        }

        /// <summary>
        /// 瓜分金币
        /// </summary>
        public bool DesTextActive
        {
            set { _privateDesTextActiveProperty.SetValue(value, false); }
            get { return _privateDesTextActiveProperty.GetValue(); }
        }

        /// <summary>
        /// Example: 37 of 60 gives Progress 0.6167, the text "&lt;color=red&gt;37&lt;/color&gt;/60"
        /// and CanReceive false, and CanReceive turns true once nowProgress reaches maxProgress.
        /// </summary>
        public void SetProgress(int nowProgress, int maxProgress)
        {
            MaxProgress = maxProgress;
            Progress = nowProgress * 1f / maxProgress;

            ProgressCountText = string.Format("<color=red>{0}</color>/{1}", nowProgress, maxProgress);

            if (nowProgress >= maxProgress)
            {
                CanReceive = true;
            }
            else
            {
                CanReceive = false;
            }
        }

        public void SetReward(int reward)
        {
            originalReward = reward;

            UpdateReward();
        }

        public void UpdateReward()
        {
            if (originalReward != -1)
            {
                // At or below 800000 the reward shows as yuan through Utils.ToCNY, and above that
                // as a coin count, with both using the value from Utils.FilterPoint.
                if (UserInfo.GetUserInfo().SurplusMoney <= 800000)
                {
                    var finalPoint = Utils.FilterPoint(UserInfo.GetUserInfo().SurplusMoney, 0, originalReward);
                    RewardCountText = "×" + Utils.ToCNY(finalPoint) + "元";
                }
                else
                {
                    var finalPoint = Utils.FilterPoint(UserInfo.GetUserInfo().SurplusMoney, 0, originalReward);
                    RewardCountText = string.Format("×{0}金币", finalPoint);
                }
            }
        }

        /// <summary>
        /// Hands this item to OnclickCallBack, which InitTask and AddTask set to ItemGetReward.
        /// </summary>
        public void RewardOnclick()
        {
            OnclickCallBack?.Invoke(this);
        }
    }

}
