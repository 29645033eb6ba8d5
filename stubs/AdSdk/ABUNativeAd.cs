// Stand-in for the ad SDK (GroMore/ABU): native (feed) ads, loaded as a Java list of ads.
using System.Collections.Generic;
using UnityEngine;
using UnityTimer;

namespace FenvaDex.Union
{
    public sealed class ABUNativeAd
    {
        private ABUNativeAdInteractionCallback listener;
        private bool shown;

        public static void LoadNativeAd(ABUAdUnit unit, ABUFeedAdListener listener)
        {
            AdStandIn.Load("native ad", unit, () =>
            {
                var ads = new List<ABUNativeAd>();
                for (var i = 0; i < unit.AdCount; i++) ads.Add(new ABUNativeAd());
                listener.OnFeedAdLoad(new AdList(ads.Count), ads);
            });
        }

        public void SetAdInteractionListener(ABUNativeAdInteractionCallback listener)
        {
            this.listener = listener;
        }

        /// <summary>
        /// Nothing is drawn; the position and width are only logged.
        /// </summary>
        public void ShowNativeAd(int x, int width, int y)
        {
            Debug.Log("[AD] show native ad at x " + x + ", y " + y + ", width " + width);
            shown = true;
            Timer.Register(0.1f, () => { if (shown) listener?.OnAdShow(0); }); // not when hidden before it showed
        }

        public void HideNativeAd()
        {
            Debug.Log("[AD] hide native ad");
            shown = false;
        }

        public string GetPreEcpm() => AdStandIn.Ecpm;
        public string GetAdNetworkRitId() => AdStandIn.RitId;
        public ABUAdnType GetAdNetworkPlaformId() => AdStandIn.Platform;

        // The java.util.List the SDK hands over; the scripts only ask its size
        private sealed class AdList : AndroidJavaObject
        {
            private readonly int size;

            public AdList(int size) : base("java.util.ArrayList") { this.size = size; }

            /// <summary>
            /// Only size is answered; other calls reach an empty Java ArrayList, not the SDK's list
            /// of loaded ads.
            /// </summary>
            public override T Call<T>(string method, params object[] args)
            {
                return method == "size" ? (T)(object)size : base.Call<T>(method, args);
            }
        }
    }
}
