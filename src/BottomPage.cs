/*
 * Switches the main tab chosen in the bottom bar and broadcasts the choice; the task button
 * follows the advertising flag once configuration has loaded.
 */
using Script;
using UIBinding;
using UnityEngine;
using UnityTimer;
using Script.Mgr;
using UnityEngine.Serialization;

public class BottomPage : MonoBehaviourContext
{
    public static BottomPage Inst;

    private readonly Property<int> _privateBottomSelectProperty = new Property<int>();
    public int BottomSelect
    {
       get { return _privateBottomSelectProperty.GetValue();}
       set { _privateBottomSelectProperty.SetValue(value);}
    }
    
    private readonly Property<bool> _privateTaskBtnActiveProperty = new Property<bool>();
    public bool TaskBtnActive
    {
       get { return _privateTaskBtnActiveProperty.GetValue();}
       set { _privateTaskBtnActiveProperty.SetValue(value);}
    }

    private void Awake()
    {
        Inst = this;
        Messenger.AddListener("MSG_ConfigInitOver", () => { TaskBtnActive = Script.ConfigInfo.Advertising; });
    }

    public void ChangeMainPage(params object[] objs)
    {
        // objs[0] must be a boxed int; unboxing anything else throws InvalidCastException.
        int index = (int)objs[0];
        
        // Reselecting the current tab does nothing, so there is no duplicate broadcast or music
        // change.
        if (index == BottomSelect) return;
        BottomSelect = index;
        Messenger<int>.Broadcast("MSG_ChangeMainPage", index);

        // Tab 1 plays music, tabs 2 and 3 pause it, and any other index leaves it alone.
        if (index == 1)
            MonoSingleton<AudioMgr>.Inst.PlayMusic();
        else if (index == 2)
            MonoSingleton<AudioMgr>.Inst.PauseMusic();

        if (index == 3)
        {
            MonoSingleton<AudioMgr>.Inst.PauseMusic();
        }
        
    }

    private void Update()
    {
      
    }
}
