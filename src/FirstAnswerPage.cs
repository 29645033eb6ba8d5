/*
 * Shows a one-time panel on the first opening of the answer page while advertising is on; closing
 * it stores a PlayerPrefs flag so it won't open again.
 */
using UIBinding;
using UnityEngine;
using UnityEngine.UI;
using UnityTimer;

public class FirstAnswerPage : MonoBehaviourContext
{
    public static FirstAnswerPage Inst;
    
    private readonly Property<bool> _privateOffsetActiveProperty = new Property<bool>();
    public bool OffsetActive
    {
        get { return _privateOffsetActiveProperty.GetValue();}
        set { _privateOffsetActiveProperty.SetValue(value);}
    }

    private void Awake()
    {
        Inst = this;
        OffsetActive = false;
    }

    public void OpenPanel()
    {
        int firstOpenAnswerPage = PlayerPrefs.GetInt("firstOpenAnswerPage", 0);
        if (Script.ConfigInfo.Advertising && firstOpenAnswerPage == 0)
        {
            OffsetActive = true;
        }
    }

    public void ClosePanel()
    {
        // Once this stores 1, the check in OpenPanel fails on every later call, across sessions.
        PlayerPrefs.SetInt("firstOpenAnswerPage", 1);
        OffsetActive = false;
    }

    private void Update()
    {
        
    }
}
