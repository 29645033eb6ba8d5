/*
 * Reward-video ad options that, besides the shared base settings, keep the server-to-server reward
 * data (user, reward name and amount, extra text) and a download-bar flag. Each value sits in a
 * public field that its setter simply overwrites, so the fields may also be set directly. The
 * class uses the same once-only dispose pattern as the other ad option classes.
 */
namespace FenvaDex.Union
{
    using UnityEngine;

    /// <summary>
    /// 激励视频的广告参数
    /// </summary>
    public sealed class ABURewardVideoAdDTO : ABUBaseConfigAdDTO
    {
        private bool disposed = false;

        // s2s参数：用户ID
        public string userID;

        // s2s参数：激励名称
        public string rewardName;

        // s2s参数：激励数量
        public int rewardAmount;

        // s2s参数：扩展信息
        public string extra;


        // 是否显示下载 Bar
        public bool isShowDownloadBar;

        ~ABURewardVideoAdDTO()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        public void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
        }

        /// <summary>
        /// s2s回传，用来标明给谁发奖励
        /// </summary>
        public void SetUserID(string userID)
        {
            this.userID = userID;
        }

        /// <summary>
        /// s2s回传，用来标明发的奖励是什么(服务端透传的奖励类型)
        /// </summary>
        public void SetRewardName(string rewardName)
        {
            this.rewardName = rewardName;
        }

        /// <summary>
        /// s2s回传，用来标明数量（服务端透传的数量）
        /// </summary>
        public void SetRewardAmount(int rewardAmount)
        {
            // No range check is made; zero or a negative amount is stored as given.
            this.rewardAmount = rewardAmount;
        }
        /// <summary>
        ///S2S回调时使用，服务端透传的extra参数
        /// </summary>
        public void SetExtra(string extra)
        {
            this.extra = extra;
        }

        /// <summary>
        /// 是否在落地页内展示下载条
        /// </summary>
        public void SetShowDownloadBar(bool isShowDownloadBar)
        {
            // The last call wins; the flag stays false until it is set.
            this.isShowDownloadBar = isShowDownloadBar;
        }
    }
}
