/*
 * Holds the error number and message shared by the SDK callback results, read through the Android
 * object's getErrNo and getErrMsg methods.
 */
using UnityEngine;

namespace FenvaDex.Union
{
    public class LGSDKBaseResult
    {
        public int Errno { get; set; }
        public string ErrMsg { get; set; }

        /// <summary>
        /// Derived results hide this method with their own, so a call through a base-typed
        /// reference reads only these two values.
        /// </summary>
        internal void ParseAndroidObj(AndroidJavaObject androidJavaObject)
        {
            if (androidJavaObject == null)
            {
                return;
            }

            Errno = androidJavaObject.Call<int>("getErrNo");
            ErrMsg = androidJavaObject.Call<string>("getErrMsg");
        }
    }
}
