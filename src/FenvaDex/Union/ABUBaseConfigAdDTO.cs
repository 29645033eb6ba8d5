/*
 * Holds the request options for an ad load: orientation codes, numeric ad type codes, an expected
 * image size and a set of setter methods that the full-screen, banner and reward-video option
 * classes inherit. The JavaObject property holds an AndroidJavaObject handle for the native side
 * and is visible only inside this assembly.
 */
namespace FenvaDex.Union
{
    using UnityEngine;

    /// <summary>
    /// 广告的参数设置  
    /// </summary>
    public class ABUBaseConfigAdDTO
    {
        /// <summary>
        /// Orientation codes passed as plain ints to SetVideoPlayOrientation; 1 is vertical and 2
        /// is horizontal.
        /// </summary>
        public const int ORIENTATION_VERTICAL = 1;
        public const int ORIENTATION_HORIZONTAL = 2;
        
        /// <summary>
        /// 广告类型
        /// </summary>
        public enum AdType
        {
            TYPE_NATIVE_BANNER = 1,
            TYPE_FULL_SCREEN_VIDEO = 8,
            TYPE_REWARD_VIDEO = 7
        }

        public class ExpectedImageSize
        {
            public int Width { get; set; }
            public int Height { get; set; }

            public ExpectedImageSize(int width, int height)
            {
            }
        }
        
        internal AndroidJavaObject JavaObject { get; set; }

        public void SetCodeID(string codeID)
        {
        }

        public void SetExpectedImageSize(ExpectedImageSize ImageSize)
        {
        }

        public void SetSupDeepLink(bool supDeepLink)
        {
        }
        
        /// <summary>
        /// Sets request ad count.
        /// </summary>
        /// <param name="count">Count.</param>
        public void SetRequestAdCount(int count)
        {
        }

        public void SetVideoPlayOrientation(int orientation)
        {
        }
      
        public void SetCurrentAdIsExpress(bool isExpressAd)
        {
        }
    }
}
