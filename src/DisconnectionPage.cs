/*
 * Network error panel. OpenPanel shows OffsetGo and stores a retry action, replacing any earlier
 * one. The reconnect button hides the panel and runs the latest stored action.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisconnectionPage : MonoSingleton<DisconnectionPage>
{
    public GameObject OffsetGo;
    
    private System.Action _action;
    
    protected override void Construct()
    {
        OffsetGo.SetActive(false);
    }
            
    public void OpenPanel(System.Action action)
    {
        _action = action;
        OffsetGo.SetActive(true);
    }

    public void ReconnectionOnclick()
    {
        OffsetGo.SetActive(false);
        _action?.Invoke();
    }

    protected override void Release()
    {
    }
}
