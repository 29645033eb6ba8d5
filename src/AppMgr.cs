/*
 * Tracks when the app goes to the background and, once config and data have loaded, shows a hot
 * splash ad when the app returns after 30 seconds or more. ADOnShow and ADClose are called by the
 * reward ad code to flag when an ad is on screen. A return from an ad clears the flag instead of
 * triggering a splash.
 */
using System;
using Script;
using Script.Mgr;
using UnityEngine;

public class AppMgr : MonoSingleton<AppMgr>
{
    private bool isInit;
    private DateTime backTime;
    private bool isStartTimer;
    private bool showingAd;
    
    protected override void Construct()
    {
        Messenger.AddListener("MSG_ConfigInitOver", Init);
    }

    protected override void Release()
    {
    }

    private void Init()
    {
        if (ConfigInfo.Advertising)
        {
            // isInit is set only after both the config and data init messages, and only when
            // advertising is on, so focus changes before then are ignored.
            Messenger.AddListener("MSG_DataInitOver", () =>
            {
                Debug.Log("AppMgr 初始化完成");
                isInit = true;
            });
        }
    }

    public void ADOnShow()
    {
        Debug.Log(" 进入激励广告 ");
        showingAd = true;
    }

    public void ADClose()
    {
        Debug.Log(" 进入退出广告 ");
        showingAd = false;
    }

    // Update is called once per frame
    void Update()
    {
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        if (isInit)
        {
            Debug.Log(" 应用焦点变化 " + hasFocus);
            // Only the first focus loss starts the timer; further losses keep the earlier
            // backTime.
            if (!hasFocus && !isStartTimer)
            {
                backTime = DateTime.Now;
                isStartTimer = true;
            }
            else if (isStartTimer & hasFocus)
            {
                isStartTimer = false;
                // A return while an ad was showing consumes the flag and skips the splash check.
                if (showingAd)
                {
                    showingAd = false;
                }
                else
                {
                    var elapsed = (DateTime.Now - backTime);
                    Debug.Log(String.Format(" 满足热开屏条件 记录时间 {0} 当前时间 {1} 相差秒数 {2}", backTime.ToString("O"), DateTime.Now.ToString("O"), elapsed.TotalSeconds));
                    // For example, being away 45 seconds opens the splash panel, hides the feed ad
                    // and shows the hot splash, whose close callback closes the panel. Being away
                    // 20 seconds does nothing.
                    if (elapsed.TotalSeconds >= 30)
                    {
                        SplashPage.Inst.OpenPanel();
                        AdMgr.Inst.HideFeedAd();
                        AdMgr.Inst.ShowHotSplash(() => { SplashPage.Inst.ClosePanel(); });
                    }
            
                }
            }
        }
    }
}
