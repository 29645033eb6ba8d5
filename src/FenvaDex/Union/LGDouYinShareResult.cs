/*
 * Reads a DouYin share result from an Android object: the base error fields, then a stayInDouYin
 * flag. A null object leaves all properties at their previous values.
 */
using UnityEngine;

namespace FenvaDex.Union
{
    /// <summary>
    /// 抖音结果集
    /// </summary>
    public sealed class LGDouYinShareResult : LGSDKBaseResult
    {
        /// <summary>
        /// 是否留在抖音内
        /// </summary>
        public bool StayInDouYin { get; set; }

        internal void ParseAndroidObj(AndroidJavaObject androidJavaObject)
        {
            base.ParseAndroidObj(androidJavaObject);
            if (androidJavaObject == null)
            {
                return;
            }

            StayInDouYin = androidJavaObject.Get<bool>("stayInDouYin");
        }
    }
}
