// Stand-in for the ad SDK (GroMore/ABU): splash; a shown one closes after a second.
namespace FenvaDex.Union
{
    public sealed class ABUSplashAd
    {
        /// <summary>
        /// Loading always succeeds here, while a real splash request can come back unfilled.
        /// </summary>
        public static void LoadSplashAd(ABUAdUnit unit, ABUSplashAdListener listener)
        {
            AdStandIn.Load("splash", unit, () => listener.OnSplashAdLoad(new ABUSplashAd()));
        }

        public static void ShowSplashAd(ABUSplashAdInteractionListener listener)
        {
            AdStandIn.Show("splash", () => listener.OnAdShow((int)AdStandIn.Platform), listener.OnAdClose);
        }

        public static string GetPreEcpm() => AdStandIn.Ecpm;
        public static string GetAdNetworkRitId() => AdStandIn.RitId;
        public static ABUAdnType GetAdNetworkPlaformId() => AdStandIn.Platform;
    }
}
