/*
 * Wraps the rewarded video SDK as a lazily created singleton whose load state lives in the static
 * AdStat. A looping one-second timer started in the constructor loads an ad when the state is Null
 * and resets Error to Null. A failed load is therefore retried about two ticks later. ShowRewardAd
 * shows only when the state is none of Null, Loading or Error. It stores the caller's callbacks in
 * static fields, tells AppMgr an ad is showing, and starts loading the next ad. The nested
 * listener classes update AdStat from SDK events and invoke the stored callbacks.
 */
using System;
using UnityTimer;
using FenvaDex.Union;
using Script;
using UnityEngine;

public class RewardAd
{
    /// <summary>
    /// 激励视频
    /// </summary>
    public ABURewardVideoAd RewardVideoAd;
    
    private static RewardAd _instance;
    public static RewardAd inst
    {
        get
        {
            if (_instance == null)
            {
                _instance = new RewardAd();
            }
        
            return _instance;
        }
    }
    
    private AndroidJavaObject mAdManager;
    
    /// <summary>
    /// Static so the nested listener classes can update it; shared by every RewardAd instance.
    /// </summary>
    private static AdStat AdStat = AdStat.Null;
    /// <summary>
    /// Callbacks of the latest ShowRewardAd call. A later call replaces them, and they stay set
    /// after use.
    /// </summary>
    private static System.Action SucceedAction;
    private static System.Action<string> OtherAction;
    private string RequestID;

    public RewardAd()
    {
        // Registered as a looping 1-second timer with no per-tick callback.
        Timer.Register(1, () =>
        {
            if (AdStat == AdStat.Null)
            {
                LoadRewardVideoAd();
            }
            else if (AdStat == AdStat.Error)
            {
                AdStat = AdStat.Null;
            }
        }, null, true, true);
    }

    /// <summary>
    /// 加载激励视频广告
    /// </summary>
    public void LoadRewardVideoAd()
    {
        var adSlot = new ABUAdUnit.Builder(1)
            .SetCodeId(Channel.GromoreReward)
            .SetRewardName("奖励")
            .SetRewardAmount(1)
            .SetUserID("test")
            .SetGMGDTVideoOption(getRewardVideoTTVideoOption())
            .Build();
        // Setting Loading before the request keeps the timer and ShowRewardAd from starting a
        // second load while this one is pending.
        AdStat = AdStat.Loading;
        ABURewardVideoAd.LoadRewardVideoAd(adSlot, new RewardVideoAdListener());
    }

    /// <summary>
    /// 显示激励视频广告。
    /// </summary>
    public void ShowRewardAd(System.Action succeedAction, System.Action<string> otherAction)
    {
        // With no ad ready the call returns without running either callback. In the Null case it
        // also starts a load, so the user has to try again.
        if (AdStat == AdStat.Null)
        {
            string warn = "请先加载广告";
            Debug.Log("<Unity Log>..." + warn);
            LoadRewardVideoAd();
            return;
        }
        
        if (AdStat == AdStat.Loading)
        {
            string warn = "广告正在加载中";
            Debug.Log("<Unity Log>..." + warn);
            Utils.ShowAndroidToast("福利正在加载中...");
            return;
        }
        
        if (AdStat == AdStat.Error)
        {
            string warn = "广告加载报错";
            Debug.Log("<Unity Log>..." + warn);
            return;
        }

        SucceedAction = succeedAction;
        OtherAction = otherAction;
        
        // ADOnShow is also called from OnAdShow; AppMgr uses it to set a flag.
        AppMgr.Inst.ADOnShow();
        ABURewardVideoAd.ShowRewardVideoAd(new RewardAdInteractionListener());
        // The next load starts right after the show call, moving the state to Loading until an SDK
        // load callback arrives.
        LoadRewardVideoAd();
    }

