/*
 * Keeps one native feed ad ready and places it on screen on request. A repeating one-second timer
 * started by the constructor drives the load state. Null starts a load, Error is reset to Null so
 * the following tick retries, and Loading and Complete are left alone. The load listener keeps the
 * first returned ad, reports its eCPM under a fresh request id, marks Complete and shows it at
 * once if a show was asked for while loading. Hiding or a dismiss drops the ad and returns the
 * state to Null so the timer fetches a replacement.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using FenvaDex.Union;
using Game.Mgr;
using Script.Mgr;
using UnityEngine;
using UnityEngine.UI;
using UnityTimer;

namespace Script.ADScript
{
    public class FeedAd
    {
        /// <summary>
        /// True while no show is wanted. This lets a load that finishes after ShowExpressFeedAd
        /// display the ad, and stops a load that finishes after HideFeedAd from displaying it.
        /// </summary>
        private bool _isHideFeed = true;
        public ABUNativeAd expressNativeAd;
        public AdStat feedAdStat;
        private string RequestID;

        #region 实例定义

        private static FeedAd _instance;

        /// <summary>
        /// Lazily created singleton. Creating it also starts the reload timer, so the first load
        /// begins about a second after first access.
        /// </summary>
        public static FeedAd inst
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new FeedAd();
                }

                return _instance;
            }
        }

        #endregion

        public FeedAd()
        {
            // A failed load takes two ticks to retry: Error becomes Null on one tick and the load
            // starts on the next.
            Timer.Register(1, delegate
            {
                if (feedAdStat == AdStat.Null)
                {
                    // Width 300 and height 0 is the size for every automatic load, and
                    // ShowExpressFeedAd scales from this stored width.
                    LoadExpressNativeAd(300, 0);
                }
                else if (feedAdStat == AdStat.Error) feedAdStat = AdStat.Null;
            }, null, true, true);
        }

        #region p_AdSDK

        /// <summary>
        /// Fetched from ABUAdSDK on first use and reused by both option helpers.
        /// </summary>
        private AndroidJavaObject mAdManager;

        private AndroidJavaObject getAdmobNativeAdOptions()
        {
            if (mAdManager == null) mAdManager = ABUAdSDK.GetAdManager();

            return mAdManager.Call<AndroidJavaObject>("getAdmobNativeAdOptions");
        }

        /// <summary>
        /// The Java getTTVideoOption call receives the arguments in order, the flag and then muted;
        /// the feed passes false and true.
        /// </summary>
        private AndroidJavaObject getFullVideoOrFeedTTVideoOption(bool useExpress2IfCanForGDT, bool muted)
        {
            if (mAdManager == null) mAdManager = ABUAdSDK.GetAdManager();

            return mAdManager.Call<AndroidJavaObject>("getTTVideoOption", useExpress2IfCanForGDT, muted);
        }

        #endregion

        private int nowLoadWidth;
        private int nowLoadHeight;

        public void LoadExpressNativeAd(int loadWidth, int loadHeight)
        {
            var nativeAdUnit = new ABUAdUnit.Builder()
                .SetCodeId(Channel.GromoreFeed)
                .SetAdmobNativeAdOptions(getAdmobNativeAdOptions())
                .SetExpressIfCan(true)
                .SetTTVideoOption(getFullVideoOrFeedTTVideoOption(false, true))
                .SetExpressViewAcceptedSize(loadWidth, loadHeight)
                .SetAdCount(1)
                .Build();
            // Kept so a later show can scale the on-screen width from the width that was
            // requested.
            nowLoadWidth = loadWidth;
            nowLoadHeight = loadHeight;
            ABUNativeAd.LoadNativeAd(nativeAdUnit, new FeedAdListener(this));
            // Loading stops the timer from starting another request until a listener sets Complete
            // or Error.
            feedAdStat = AdStat.Loading;
        }

        private float nowShowPosRatioForTop;

        public void ShowExpressFeedAd(float nowShowPosRatioForTop)
        {
            _isHideFeed = false;

            this.nowShowPosRatioForTop = nowShowPosRatioForTop;
            // If the ad is not ready, only the request is recorded, and the load listener shows
            // the ad later.
            if (feedAdStat == AdStat.Complete)
            {
                // Scales the loaded width from a 350-unit reference to screen pixels: 300 × 1080 =
                // 324000, / 350 = 925.7, rounded up to 926. The product is an integer and the
                // division is float.
                var width = Mathf.CeilToInt(nowLoadWidth * Screen.width / 350f);
                // Top position as a fraction of screen height, for example 0.25 × 1920 = 480
                // pixels.
                var yShowPosition = Screen.height * nowShowPosRatioForTop;
                expressNativeAd.ShowNativeAd(0, width, Mathf.CeilToInt(yShowPosition));
            }
        }

        public void HideFeedAd()
        {
            // Does nothing unless a show was requested, so repeated calls have no effect. If the
            // ad is still loading, this only clears the pending show.
            if (!_isHideFeed)
            {
                _isHideFeed = true;
                if (expressNativeAd != null)
                {
                    expressNativeAd.HideNativeAd();
                    expressNativeAd = null;
                    // A hidden ad is not reused: Null makes the timer load a fresh one. The reset
                    // goes through FeedAd.inst, which is this object when the instance came from
                    // the singleton.
                    FeedAd.inst.feedAdStat = AdStat.Null;
                }
            }
        }

        /// <summary>
        /// Load callbacks that write their results into the FeedAd that issued the request.
        /// </summary>
        private class FeedAdListener : ABUFeedAdListener
        {
            private FeedAd inst;

            public FeedAdListener(FeedAd feed)
            {
                inst = feed;
            }

            public void OnError(int code, string message)
            {
                var errorMessage = "NativeAd OnError-- code : " + code + "--message : " + message;
                Debug.LogError("<Unity Log>..." + errorMessage);
                inst.feedAdStat = AdStat.Error;
            }

            public void OnFeedAdLoad(AndroidJavaObject list, List<ABUNativeAd> nativeAds)
            {
                // The Java list size decides success. Only the first entry of nativeAds is kept,
                // matching the ad count of 1 in the request.
                if (list.Call<int>("size") > 0)
                {
                    var nativeAd = nativeAds[0];
                    nativeAd.SetAdInteractionListener(new NativeAdInteractionCallback(inst));
                    inst.expressNativeAd = nativeAd;
                    var preEcpm = inst.expressNativeAd.GetPreEcpm();
                    var AdNetworkRitId = inst.expressNativeAd.GetAdNetworkRitId();
                    var AdNetworkPlaformId = inst.expressNativeAd.GetAdNetworkPlaformId();
                    Debug.Log(" ====>  信息流广告 加载回调:" + AdNetworkPlaformId + ", ecpm:" + preEcpm + ",  ritID:" + AdNetworkRitId);
                    // A new request id for each load, hashed from the current tick count. The show
                    // report reuses it, so both reports share one id.
                    inst.RequestID = Utils.GetStringMD5(DateTime.Now.Ticks.ToString());
                    // The eCPM text is parsed with the invariant culture so a dot decimal reads
                    // the same on any device locale. Text that is not a number makes float.Parse
                    // throw before the state reaches Complete.
                    HttpHandler.ReportCpm(inst.RequestID, ADAction.Load, ADPosition.FeedAd, (int) AdNetworkPlaformId,
                        float.Parse(preEcpm, CultureInfo.InvariantCulture));
                    inst.feedAdStat = AdStat.Complete;
                    // Shows now if ShowExpressFeedAd was called during the load and no hide
                    // followed.
                    if (!inst._isHideFeed)
                    {
                        inst.ShowExpressFeedAd(inst.nowShowPosRatioForTop);
                    }
                }
                else
                {
                    inst.feedAdStat = AdStat.Error;
                }
            }

            public void OnWaterfallRitFillFail(string fillFailMessageInfo)
            {
                // No fill counts as a failed load, which the timer retries two ticks later.
                inst.feedAdStat = AdStat.Error;
                Debug.Log("<Unity Log>...fillFailMessageInfo:" + fillFailMessageInfo);
            }
        }

        /// <summary>
        /// Interaction callbacks for the shown ad. They read the FeedAd's current expressNativeAd.
        /// </summary>
        private class NativeAdInteractionCallback : ABUNativeAdInteractionCallback
        {
            private FeedAd inst;

            public NativeAdInteractionCallback(FeedAd feed)
            {
                inst = feed;
            }

            public void OnAdClicked(int index)
            {
                var message = "OnAdClicked";
                Debug.LogError("<Unity Log>..." + message);
            }

            public void OnAdShow(int index)
            {
                var message = "OnAdShow";
                Debug.LogError("<Unity Log>..." + message);
                // Reads eCPM and platform from the ad on screen and reports them under the request
                // id set at load.
                var preEcpm = inst.expressNativeAd.GetPreEcpm();
                var AdNetworkPlaformId = inst.expressNativeAd.GetAdNetworkPlaformId();
                HttpHandler.ReportCpm(inst.RequestID, ADAction.Show, ADPosition.FeedAd, (int) AdNetworkPlaformId,
                    float.Parse(preEcpm, CultureInfo.InvariantCulture));
            }

            public void OnAdDismiss(int index)
            {
                var message = "OnAdDismiss";
                Debug.LogError("<Unity Log>..." + message);
                // Dismiss drops the ad and resets to Null so the next tick loads a new one.
                inst.feedAdStat = AdStat.Null;
                inst.expressNativeAd = null;
            }

            public void OnRenderFail(string msg, int code)
            {
                var message = "OnRenderFail";
                Debug.LogError("<Unity Log>..." + message);
                // Render failure sets Null for a reload but leaves expressNativeAd in place until
                // a new load replaces it.
                inst.feedAdStat = AdStat.Null;
            }

            public void OnRenderSuccess(float width, float height)
            {
                var message = "OnRenderSuccess";
                Debug.LogError("<Unity Log>..." + message);
            }
        }
    }
}
