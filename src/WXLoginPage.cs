/*
 * WeChat login prompt with two panels: the first offers login, and the second appears when the
 * agreement checkbox is unchecked. toggleIsOn follows the checkbox through its listener.
 */
using Script.Mgr;

using UnityEngine;
using UnityEngine.UI;


public class WXLoginPage : MonoSingleton<WXLoginPage>
{
    public GameObject OffsetGo;

    public GameObject PanelOne;
    public GameObject PanelTwo;

    //checkbox组件
    public Toggle toggle;
    public bool toggleIsOn;

    protected override void Construct()
    {
        OffsetGo.SetActive(false);

        toggle.onValueChanged.AddListener((bool isOn) => { toggleIsOn = isOn; });
    }

    protected override void Release()
    {
    }

    public void OpenPanel()
    {
        OffsetGo.SetActive(true);
        PanelOne.SetActive(true);
        PanelTwo.SetActive(false);
        // Reopening re-checks the box, and the listener updates toggleIsOn only when this actually
        // changes the value.
        toggle.isOn = true;
    }

    public void LoginWX()
    {
        if (!toggleIsOn)
        {
            PanelOne.SetActive(false);
            PanelTwo.SetActive(true);
        }
        else
        {
            Login();
        }
    }

    public void Login()
    {
        // ClosePanel is passed to the SDK as the callback, so the panel closes when the SDK calls
        // it.
        SDKMgr.Inst.WXLogin(ClosePanel);
    }

    public void ClosePanel()
    {
        OffsetGo.SetActive(false);
    }

    public void OpenPolicy()
    {
        Application.OpenURL(HttpHandler.PolicyURL);
    }

    public void OpenService()
    {
        Application.OpenURL(HttpHandler.UserServiceURL);
    }
}
