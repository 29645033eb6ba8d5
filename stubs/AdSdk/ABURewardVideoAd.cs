// Stand-in for the ad SDK (GroMore/ABU): reward video; a shown one is watched to the end and rewarded.
namespace FenvaDex.Union
{
    public sealed class ABURewardVideoAd
    {
        public static void LoadRewardVideoAd(ABUAdUnit unit, ABURewardVideoAdCallback callback)
        {
            AdStandIn.Load("reward video", unit, () =>
            {
                callback.OnRewardVideoAdLoad(new ABURewardVideoAd());
                callback.OnRewardVideoAdCached();
            });
        }

        public static void ShowRewardVideoAd(ABURewardAdInteractionCallback listener)
        {
            AdStandIn.Show("reward video", listener.OnAdShow, () =>
            {
                listener.OnRewardVerify(true);
                listener.OnVideoComplete();
                listener.OnAdClose();
            });
        }
    }
}
