// Stand-in for the ad SDK (GroMore/ABU): the SDK's Java-side ad manager.
using UnityEngine;

namespace FenvaDex.Union
{
    public static class ABUAdSDK
    {
        private static AndroidJavaObject adManager;

        public static AndroidJavaObject GetAdManager()
        {
            return adManager ?? (adManager = new AndroidJavaObject("com.fenvadex.union.AdManager"));
        }
    }
}
