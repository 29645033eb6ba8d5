/*
 * Static ID strings read elsewhere, plus ChannelID, which SplashPage compares with "002" to choose
 * its background sprite.
 */
using UnityEngine;

public static class Channel 
{
    public static string GromoreFeed = "YOUR_GROMORE_FEED_ID";
    public static string GromoreSplash = "YOUR_GROMORE_SPLASH_ID";
    public static string GromoreInterstitial = "YOUR_GROMORE_INTERSTITIAL_ID";
    public static string GromoreReward = "YOUR_GROMORE_REWARD_ID";
    public static string GromoreBanner = "YOUR_GROMORE_BANNER_ID";

    public static string GromoreFull = "YOUR_GROMORE_FULL_ID";


	public static string ChannelID = "002";
    
}
