/*
 * Static helpers for display and conversion: coins to yuan text, seconds to minutes and seconds,
 * MD5 hex digests, millisecond timestamps to local time, an Android toast, and the reward
 * multiplier over the two tier lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class Utils
{
    /// <summary>
    /// 金币加成档位：持有金币达到 pointArray[i] 时奖励乘以 timesArray[i]（由 ConfigInfo 填充）
    /// </summary>
    public static List<long> pointArray;
    public static List<float> timesArray;

    /// <summary>
    /// 金币换算成元（10000 金币 = 1 元），保留两位小数
    /// </summary>
    public static string ToCNY(int coins)
    {
        // Decimal division avoids float error; 12345 coins gives "1.23" and −5000 gives "-0.50".
        return (coins / 10000m).ToString("0.00", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// 秒数转为 "mm:ss"
    /// </summary>
    public static string IntToTime(int seconds)
    {
        if (seconds < 0)
        {
            seconds = 0;
        }
        // 125 gives "02:05"; minutes are not capped, so 6000 gives "100:00".
        return string.Format("{0:00}:{1:00}", seconds / 60, seconds % 60);
    }

    public static string GetStringMD5(string str)
    {
        using (var md5 = MD5.Create())
        {
            // 32 lowercase hex characters without dashes, over the UTF-8 bytes.
            return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(str))).Replace("-", "").ToLowerInvariant();
        }
    }

    /// <summary>
    /// 毫秒时间戳转本地时间
    /// </summary>
    public static DateTime TimeStampToDateTime(long ms)
    {
        return DateTimeOffset.FromUnixTimeMilliseconds(ms).LocalDateTime;
    }

    public static void ShowAndroidToast(string text)
    {
        var activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
        // Duration 0 is Android's short toast length.
        new AndroidJavaClass("android.widget.Toast").CallStatic<AndroidJavaObject>("makeText", activity, text, 0).Call("show");
    }

    /// <summary>
    /// 按持有金币（point + addPoint）所到的最高档位计算实得奖励；未到任何档位时奖励不变
    /// </summary>
    public static int FilterPoint(int point, int addPoint, int reward)
    {
        if (pointArray == null || timesArray == null)
        {
            return reward;
        }
        var step = -1;
        // Only indices present in both lists count, and the last index whose threshold is reached
        // wins; the long cast keeps the sum from overflowing int.
        for (var i = 0; i < pointArray.Count && i < timesArray.Count; i++)
        {
            if ((long)point + addPoint >= pointArray[i])
            {
                step = i;
            }
        }
        // With pointArray [1000, 5000] and timesArray [1.5, 2], point 4000 plus 1500 reaches both,
        // so a reward of 7 becomes 14; at 1000 it is ceil(10.5) = 11; below 1000 it stays 7.
        return step < 0 ? reward : Mathf.CeilToInt(reward * timesArray[step]);
    }
}
