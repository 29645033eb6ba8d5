/*
 * Wraps the game server calls in static methods that feed one shared POST routine. PostRequest
 * encrypts the caller's fields with AES, adds the client id, channel, app version and login token,
 * and sends JSON. It then decrypts the reply and routes it by status and code to the success or
 * error callback; a missing reply opens a disconnection page that can resend the request.
 * ReportCpm bypasses that routine to post ad revenue data to a separate report address, keeping a
 * running total, a registration date and a device id in PlayerPrefs. RequestTexture fetches images
 * with a plain GET.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using BestHTTP;
using Game.Mgr;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Script;
using UnityEngine;

namespace Script.Mgr
{
    public class HttpHandler
    {
        /// <summary>
        /// Base addresses: PostRequest picks the test or live one by isTest and appends each
        /// endpoint path, while ReportCpm posts straight to ReportUrl.
        /// </summary>
        public static string TestServerUrl = "http://question-api-test.example";
        public static string ServerUrl = "https://question-api.example";
        public static string ReportUrl = "https://report-api.example/adRequest/questionReportCpm";

        public static string ResServerUrl = "http://resource.example/answer/";
        /// <summary>
        /// The one key used to encrypt request values in PostRequest and ReportCpm and to decrypt
        /// server replies, so both sides must share it.
        /// </summary>
        public static string AESKey = "YOUR_AES_KEY";

        /// <summary>
        /// Sent unencrypted as appClient on every PostRequest call.
        /// </summary>
        public static string AppClient = "100001";

        // 隐私协议
        public static string PolicyURL = "http://question.example/policy.html";
        // 用户协议
        public static string UserServiceURL = "http://question.example/service.html";

        /// <summary>
        /// When true, requests go to the test server and replies are parsed as plain JSON without
        /// decryption, although request values are still encrypted.
        /// </summary>
        private static bool isTest = false;

        /// <summary>
        /// 基础post请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="fieldDic"></param>
        /// <param name="callBack"></param>
        private static void PostRequest(string url, Dictionary<string, string> fieldDic, Action<JToken> callBack, Action errorCallBack = null)
        {
            // The caller's dictionary is changed in place: its values are replaced by ciphertext
            // and the common keys are added. It must not be reused, and it must not already
            // contain appClient, channel, version or token, or Dictionary.Add throws.
            var reqJson = string.Empty;
            var logJson = string.Empty;
            var serverUrl = isTest ? TestServerUrl : ServerUrl;
            serverUrl = serverUrl + url;
            using (var req = new HTTPRequest(new Uri(serverUrl), HTTPMethods.Post, (request, response) =>
            {
                // A null response means no reply arrived. The error callback is not called, and
                // the action handed to the disconnection page resends this same request object
                // with its body already built.
                if (response == null)
                {
                    Debug.LogError("--->  请求url " + url + " 未接收到数据，检查网络 ");
                    MonoSingleton<DisconnectionPage>.Inst.OpenPanel(() =>
                    {
                        request.Send();
                    });
                    return;
                }

                // logJson is filled in before sending, so the log shows the encrypted caller
                // values plus the plain common fields, but not the token.
                Debug.Log("--->  请求url " + serverUrl + " 参数：" + logJson + " 服务器返回 " + response.DataAsText);
                JObject resObj = JsonConvert.DeserializeObject<JObject>(DecryptString(response.DataAsText));
                // A status of 500 counts as a server failure and goes only to the error callback.
                // Otherwise the reply is expected to carry a code, and only 200 passes its data
                // node to the success callback.
                if (resObj["status"] != null && resObj["status"].Value<int>() == 500)
                {
                    errorCallBack?.Invoke();
                    return;
                }
                var code = resObj["code"].Value<int>();
                if (code == 200)
                {
                    var data = resObj["data"];
                    callBack?.Invoke(data);
                }
                else
                {
                    // Without an error callback, a non-200 code is only logged and the caller
                    // never hears back.
                    if (errorCallBack != null)
                    {
                        errorCallBack();
                    }
                    else
                    {
                        Debug.LogError("返回错误： 错误码：" + code + " 错误信息 " + resObj["msg"]);
                    }
                }

            }))
            {
                // Null is allowed for endpoints with no parameters; the common fields are still
                // sent.
                if (fieldDic == null)
                {
                    fieldDic = new Dictionary<string, string>();
                }
                // Encryption runs before the common keys are added, so appClient, channel, version
                // and token reach the server as plain text.
                EncryptionDic(fieldDic);
                fieldDic.Add("appClient", AppClient);
                fieldDic.Add("channel", Channel.ChannelID);
                fieldDic.Add("version", Application.version);
                logJson = JsonConvert.SerializeObject(fieldDic);

                // The token is added only once a login has stored one, and only after logJson is
                // captured, so it never appears in the log.
                if (!string.IsNullOrEmpty(UserInfo.GetUserInfo().Token))
                {
                    fieldDic.Add("token", UserInfo.GetUserInfo().Token);
                }

                req.SetHeader("Content-Type", "application/json; charset=UTF-8");
                // For example, SubmitQuestion's two fields become two ciphertext values, followed
                // by appClient, channel, version and, when logged in, token, all serialized into
                // one JSON object and sent as UTF-8 bytes.
                reqJson = JsonConvert.SerializeObject(fieldDic);
                req.RawData = Encoding.UTF8.GetBytes(reqJson);
                req.Send();
            }
        }

        /// <summary>
        /// 换取图片
        /// </summary>
        /// <param name="url"></param>
        public static void RequestTexture(string url, Action<Texture2D> callBack)
        {
            // The reply is read as a texture with no decryption; on a null response the callback
            // is never called.
            new HTTPRequest(new Uri(url), HTTPMethods.Get,(request, response) =>
            {
                if (response != null)
                {
                    Texture2D texture = response.DataAsTexture2D;
                    callBack?.Invoke(texture);
                }
            }).Send();
        }
        /// <summary>
        /// Posts one ad event's revenue data to the report address with no callback; the reply is
        /// ignored.
        /// </summary>
        public static void ReportCpm(string requestID, int requestType, int adPosition, int adNetworkPlatformId, float cpm)
        {
            Dictionary<string, string> fieldDic = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(UserInfo.GetUserInfo().Token))
            {
                fieldDic.Add("token", UserInfo.GetUserInfo().Token);
            }
            fieldDic.Add("requestId", requestID);
            fieldDic.Add("channel", Channel.ChannelID);
            fieldDic.Add("requestType", requestType.ToString());
            fieldDic.Add("realChannel", Channel.ChannelID);
            fieldDic.Add("version", Application.version);
            fieldDic.Add("adPosition", adPosition.ToString());
            fieldDic.Add("adNetworkPlatformId", adNetworkPlatformId.ToString());
            // Formatted with the F specifier and invariant culture, so 1.5 is sent as "1.50" with
            // a dot on any device locale.
            fieldDic.Add("cpm", cpm.ToString("F", CultureInfo.InvariantCulture));
            fieldDic.Add("appId", "1");
            // Only Show events add to the stored total; any other request type resends the current
            // total unchanged. Example: a stored 3.5 and a shown cpm of 1.25 save and send 4.75.
            float totalCpm = PlayerPrefs.GetFloat("totalCpm", 0);
           
            if (requestType == ADAction.Show)
            {
                totalCpm = totalCpm + cpm;
            }
            PlayerPrefs.SetFloat("totalCpm", totalCpm);
            fieldDic.Add("totalCpm", totalCpm.ToString(CultureInfo.InvariantCulture));
            fieldDic.Add("point", UserInfo.GetUserInfo().SurplusMoney.ToString());
            // The first report fixes the registration date as the local date in year-month-day
            // form without zero padding, and later reports reuse it.
            var regDate = PlayerPrefs.GetString("registerDate", "");
            if (string.IsNullOrEmpty(regDate))
            {
                regDate = System.DateTime.Now.ToString("yyyy-M-d");
                PlayerPrefs.SetString("registerDate", regDate);
            }
            fieldDic.Add("registerDate", regDate);
            // The device id is the MD5 of the tick count at the first report and is stored, so
            // later reports send the same value.
            var deviceId = PlayerPrefs.GetString("deviceId", "");
            if (string.IsNullOrEmpty(deviceId))
            {
                deviceId = Utils.GetStringMD5(System.DateTime.Now.Ticks.ToString());
                PlayerPrefs.SetString("deviceId", deviceId);
            }
            fieldDic.Add("deviceId", deviceId);
            var req = new HTTPRequest(new Uri(ReportUrl), HTTPMethods.Post);
            req.SetHeader("Content-Type", "application/json; charset=UTF-8");
            // All values except channel and version are encrypted, looping over a copy of the keys
            // so values can be replaced. PostRequest differs: it encrypts every caller field
            // except doublePointSecret.
            foreach (var item in fieldDic.Keys.ToList())
            {
                if (item != "channel" && item != "version")
                {
                    var value = AESUtil.Encrypt(fieldDic[item], AESKey);
                    fieldDic[item] = value;
                }

            }
            var reqJson = JsonConvert.SerializeObject(fieldDic);
            req.RawData = Encoding.UTF8.GetBytes(reqJson);
            req.Send();
        }
        /// <summary>
        /// 初始化配置
        /// </summary>
        /// <param name="callBack"></param>
        public static void InitCfg(Action<JToken> callBack)
        {
            // Sends no endpoint fields, only the common ones; the callback receives the data node
            // of the reply.
            PostRequest("/common/initialize/info", null, callBack);
        }

        /// <summary>
        /// 游客登陆
        /// </summary>
        /// <param name="callBack"></param>
        public static void DoRegisterTourist(Action<JToken> callBack)
        {
            // deviceId here is the MD5 of the current tick count, computed anew on each call.
            var url = "/login/doRegisterTourist";
            Dictionary<string, string> fieldDic = new Dictionary<string, string>();
            fieldDic.Add("deviceId", Utils.GetStringMD5(System.DateTime.Now.Ticks.ToString()));
            fieldDic.Add("model", SystemInfo.deviceName);
            // realChannel carries the same channel id as the common channel field, but it is
            // encrypted with the other caller fields.
            fieldDic.Add("realChannel", Channel.ChannelID);
            PostRequest(url, fieldDic, callBack);
        }
        /// <summary>
        /// 微信绑定
        /// </summary>
        /// <param name="callBack"></param>
        public static void DoBindWechat(string code,Action<JToken> callBack)
        {
            var url = "/login/doBindWechat";
            Dictionary<string, string> fieldDic = new Dictionary<string, string>();
            fieldDic.Add("code", code);
            fieldDic.Add("model", SystemInfo.deviceName);
            fieldDic.Add("realChannel", Channel.ChannelID);
            PostRequest(url, fieldDic, callBack);
        }

        /// <summary>
        /// 提交答案
        /// </summary>
        /// <param name="callBack"></param>
        /// <param name="errorBack"></param>
        public static void SubmitQuestion(string questionId, string answer, Action<JToken> callBack, Action errorBack = null)
        {
            var url = "/question/submitQuestion";
            Dictionary<string, string> fieldDic = new Dictionary<string, string>();
            fieldDic.Add("questionId", questionId);
            fieldDic.Add("answer", answer);
            // errorBack is optional; when it is null, a failing answer is only logged.
            PostRequest(url, fieldDic, callBack, errorBack);
        }

        /// <summary>
        /// 领取红包积分
        /// </summary>
        public static void ReceiveRedPacketPoint(Action<JToken> callBack, Action errorCallBack)
        {
            string url = "/point/receiveRedPacketPoint";
            // Both callbacks are passed, so any status 500 or non-200 reply reaches errorCallBack.
            PostRequest(url, null, callBack, errorCallBack);

        }

        /// <summary>
        /// 领取双倍奖励
        /// </summary>
        /// <param name="doubleSecret"></param>
        /// <param name="callBack"></param>
        public static void ReceiveDoublePoint(string doubleSecret, Action<JToken> callBack)
        {

            string url = "/point/receiveDoublePoint";
            Dictionary<string, string> fieldDic = new Dictionary<string, string>();
            // EncryptionDic skips this key, so the secret is sent exactly as given.
            fieldDic.Add("doublePointSecret", doubleSecret);
            PostRequest(url, fieldDic, callBack);

        }
        /// <summary>
        /// 获取赚钱界面信息
        /// </summary>
        public static void GetEarnPointInfo(Action<JToken> callBack)
        {

            PostRequest("/point/getEarnPointInfo", null, callBack);

        }

        /// <summary>
        /// 签到/领取双倍积分
        /// </summary>
        public static void DoSign(Action<JToken> callBack)
        {
            PostRequest("/point/doSign", null, callBack);

        }

        /// <summary>
        /// 领取双倍签到积分
        /// </summary>
        public static void ReceiveDoubleSignPoint(  Action<JToken> callBack)
        {
            PostRequest("/point/receiveDoubleSignPoint", null, callBack);

        }

        /// <summary>
        ///开红包
        /// </summary>
        public static void RemoveRedPacket(int id, Action<JToken> callBack)
        {
            string url = "/removeRedPacket/removeRedPacket";
            Dictionary<string, string> fieldDic = new Dictionary<string, string>();
            // The red packet id is sent under the name number, as decimal text.
            fieldDic.Add("number", id.ToString());
            PostRequest(url, fieldDic, callBack);

        }
        /// <summary>
        /// RedPacketList
        /// </summary>
        public static void RedPacketList(Action<JToken> callBack)
        {

            PostRequest("/removeRedPacket/redPacketList", null, callBack);

        }

        /// <summary>
        /// 获取任务列表
        /// </summary>
        public static void GetTaskList( Action<JToken> callBack)
        {
            PostRequest("/task/getTaskList", null, callBack);

        }

        /// <summary>
        /// 领取做题奖励
        /// </summary>
        public static void ReceiveQuestionTaskPoint(int totalNum,Action<JToken> callBack)
        {
            string url = "/task/receiveQuestionTaskPoint";
            Dictionary<string, string> fieldDic = new Dictionary<string, string>();
            // totalNum is sent as decimal text and encrypted like the other caller fields.
            fieldDic.Add("totalNum", totalNum.ToString());
            PostRequest(url, fieldDic, callBack);

        }

        /// <summary>
        /// 领取轮播奖励
        /// </summary>
        public static void ReceiveCarveUpPoint( Action<JToken> callBack)
        {


            PostRequest("/point/receiveCarveUpPoint", null, callBack);

        }

        /// <summary>
        /// 提现记录
        /// </summary>
        public static void QueryWithdrawRecord(Action<JToken> callBack)
        {
            PostRequest("/center/queryWithdrawRecord", null, callBack);
        }

        /// <summary>
        /// 申请提现
        /// </summary>
        /// <param name="callBack"></param>
        public static void ApplyWithdraw(string code,Action<JToken> callBack,Action errorCallback)
        {
            var url = "/center/applyWithdraw";
            Dictionary<string, string> fieldDic = new Dictionary<string, string>();
            fieldDic.Add("uniqueCode", code);
            // A status 500 or non-200 reply goes to errorCallback instead of the log.
            PostRequest(url, fieldDic, callBack, errorCallback);
        }
        //====================================大转盘
        /// <summary>
        /// 获取大转盘信息
        /// </summary>
        public static void GetTurntableInfo(Action<JToken> callBack)
        {
            // The turntable calls send only the common fields and pass no error callback, so
            // failures are only logged.
            PostRequest("/turntable/info", null, callBack);

        }

        /// <summary>
        /// 大转盘开始抽奖
        /// </summary>
        public static void TurntableDraw( Action<JToken> callBack)
        {
            PostRequest("/turntable/draw", null, callBack);
        }

        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="dic"></param>
        private static void EncryptionDic(Dictionary<string, string> dic)
        {
            foreach (var item in dic.Keys.ToList())
            {
                // doublePointSecret stays as given; every other value is replaced by its AES
                // ciphertext under AESKey.
                if (item != "doublePointSecret")
                {
                    var value = AESUtil.Encrypt(dic[item], AESKey);
                    dic[item] = value;
                }

            }
        }
        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="decStr"></param>
        /// <returns></returns>
        private static string DecryptString(string decStr)
        {
            // Outside test mode every reply body is decrypted before JSON parsing; in test mode
            // the text is returned as received.
            string ret = decStr;
            if (!isTest)
            {
                ret = AESUtil.Decrypt(decStr, AESKey);
            }
            return ret;
        }
    }
}
