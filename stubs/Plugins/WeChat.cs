// Stand-in for the WeChat open SDK (app registration and login by authorization code): answers a frame-driven 0.2 s later.
using System;
using UnityEngine;
using UnityTimer;

namespace WeChat
{
    public static class WXApi
    {
        private static string appId;
        private static int codes;

        public static void RegisterApp(string appId)
        {
            WXApi.appId = appId;
        }

        public static void Login(Action<bool, string> callback)
        {
            bool registered = !string.IsNullOrEmpty(appId);
            string answer = registered ? "wxcode-" + ++codes : "app id not registered";
            Debug.Log("[WeChat] login " + (registered ? "app " + appId + " -> " + answer : "failed: " + answer));
            Timer.Register(0.2f, () => callback(registered, answer));
        }
    }
}
