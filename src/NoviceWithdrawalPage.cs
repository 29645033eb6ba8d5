/*
 * Shows a popup with the balance converted by Utils.ToCNY, and only when advertising is on. Its
 * button switches the bottom navigation to page 3 and hides the popup.
 */
using UIBinding;
using UnityEngine;
using UnityEngine.UI;

public class NoviceWithdrawalPage : MonoBehaviourContext
{
    public static NoviceWithdrawalPage Inst;
    private readonly Property<bool> _privateOffsetActiveProperty = new Property<bool>();

    public bool OffsetActive
    {
        get { return this._privateOffsetActiveProperty.GetValue(); }
        set { this._privateOffsetActiveProperty.SetValue(value, false); }
    }

    private readonly Property<string> _privateWithdrawalTextProperty = new Property<string>();

    public string WithdrawalText
    {
        get { return this._privateWithdrawalTextProperty.GetValue(); }
        set { this._privateWithdrawalTextProperty.SetValue(value, false); }
    }

    private void Awake()
    {
        Inst = this;
        // Hidden until OpenPanel is called.
        OffsetActive = false;
    }

    public void OpenPanel()
    {
        // Without advertising the call does nothing and the popup stays hidden.
        if (!Script.ConfigInfo.Advertising)
        {
            return;
        }
        OffsetActive = true;
        WithdrawalText = Utils.ToCNY(UserInfo.GetUserInfo().SurplusMoney);
    }

    public void WithdrawalOnclick()
    {
        BottomPage.Inst.ChangeMainPage(3);
        OffsetActive = false;
        Debug.Log("直接跳到我的界面");
    }
}
