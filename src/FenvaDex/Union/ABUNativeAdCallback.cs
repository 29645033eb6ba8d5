using UnityEngine;
using UnityEngine.UI;

namespace FenvaDex.Union
{
    /** 获择通用广告数据
     */
    public interface ABUNativeAdCallback
    {
        /**获得错误代码
     * @param code 错误码
     * @param message 错误描述
     */
        void OnError(int code, string message);

        /**广告数据加载完成的回调
     * @param nativeAd
     */
        void OnNativeAdLoad(ABUNativeAd nativeAd);

        /**waterfall中聚合平台无填充时的回调
         * @param fillFailMessageInfo waterfall中聚合平台无填充的信息，尤其是waterfall中的自定义的广告平台竞价和非竞价广告，SDK不能直接返回内容，只能通过回调返回Json字符串
         * {"info”:"Gromore 的聚合方案，没有 PANGLE"}
         * 其他回调，详细请查看: https://partners.pangle.cn/docs/open/cdr4y9/Unity
         */
        void OnWaterfallRitFillFail(string fillFailMessageInfo);
    }
}
