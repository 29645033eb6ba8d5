/*
 * Shows the answer result panel: panel 1 for a correct answer, with its reward and streak bonus
 * line, and panel 2 for a wrong one. OpenWinPanel and OpenLosePanel fill the bound properties and
 * call OpenPanel, which fades the panel in and shows a feed ad. The button handlers hide that ad
 * and end in ClosePanel. PanelIndex stays set after closing, so both ClosePanel and
 * NextLevelOnclick can read which panel was shown. A skip counter saved under "JumpCount" makes
 * every fifth Next press show a full-screen or reward ad.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Script.Mgr;
using Newtonsoft.Json.Linq;
using UIBinding;
using UnityEngine;
using UnityEngine.UI;
using UnityTimer;

public class AnswerResultPage : MonoBehaviourContext
{
    public static AnswerResultPage Inst;
    
    private readonly Property<int> _privatePanelIndexProperty = new Property<int>();
    public int PanelIndex
    {
       get { return _privatePanelIndexProperty.GetValue();}
       set { _privatePanelIndexProperty.SetValue(value);}
    }
    private readonly Property<bool> _privateOffsetActiveProperty = new Property<bool>();
    public bool OffsetActive
    {
        get { return _privateOffsetActiveProperty.GetValue();}
        set { _privateOffsetActiveProperty.SetValue(value);}
    }
    private readonly Property<string> _privateWinRewardProperty = new Property<string>();
    public string WinReward
    {
       get { return _privateWinRewardProperty.GetValue();}
       set { _privateWinRewardProperty.SetValue(value);}
    }
    
    private readonly Property<string> _privateAdditionTextProperty = new Property<string>();
    public string AdditionText
    {
        get { return _privateAdditionTextProperty.GetValue();}
        set { _privateAdditionTextProperty.SetValue(value);}
    }
    
    private readonly Property<bool> _privateDoubleRewardBtnActiveProperty = new Property<bool>();
    public bool DoubleRewardBtnActive
    {
       get { return _privateDoubleRewardBtnActiveProperty.GetValue();}
       set { _privateDoubleRewardBtnActiveProperty.SetValue(value);}
    }
    
    private readonly Property<bool> _privateNextBtnActiveProperty = new Property<bool>();
    public bool NextBtnActive
    {
        get { return _privateNextBtnActiveProperty.GetValue();}
        set { _privateNextBtnActiveProperty.SetValue(value);}
    }
    
    /// <summary>
    /// Streak thresholds mapped to bonus ratios; JudgmentBonus reads the keys as adjacent ascending
    /// pairs to find the highest threshold reached.
    /// </summary>
    private Dictionary<int,float> ContinuousCorrectRatio = new Dictionary<int, float>()
    {
        {5,0.1f},
        {10,0.15f},
        {15,0.2f},
        {20,0.25f},
    };
    
    public Action CloseAction;

    public CanvasGroup alpha;
    
    //双倍收益参数
    private string _doubleSecret;
    
    /// <summary>
    /// Next presses since the last forced ad; loaded in Awake and persisted on every change through
    /// SetJumpCount.
    /// </summary>
    private int JumpCount;

    private Timer _timer;
    
    private void Awake()
    {
        Inst = this;
        OffsetActive = false;
        JumpCount = PlayerPrefs.GetInt("JumpCount", 0);
    }

    public void OpenWinPanel(string reward,bool isDouble,string doubleSecret)
    {
        DoubleRewardBtnActive = isDouble;
        _doubleSecret = doubleSecret;
        int rewardValue = int.Parse(reward);
        
        // Balances up to 800000 show the reward in 元 via Utils.ToCNY; larger balances show it as a
        // coin count.
        if (UserInfo.GetUserInfo().SurplusMoney <= 800000)
        {
            WinReward = "+" + Utils.ToCNY(rewardValue) + "元";
        }
        else
        {
            WinReward = string.Format("+{0}金币",rewardValue);
        }

        OpenPanel(1);

        JudgmentBonus(rewardValue);
    }

    private void JudgmentBonus(int reward)
    {
        int count = UserInfo.GetUserInfo().ContinuousCorrectAnswer;
        List<int> keys = ContinuousCorrectRatio.Keys.ToList();
        int reachedStreak = -1;
        // Later passes overwrite earlier ones. For count 12, pass 0 sets 10 through the else
        // branch, pass 1 sets 10 and pass 2 matches nothing. For count 25, the last pass sets 20.
        // Below 5 it stays -1.
        for (int i = 0; i < keys.Count - 1; i++)
        {
            if(keys[i] <= count && count < keys[i+1])
            {
                reachedStreak = keys[i];
            }
            else if (keys[i+1] <= count)
            {
                reachedStreak = keys[i+1];
            }
        }
        
        Debug.Log(reachedStreak);
        if (reachedStreak == -1)
        {
            AdditionText = null;
            return;
        }

        // A reward of exactly 1 gets no bonus line.
        if (reward == 1)
        {
            AdditionText = null;
            return;
        }


        float ratio = ContinuousCorrectRatio[reachedStreak];
        // Treats the reward as already including the bonus and extracts that share: reward 300 at
        // ratio 0.1 gives 300 × (1 − 1/1.1) ≈ 27.27, rounded up to 28.
        int bonus = Mathf.CeilToInt(reward * (1-(1/(1+ratio))));
        
        // Bonuses under 100 show as coins and larger ones in 元; {1:P0} prints the ratio as a whole
        // percent.
        if (bonus < 100)
        {
            AdditionText = string.Format("连对<color=#ECB011> X{0} </color>加成<color=#ECB011> {1:P0}</color>（{2}金币）", count,ratio, bonus);
        }
        else
        {
            AdditionText = string.Format("连对<color=#ECB011> X{0} </color>加成<color=#ECB011> {1:P0}</color>（{2}元）", count,ratio, Utils.ToCNY(bonus));
        }
    }
    
    public void OpenLosePanel(string answer,string questId)
    {
        _answer = answer;
        _questId = questId;
        OpenPanel(2);

        // With advertising off, the lose panel advances at once, because NextLevelOnclick closes
        // it and submits the answer.
        if (!Script.ConfigInfo.Advertising)
        {
            NextLevelOnclick();
        }
    }

    private void OpenPanel(int type)
    {
        OffsetActive = true;
        // Alpha starts at 0 so the panel fades in from hidden; the Next button appears one second
        // after the 0.2 s fade ends.
        alpha.alpha = 0;
        PanelIndex = type;
        NextBtnActive = false;
        alpha.DOFade(1, 0.2f).OnComplete(() =>
        {
            _timer = Timer.Register(1f, () => NextBtnActive = true);
        });
        
        MonoSingleton<AdMgr>.Inst.ShowExpressFeedAd(0.55f);
    }

    public void ClosePanel()
    {
        // OffsetActive clears only when the fade-out ends, while the win actions below run
        // immediately.
        alpha.DOFade(0, 0.2f).OnComplete(() => OffsetActive = false);
        if (PanelIndex == 1)
        {
            MonoSingleton<RedAnimationPage>.Inst.OpenPanel();
            
            Messenger.Broadcast("MSG_AddPointUpdateUI"); //加金币
            Messenger.Broadcast("MSG_UpdateLevel");
        }
    }

    /// <summary>
    /// 观看视频复活
    /// </summary>
    public void ResurrectionOnclick()
    {
        MonoSingleton<AdMgr>.Inst.HideFeedAd();
        
        Debug.Log("复活被点击");
        
        // After the ad, this resets the skip counter and closes the panel without the answer
        // submission done in NextLevelOnclick.
        MonoSingleton<AdMgr>.Inst.ShowRewardAd(()=>
        {
            SetJumpCount(0);
            ClosePanel();
        });
    }
    
    /// <summary>
    /// 观看奖励广告视频奖励翻倍
    /// </summary>
    public void DoubleRewardOnclick()
    {
        Debug.Log("双倍奖励被点击");
        MonoSingleton<AdMgr>.Inst.HideFeedAd();
        MonoSingleton<AdMgr>.Inst.ShowRewardAd(()=>
        {
            SetJumpCount(0);
            // The server doubles the reward named by _doubleSecret and replies with the new
            // balance in "point" and the granted amount in "receivePoint".
            Script.Mgr.HttpHandler.ReceiveDoublePoint(_doubleSecret, (token) =>
            {
                ClosePanel();
                
                int receive = token.Value<int>("receivePoint");
                UserInfo.GetUserInfo().SurplusMoney = token.Value<int>("point");
                GetRewardADPage.Inst.OpenPanel(receive);
                
                Messenger.Broadcast("MSG_AddPointUpdateUI");//加金币
            });
        });
    }
    
    //设置跳广告次数
    public void SetJumpCount(int count)
    {
        JumpCount = count;
        PlayerPrefs.SetInt("JumpCount", JumpCount);
    }
    
    /// <summary>
    /// 下一题被点击
    /// </summary>
    public void NextLevelOnclick()
    {
        MonoSingleton<AdMgr>.Inst.HideFeedAd();
        
        // On the fifth press the counter resets to 0 and one ad shows: a reward ad from level 100
        // on, a full-screen ad below it.
        SetJumpCount(JumpCount+1);

        if (JumpCount >= 5)
        {
            SetJumpCount(0);
            
            if (UserInfo.GetUserInfo().NowLevel >= 100)
            {
                MonoSingleton<AdMgr>.Inst.ShowRewardAd();
            }      
            else
            {
                MonoSingleton<AdMgr>.Inst.ShowFullAd();
            }
        }
        

        
        ClosePanel();
        // ClosePanel leaves PanelIndex unchanged, so this still sees the lose panel. The server
        // callback resets the streak and advances the level by one.
        if (PanelIndex == 2)
        {
            //提交答案
            HttpHandler.SubmitQuestion(_questId, _answer, (token) =>
            {
                //下一题
                UserInfo.GetUserInfo().ContinuousCorrectAnswer = 0;
                UserInfo.GetUserInfo().NowLevel = UserInfo.GetUserInfo().NowLevel + 1;
                Messenger.Broadcast("MSG_UpdateLevel");
            });
        }
    }

    private string _answer;
    private string _questId;
}
