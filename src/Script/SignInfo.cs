/*
 * Caches the signing state from a server reply in static fields, all of which SetSignInfo
 * overwrites together. doubleSigned and signed become true only when the reply sends 1, and the
 * sign task list is kept as the raw JSON array.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Script
{
    public class SignInfo
    {
        public static int ContinuityDays = 0;

        /// <summary>
        /// 是否是双倍签到
        /// </summary>
        public static bool DoubleSigned = false;

        public static string DoubleSignedSecret;

        public static JArray SignTaskList;

        public static bool Signed = false;

        public static void SetSignInfo(JToken json)
        {
            ContinuityDays = json.Value<int>("continuityDays");
            DoubleSigned = json.Value<int>("doubleSigned") == 1;
            DoubleSignedSecret = json.Value<string>("doubleSignedSecret");
            SignTaskList = json.Value<JArray>("signTaskList");
            Signed = json.Value<int>("signed") == 1;

        }
    }
}
