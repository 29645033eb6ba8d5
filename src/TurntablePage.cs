/*
 * Runs the turntable panel. After data init it fills the wheel items from the server, and
 * OpenPanel starts a countdown that closes the panel when it runs out. Draw gets the result from
 * the server, steps the highlight round to the winning item and then shows the reward view. The
 * reward button text also acts as state, because ClosePanel reads it to decide whether to lead
 * toward withdrawal or WeChat login.
 */
using Newtonsoft.Json.Linq;
using Script.Mgr;

using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using UnityTimer;

public class TurntablePage : MonoSingleton<TurntablePage>
{
    public GameObject OffsetGo;
    public TurntableItem[] Items;
    public Text DecsText;

    public GameObject TurnGo;
    public GameObject RewardGo;

    private Timer _timer;

    //奖励界面
    public Text RewardTitle;
    public Text RewardContent;
    public Text RewardBtnText;
    TurntableItem lastItem;

    protected override void Construct()
    {
        OffsetGo.SetActive(false);

        Messenger.AddListener("MSG_DataInitOver", () =>
        {
            HttpHandler.GetTurntableInfo((token) =>
             {
                 var jArray = token.ToObject<JArray>();
                 int i = 0;

                 // The i-th server entry initialises Items[i], so the wheel order follows the
                 // server's array.
                 foreach (var item in jArray)
                 {
                     var rewardType = item.Value<int>("rewardType");
                     var rewardValue = item.Value<int>("rewardValue");
                     var title = item.Value<string>("title");

                     Items[i].InitData(rewardType, rewardValue, title);

                     ++i;
                 }
             });
        });
    }

    /// <summary>
    /// 打开转盘界面
    /// </summary>
    public void OpenPanel(int timer)
    {
        OffsetGo.SetActive(true);
        TurnGo.SetActive(true);
        RewardGo.SetActive(false);
        // Clearing the button text keeps a timeout close from acting like a withdrawal click.
        RewardBtnText.text = "";

        for (int i = 0; i < Items.Length; i++)
        {
            Items[i].SetBg(0);
        }

        _timer?.Cancel();
        // Any earlier countdown is cancelled first so that only one timer can close the panel. The
        // update callback receives elapsed seconds, so a 60-second timer at 12.3 seconds shows 48
        // remaining.
        _timer = Timer.Register(timer, ClosePanel, (f) =>
        {
            int countDown = Mathf.CeilToInt(timer - f);
            DecsText.text = "每次提现机会，均可随机抽取一次提现金额本次提现机会即将消失，剩余时间" + Utils.IntToTime(countDown);
        }, true);
    }

    public void Draw()
    {
        HttpHandler.TurntableDraw((token) =>
        {
            int index = token.Value<int>("rewardIndex");
            int rewardType = token.Value<int>("rewardType");

            if (rewardType == 1)
            {
                var pointInfoVo = token.Value<JToken>("pointInfoVo");
                // The coin balance is updated as soon as the reply arrives, before the animation
                // has finished.
                UserInfo.GetUserInfo().SurplusMoney = pointInfoVo.Value<int>("point");
            }

            //转盘动画
            StartCoroutine(StartDraw(index, () =>
            {
                TurnGo.SetActive(false);
                RewardGo.SetActive(true);

                if (rewardType == 1)
                {
                    var pointInfoVo = token.Value<JToken>("pointInfoVo");
                    var point = pointInfoVo.Value<int>("receivePoint");
                    RewardTitle.text = string.Format("获取金币奖励<color=red>{0}</color>金币", point);
                    RewardBtnText.text = "继续答题";
                }
                else if (rewardType == 2)
                {
                    var cash = token.Value<float>("withdrawMoney");
                    RewardTitle.text = string.Format("获取提现机会<color=red>{0}</color>元", cash);

                    Messenger<int, float>.Broadcast("MSG_AddOpportunityItem", 2, cash);

                    RewardBtnText.text = "立即提现";
                }

                // This counts the questions left until the next multiple of 20, so 47 correct
                // answers gives 13.
                int diffNum = (20 - UserInfo.GetUserInfo().CorrectAnswer % 20);
                int nextDiff  = diffNum == 0 ? 20 : diffNum;

                RewardContent.text = string.Format("距离下次提现机会，还差<color=red>{0}</color>道题", nextDiff);
            }));
        });
    }

    /// <summary>
    /// 关闭转盘界面
    /// </summary>
    public void CloseOnclick()
    {
        if (_timer != null)
        {
            _timer.Cancel();
            _timer = null;
        }

        OffsetGo.SetActive(false);
        AdMgr.Inst.ShowHalfAd();
        // This broadcast lets TaskPage redraw its reward text against the new balance.
        Messenger.Broadcast("MSG_AddPointUpdateUI");
    }

    /// <summary>
    /// 转盘预动画
    /// </summary>
    /// <returns></returns>
    IEnumerator StartDraw(int index, System.Action callback)
    {
        lastItem = null;

        // The loop runs two full laps plus index + 1 steps and ends on Items[index]. With 8 items
        // and index 3 that is 20 steps of 0.2 seconds, the last one at i = 19.
        for (int i = 0; i < Items.Length * 2 + index + 1; i++)
        {
            Items[i % Items.Length].SetBg(1);

            if (lastItem != null)
            {
                // Only one item is lit at a time, and the winning item stays lit until OpenPanel
                // resets every background.
                lastItem.SetBg(0);
            }

            lastItem = Items[i % Items.Length];

            yield return new WaitForSeconds(0.2f);
        }

        yield return new WaitForSeconds(0.5f);
        callback?.Invoke();
    }

    public void ClosePanel()
    {
        // Only a cash result sets this text, so this path runs only after a type 2 draw. A bound
        // WeChat account gets a toast, and an unbound one gets the login page.
        if (RewardBtnText.text == "立即提现")
        {
            if (UserInfo.GetUserInfo().BindWechat)
            {
                Utils.ShowAndroidToast("余额不足");
            }
            else
            {
                WXLoginPage.Inst.OpenPanel();
            }
        }

        if (_timer != null)
        {
            _timer.Cancel();
            _timer = null;
        }

        OffsetGo.SetActive(false);
    }

    protected override void Release()
    {
    }
}
