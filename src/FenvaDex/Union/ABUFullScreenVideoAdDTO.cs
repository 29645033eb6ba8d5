/*
 * Full-screen video ad options that add default image dimensions, setters for the interaction and
 * download listeners, and a dispose pattern in which a flag makes every call after the first
 * return at once.
 */
namespace FenvaDex.Union
{
    using UnityEngine;
    
    /// <summary>
    /// 全屏视频的广告回调
    /// </summary>
    public sealed class ABUFullScreenVideoAdDTO : ABUBaseConfigAdDTO
    {
        public const int DEFAULT_EXPECTED_IMAGE_WIDTH = 1080;
        public const int DEFAULT_EXPECTED_IMAGE_HEIGHT = 1920;
        
        /// <summary>
        /// 全屏视频的广告回调
        /// </summary>
        /// <param name="listener"></param>
        public void SetFullScreenVideoAdInteractionListener(ABUFullScreenVideoAdInteractionCallback listener)
        {
        }

        public void SetDownloadListener(ABUAppDownloadCallback listener)
        {
        }

        private bool disposed = false;

        ~ABUFullScreenVideoAdDTO()
        {
            Dispose(false);
        }

        /// <summary>
        /// Suppressing finalization after the explicit dispose keeps the finalizer from running
        /// Dispose(false) later.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        public void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
        }
    }
}
