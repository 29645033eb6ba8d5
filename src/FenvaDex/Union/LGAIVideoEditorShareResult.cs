/*
 * Reads the result of an AI video-edit share from an Android object: first the base error number
 * and message, then the edited video path and whether the user stayed in DouYin.
 */
using UnityEngine;

namespace FenvaDex.Union
{
    /// <summary>
    /// AI玩法分享回调结果
    /// </summary>
    public sealed class LGAIVideoEditorShareResult : LGSDKBaseResult
    {
        /// <summary>
        /// 分享视频Path
        /// </summary>
        public string AiEditedVideoPath { get; set; }

        /// <summary>
        /// 是否留在抖音
        /// </summary>
        public bool StayInDouYin { get; set; }

        internal void ParseAndroidObj(AndroidJavaObject androidJavaObject)
        {
            // A null object leaves every property unchanged, including the base ones.
            if (androidJavaObject == null)
            {
                return;
            }
            base.ParseAndroidObj(androidJavaObject);
            AiEditedVideoPath = androidJavaObject.Get<string>("aiEditedVideoPath");
            StayInDouYin = androidJavaObject.Get<bool>("stayInDouYin");
        }
    }
}
