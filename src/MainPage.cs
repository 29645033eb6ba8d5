/*
 * Top bar of the main screen, showing the coin balance, its 元 value, the amount still short of 100
 * 元 and a counter badge. It changes only through Messenger events. Data init resets the badge and
 * sets the texts. MSG_UpdateUI sets the texts at once, and MSG_AddPointUpdateUI animates them
 * upward. Switching to tab 3 hides the bar.
 */
using DG.Tweening;
using UIBinding;
using UnityEngine;
using UnityEngine.UI;
using UnityTimer;

public class MainPage : MonoBehaviourContext
{
    private readonly Property<string> _privateCashTextProperty = new Property<string>();
    public string CashText
    {
        get { return _privateCashTextProperty.GetValue();}
        set { _privateCashTextProperty.SetValue(value);}
    }
    
    private readonly Property<string> _privateGoldTextProperty = new Property<string>();
    public string GoldText
    {
        get { return _privateGoldTextProperty.GetValue();}
        set { _privateGoldTextProperty.SetValue(value);}
    }
    
    private readonly Property<bool> _privateTopActiveProperty = new Property<bool>();
    public bool TopActive
    {
        get { return _privateTopActiveProperty.GetValue();}
        set { _privateTopActiveProperty.SetValue(value);}
    }

    private readonly Property<bool> _privateMoreImageActiveProperty = new Property<bool>();
    public bool MoreImageActive
    {
        get { return _privateMoreImageActiveProperty.GetValue();}
        set { _privateMoreImageActiveProperty.SetValue(value);}
    }
    
    private readonly Property<string> _privateMoreTextProperty = new Property<string>();
    public string MoreText
    {
        get { return _privateMoreTextProperty.GetValue();}
        set { _privateMoreTextProperty.SetValue(value);}
    }
    
    /// <summary>
    /// Counter kept as a string for binding, starting at "0"; each change parses it, adds to it and
    /// writes it back.
    /// </summary>
    private readonly Property<string> _privateOpenRedDotProperty = new Property<string>("0");
    public string OpenRedDot
    {
        get { return _privateOpenRedDotProperty.GetValue();}
        set { _privateOpenRedDotProperty.SetValue(value);}
    }

    private void Awake()
    {
        Messenger.AddListener("MSG_ConfigInitOver", () => { TopActive = Script.ConfigInfo.Advertising; });
        Messenger.AddListener("MSG_DataInitOver", InitPanel);
        Messenger.AddListener("MSG_UpdateUI", SetCash);
        Messenger.AddListener("MSG_AddPointUpdateUI", CashAnimation);
        Messenger<int>.AddListener("MSG_OpenRedStateChange",
            i =>
            {
                // The event's int is a delta, so negative values lower the count.
                var count = int.Parse(OpenRedDot);
                count += i;
                OpenRedDot = count.ToString();
            });
        
        Messenger<int>.AddListener("MSG_ChangeMainPage", i =>
        {
            if (i == 3)
            {
                TopActive = false;
            }
            else
            {
                // Other tabs show the bar only when advertising is on.
                TopActive = Script.ConfigInfo.Advertising;
            }
        });
    }

    private void InitPanel()
    {
        OpenRedDot = "0";
        SetCash();
    }

    public void SetCash()
    {
        int count = UserInfo.GetUserInfo().SurplusMoney;
        GoldText = count.ToString();
        CashText = Utils.ToCNY(count);

        // A zero or negative balance hides the remaining amount. Otherwise MoreText is 100 minus
        // the 元 value, so a CashText of 12.5 gives 87.50.
        if (count <= 0)
        {
            MoreImageActive = false;
        }
        else
        {
            MoreImageActive = true;
            MoreText = (100 - float.Parse(CashText)).ToString("F");
        }
    }

    private void OpenRedPanel()
    {
        OpenRedPage.Inst.OpenPanel();

    }
    private void WithdrawalOnclick()
    {
        // The 3 is boxed into the params array that ChangeMainPage unboxes; tab 3 also hides this
        // bar.
        BottomPage.Inst.ChangeMainPage(3);
    }

    public void CashAnimation()
    {
        int count = UserInfo.GetUserInfo().SurplusMoney;
        // GoldText must already hold an integer, as SetCash writes it; int.Parse throws otherwise.
        int oldCount = int.Parse(GoldText);
        // Only increases animate: the tween runs from the shown count to the new one over 0.4 s
        // and updates all three texts at each step. A lower balance leaves the texts unchanged.
        if (count > oldCount)
        {
            DOTween.To(i =>
            {
                GoldText = Mathf.CeilToInt(i).ToString();
                CashText = Utils.ToCNY(Mathf.CeilToInt(i));
                MoreText = (100 - float.Parse(CashText)).ToString("F");
            }, oldCount, count, 0.4f);
        }
        
        MoreImageActive = true;
    }
}
