/*
 * Shows a one-time newcomer reward popup: the player watches a reward ad, the server grants
 * points, and a second panel shows the amount. Whether the popup may appear is stored in
 * PlayerPrefs as a close count. The caller's callback runs once the popup is closed or skipped.
 */
using System;
using Newtonsoft.Json.Linq;
using UIBinding;
using UnityEngine;
using UnityEngine.UI;
using UnityTimer;

public class NoviceRedPage : MonoSingleton<NoviceRedPage>
{
    public GameObject Offset;
    public GameObject GetRewPanel;
    public GameObject AcceptRewardPanel;
    public Text RewardCountText;
    private System.Action _closeCallback;
    private int closeCount;
    private bool isGetReward;
    protected override void Construct()
    {
        Offset.SetActive(false);
    }

    public void OpenPanel(System.Action closeCallback)
    {
        // The popup shows only while the stored count is 0 and advertising is on; otherwise the
        // callback runs at once and is not kept.
        closeCount = PlayerPrefs.GetInt("NoviceCloseCount",0);
        if (Script.ConfigInfo.Advertising&& closeCount == 0)
        {
            _closeCallback = closeCallback;
            Offset.SetActive(true);
            GetRewPanel.SetActive(true);
            AcceptRewardPanel.SetActive(false);
        }
        else
        {
            closeCallback?.Invoke();
        }
    }

    public void GetRewardOnclick()
    {
        // The same button confirms when the amount panel is already showing.
        if (AcceptRewardPanel.activeSelf)
        {
            AcceptRewardOnclick();
        }
        else
        {
            //添加小广告展示
            SDKMgr.Inst.UpdateUMengEvent("noviceRed_click");
            AdMgr.Inst.ShowRewardAd(() =>
            {
                isGetReward = true;
                //直接增加金币
                SDKMgr.Inst.UpdateUMengEvent("noviceRed_receive");
                Script.Mgr.HttpHandler.ReceiveRedPacketPoint((token) =>
                {
                    GetRewPanel.SetActive(false);
                    AcceptRewardPanel.SetActive(true);
                    RewardCountText.text = token.Value<float>("receiveMoney").ToString();
                    UserInfo.GetUserInfo().SurplusMoney = token.Value<int>("point");
                }, () => { ClosePanel(); });
                
            },(s)=>
            {
                // On an ad "Close" result, closing waits 0.03 s and is skipped if the reward
                // callback has set isGetReward by then. An ad closed without a reward therefore
                // counts as closing the popup.
                if(s== "Close")
                    Timer.Register(0.03f, () =>
                    {
                        if (!isGetReward)
                        {
                            CloseBtnOnclick();
                        }
                        
                    });
            });
        }
    }

    public void AcceptRewardOnclick()
    {
        
        // Setting 500 before CloseBtnOnclick adds one stores 501, so OpenPanel's zero check fails
        // from then on.
        closeCount = 500;
        GetRewPanel.SetActive(false);
        CloseBtnOnclick();
        //发出去金币改变的通知
        Messenger.Broadcast("MSG_AddPointUpdateUI");
    }

    public void ClosePanel()
    {
        AdMgr.Inst.ShowHalfAd();
        _closeCallback?.Invoke();
        Offset.SetActive(false);
    }


    /// <summary>
    /// Every close increments and saves the count, so a single close keeps the popup from showing
    /// again.
    /// </summary>
    public void CloseBtnOnclick()
    {
        closeCount += 1;
        PlayerPrefs.SetInt("NoviceCloseCount", closeCount);
        ClosePanel();
    }

    protected override void Release()
    {

    }
}