    private AndroidJavaObject getRewardVideoTTVideoOption()
    {
        // The SDK ad manager is fetched once and reused.
        if (mAdManager == null)
        {
            mAdManager = ABUAdSDK.GetAdManager();
        }
        return mAdManager.Call<AndroidJavaObject>("getGDTRewardGMVideoOption");
    }

    /// <summary>
    /// 激励视频加载回调
    /// </summary>
    private sealed class RewardVideoAdListener : ABURewardVideoAdCallback
    {
        public void OnError(int code, string message)
        {
            string warning = "OnRewardVideoAdLoadError-- code : " + code + "--message : " + message;
            Debug.LogError("<Unity Log>..." + warning);
            // A load error sets Error; the constructor's timer resets it to Null and reloads.
            AdStat = AdStat.Error;
        }

        public void OnRewardVideoAdLoad(object ad)
        {
            // Either the load or the cached callback marks the ad as ready to show.
            AdStat = AdStat.Complete;
        }

        public void OnRewardVideoAdCached()
        {
            Debug.Log("<Unity Log>...OnRewardVideoCached");
            AdStat = AdStat.Complete;
        }
    }
    
    /// <summary>
    /// 激励视频广告的交互监听器
    /// </summary>
    private sealed class RewardAdInteractionListener : ABURewardAdInteractionCallback
    {
        public void OnViewRenderFail(int code, string message)
        {
            AdStat = AdStat.Error;
            AppMgr.Inst.ADClose();
            OtherAction?.Invoke("RenderFail");
        }

        public void OnRewardVerifyFail()
        {
            Debug.Log("<Unity Log>...OnRewardVerifyFail");
        }

        public void OnAdShow()
        {
            // Showing consumes the loaded ad: the state returns to Null, so the next timer tick
            // starts a new load.
            AdStat = AdStat.Null;
            AppMgr.Inst.ADOnShow();
        }

        public void OnAdVideoBarClick()
        {
            Debug.Log("<Unity Log>...expressRewardAd bar click");
        }

        public void OnAdClose()
        {
            Debug.Log("<Unity Log>...expressRewardAd close");
            AppMgr.Inst.ADClose();
            // Close always reports "Close" to otherAction, even after a verified reward, so a
            // completed ad runs both succeedAction and otherAction.
            OtherAction?.Invoke("Close");
        }

        public void OnVideoComplete()
        {
            Debug.Log("<Unity Log>...expressRewardAd complete");
        }

        public void OnVideoError(int errCode, string errMsg)
        {
            Debug.LogError(" < Unity Log > ...play error code:" + errCode + ",errMsg:" + errMsg);
            AdStat = AdStat.Error;
        }

        public void OnRewardVerify(bool rewardVerify)
        {
            string warn = "verify:" + rewardVerify;
            Debug.Log("<Unity Log>..." + warn);
            // Only a verified reward runs succeedAction; a false verification only logs.
            if (rewardVerify)
            {
                SucceedAction?.Invoke();
            }
        }

        public void OnSkippedVideo()
        {
            string warn = "expressrewardAd OnSkippedVideo for Android";
            Debug.Log("<Unity Log>..." + warn);
            // Skipping reports "SkippedVideo" without running succeedAction.
            OtherAction?.Invoke("SkippedVideo");
        }

        public void OnWaterfallRitFillFail(string fillFailMessageInfo)
        {
            Debug.Log("<Unity Log>...fillFailMessageInfo:" + fillFailMessageInfo);
            AdStat = AdStat.Error;
        }

        public void OnAdShowFailed(int errcode, string errorMsg)
        {
            Debug.Log("<Unity Log>...OnAdShowFailed Errcode:" + errcode + ", errMsg:" + errorMsg);
            // Show failures, like render failures, reset AppMgr's ad flag and report to
            // otherAction. Video errors and waterfall fill failures only set Error.
            AdStat = AdStat.Error;
            AppMgr.Inst.ADClose();
            OtherAction?.Invoke("ShowFailed");
        }
    }
}
