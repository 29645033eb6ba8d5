/*
 * Receives the stages of an app download started from an ad, from idle through active, paused or
 * failed to finished and installed. Byte counts are passed while it runs, and only the total is
 * passed once it finishes.
 */
using UnityEngine;

namespace FenvaDex.Union
{
    public interface ABUAppDownloadCallback
    {
        //空闲状态
        void OnIdle();

        //下载中
        void OnDownloadActive(long totalBytes, long currBytes, string fileName, string appName);

        //下载暂停中
        void OnDownloadPaused(long totalBytes, long currBytes, string fileName, string appName);

        //下载失败
        void OnDownloadFailed(long totalBytes, long currBytes, string fileName, string appName);

        //下载完成
        void OnDownloadFinished(long totalBytes, string fileName, string appName);

        //安装完成点击下载区域打开
        void OnInstalled(string fileName, string appName);
    }
}
