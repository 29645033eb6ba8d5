/*
 * Keeps one full-screen video ad loaded and plays it when asked. A repeating one-second timer from
 * the constructor drives AdStat: Null starts a load, Error is reset to Null for the following
 * tick, and Loading and Complete are left as they are. The load callback sets a request id,
 * reports the eCPM and marks Complete, and the interaction callback reports the show under that
 * id. Closing or failing to show sets Null or Error, runs the caller's close action and tells
 * AppMgr the ad ended. Without a ready ad, ShowFullscreenAd runs the close action at once.
 */
using System.Globalization;
using FenvaDex.Union;
using Game.Mgr;
using Script.Mgr;
using UnityEngine;
using UnityEngine.UI;
using UnityTimer;

namespace Script.ADScript
{
    public class FullAd
    {
        /// <summary>
        /// Load state read by the timer and by ShowFullscreenAd. Only Complete allows a show.
        /// </summary>
        public AdStat AdStat;

        private AndroidJavaObject mAdManager;
        private string RequestID;

        #region 实例定义

        private static FullAd _instance;

        /// <summary>
        /// Stored by ShowFullscreenAd and run by the interaction callback when the ad closes or
        /// fails to show.
        /// </summary>
        private System.Action _closeAction; // 关闭回调

        /// <summary>
        /// Lazily created singleton. First access also starts the reload timer.
        /// </summary>
        public static FullAd inst
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new FullAd();
                }

