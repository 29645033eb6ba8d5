/*
 * Keeps one interstitial ad loaded and shows it on request. A repeating one-second timer from the
 * constructor starts a load when AdStat is Null and turns Error back into Null, so failures retry
 * on the following tick. A finished load gets a request id and an eCPM report and marks Complete.
 * A show is attempted only then; otherwise the caller's close action runs at once. The show
 * callback reports under the same id and sets Null right away, so the next ad starts loading while
 * this one is on screen. Dismissal runs the close action and ends the AppMgr ad state half a
 * second later.
 */
using System.Globalization;
using FenvaDex.Union;
using Game.Mgr;
using Script.Mgr;
using UnityEngine;
using UnityTimer;

namespace Script.ADScript
{
    public class InterstitalAd
    {
        private static InterstitalAd _instance;
        private string RequestID;

        private AndroidJavaObject mAdManager;

        /// <summary>
        /// Stored by ShowInterstitalAd and run on dismiss or show failure.
        /// </summary>
        private System.Action _closeAction; //关闭回调

        /// <summary>
        /// Load state. Complete is required for a show.
        /// </summary>
        public AdStat AdStat;

        /// <summary>
        /// Lazily created singleton. First access also starts the reload timer.
        /// </summary>
        public static InterstitalAd inst
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new InterstitalAd();
                }

                return _instance;
            }
        }

        public InterstitalAd()
        {
            // Null triggers a load on this tick, and Error becomes Null so the load starts on the
            // next tick.
            Timer.Register(1, delegate
            {
                if (AdStat == AdStat.Null)
                {
                    LoadInterstitalAd(true);
                } //加载
                else if (AdStat == AdStat.Error) AdStat = AdStat.Null;
            }, null, true, true);
        }


        public void LoadInterstitalAd(bool useExpress2IfCanForGDT)
        {
            // Requests a 414×300 image size, express rendering where possible, and a muted video
            // option.
            var ut = new ABUAdUnit.Builder()
                .SetCodeId(Channel.GromoreInterstitial)
                .SetImageAcceptedSize(414, 300)
                .SetExpressIfCan(true)
                .SetTTVideoOption(getFullVideoOrFeedTTVideoOption(useExpress2IfCanForGDT, true))
                .SetUseExpress2IfCanForGDT(useExpress2IfCanForGDT)
                .Build();
            ABUInterstitialAd.LoadInterstitialAd(ut, new InterstitialAdCallback(this));
            // Loading stops further automatic requests until a load callback reports.
            AdStat = AdStat.Loading;
        }

        public void ShowInterstitalAd(System.Action closeAction)
        {
            // Stored before the check so the interaction callback can run it later.
            _closeAction = closeAction;
            if (AdStat == AdStat.Complete)
            {
                ABUInterstitialAd.ShowInteractionAd(new InterstitialAdInteractionCallback(this));
            }
            else
            {
                // No ready ad: the caller continues straight away.
                closeAction?.Invoke();
            }
        }

        #region p_AdSDK

        private AndroidJavaObject getFullVideoOrFeedTTVideoOption(bool useExpress2IfCanForGDT, bool muted)
        {
            if (mAdManager == null) mAdManager = ABUAdSDK.GetAdManager();

            return mAdManager.Call<AndroidJavaObject>("getTTVideoOption", useExpress2IfCanForGDT, muted);
        }

        #endregion

        private class InterstitialAdInteractionCallback : ABUInterstitialAdInteractionCallback
        {
            private InterstitalAd inst;

            public InterstitialAdInteractionCallback(InterstitalAd interstital)
            {
                inst = interstital;
            }

            public void OnAdClicked()
            {
                Debug.Log("<Unity Log>...InterstitialAd click");
            }

            public void OnAdShow()
            {
                Debug.Log("<Unity Log>...InterstitialAd OnAdShow");
                // Static getters describe the ad on screen. The report reuses the request id from
                // the load.
                var preEcpm = ABUInterstitialAd.GetPreEcpm();
                var AdNetworkRitId = ABUInterstitialAd.GetAdNetworkRitId();
                var AdNetworkPlaformId = ABUInterstitialAd.GetAdNetworkPlaformId();
                Debug.Log(" ====>  插屏广告 展示回调:" + AdNetworkPlaformId + ", ecpm:" + preEcpm + ",  ritID:" + AdNetworkRitId);
                HttpHandler.ReportCpm(inst.RequestID, ADAction.Show, ADPosition.InterstitialAd,
                    (int) AdNetworkPlaformId, float.Parse(preEcpm, CultureInfo.InvariantCulture));
                // Null right after showing lets the timer fetch the next interstitial while this
                // one is displayed.
                inst.AdStat = AdStat.Null;
                Debug.Log("<Unity Log>...Best 插屏广告 adnType:" + AdNetworkPlaformId + ", ecpm:" + preEcpm +
                          ",  ritID:" + AdNetworkRitId);
                // AppMgr hears of the ad only once it is actually shown, and OnAdDismiss ends that
                // state.
                AppMgr.Inst.ADOnShow();
            }

            public void OnAdDismiss()
            {
                Debug.Log("<Unity Log>...InterstitialAd OnAdDismiss");
                inst._closeAction?.Invoke();
                // ADClose runs half a second after the close action, through the timer.
                Timer.Register(0.5f, AppMgr.Inst.ADClose);
            }

            public void OnWaterfallRitFillFail(string fillFailMessageInfo)
            {
                Debug.Log("<Unity Log>...fillFailMessageInfo:" + fillFailMessageInfo);
            }

            public void OnAdShowFailed(int errcode, string errorMsg)
            {
                Debug.Log("<Unity Log>...OnAdShowFailed Errcode:" + errcode + ", errMsg:" + errorMsg);
                // A failed show runs the close action but makes no AppMgr call, since ADOnShow is
                // reached only in OnAdShow.
                inst.AdStat = AdStat.Error;
                inst._closeAction?.Invoke();
            }
        }

        private class InterstitialAdCallback : ABUInterstitialAdCallback
        {
            private InterstitalAd inst;

            public InterstitialAdCallback(InterstitalAd interstital)
            {
                inst = interstital;
            }

            public void OnError(int code, string message) //加载失败
            {
                var errorMessage = "OnError-- code : " + code + "--message : " + message;
                Debug.LogError("<Unity Log>..." + errorMessage);
                // Load failure. The timer resets Error to Null and loads again.
                inst.AdStat = AdStat.Error;
            }

            public void OnInterstitialAdLoad(System.Object ad)
            {
                Debug.Log("<Unity Log>...OnInterstitialAdLoad");
                var preEcpm = ABUInterstitialAd.GetPreEcpm();
                var AdNetworkPlaformId = ABUInterstitialAd.GetAdNetworkPlaformId();
                // A new request id for each load, hashed from the current tick count and shared
                // with the show report.
                inst.RequestID = Utils.GetStringMD5(System.DateTime.Now.Ticks.ToString());
                HttpHandler.ReportCpm(inst.RequestID, ADAction.Load, ADPosition.InterstitialAd,
                    (int) AdNetworkPlaformId, float.Parse(preEcpm, CultureInfo.InvariantCulture));
                // Only now can ShowInterstitalAd display the ad.
                inst.AdStat = AdStat.Complete;
            }
        }
    }
}
