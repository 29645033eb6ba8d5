/*
 * Stores the server's initial configuration in static fields and passes part of it on. The
 * pointArray and timesArray lists under pointReduceParams go to Utils. A non-empty WeChat app id
 * is registered with the SDK manager, but only after all other values are set.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Script.Mgr;

namespace Script
{
    public class ConfigInfo
    {
        public static bool Advertising = false;
        public static string WXAppid;
        public static float NewGiftMoney;

        public static JArray WithdrawParams;
        public static List<string> WithdrawCountList;

        public static void SetConfig(JToken json)
        {
            // Only the value 1 turns ads on; 0 or any other number leaves them off.
            Advertising = json.Value<int>("advertising") == 1;
            WXAppid = json.Value<string>("appid");
            NewGiftMoney = json.Value<float>("newGiftMoney");

            var pointReduceParams = json.Value<JToken>("pointReduceParams");
            Utils.pointArray = pointReduceParams.Value<JArray>("pointArray").ToObject<List<long>>();
            Utils.timesArray = pointReduceParams.Value<JArray>("timesArray").ToObject<List<float>>();

            WithdrawParams = json.Value<JArray>("withdrawParams");
            // The list is rebuilt on each call, so repeated configuration does not append
            // duplicates; it holds each withdraw entry's money text in server order.
            WithdrawCountList = new List<string>();
            foreach (var item in WithdrawParams)
            {
                var money = item.Value<string>("money");
                WithdrawCountList.Add(money);
            }

            if (!string.IsNullOrEmpty(WXAppid))
            {
                MonoSingleton<SDKMgr>.Inst.RegisterWX(WXAppid);
            }
        }
    }
}
