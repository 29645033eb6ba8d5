// Stand-in for the ad SDK (GroMore/ABU): banner ad, named only by ABUBannerAdCallback; the game shows no banners.
namespace FenvaDex.Union
{
    public sealed class ABUBannerAd
    {
    }
}
