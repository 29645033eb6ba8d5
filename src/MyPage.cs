/*
 * Drives a page of withdrawal tiers bound to WithdrawItemCollection, a stack of timed task items
 * under TaskRoot, and the coin balance and description texts. Awake only registers message
 * listeners. Once MSG_DataInitOver arrives with advertising enabled, InitPanel refreshes the
 * balance, rebuilds the tasks and asks the server which tiers were already withdrawn, then
 * rebuilds the tiers and auto-selects one. nowSelectIndex is the shared selection that item
 * clicks, the description text and the withdraw button all read. A withdrawal runs through balance
 * and binding checks, then a reward ad, then a server request.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UIBinding;
using UnityEngine;
using UnityEngine.UI;

public class MyPage : MonoBehaviourContext
{
    public RawImage HeadImage;
    public MyTaskOpportunityItem MyTaskOpportunityItem;
    public RectTransform TaskRoot;
    public VerticalLayoutGroup VG;
    private readonly Property<bool> _privateHideModeActiveProperty = new Property<bool>();

    public static MyPage Inst;

    /// <summary>
    /// True when advertising is off, as set by the MSG_DataInitOver listener; it is bound for
    /// display.
    /// </summary>
    public bool HideModeActive
    {
        get { return this._privateHideModeActiveProperty.GetValue(); }
        set { this._privateHideModeActiveProperty.SetValue(value, false); }
    }

    /// <summary>
    /// Starts at 1 and takes each page index sent with MSG_ChangeMainPage; Update only relayouts
    /// the task list while it equals 3.
    /// </summary>
    private readonly Property<int> _privateOffsetActiveProperty = new Property<int>(1);

    public int OffsetActive
    {
        get { return this._privateOffsetActiveProperty.GetValue(); }
        set { this._privateOffsetActiveProperty.SetValue(value, false); }
    }

    private readonly Property<string> _privateUserSurplusTextProperty = new Property<string>();

    public string UserSurplusText
    {
        get { return this._privateUserSurplusTextProperty.GetValue(); }
        set { this._privateUserSurplusTextProperty.SetValue(value, false); }
    }



    private readonly Collection<WithdrawItem> _privateWithdrawItemCollection = new Collection<WithdrawItem>();

    public Collection<WithdrawItem> WithdrawItemCollection
    {
        get { return this._privateWithdrawItemCollection; }
    }


    private readonly Property<string> _privateDescTextProperty = new Property<string>();

    public string DescText
    {
        get { return this._privateDescTextProperty.GetValue(); }
        set { this._privateDescTextProperty.SetValue(value, false); }
    }

    /// <summary>
    /// Index into WithdrawItemCollection of the selected tier, taken from the item's PositionIndex;
    /// it stays 0 until a tier is auto-selected or clicked.
    /// </summary>
    private int nowSelectIndex;

    public void Awake()
    {
        Inst = this;
        Messenger.AddListener("MSG_DataInitOver", () =>
        {
            // With advertising off the page enters hide mode and InitPanel is not run from here,
            // so the tier list stays empty.
            HideModeActive = !Script.ConfigInfo.Advertising;
            if (Script.ConfigInfo.Advertising)
            {
                InitPanel();
            }
        });
        Messenger<int>.AddListener("MSG_ChangeMainPage", (i) =>
        {
            OffsetActive = i;
            // On every page change the tiers are hidden or revealed again against the current
            // correct-answer count, so answers gained since InitPanel take effect; 20 or more
            // reveals them.
            if (Script.ConfigInfo.Advertising)
            {
                for (int j = 0; j < WithdrawItemCollection.Count; j++)
                {
             
                        if (UserInfo.GetUserInfo().CorrectAnswer >= 20)
                        {
                            WithdrawItemCollection.GetItem(j).SetHide(false);
                        }
                        else
                        {
                            WithdrawItemCollection.GetItem(j).SetHide(true);
                        }
                }
                // The bounds check covers a tier list that is still empty, for example before the
                // withdraw-record reply arrives.
                if (nowSelectIndex < WithdrawItemCollection.Count)
                {
                    SetDesc(WithdrawItemCollection.GetItem(nowSelectIndex));
                }
           
            }

        });
        // The sign-in and novice reward pages broadcast this message after the balance changes.
        Messenger.AddListener("MSG_AddPointUpdateUI", SetSurplusText);
        // Tasks added this way get AddOpportunityTask's defaults, a 600 timer and id -100, because
        // only type and reward are sent.
        Messenger<int,float>.AddListener("MSG_AddOpportunityItem", (type,reward) =>
        {
            AddOpportunityTask(type,reward);
        });
        Messenger.AddListener("MSG_HeadImageLoaded", () =>
        {
            if (UserInfo.GetUserInfo().UserHeadImage != null)
            {
                HeadImage.texture = UserInfo.GetUserInfo().UserHeadImage;
            }
        });
    }

    /// <summary>
    /// Waits for the end of the frame so added or removed children are in place, then makes the
    /// vertical layout group recompute sizes and positions.
    /// </summary>
    IEnumerator SetLayout()
    {
        yield return new WaitForEndOfFrame();
        Debug.Log("整理Layout");
        VG.CalculateLayoutInputVertical();
        VG.SetLayoutVertical();
        
    }
    private int nowTaskItemCount;
    /// <summary>
    /// Polls TaskRoot's child count only while page 3 is active. A change, for example from 2 to 3
    /// children after AddOpportunityTask, starts one relayout and stores the new count, so it will
    /// not repeat until the count changes again.
    /// </summary>
    void Update()
    {
        if (OffsetActive == 3&& TaskRoot.childCount != nowTaskItemCount)
        {
            nowTaskItemCount = TaskRoot.childCount;
            StartCoroutine(SetLayout());
        }
    }
    public void InitPanel()
    {
        SetSurplusText();
        // Cleared at once so the old tiers vanish while the request is pending, and cleared again
        // in the callback so repeated calls don't stack entries.
        WithdrawItemCollection.Clear();

        InitOpportunityTask();
        Script.Mgr.HttpHandler.QueryWithdrawRecord((token) =>
        {
            var uniqueCodeList = token.Value<JArray>("uniqueCodeList");
            WithdrawItemCollection.Clear();
            // Each configured tier in WithdrawParams becomes one item, in config order.
            foreach (JToken item in Script.ConfigInfo.WithdrawParams)
            {
                WithdrawItem withdrawItem = new WithdrawItem();
                string itemCode = item.Value<string>("uniqueCode");
                bool access = item.Value<int>("access") == 1;
                string money = item.Value<string>("money");
                string desc = item.Value<string>("desc");
                // Passing 2 to SetItem marks a tier as available (stored ImageIndex 1); a code
                // match in uniqueCodeList changes it to 3, withdrawn (stored 2).
                int imageIndex = 2;
                if (uniqueCodeList.Count > 0)
                {
                    foreach (JToken listItem in uniqueCodeList)
                    {
                        if (listItem.Value<string>() == itemCode)
                        {
                            imageIndex = 3;
                        }

                    }

                }
                withdrawItem.SetItem(imageIndex, itemCode, access, money, desc);
                if (UserInfo.GetUserInfo().CorrectAnswer >= 20)
                {
                    withdrawItem.SetHide(false);
                }
                else
                {
                    withdrawItem.SetHide(true);
                }
                withdrawItem.OnItemClick = WithdrawItemClick;
                WithdrawItemCollection.Add(withdrawItem);
            }
            //自动选择
            for (int i = 0; i < WithdrawItemCollection.Count; i++)
            {
                // Auto-selection picks the first tier not withdrawn: SetImageIndex(1) stores 0,
                // the selected state, and shows its description. If every tier is withdrawn,
                // nothing is selected and nowSelectIndex keeps its old value.
                WithdrawItem item = WithdrawItemCollection.GetItem(i);
                if (item.ImageIndex != 2)
                {
                    item.SetImageIndex(1);
                    nowSelectIndex = item.PositionIndex;
                    SetDesc(item);
                    break;
                }
            }
           
        });
        // Runs before the server reply and records the child count after InitOpportunityTask, so
        // Update compares against it.
        nowTaskItemCount = TaskRoot.childCount;
    }

    /// <summary>
    /// Destroys every existing task item under TaskRoot, including nested ones. It then recreates
    /// one per entry of MyTaskOpportunityItem.GetLastDic(), passing each saved timer, type and
    /// reward, with the dictionary key as the id.
    /// </summary>
    private void InitOpportunityTask()
    {
        var oTasks = TaskRoot.GetComponentsInChildren<MyTaskOpportunityItem>();
        if (oTasks.Length != 0)
        {
            for (int i = oTasks.Length - 1; i >= 0; i--)
            {
                Destroy(oTasks[i].gameObject);
            }
        }
        Dictionary<int, MyTaskOpportunityItem.ItemData> dic = MyTaskOpportunityItem.GetLastDic();
        if (dic.Count>0)
        {
            foreach (var pair in dic)
            {
                AddOpportunityTask(pair.Value.type, pair.Value.reward, pair.Value.lastTimer, pair.Key);
            }
        }
        
    }

    /// <summary>
    /// Clones the prefab under TaskRoot and moves it to the first sibling slot, so the newest task
    /// shows at the top of the layout.
    /// </summary>
    private void AddOpportunityTask(int type,float reward,int lastTimer = 600,int id = -100)
    {
        var item = Instantiate(MyTaskOpportunityItem, TaskRoot);
        item.InitItem(new MyTaskOpportunityItem.ItemData() { lastTimer = lastTimer,type = type,reward = reward},id);
        item.transform.SetAsFirstSibling();
    }
    /// <summary>
    /// Selection changes only when a different tier is clicked and that tier is not withdrawn. The
    /// new tier gets stored 0 (selected) and the previous one stored 1, unless the previous one is
    /// withdrawn, because SetImageIndex ignores items already at 2.
    /// </summary>
    void WithdrawItemClick(ItemContext item)
    {
        WithdrawItem wItem = item as WithdrawItem;
        if (nowSelectIndex != wItem.PositionIndex)
        {
            WithdrawItem preWithdrawItem = WithdrawItemCollection.GetItem(nowSelectIndex);
            if (wItem.ImageIndex != 2)
            {
                wItem.SetImageIndex(1);
                preWithdrawItem.SetImageIndex(2);
                nowSelectIndex = wItem.PositionIndex;
                SetDesc(wItem);

            }

        }
    }

    /// <summary>
    /// Selects tier 1 through the normal click path, then marks tier 0 withdrawn (stored 2); the
    /// collection must hold at least two tiers.
    /// </summary>
    public void WithdrawnCash()
    {
        WithdrawItemClick(WithdrawItemCollection.GetItem(1));
        WithdrawItemCollection.GetItem(0).SetImageIndex(3);
    }
    /// <summary>
    /// The checks run in order: the tier's Access flag, then account binding (which opens
    /// WXLoginPage instead), then whether the tier is selected (ImageIndex 0). Any other state
    /// shows a toast.
    /// </summary>
    void WithdrawalBtnOnclick()
    {
        if (WithdrawItemCollection.GetItem(nowSelectIndex).Access == false)
        {
            Utils.ShowAndroidToast("余额不足");
            return;
        }

        if(UserInfo.GetUserInfo().BindWechat == false)
        {
            WXLoginPage.Inst.OpenPanel();
            return;
        }

        WithdrawItem item = WithdrawItemCollection.GetItem(nowSelectIndex);
        if (item.ImageIndex == 0)
        {
            // The first tier also needs 5 correct answers.
            if(item.PositionIndex == 0&& UserInfo.GetUserInfo().CorrectAnswer < 5)
            {
                Utils.ShowAndroidToast("需满足累计答对5道题");
                return;
            }
            // The loading overlay stays up across the ad and the request. It is closed on every
            // outcome: success, request failure and the ad's second callback.
            NetworkLoadingPage.Inst.OpenPanel();
            AdMgr.Inst.ShowRewardAd(()=>
            {
                Script.Mgr.HttpHandler.ApplyWithdraw(item.ItemCode, (token) =>
                {
                    NetworkLoadingPage.Inst.ClosePanel();
                    // On success the tier is marked withdrawn, the new balance is taken from
                    // "point", and other pages are told to refresh.
                    item.SetImageIndex(3);
                    UserInfo.GetUserInfo().SurplusMoney = token.Value<int>("point");
                    SetSurplusText();
                    Messenger.Broadcast("MSG_UpdateUI");
                    Utils.ShowAndroidToast("提现成功");

                }, () =>
                {
                    NetworkLoadingPage.Inst.ClosePanel();
                    Utils.ShowAndroidToast("提现失败");
                });
            },(s)=>
            {
                NetworkLoadingPage.Inst.ClosePanel();
            });
        }
        else
        {
            Utils.ShowAndroidToast("该档位金额已经体现过");
        }

    }

    /// <summary>
    /// While hidden, tiers other than position 0 show a placeholder with the current correct-answer
    /// count; otherwise the text is the tier's money and desc.
    /// </summary>
    void SetDesc(WithdrawItem item)
    {
        if (item.isHide && item.PositionIndex != 0)
        {
            
            DescText = string.Format("<b><size=28>？？？元提现说明：</size></b>" + " \n累计答对20道题即可解锁" +" \n    【当前已答对题目】：{0}题", UserInfo.GetUserInfo().CorrectAnswer);
        }
        else
        {
            DescText = "<b>" + item.Money + "元提现说明：</b>" + " \n" + item.Desc;
        }

    }
    void SetSurplusText()
    {
        // Shows the balance in coins followed by its Utils.ToCNY conversion.
        UserSurplusText = string.Format("{0} 金币≈{1}元",UserInfo.GetUserInfo().SurplusMoney,Utils.ToCNY(UserInfo.GetUserInfo().SurplusMoney));
    }

    void OpenSettingPanel()
    {
        SettingPage.Inst.OpenPanel();
    }
    public void OpenPolicy()
    {
        Application.OpenURL(Script.Mgr.HttpHandler.PolicyURL);
    }

    public void OpenService()
    {
        Application.OpenURL(Script.Mgr.HttpHandler.UserServiceURL);
    }

    public void UserFeedback()
    {
        UserFeedBack.Inst.OpenPanel();
    }
    #region 提现Item部分

    //提现Item部分
    public class WithdrawItem : ItemContext
    {
        /// <summary>
        /// ImageIndex stores the SetImageIndex argument minus one: 0 selected, 1 available, 2
        /// withdrawn.
        /// </summary>
        private readonly Property<int> _privateImageIndexProperty = new Property<int>();

        public string ItemCode;
        public bool Access;
        public string Desc;
        public string Money;
        public bool isHide;
        public int ImageIndex
        {
            get { return this._privateImageIndexProperty.GetValue(); }
            set { this._privateImageIndexProperty.SetValue(value, false); }
        }

        private readonly Property<string> _privateWithdrawCountTextProperty = new Property<string>();

        public string WithdrawCountText
        {
            get { return this._privateWithdrawCountTextProperty.GetValue(); }
            set { this._privateWithdrawCountTextProperty.SetValue(value, false); }
        }

        private readonly Property<int> _privateTopImageProperty = new Property<int>();

        /// <summary>
        /// Badge style chosen by SetTopImage.
        /// </summary>
        public int TopImage
        {
            get { return this._privateTopImageProperty.GetValue(); }
            set { this._privateTopImageProperty.SetValue(value, false); }
        }
        /// <summary>
        /// 可用状态
        /// </summary>
        /// <param name="itemType">1未解锁，2可提取，3已提现</param>
        /// <param name="itemCode"></param>
        /// <param name="access">首次条件</param>
        /// <param name="money">金额</param>
        /// <param name="desc">描述</param>
        public void SetItem(int itemType,string itemCode,bool access,string money,string desc)
        {
            ItemCode = itemCode;
            Access = access;
            Desc = desc;
            Money = money;
            // SetHide sets this label again and may replace it with "???".
            WithdrawCountText = money + "元";
            // This is skipped if the item is already at 2, so calling SetItem again on a withdrawn
            // item leaves its state unchanged.
            SetImageIndex(itemType);
        }

        //设置隐藏模式
        public void SetHide(bool hide)
        {
            isHide = hide;
            // The "0.3" tier always shows its amount, even in hide mode.
            if (hide == true && Money != "0.3")
            {
                WithdrawCountText = "???";
            }
            else
            {
                WithdrawCountText = Money + "元";
            }
            SetTopImage();
            
        }
        /// <summary>
        /// 切换到super模式
        /// </summary>
        /// <param name="i">1未解锁，2可提取，3已提现</param>
        public void SetImageIndex(int i)
        {
            // A withdrawn item ignores later changes; for example, after SetImageIndex(3), a call
            // to SetImageIndex(1) leaves ImageIndex at 2.
            if (ImageIndex == 2)
            {
                return;
            }
            ImageIndex = i -1;
            SetTopImage();
        }
        /// <summary>
        /// Badge precedence: the "0.3" tier gets 1 when withdrawn and 2 otherwise; other tiers get
        /// 0 while hidden and 3 when shown. Money is compared as an exact string.
        /// </summary>
        void SetTopImage()
        {
            //0默认样式1小额提现super样式2小额提现隐藏

            if (Money == "0.3"&& ImageIndex == 2)
            {
                TopImage = 1;
                return;
            }
            if (Money == "0.3")
            {
                TopImage = 2;
                return;
            }

            if (isHide)
            {
                TopImage = 0;
                return;
            }
            TopImage = 3;
        }
    }

    #endregion
}
