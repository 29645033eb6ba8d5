/*
 * Log verbosity for the ad SDK: none, errors, or debug.
 */
namespace FenvaDex.Union
{
    public enum BUAdSDKLogLevel
    {
        BUAdSDKLogLevelNone = 0,
        BUAdSDKLogLevelError=1,
        BUAdSDKLogLevelDebug =2
    }
}
