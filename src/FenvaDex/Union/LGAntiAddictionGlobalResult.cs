/*
 * Reads a global-agreement callback result from an Android object: first the base error fields,
 * then an exitApp flag read as a Java field rather than through a getter.
 */
using UnityEngine;

namespace FenvaDex.Union
{
    /// <summary>
    /// 全局协议的回调类
    /// </summary>
    public sealed class LGAntiAddictionGlobalResult : LGSDKBaseResult
    {
        /// <summary>
        /// 是否退出应用
        /// </summary>

        public bool ExitApp { get; set; }

        internal void ParseAndroidObj(AndroidJavaObject androidJavaObject)
        {
            base.ParseAndroidObj(androidJavaObject);
            if (androidJavaObject == null)
            {
                return;
            }
            ExitApp = androidJavaObject.Get<bool>("exitApp");
        }
    }
}
