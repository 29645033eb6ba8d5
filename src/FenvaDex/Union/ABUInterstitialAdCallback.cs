namespace FenvaDex.Union
{
    public interface ABUInterstitialAdCallback
    {
        /** 请求广告失败时的回调
     * @param code 错误码
     * @param message 错误描述
     */
        void OnError(int code, string message);

        /** 加载完毕后返回广告ad
     * @param ad {@link AppActivity#ABUInterstitialAd }
     */
        void OnInterstitialAdLoad(System.Object ad);
    }
}
