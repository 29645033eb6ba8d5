using UnityEngine;

namespace FenvaDex.Union
{
    public interface ABURewardVideoAdCallback
    {
        /** 请求广告失败回调
     * @param code 错误码
     * @param message 错误描述
     */
        void OnError(int code, string message);

        /** 加载完毕后返回广告ad
     * @param ad 视屏实体 {@link TTRewardVideoAd}
     */
        void OnRewardVideoAdLoad(System.Object ad);

        /** 缓存加载完成
         */
        void OnRewardVideoAdCached();
    }
}
