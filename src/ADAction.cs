/*
 * Integer codes sent in ad reports: ADAction gives the request type (load 1, show 2), ADPosition
 * gives the ad slot, numbered 1 to 4.
 */
namespace Game.Mgr
{
    /// <summary>
    /// 广告上报的请求类型（requestType）
    /// </summary>
    public static class ADAction
    {
        public const int Load = 1;
        public const int Show = 2;
    }

    /// <summary>
    /// 广告上报的广告位（adPosition）
    /// </summary>
    public static class ADPosition
    {
        public const int SplashAd = 1;
        public const int FeedAd = 2;
        public const int FullAd = 3;
        public const int InterstitialAd = 4;
    }
}
