using UnityEngine;

namespace FenvaDex.Union
{
    //interface回调请参考：
    //https://partners.pangle.cn/docs/open/uaicho
    public interface ABUBannerAdInteractionCallback
    {
        /** 点击时回调
        */
        void OnAdClicked();

        /** 展示成功时回调
        */
        void OnAdShow();

        /** 关闭广告时回调
         */
        void OnAdDismiss();
    }
}