                return _instance;
            }
        }

        #endregion

        public FullAd()
        {
            // Error turns into Null on one tick and the load starts on the next, so a failed load
            // is retried after about two seconds.
            Timer.Register(1, delegate
            {
                if (AdStat == AdStat.Null)
                {
                    LoadFullscreenAd(true);
                }
                else if (AdStat == AdStat.Error) AdStat = AdStat.Null;
            }, null, true, true);
        }


        public void LoadFullscreenAd(bool useExpress2IfCanForGDT)
        {
            // Requests a 1080×1920 image size and a video option that is not muted. The same flag
            // goes to the builder and to the video option helper.
            var ut = new ABUAdUnit.Builder()
                .SetCodeId(Channel.GromoreFull)
                .SetUseExpress2IfCanForGDT(useExpress2IfCanForGDT)
                .SetImageAcceptedSize(1080, 1920)
                .SetTTVideoOption(getFullVideoOrFeedTTVideoOption(useExpress2IfCanForGDT, false))
                .Build();
            ABUFullScreenVideoAd.LoadFullScreenVideoAd(ut, new FullScreenVideoAdCallback(this));
            // Loading keeps the timer idle until a load callback reports.
            AdStat = AdStat.Loading;
        }

        #region p_AdSDK

        private AndroidJavaObject getFullVideoOrFeedTTVideoOption(bool useExpress2IfCanForGDT, bool muted)
        {
            // The manager object from ABUAdSDK is fetched once and then cached.
            if (mAdManager == null) mAdManager = ABUAdSDK.GetAdManager();

            return mAdManager.Call<AndroidJavaObject>("getTTVideoOption", useExpress2IfCanForGDT, muted);
        }

        #endregion

        /// <summary>
        /// 展示全屏广告
        /// </summary>
        /// <param name="closeAction"></param>
        public void ShowFullscreenAd(System.Action closeAction)
        {
            // Stored before the state check so the callbacks of the coming show can run it.
            _closeAction = closeAction;
            if (AdStat == AdStat.Complete)
            {
                // AppMgr is told an ad is starting before the show call. OnAdClose, OnVideoError
                // and OnAdShowFailed each make the matching ADClose call.
                AppMgr.Inst.ADOnShow();
                ABUFullScreenVideoAd.ShowFullVideoAd(new FullScreenVideoAdInteractionCallback(this));
            }
            else
            {
                // No ready ad, so the caller's flow continues at once without one.
                closeAction?.Invoke();
            }
        }

        private class FullScreenVideoAdInteractionCallback : ABUFullScreenVideoAdInteractionCallback
        {
            private FullAd inst;

            public FullScreenVideoAdInteractionCallback(FullAd fullAd)
            {
                inst = fullAd;
            }

            /// <summary>
            /// Render failures leave the state unchanged.
            /// </summary>
            public void OnViewRenderFail(int code, string message)
            {
            }

            public void OnAdShow()
            {
                Debug.Log("<Unity Log>...FullScreenVideoAd show");
                // Static getters read the data of the ad being shown. The report reuses the
                // request id set at load.
                var preEcpm = ABUFullScreenVideoAd.GetPreEcpm();
                var AdNetworkRitId = ABUFullScreenVideoAd.GetAdNetworkRitId();
                var AdNetworkPlaformId = ABUFullScreenVideoAd.GetAdNetworkPlaformId();
                Debug.Log(" ====>  全屏广告 展示回调:" + AdNetworkPlaformId + ", ecpm:" + preEcpm + ",  ritID:" + AdNetworkRitId);
                HttpHandler.ReportCpm(inst.RequestID, ADAction.Show, ADPosition.FullAd, (int) AdNetworkPlaformId,
                    float.Parse(preEcpm, CultureInfo.InvariantCulture));
            }

            public void OnAdVideoBarClick()
            {
                Debug.Log("<Unity Log>...FullScreenVideoAd bar click");
            }

            public void OnAdClose()
            {
                Debug.Log("<Unity Log>...FullScreenVideoAd close");
                // Null lets the timer load the next ad. The close action runs before AppMgr is
                // told the ad ended.
                inst.AdStat = AdStat.Null;
                inst._closeAction?.Invoke();
                AppMgr.Inst.ADClose();
            }

            public void OnVideoComplete()
            {
                Debug.Log("<Unity Log>...FullScreenVideoAd complete");
            }

            public void OnVideoError(int errCode, string errMsg)
            {
                Debug.LogError(" < Unity Log > ...play error code:" + errCode + ",errMsg:" + errMsg);
                // Error makes the timer reset and retry over the next two ticks.
                inst.AdStat = AdStat.Error;
                AppMgr.Inst.ADClose();
            }

            public void OnSkippedVideo()
            {
                var errorMessage = "FullScreenVideoAd OnSkippedVideo for Android";
                Debug.Log(" <Unity Log> ..." + errorMessage);
                // Skipping also marks the slot empty so a new ad loads.
                inst.AdStat = AdStat.Null;
            }

            public void OnWaterfallRitFillFail(string fillFailMessageInfo)
            {
                // No fill is only logged here, and the state is unchanged.
                Debug.Log("<Unity Log>...fillFailMessageInfo:" + fillFailMessageInfo);
            }

            public void OnAdShowFailed(int errcode, string errorMsg)
            {
                Debug.Log("<Unity Log>...OnAdShowFailed Errcode:" + errcode + ", errMsg:" + errorMsg);
                // A failed show still runs the close action so the caller continues, and it ends
                // the AppMgr ad state opened in ShowFullscreenAd.
                inst.AdStat = AdStat.Error;
                inst._closeAction?.Invoke();
                AppMgr.Inst.ADClose();
            }
        }

        private class FullScreenVideoAdCallback : ABUFullScreenVideoAdCallback
        {
            private FullAd inst;

            public FullScreenVideoAdCallback(FullAd fullAd)
            {
                inst = fullAd;
            }

            public void OnError(int code, string message)
            {
                var errorMessage = "OnFullScreenError-- code : " + code + "--message : " + message;
                Debug.LogError("<Unity Log>..." + errorMessage);
                // Load failure. The timer turns Error back to Null and loads again.
                inst.AdStat = AdStat.Error;
            }

            public void OnFullScreenVideoAdLoad(System.Object ad)
            {
                var preEcpm = ABUFullScreenVideoAd.GetPreEcpm();
                var AdNetworkRitId = ABUFullScreenVideoAd.GetAdNetworkRitId();
                var AdNetworkPlaformId = ABUFullScreenVideoAd.GetAdNetworkPlaformId();
                Debug.Log(" ====>  全屏广告 加载回调:" + AdNetworkPlaformId + ", ecpm:" + preEcpm + ",  ritID:" + AdNetworkRitId);
                // A new request id for each loaded ad, hashed from the current tick count and
                // shared with the later show report.
                inst.RequestID = Utils.GetStringMD5(System.DateTime.Now.Ticks.ToString());
                // The eCPM text is parsed with the invariant culture, so a dot is the decimal
                // separator on every locale.
                HttpHandler.ReportCpm(inst.RequestID, ADAction.Load, ADPosition.FullAd, (int) AdNetworkPlaformId,
                    float.Parse(preEcpm, CultureInfo.InvariantCulture));
                inst.AdStat = AdStat.Complete;
            }

            public void OnFullScreenVideoAdCached()
            {
                Debug.Log("<Unity Log>...OnFullScreenVideoAdCached");
                // Either this callback or the load callback marks the ad ready, and both set
                // Complete.
                inst.AdStat = AdStat.Complete;
            }
        }
    }
}
