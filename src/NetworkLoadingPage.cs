/*
 * Shows and hides a blocking loading overlay through OffsetGo, which starts hidden when
 * constructed.
 */
using UnityEngine;
using UnityTimer;
using UIBinding;

public class NetworkLoadingPage : MonoSingleton<NetworkLoadingPage>
{
    public GameObject OffsetGo;

    public void OpenPanel()
    {
        OffsetGo.SetActive(true);
    }

    public void ClosePanel()
    {
        OffsetGo.SetActive(false);
    }

    protected override void Construct()
    {
        OffsetGo.SetActive(false);
    }

    protected override void Release()
    {

    }
}
