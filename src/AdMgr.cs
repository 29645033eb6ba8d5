/*
 * Central entry point for showing ads. When the config-ready message arrives, Init fetches the
 * splash, fullscreen, reward, feed and interstitial ad singletons and loads and shows a cold-start
 * splash at once. Each Show method forwards to its ad object. When ConfigInfo.Advertising is off,
 * the ad fields are never set: the reward and fullscreen calls invoke their callback straight away
 * so game flow continues, and the feed call does nothing. HideFeedAd and ShowHalfAd use
 * null-conditional calls, so they do nothing before Init has set the fields.
 */
using FenvaDex.Union;
using Common;
using Script;
using Script.ADScript;
using UnityEngine;

public class AdMgr : MonoSingleton<AdMgr>
{
    private RewardAd _rewardAd;
    private SplashAd _splashAd;
    private FeedAd _feedAd;
    private InterstitalAd _interstitalAd;
    private FullAd _fullAd;

    private bool isWaitRewardAd;
    
    public static bool IsHideFeedAd;

    protected override void Construct()
    {
        Debugger.Log("<---> 渠道信息： 渠道ID： " + Channel.ChannelID + 
                     " 开屏广告： " + Channel.GromoreSplash + 
                     " 激励广告： " + Channel.GromoreReward +
                     "  信息流广告：" + Channel.GromoreFeed +
                     " 插屏广告 " + Channel.GromoreInterstitial);
        // Init waits for the config message because it reads ConfigInfo.Advertising.
        Messenger.AddListener("MSG_ConfigInitOver", Init);
    }

    void Start()
    {
    }

    public void Init()
    {
        if (ConfigInfo.Advertising)
        {
            // For channel 004 the native Android SDK is initialised through its Java class before
            // the ad singletons are fetched.
            if (Channel.ChannelID == "004")
            {
                var androidJavaClass = new AndroidJavaClass("com.fenvadex.ad.sdk.mediation.UnionApplication");
                androidJavaClass.CallStatic("InitAdSdk");
            }
            
            _splashAd = SplashAd.inst;
            _splashAd.LoadAndShowExpressSplashAdCool();
            _fullAd = FullAd.inst;
            _rewardAd = RewardAd.inst;
            _feedAd = FeedAd.inst;
            _interstitalAd = InterstitalAd.inst;
        }
    }

    protected override void Release()
    {
    }

    public void ShowHotSplash(System.Action closeAction)
    {
        _splashAd.LoadAndShowExpressSplashAdHot(closeAction);
    }

    /// <summary>
    /// With advertising disabled the reward is granted immediately through succeedAction, and
    /// otherAction is not called.
    /// </summary>
    public void ShowRewardAd(System.Action succeedAction = null, System.Action<string> otherAction = null)
    {
        if (!ConfigInfo.Advertising)
        {
            succeedAction?.Invoke();
            return;
        }
        _rewardAd.ShowRewardAd(succeedAction, otherAction);
    }
    
    public void HideFeedAd()
    {
        _feedAd?.HideFeedAd();
    }

    public void ShowExpressFeedAd(float showPosRatioForTop)
    {
        if (!ConfigInfo.Advertising)
        {
            return;
        }
        // The position ratio is clamped to 0.1–0.8. For example, 0.95 becomes 0.8 and 0 becomes
        // 0.1.
        showPosRatioForTop = Mathf.Clamp(showPosRatioForTop, 0.1f, 0.8f);
        _feedAd.ShowExpressFeedAd(showPosRatioForTop);
    }
    
    public void ShowFullAd(System.Action closeCallBack = null)
    {
        if (!ConfigInfo.Advertising)
        {
            closeCallBack?.Invoke();
            return;
        }
        _fullAd.ShowFullscreenAd(closeCallBack);
    }
    
    public void ShowHalfAd(System.Action closeCallBack = null)
    {
        _interstitalAd?.ShowInterstitalAd(closeCallBack);
    }
}
