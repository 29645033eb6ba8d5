using UnityEngine;

namespace FenvaDex.Union
{
    //interface回调请参考：
    //https://partners.pangle.cn/docs/open/uaicho
    public interface ABUFullScreenVideoAdInteractionCallback
    {
        //视图渲染失败
        void OnViewRenderFail(int code, string message);

        /**广告展示
         */
        void OnAdShow();

        /**点击视频bar中的立即下载
         */
        void OnAdVideoBarClick();

        /**关闭广告
         */
        void OnAdClose();

        /**广告播放完成
         */
        void OnVideoComplete();

        /**跳过视频
         */
        void OnSkippedVideo();

        /**播放错误
         * @param errorCode 错误码
         * @param errorMsg  错误描述
         */
        void OnVideoError(int errorCode, string errorMsg);

        /**waterfall中聚合平台无填充时的回调
         * @param fillFailMessageInfo waterfall中聚合平台无填充的信息，尤其是waterfall中的自定义的广告平台竞价和非竞价广告，SDK不能直接返回内容，只能通过回调返回Json字符串
         * {"info”:"Gromore 的聚合方案，没有 PANGLE"}
         * 其他回调，详细请查看: https://partners.pangle.cn/docs/open/cdr4y9/Unity
         */
        void OnWaterfallRitFillFail(string fillFailMessageInfo);

        //广告展示失败
        void OnAdShowFailed(int errcode, string errorMsg);
    }
}
