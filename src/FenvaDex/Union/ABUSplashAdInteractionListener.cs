/*
 * Receives events for a displayed splash ad: click and show with a type code, skip, countdown end,
 * close, a JSON text when the aggregated waterfall had no fill, and show failure. SplashAd treats
 * skip, time-over, close and show failure alike as the end of the splash.
 */
using UnityEngine;
using UnityEngine.UI;

namespace FenvaDex.Union
{
    public interface ABUSplashAdInteractionListener
    {
        /** 按钮点击回调
     */
        void OnAdClicked(int type);

        /** 展示时回调
         */
        void OnAdShow(int type);

        /** 前几秒可点击
         */
        void OnAdSkip();

        /** 倒计时结束
         */
        void OnAdTimeOver();

        /** 点击结束开屏
         */
        void OnAdClose();

        /** waterfall中聚合平台无填充时的回调
         * @param fillFailMessageInfo waterfall中聚合平台无填充的信息，尤其是waterfall中的自定义的广告平台竞价和非竞价广告，SDK不能直接返回内容，只能通过回调返回Json字符串
         * {"info":"Gromore 的聚合方案，没有broadcast"}
         * 其他回调，详细请查看： https://partners.pangle.cn/docs/open/cdr4y9/Unity
         */
        void OnWaterfallRitFillFail(string fillFailMessageInfo);

        //广告开屏失败
        void OnAdShowFailed(int errcode, string errorMsg);
    }
}
