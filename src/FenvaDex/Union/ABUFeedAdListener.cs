using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FenvaDex.Union
{
    public interface ABUFeedAdListener
    {
        /** 请求广告失败时的回调
     * @param code 错误码
     * @param message 错误描述
     */
        void OnError(int code, string message);

        /** 加载完毕后返回广告JSONArray
     * @param list JSON数组 key=mediation_rit,value=广告数组
     *             响应体里面包含了多个广告位，媒体完成广告加载后返回的是所有广告位广告加载的结果集合(数组形式)
     * @param nativeAds 通用结果信息集合
     */
        void OnFeedAdLoad(AndroidJavaObject list, List<ABUNativeAd> nativeAds);
    }
}
