/*
 * Reads a screen-recording callback result from an Android object: the base error fields, then the
 * file path from the recordFilePath Java field. A null object leaves the path unchanged.
 */
using UnityEngine;

namespace FenvaDex.Union
{
    /// <summary>
    /// 录屏玩法回调
    /// </summary>
    public sealed class LGScreenRecordResult : LGSDKBaseResult
    {
        /// <summary>
        /// 录屏视频Path
        /// </summary>
        public string RecordFilePath { get; set; }

        internal void ParseAndroidObj(AndroidJavaObject androidJavaObject)
        {
            base.ParseAndroidObj(androidJavaObject);
            if (androidJavaObject == null)
            {
                return;
            }
            RecordFilePath = androidJavaObject.Get<string>("recordFilePath");
        }
    }
}
