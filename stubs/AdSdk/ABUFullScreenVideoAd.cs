// Stand-in for the ad SDK (GroMore/ABU): full screen video; a shown one is watched to the end.
namespace FenvaDex.Union
{
    public sealed class ABUFullScreenVideoAd
    {
        /// <summary>
        /// Loading always succeeds here after a fixed delay, while a real request can come back
        /// unfilled.
        /// </summary>
        public static void LoadFullScreenVideoAd(ABUAdUnit unit, ABUFullScreenVideoAdCallback callback)
        {
            AdStandIn.Load("full screen video", unit, () =>
            {
                callback.OnFullScreenVideoAdLoad(new ABUFullScreenVideoAd());
                callback.OnFullScreenVideoAdCached();
            });
        }

        public static void ShowFullVideoAd(ABUFullScreenVideoAdInteractionCallback listener)
        {
            AdStandIn.Show("full screen video", listener.OnAdShow, () =>
            {
                listener.OnVideoComplete();
                listener.OnAdClose();
            });
        }

        public static string GetPreEcpm() => AdStandIn.Ecpm;
        public static string GetAdNetworkRitId() => AdStandIn.RitId;
        public static ABUAdnType GetAdNetworkPlaformId() => AdStandIn.Platform;
    }
}
