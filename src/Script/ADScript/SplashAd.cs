/*
 * Loads and shows splash ads in two modes. The cold path is capped by a static counter: each cold
 * load success or failure adds one. Once the counter reaches SplashCountCfg, the cold entry
 * broadcasts MSG_SplashPlayerOver instead of loading, so with a cap of 1 the cold flow ends after
 * one attempt. The hot path has no cap and passes its close action through load and show, so the
 * caller resumes on failure or close. A successful load sets the request id, reports the eCPM and
 * shows at once, and each show gets a fresh interaction listener.
 */
using System.Globalization;
using FenvaDex.Union;
using Game.Mgr;
using Script.Mgr;
using UnityEngine;
using UnityTimer;

namespace Script.ADScript
{
    public class SplashAd
    {
        private bool isFirst;
        public string RequestID;
        private static SplashAd _instance = null;
        /// <summary>
        /// Counts cold splash attempts across all instances. Only cold loads increase it.
        /// </summary>
        private static int loadedSplashCount = 0;

        /// <summary>
        /// Cap on cold attempts. At 1, the second cold entry broadcasts the end message instead of
        /// loading.
        /// </summary>
        private static int SplashCountCfg = 1;

        public static SplashAd inst
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SplashAd();
                }

                return _instance;
            }
        }


        /// <summary>
        /// Cold entry, which is also re-entered after each cold splash ends or fails. Trace with a
        /// cap of 1: a count of 0 loads, success or error sets the count to 1, and the re-entry
        /// then broadcasts MSG_SplashPlayerOver.
        /// </summary>
        public void LoadAndShowExpressSplashAdCool()
        {
            Debug.Log(" ===> 加载开屏广告");

            if (loadedSplashCount >= SplashCountCfg)
            {
                Messenger.Broadcast("MSG_SplashPlayerOver");
                return;
            }

            var splashUnit = new ABUAdUnit.Builder(2)
                .SetCodeId(Channel.GromoreSplash)
                .Build();
            // The request event is recorded for cold loads only.
            MonoSingleton<SDKMgr>.Inst.UpdateUMengEvent("splash_request");
            // Cold loads pass no close action. The broadcast signals the end instead.
            ABUSplashAd.LoadSplashAd(splashUnit, new SplashAdListener(this, true, null));
        }

        /// <summary>
        /// Hot entry: no cap check and no counter change. The close action runs when the load fails
        /// or the splash ends.
        /// </summary>
        public void LoadAndShowExpressSplashAdHot(System.Action closeAction)
        {
            var splashUnit = new ABUAdUnit.Builder(2)
                .SetCodeId(Channel.GromoreSplash)
                .Build();
            ABUSplashAd.LoadSplashAd(splashUnit, new SplashAdListener(this, false, closeAction));
        }


        /// <summary>
        /// Static flag set when a splash shows, and cleared when it ends or a new show starts.
        /// </summary>
        private static bool onshow = false;

        public void ShowSplashAd(bool isFirst,System.Action closeAction)
        {
            onshow = false;
            // A new listener for each show gives each splash its own closed flag.
            ABUSplashAd.ShowSplashAd(new SplashAdInteractionListener(this, isFirst,closeAction));
        }

        private class SplashAdInteractionListener : ABUSplashAdInteractionListener
        {
            public SplashAd inst;
            /// <summary>
            /// Set by the first ending callback so that later ones return early.
            /// </summary>
            private bool isClosed;
            private bool isFirst;
            
            private System.Action closeAction;
            public SplashAdInteractionListener(SplashAd splash, bool isFirst,System.Action closeAction)
            {
                inst = splash;
                this.isFirst = isFirst;
                this.closeAction = closeAction;
            }

            public void OnAdClicked(int type)
            {
                Debug.Log("<Unity Log>...SplashAd click");
            }

            public void OnAdShow(int type) //展示成功
            {
                var preEcpm = ABUSplashAd.GetPreEcpm();
                var AdNetworkRitId = ABUSplashAd.GetAdNetworkRitId();
                var AdNetworkPlaformId = ABUSplashAd.GetAdNetworkPlaformId();
                // Reports the show under the request id set at load.
                onshow = true;
                Debug.Log(" ====>  开屏广告 展示:" + AdNetworkPlaformId + ", ecpm:" + preEcpm + ",  ritID:" + AdNetworkRitId);
                HttpHandler.ReportCpm(inst.RequestID, ADAction.Show, ADPosition.SplashAd, (int) AdNetworkPlaformId,
                    float.Parse(preEcpm, CultureInfo.InvariantCulture));
                // The show event is recorded only for cold splashes.
                if (isFirst)
                {
                    MonoSingleton<SDKMgr>.Inst.UpdateUMengEvent("splash_show");
                }
            }

            public void OnAdSkip()
            {
                Debug.Log("<Unity Log>...SplashAd skip");
                // Skip, time-over and close share one path, and this flag makes it run only once
                // for each shown splash.
                if (isClosed) return;
                closeAction?.Invoke();
                onshow = false;
                isClosed = true;
                // Cold splashes re-enter the cold entry, which loads again or broadcasts the end
                // message once the cap is reached.
                if (isFirst)
                {
                    inst.LoadAndShowExpressSplashAdCool();
                }
            }

            public void OnAdTimeOver()
            {
                Debug.Log("<Unity Log>...SplashAd OnAdTimeOver");
                // Same guarded end path as OnAdSkip.
                if (isClosed) return;
                closeAction?.Invoke();
                onshow = false;
                isClosed = true;
                if (isFirst)
                {
                    inst.LoadAndShowExpressSplashAdCool();
                }
            }

            public void OnAdClose()
            {
                Debug.Log("<Unity Log>...SplashAd CLOSE");
                // Same guarded end path as OnAdSkip.
                if (isClosed) return;
                closeAction?.Invoke();
                onshow = false;
                isClosed = true;
                if (isFirst)
                {
                    inst.LoadAndShowExpressSplashAdCool();
                }
            }

            public void OnWaterfallRitFillFail(string fillFailMessageInfo)
            {
                Debug.Log("<Unity Log>...fillFailMessageInfo:" + fillFailMessageInfo);
            }

            public void OnAdShowFailed(int errcode, string errorMsg)
            {
                Debug.Log("<Unity Log>...OnAdShowFailed Errcode:" + errcode + ", errMsg:" + errorMsg);
                // A failed show ends the splash through the same path as a close.
                OnAdClose();
            }
        }

        private class SplashAdListener : ABUSplashAdListener
        {
            private SplashAd inst;
            private bool isFirst;
            private System.Action closeAction;
            public SplashAdListener(SplashAd splash, bool isFirst,System.Action closeAction)
            {
                inst = splash;
                this.isFirst = isFirst;
                this.closeAction = closeAction;
            }

            public void OnError(int code, string message) //加载失败
            {
                var errorMessage = "OnError-- code : " + code + "--message : " + message;
                Debug.LogError("<Unity Log>..." + errorMessage);
                if (isFirst)
                {
                    // A zero delay still hands the retry to the timer instead of calling it
                    // inline.
                    var delay = 0f;
                    MonoSingleton<SDKMgr>.Inst.UpdateUMengEvent("splash_failed");
                    // A failed cold attempt counts toward the cap, so with a cap of 1 the re-entry
                    // broadcasts the end message rather than loading again.
                    loadedSplashCount += 1;
                    Timer.Register(delay, inst.LoadAndShowExpressSplashAdCool);
                }
                else
                {
                    // A hot load failure returns control to the caller.
                    closeAction?.Invoke();
                }
            }

            public void OnSplashAdLoad(ABUSplashAd ad) //加载成功
            {
                var preEcpm = ABUSplashAd.GetPreEcpm();
                var AdNetworkRitId = ABUSplashAd.GetAdNetworkRitId();
                var AdNetworkPlaformId = ABUSplashAd.GetAdNetworkPlaformId();
                Debug.Log(" ====>  开屏广告 加载回调:" + AdNetworkPlaformId + ", ecpm:" + preEcpm + ",  ritID:" + AdNetworkRitId);
                // A new request id for each load, hashed from the current tick count and reused by
                // the show report.
                inst.RequestID = Utils.GetStringMD5(System.DateTime.Now.Ticks.ToString());
                HttpHandler.ReportCpm(inst.RequestID, ADAction.Load, ADPosition.SplashAd, (int) AdNetworkPlaformId,
                    float.Parse(preEcpm, CultureInfo.InvariantCulture));
                if (isFirst)
                {
                    // Only cold loads count toward the cap.
                    loadedSplashCount += 1;
                }
                // Shows right after loading, passing the mode and the close action on to the
                // interaction listener.
                inst.ShowSplashAd(isFirst,closeAction);
            }

            public void OnAdLoadTimeout()
            {
                Debug.Log("<Unity Log>...OnAdLoadTimeout");
                // A timeout is treated as a load error with code 0, so it follows the same cold
                // retry path or hot close path.
                OnError(0, "load timeout");
            }
        }
    }
}
