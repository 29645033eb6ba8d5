using UnityEngine;
using UnityEngine.UI;

namespace FenvaDex.Union
{
    public interface ABUSplashAdListener
    {
        /**
         * @param code,
         * @param message
         */
        void OnError(int code, string message);

        /**
    * @param ad
    */
        void OnSplashAdLoad(ABUSplashAd ad);

        //开屏超时处理
        void OnAdLoadTimeout();
    }
}
