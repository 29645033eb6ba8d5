/*
 * Progress bar toward the next cash-out chance, refreshed on the data-init and level-update
 * messages. The target is 5 correct answers at first, then each next multiple of 20.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoopTaskItem : MonoBehaviour
{
    public Image Progress;
    public Text Desc;

    private int maxProgress = -1;

    private int remaining;
    
    private void Awake()
    {
        Messenger.AddListener("MSG_DataInitOver", UpdateProgress);
        Messenger.AddListener("MSG_UpdateLevel", UpdateProgress);
    }

    void UpdateProgress()
    {
        //更新最大进度
        if (UserInfo.GetUserInfo().CorrectAnswer >= maxProgress)
        {
            if (UserInfo.GetUserInfo().CorrectAnswer < 5)
            {
                maxProgress = 5;
            }
            else if (maxProgress != 5)
            {
                
                // A passed target other than 5 that is higher than the saved LoopTaskMax is saved
                // and grants one opportunity item, so each milestone rewards once across sessions.
                // For example, 40 correct with target 40 and saved 20 broadcasts once, then the
                // target becomes 60.
                int lastMax = PlayerPrefs.GetInt("LoopTaskMax");
                if (maxProgress > lastMax)
                {
                    PlayerPrefs.SetInt("LoopTaskMax", maxProgress);
                    Messenger<int, float>.Broadcast("MSG_AddOpportunityItem", 1, 0);
                }
                
                maxProgress = ((UserInfo.GetUserInfo().CorrectAnswer /20) + 1) * 20;
            }
            else
            {
                // Reaching the first target of 5 only advances the target, (5 / 20 + 1) * 20 = 20,
                // without a reward.
                maxProgress = ((UserInfo.GetUserInfo().CorrectAnswer /20) + 1) * 20;
            }
        }
        Progress.fillAmount = (float) UserInfo.GetUserInfo().CorrectAnswer / maxProgress;
        remaining = maxProgress - UserInfo.GetUserInfo().CorrectAnswer;
        Desc.text = string.Format("距离下次<color=red>提现</color>机会还差<color=red>{0}</color>道题", remaining);
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void Onclick()
    {
        Utils.ShowAndroidToast(string.Format("还差{0}道题即可提现", remaining));
    }
}
