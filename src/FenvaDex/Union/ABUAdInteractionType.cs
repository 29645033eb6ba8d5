/*
 * Kinds of action an ad click leads to, plus an unknown fallback.
 */
namespace FenvaDex.Union
{
    public enum ABUAdInteractionType
    {
        BROWSER = 2,
        LANDING_PAGE = 3,
        DOWNLOAD = 4,
        DIAL = 5,
        UNKNOWN = -1,
    }
}
