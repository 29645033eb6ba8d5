/*
 * Shows a short popup with the amount granted by a doubled reward and hides it after two seconds.
 */
using System;
using UIBinding;
using UnityEngine;
using UnityEngine.UI;
using UnityTimer;
using Random = UnityEngine.Random;

public class GetRewardADPage : MonoBehaviourContext
{
    public static GetRewardADPage Inst;
    
    private readonly Property<bool> _privateOffsetActiveProperty = new Property<bool>();
    public bool OffsetActive
    {
        get { return _privateOffsetActiveProperty.GetValue();}
        set { _privateOffsetActiveProperty.SetValue(value);}
    }
    private readonly Property<string> _privateRewardTextProperty = new Property<string>();
    public string RewardText
    {
        get { return _privateRewardTextProperty.GetValue();}
        set { _privateRewardTextProperty.SetValue(value);}
    }

    private void Awake()
    {
        Inst = this;
        OffsetActive = false;
    }

    public void OpenPanel(int rewardCount)
    {
        // Amounts under 100 show as a coin count; larger ones are converted to 元 by Utils.ToCNY.
        if (rewardCount < 100)
        {
            RewardText = rewardCount + "金币";
        } else
        {
            RewardText = Utils.ToCNY(rewardCount) + "元";
        }
        
        OffsetActive = true;

        // Each call starts its own two-second timer that clears OffsetActive.
        Timer.Register(2, () =>
        {
            OffsetActive = false;
        });
    }
}
