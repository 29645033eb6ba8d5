/*
 * Slides a settings panel in and out horizontally and fills it from UserInfo with the ID, the
 * nickname (a placeholder when empty) and the head image. Its buttons open the policy and service
 * URLs, the feedback panel, or the login flow through SDKMgr.
 */
using DG.Tweening;
using UIBinding;
using UnityEngine;
using UnityEngine.UI;

public class SettingPage : MonoBehaviourContext
{
    public RectTransform OffsetRTF;
    public RawImage headImage;
    public static SettingPage Inst;
    private readonly Property<bool> _privateWXLoginActiveProperty = new Property<bool>();

    public bool WXLoginActive
    {
        get { return this._privateWXLoginActiveProperty.GetValue(); }
        set { this._privateWXLoginActiveProperty.SetValue(value, false); }
    }

    private readonly Property<string> _privateUserIDTextProperty = new Property<string>();

    public string UserIDText
    {
        get { return this._privateUserIDTextProperty.GetValue(); }
        set { this._privateUserIDTextProperty.SetValue(value, false); }
    }

    private readonly Property<string> _privateUserNikenameProperty = new Property<string>();

    public string UserNikename
    {
        get { return this._privateUserNikenameProperty.GetValue(); }
        set { this._privateUserNikenameProperty.SetValue(value, false); }
    }

    private void Awake()
    {
        Inst = this;
    }

    public void OpenPanel()
    {
        // The login entry is shown only while the account is not bound.
        WXLoginActive = !UserInfo.GetUserInfo().BindWechat;
        // Anchored x 0 is the on-screen position; ClosePanel moves the panel to 850 over the same
        // 0.2 s.
        OffsetRTF.DOAnchorPosX(0f,0.2f);
        UserIDText = "ID:"+UserInfo.GetUserInfo().ID;
        if (string.IsNullOrEmpty(UserInfo.GetUserInfo().NickName))
        {
            UserNikename = "游客";
        }
        else
        {
            UserNikename = UserInfo.GetUserInfo().NickName;
        }
        // If the head image has not loaded yet, the previous texture stays, and nothing in this
        // class updates it later.
        if (UserInfo.GetUserInfo().UserHeadImage != null)
        {
            headImage.texture = UserInfo.GetUserInfo().UserHeadImage;
        }
    }

    public void ClosePanel()
    {
        OffsetRTF.DOAnchorPosX(850f, 0.2f);
    }
    public void OpenPolicy()
    {
        Application.OpenURL(Script.Mgr.HttpHandler.PolicyURL);
    }

    public void OpenService()
    {
        Application.OpenURL(Script.Mgr.HttpHandler.UserServiceURL);
    }

    public void UserFeedback()
    {
        UserFeedBack.Inst.OpenPanel();
    }

    public void WXLogin()
    {
        SDKMgr.Inst.WXLogin();
    }
}
