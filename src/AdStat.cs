/// <summary>
/// Load state of an ad slot, cycled by the ad classes' one-second timers.
/// </summary>
public enum AdStat
{
    Null = 0,
    Loading = 1,
    Complete = 2,
    Error = 3
}
