using UnityEngine;

namespace FenvaDex.Union
{
    //interface回调请参考：
    //https://partners.pangle.cn/docs/open/uaicho
    public interface ABUNativeAdInteractionCallback
    {
        //点击回调
        void OnAdClicked(int index);

        //展示成功回调
        void OnAdShow(int index);

        //关闭广告回调
        void OnAdDismiss(int index);

        //广告渲染回调
        void OnRenderFail(string msg, int code);

        //广告渲染回调
        void OnRenderSuccess(float width, float height);
    }
}
