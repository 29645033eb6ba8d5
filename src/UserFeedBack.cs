/*
 * Feedback panel that shows and hides an input field. Submitting clears and hides it with a
 * thank-you toast, but only when text was entered.
 */
using UnityEngine;
using UnityEngine.UI;

using Script.Mgr;

public class UserFeedBack : MonoSingleton<UserFeedBack>
{
    public GameObject OffsetGo;
    public InputField InputField;

    protected override void Construct()
    {
        OffsetGo.SetActive(false);
    }

    public void OpenPanel()
    {
        OffsetGo.SetActive(true);
    }

    public void ClosePanel()
    {
        InputField.text = null;
        OffsetGo.SetActive(false);
    }

    public void SubmitOnclick()
    {
        // Empty input leaves the panel open and shows nothing.
        if (!string.IsNullOrEmpty(InputField.text))
        {
            InputField.text = null;
            OffsetGo.SetActive(false);
            Utils.ShowAndroidToast("已提交，感谢反馈！");
        }
    }

    protected override void Release()
    {

    }
}
