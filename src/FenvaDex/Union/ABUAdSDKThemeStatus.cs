/*
 * Normal or night theme values for the ad SDK.
 */
namespace FenvaDex.Union
{
    public enum ABUAdSDKThemeStatus
    {
        ABUAdSDKThemeStatusNormal = 0,
        ABUAdSDKThemeStatusNight = 1
    }
}
