/*
 * Identifies which ad network served an ad. Negative values mark missing permission or missing
 * data, and zero means no network.
 */
namespace FenvaDex.Union
{
    public enum ABUAdnType
    {
        //没有权限（代表需要向用户申请相关权限）
        ABUAdnNoPermission = -3,

        //无数据
        ABUAdnNoData = -2,
        //无
        ABUAdnNone = 0,
        //Pangle
        ABUAdnPangle = 1,
        //谷歌
        ABUAdnAdmob = 2,
        //广告
        ABUAdnGDT = 3,
        //百度
        ABUAdnBaidu = 4,
        //Unity
        ABUAdnUnity = 5,
        ABUAdnSigmob = 6,
        ABUAdnKs = 7,
        ABUAdnMTG = 8
    }
}
