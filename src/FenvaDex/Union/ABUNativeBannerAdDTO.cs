/*
 * Banner ad options that add nothing to the base settings except the same once-only dispose
 * pattern: the finalizer and Dispose both route to Dispose(bool), whose flag makes repeated calls
 * return early.
 */
namespace FenvaDex.Union
{
    /// <summary>
    /// view类型 banner广告
    /// </summary>
    public sealed class ABUNativeBannerAdDTO : ABUBaseConfigAdDTO
    {
        private bool disposed = false;

        ~ABUNativeBannerAdDTO()
        {
            Dispose(false);
        }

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
