/// <summary>
/// String keys for Messenger broadcasts. The pages use the same text as literals, so changing a
/// value here also means changing it at those call sites.
/// </summary>
public class Constant
{
    /// <summary>
    /// 数据初始化完成
    /// </summary>
    public const string MSG_DataInitOver = "MSG_DataInitOver";
    /// <summary>
    /// 配置信息初始化完毕
    /// </summary>
    public const string MSG_ConfigInitOver = "MSG_ConfigInitOver";
    /// <summary>
    /// 开屏广告播放完毕
    /// </summary>
    public const string MSG_SplashPlayerOver = "MSG_SplashPlayerOver";
    /// <summary>
    /// 激励视频加载完毕
    /// </summary>
    public const string MSG_RewardLoadOver = "MSG_RewardLoadOver";
    /// <summary>
    /// 刷新UI
    /// </summary>
    public const string MSG_UpdateUI = "MSG_UpdateUI";

    public const string MSG_AddPointUpdateUI = "MSG_AddPointUpdateUI";

    public const string MSG_UpdateLevel = "MSG_UpdateLevel";

    /// <summary>
    /// Broadcast with an int page index, and TaskPage refreshes task progress when it is 2.
    /// </summary>
    public const string MSG_ChangeMainPage = "MSG_ChangeMainPage";

    public const string MSG_HeadImageLoaded = "MSG_HeadImageLoaded";


    public const string MSG_OpenRedStateChange = "MSG_OpenRedStateChange";

    public const string MSG_TaskListInitOver = "MSG_TaskListInitOver";

    /// <summary>
    /// Broadcast with an int and a float cash amount after a turntable draw wins cash.
    /// </summary>
    public const string MSG_AddOpportunityItem = "MSG_AddOpportunityItem";
}
