/*
 * Reward popup with two modes. Type 1 unlocks its claim button after a three-second countdown.
 * Type 2 keeps a secret for doubling the reward and shows a close button after three seconds. The
 * panel opens a feed ad on entry. Claiming, closing or doubling hides it, starts the red packet
 * animation and broadcasts a coin refresh. Doubling first plays a reward ad, then asks the server
 * and replaces the stored balance with the reply.
 */
using Script.Mgr;
using UIBinding;
using UnityEngine;
using UnityEngine.UI;
using UnityTimer;
using Newtonsoft.Json.Linq;

public class GetRewardPage : MonoBehaviourContext
{
    public static GetRewardPage Inst;
    
    private readonly Property<bool> _privateOffsetActiveProperty = new Property<bool>();
    public bool OffsetActive
    {
        get { return _privateOffsetActiveProperty.GetValue();}
        set { _privateOffsetActiveProperty.SetValue(value);}
    }
    
    private readonly Property<bool> _privateGetRewardImageProperty = new Property<bool>();
    public bool GetRewardImage
    {
       get { return _privateGetRewardImageProperty.GetValue();}
       set { _privateGetRewardImageProperty.SetValue(value);}
    }
    
    private readonly Property<string> _privateGetRewardBtnTextProperty = new Property<string>();
    public string GetRewardBtnText
    {
       get { return _privateGetRewardBtnTextProperty.GetValue();}
       set { _privateGetRewardBtnTextProperty.SetValue(value);}
    }
    
    private readonly Property<string> _privateRewardCountTextProperty = new Property<string>();
    public string RewardCountText
    {
      get { return _privateRewardCountTextProperty.GetValue();}
      set { _privateRewardCountTextProperty.SetValue(value);}
    }
    
    private readonly Property<string> _privateCashTextProperty = new Property<string>();
    public string CashText
    {
        get { return _privateCashTextProperty.GetValue();}
        set { _privateCashTextProperty.SetValue(value);}
    }

    private readonly Property<int> _privateActiveTypeProperty = new Property<int>();
    public int ActiveType
    {
       get { return _privateActiveTypeProperty.GetValue();}
       set { _privateActiveTypeProperty.SetValue(value);}
    }

    private readonly Property<bool> _privateCloseBtnActiveProperty = new Property<bool>();
    public bool CloseBtnActive
    {
       get { return _privateCloseBtnActiveProperty.GetValue();}
       set { _privateCloseBtnActiveProperty.SetValue(value);}
    }
    
    private readonly Property<bool> _privateCashTextActiveProperty = new Property<bool>();
    public bool CashTextActive
    {
       get { return _privateCashTextActiveProperty.GetValue();}
       set { _privateCashTextActiveProperty.SetValue(value);}
    }

    private string _doubleSecret;
    private void Awake()
    {
        Inst = this;
        OffsetActive = false;
    }

    /// <param name="openType">打开界面类型 1：答题后出来 2：提现反倍出现</param>
    public void OpenPanel(int openType,int reward,string doubleSecret = null)
    {

        MonoSingleton<AdMgr>.Inst.ShowExpressFeedAd(0.55f);
        ActiveType = openType;
        CloseBtnActive = false;

        // Balances up to 800000 show the reward in 元; larger balances show coins.
        if (UserInfo.GetUserInfo().SurplusMoney <= 800000)
        {
            RewardCountText = "+" + Utils.ToCNY(reward) + "元";
        }
        else
        {
            RewardCountText = string.Format("+{0}金币",reward);
        }
        // CashText always pairs the coin count with its 元 value; the check below decides whether
        // it is visible.
        CashText = string.Format("{0}金币≈{1}元", reward, Utils.ToCNY(reward));

        // Parses the converted string back to a float and hides the cash line when it is under
        // 0.01. float.Parse follows the current culture.
        if (float.Parse(Utils.ToCNY(reward)) < 0.01f)
        {
            CashTextActive = false;
        }
        else
        {
            CashTextActive = true;
        }
        
        if (openType == 1)
        {
            int timer = 3;
            GetRewardImage = false;
            // The update callback gets the elapsed seconds f, so CeilToInt(3 − f) counts down: f =
            // 0.4 shows 3, f = 1.2 shows 2, f = 2.5 shows 1. On completion the image flag turns on
            // and the count is dropped.
            Timer.Register(timer, () =>
            {
                GetRewardImage = true;
                GetRewardBtnText = "开心领取";
            }, f =>
            {
                GetRewardBtnText = string.Format("开心领取({0})", Mathf.CeilToInt(timer - f));
            });
        }
        else if (openType == 2)
        {
            // Kept for GetDoubleRewardOnclick, which sends it to the server after the reward ad.
            _doubleSecret = doubleSecret;
            Timer.Register(3, () =>
            {
                CloseBtnActive = true;
            });
        }
        
     
        
        // The panel is shown only after every bound text and flag has been set.
        OffsetActive = true;
    }

    private void GetDoubleRewardOnclick()
    {
        MonoSingleton<AdMgr>.Inst.HideFeedAd();
        
        MonoSingleton<AdMgr>.Inst.ShowRewardAd(() =>
        {
            Script.Mgr.HttpHandler.ReceiveDoublePoint(_doubleSecret, (token) =>
            {
                OffsetActive = false;
                // The reply's "point" replaces the local balance, and "receivePoint" goes to
                // GetRewardADPage before the red packet animation starts.
                int receive = token.Value<int>("receivePoint");
                UserInfo.GetUserInfo().SurplusMoney = token.Value<int>("point");
                GetRewardADPage.Inst.OpenPanel(receive);
                    
                //红包动画
                MonoSingleton<AdMgr>.Inst.HideFeedAd();
                MonoSingleton<RedAnimationPage>.Inst.OpenPanel();
                    
                Messenger.Broadcast("MSG_AddPointUpdateUI");//加金币
            });
        });
        
    }

    private void GetRewardOnclick()
    {
        MonoSingleton<AdMgr>.Inst.HideFeedAd();
        
        OffsetActive = false;
       
        MonoSingleton<RedAnimationPage>.Inst.OpenPanel();
        
        Messenger.Broadcast("MSG_AddPointUpdateUI");//加金币
    }
    
    private void CloseOnclick()
    {
        MonoSingleton<AdMgr>.Inst.HideFeedAd();
        
        // Closing without claiming shows a half-screen ad, then runs the same animation and coin
        // refresh as claiming.
        MonoSingleton<AdMgr>.Inst.ShowHalfAd(null);
        
        MonoSingleton<RedAnimationPage>.Inst.OpenPanel();
        
        Messenger.Broadcast("MSG_AddPointUpdateUI");//加金币
        
        OffsetActive = false;
    }
}
