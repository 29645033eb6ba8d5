/*
 * Shows a daily sign-in popup with the streak day, the balance and today's reward, and offers a
 * reward ad to double the reward. OpenPanel signs in first if needed, shows the popup at most once
 * per instance, and keeps the caller's close action. CloseOnclick runs that action after hiding
 * the popup. The close button appears only after 3 seconds.
 */
using System;
using DG.Tweening;
using Newtonsoft.Json.Linq;
using UIBinding;
using UnityEngine;
using UnityEngine.UI;
using UnityTimer;

public class SignPage : MonoBehaviourContext
{
    public RawImage HeadImage;
    private readonly Property<int> _privateSignDayProperty = new Property<int>();

    public int SignDay
    {
        get { return this._privateSignDayProperty.GetValue(); }
        set { this._privateSignDayProperty.SetValue(value, false); }
    }

    private readonly Property<string> _privateGoldCountTextProperty = new Property<string>();
    private System.Action _closeAction;
    public static SignPage Inst;

    public string GoldCountText
    {
        get { return this._privateGoldCountTextProperty.GetValue(); }
        set { this._privateGoldCountTextProperty.SetValue(value, false); }
    }

    private readonly Property<string> _privateContinueSignDayProperty = new Property<string>();

    public string ContinueSignDay
    {
        get { return this._privateContinueSignDayProperty.GetValue(); }
        set { this._privateContinueSignDayProperty.SetValue(value, false); }
    }

    private readonly Property<bool> _privateOffsetActiveProperty = new Property<bool>();

    public bool OffsetActive
    {
        get { return this._privateOffsetActiveProperty.GetValue(); }
        set { this._privateOffsetActiveProperty.SetValue(value, false); }
    }

    private readonly Property<bool> _privateCloseBtnActiveProperty = new Property<bool>();

    public bool CloseBtnActive
    {
        get { return this._privateCloseBtnActiveProperty.GetValue(); }
        set { this._privateCloseBtnActiveProperty.SetValue(value, false); }
    }
    public void Awake()
    {
        OffsetActive = false;
        Inst = this;
    }
    private bool hasOpened;

    public void OpenPanel(System.Action closeAction)
    {
        
        // When DoubleSigned is set or advertising is off, nothing is shown and the close action
        // runs at once, so the caller's flow continues.
        if (Script.SignInfo.DoubleSigned||!Script.ConfigInfo.Advertising)
        {
            closeAction?.Invoke();
            return;
        }
        // Every call after the first shown popup goes straight to the close action.
        if (hasOpened)
        {
            closeAction?.Invoke();
            return;
        }
        if (Script.SignInfo.Signed == false)
        {
            // The streak is increased locally before the DoSign request, so the day and reward
            // below already use the new count; the balance updates only when the response arrives.
            Script.SignInfo.ContinuityDays += 1;
            Script.Mgr.HttpHandler.DoSign((token) =>
            {
                UserInfo.GetUserInfo().SurplusMoney = token.Value<int>("point");
            });
        }
        // Day n reads SignTaskList[n-1], so a 3-day streak reads index 2.
        var todayReward = Script.SignInfo.SignTaskList[Script.SignInfo.ContinuityDays-1].Value<int>("point");

        GoldCountText = Utils.FilterPoint(UserInfo.GetUserInfo().SurplusMoney,0,todayReward).ToString();
        SignDay = Script.SignInfo.ContinuityDays;
        ContinueSignDay = Script.SignInfo.ContinuityDays.ToString();
        SetHeadImage();
        // The feed ad stays up while the popup is open and is hidden again by DoubleGetReward or
        // CloseOnclick.
        AdMgr.Inst.ShowExpressFeedAd(0.53f);
        OffsetActive = true;
        CloseBtnActive = false;
        Timer.Register(3f, () =>
        {
            CloseBtnActive = true;
        });
        _closeAction = closeAction;
        hasOpened = true;
    }


    private void SetHeadImage()
    {
        if (UserInfo.GetUserInfo().UserHeadImage != null)
        {
            HeadImage.texture = UserInfo.GetUserInfo().UserHeadImage;
        }
        else
        {
            // Without a loaded image, the texture is set when MSG_HeadImageLoaded arrives; the
            // hasOpened check keeps this listener from being added more than once per instance.
            Messenger.AddListener("MSG_HeadImageLoaded", () =>
            {
                HeadImage.texture = UserInfo.GetUserInfo().UserHeadImage;
            });
        }
    }

    /// <summary>
    /// After the ad grants its reward, the server grants the doubled points. The new balance and
    /// receivePoint are then shown through GetRewardADPage, and the popup closes.
    /// </summary>
    public void DoubleGetReward()
    {
        AdMgr.Inst.HideFeedAd();
        SDKMgr.Inst.UpdateUMengEvent("sign_click");
        AdMgr.Inst.ShowRewardAd(() =>
        {
            SDKMgr.Inst.UpdateUMengEvent("sign_receive");
            Script.Mgr.HttpHandler.ReceiveDoubleSignPoint((token) =>
            {
                UserInfo.GetUserInfo().SurplusMoney =  token.Value<int>("point");
                var value = token.Value<int>("receivePoint");
                GetRewardADPage.Inst.OpenPanel(value);
                CloseOnclick();
            });
        });
    }
    private void CloseOnclick()
    {
        SDKMgr.Inst.UpdateUMengEvent("sign_close");
        AdMgr.Inst.HideFeedAd();
        AdMgr.Inst.ShowHalfAd();
        OffsetActive = false;
        _closeAction?.Invoke();
        // MyPage listens for this message and refreshes its balance text.
        Messenger.Broadcast("MSG_AddPointUpdateUI");
    }
}
