// Stand-in for the ad SDK (GroMore/ABU): interstitial; a shown one is dismissed after a second.
namespace FenvaDex.Union
{
    public sealed class ABUInterstitialAd
    {
        public static void LoadInterstitialAd(ABUAdUnit unit, ABUInterstitialAdCallback callback)
        {
            AdStandIn.Load("interstitial", unit, () => callback.OnInterstitialAdLoad(new ABUInterstitialAd()));
        }

        public static void ShowInteractionAd(ABUInterstitialAdInteractionCallback listener)
        {
            AdStandIn.Show("interstitial", listener.OnAdShow, listener.OnAdDismiss);
        }

        public static string GetPreEcpm() => AdStandIn.Ecpm;
        public static string GetAdNetworkRitId() => AdStandIn.RitId;
        public static ABUAdnType GetAdNetworkPlaformId() => AdStandIn.Platform;
    }
}
