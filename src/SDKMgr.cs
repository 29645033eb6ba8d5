/*
 * Wraps WeChat login and analytics. WXLogin gets a login code, shows an Android toast on failure,
 * and otherwise binds the code on the server, copies the returned user into UserInfo, reloads the
 * head image and then runs the optional close callback.
 */
using Script.Mgr;
using UMeng;
using WeChat;

/// <summary>
/// 第三方SDK：微信登录绑定，友盟统计
/// </summary>
public class SDKMgr : MonoSingleton<SDKMgr>
{
    protected override void Construct()
    {
    }

    protected override void Release()
    {
    }

    public void RegisterWX(string appid)
    {
        WXApi.RegisterApp(appid);
    }

    public void WXLogin(System.Action closeAction = null)
    {
        WXApi.Login((succeed, code) =>
        {
            if (!succeed)
            {
                Utils.ShowAndroidToast("微信登录失败");
                return;
            }

            HttpHandler.DoBindWechat(code, (token) =>
            {
                GameMgr.SetUserInfo(token);
                GameMgr.Inst.LoadHeadImage();
                // Runs only after a successful bind, never after a failed login.
                closeAction?.Invoke();
            });
        });
    }

    public void UpdateUMengEvent(string name)
    {
        Analytics.Event(name);
    }
}
