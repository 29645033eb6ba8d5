/*
 * Loading overlay toggled through OffsetGo; Construct hides it, so it starts closed.
 */
using UnityEngine;

public class LoadingPage : MonoSingleton<LoadingPage>
{

    public GameObject OffsetGo;

    protected override void Construct()
    {
        ClosePanel();
    }

    protected override void Release()
    {
        
    }

    public void OpenPanel()
    {
        OffsetGo.SetActive(true);
    }

    public void ClosePanel()
    {
        OffsetGo.SetActive(false);
    }
}
